using System.Windows;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// コマンドが扱うウィンドウとドキュメント
    /// </summary>
    public partial class DelegateCommand
    {
        protected MainWindow MainWindow => Application.Current?.MainWindow as MainWindow;

        protected static Document Document => App.Shared?.Document;

        protected static Sequence Sequence => Document?.Sequence;

        protected static WIVSMSequence VSMSequence => Sequence?.VSMSequence;
    }
}
