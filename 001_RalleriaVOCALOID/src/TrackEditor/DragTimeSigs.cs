/*
 * Holds the state of a time-signature drag: its current state, a bar offset and the time
 * signatures involved.
 */
namespace Ralleria.VOCALOID.TrackEditor
{
    public struct DragTimeSigs
    {
        public DragTimeSigsState State { get; set; }
        public int PosBarDiff { get; set; }
        public TimeSigList TimeSigs { get; set; }

        /// <summary>
        /// Use this constructor rather than default, which would leave TimeSigs null; copies of the
        /// struct share one list.
        /// </summary>
        public DragTimeSigs(DragTimeSigsState state = DragTimeSigsState.Idle)
        {
            this.State = state;
            this.PosBarDiff = 0;
            this.TimeSigs = new TimeSigList();
        }
    }
}
