/*
 * Selects the whole text whenever this text box gains focus, posting SelectAll through
 * Dispatcher.InvokeAsync so it runs after the GotFocus handler returns.
 */
using System.Threading.Tasks;
using System.Windows;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// InsertLyricsTextBox.xaml の相互作用ロジック
    /// </summary>
    public partial class InsertLyricsTextBox : EnableIMETextBox
    {
        public InsertLyricsTextBox()
        {
            this.GotFocus += (sender, e) =>
            {
                this.Dispatcher.InvokeAsync(() =>
                {
                    Task.Delay(0);
                    this.SelectAll();
                });
            };
        }
    }
}
