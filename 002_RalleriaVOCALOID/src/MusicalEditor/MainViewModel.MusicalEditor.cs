using Ralleria.VOCALOID.MusicalEditor;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// メインのビューモデルのうち、ミュージカルエディタの部分です。
    /// </summary>
    public partial class MainViewModel
    {
        /// <summary>
        /// ミュージカルエディタ区画のビューモデル。区画がまだ無いときは null。
        /// </summary>
        public MusicalEditorViewModel MusicalEditorVM => MusicalEditorDiv?.DataContext as MusicalEditorViewModel;
    }
}
