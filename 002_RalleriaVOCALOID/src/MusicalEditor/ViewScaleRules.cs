namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// The piano roll's and ruler's scale (a view x to a tick, a tick to its x, a note number to
    /// its row), kept apart from the view model so it runs without a window.
    /// </summary>
    public static class ViewScaleRules
    {
        /// <summary>
        /// The tick at view x, before quantizing. The x is split into whole beats and a remainder,
        /// and each beat is worth resolution ticks: with a beat width of 40 and a resolution of
        /// 480, x = 100 gives 2 beats plus 20 px, which is 960 + 240 = 1200 ticks.
        /// </summary>
        public static long TickAt(double x, double beatWidth, int resolution)
        {
            if (beatWidth <= 0)
            {
                return 0;
            }
            int beats = (int)(x / beatWidth);
            int offset = (int)((x - beats * beatWidth) * resolution / beatWidth);
            return (long)beats * resolution + offset;
        }

        /// <summary>
        /// The view x of a tick: a whole note (resolution * 4 ticks) is wholeNoteWidth wide. This
        /// is the inverse of <see cref="TickAt"/> when the whole note is four beats.
        /// </summary>
        public static double XOf(long tick, double wholeNoteWidth, int resolution)
        {
            return tick * (wholeNoteWidth / (resolution * 4));
        }

        /// <summary>
        /// The top of a note number's row: higher notes are nearer the top, and the lowest key
        /// is the bottom row, (MaxKeyCount - 1) rows down.
        /// </summary>
        public static double RowTop(int noteNumber, double oneKeyHeight)
        {
            return (MainViewModel.MaxKeyCount - 1 - (noteNumber - MainViewModel.MinKeyNumber)) * oneKeyHeight;
        }
    }
}
