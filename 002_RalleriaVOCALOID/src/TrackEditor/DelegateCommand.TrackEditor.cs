using Ralleria.VOCALOID.TrackEditor;

namespace Ralleria.VOCALOID
{
    public partial class DelegateCommand
    {
        /// <summary>
        /// The view model of the main window's track editor division; null before the window and
        /// its division exist.
        /// </summary>
        protected static TrackEditorViewModel TrackEditorVM => TrackEditorDiv?._vm;
    }
}
