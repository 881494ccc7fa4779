/*
 * Declares a user control for the pianoroll view whose constructor has an empty body and no other
 * members.
 */
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.Controls;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor.Views.PianorollView
{
    public partial class EmotionAllDirectionsPad : UserControl
    {
        public EmotionAllDirectionsPad()
        {
        }
    }
}
