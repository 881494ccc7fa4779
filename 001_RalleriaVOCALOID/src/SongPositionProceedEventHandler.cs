/*
 * Callback that receives a VSMAbsTick when the song position moves forward.
 */
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID
{
    public delegate void SongPositionProceedEventHandler(VSMAbsTick tick);
}
