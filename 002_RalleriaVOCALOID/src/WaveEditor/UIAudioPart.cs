/*
 * Holds a WIVSMAudioPart, fixed once the control is constructed, together with a settable absolute
 * tick position as a UI control.
 */
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.WaveEditor
{
    public class UIAudioPart : UIControl
    {
        private UIAudioPart()
        {
        }

        public UIAudioPart(WIVSMAudioPart audioPart)
        {
            AudioPart = audioPart;
        }

        public VSMAbsTick AbsPosTick { get; set; }

        public WIVSMAudioPart AudioPart { get; private set; }
    }
}
