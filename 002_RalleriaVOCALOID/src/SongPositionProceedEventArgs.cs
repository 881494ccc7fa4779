/*
 * Event arguments that carry the absolute tick the song position has reached.
 */
using System;

using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID
{
    public class SongPositionProceedEventArgs : EventArgs
    {
        public SongPositionProceedEventArgs(VSMAbsTick absTick) => AbsTick = absTick;

        public VSMAbsTick AbsTick { get; }
    }
}
