using Ralleria.VOCALOID.MusicalEditor;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// メインのビューモデルのうち、ミュージカルエディタの部分です。
    /// </summary>
    public partial class MainViewModel
    {
        /// <summary>
        /// ミュージカルエディタ区画のビューモデル。区画を作ったときにメインウィンドウが設定します。
        /// </summary>
        public MusicalEditorViewModel MusicalEditorVM { get; internal set; }
    }
}
