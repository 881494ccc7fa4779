using System;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// The piano keyboard's rules (key colours, key heights, labels and the key under a point),
    /// kept apart from the views so they run without a window.
    /// </summary>
    public static class KeyboardRules
    {
        /// <summary>
        /// C, D, E, F, G, A and B are white keys; numbers outside 0..127 are never white keys.
        /// </summary>
        public static bool IsWhiteKey(int keyNo)
        {
            if (keyNo < MainViewModel.MinKeyNumber || keyNo > MainViewModel.MaxKeyNumber)
            {
                return false;
            }
            switch (keyNo % 12)
            {
                case 0:
                case 2:
                case 4:
                case 5:
                case 7:
                case 9:
                case 11:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The drawn height of a white key. Seven white keys share the twelve semitone rows of an
        /// octave: the three keys from C to E take 5/3 rows each and the four from F to B take
        /// 1.75, so 3*5/3 + 4*1.75 = 12. Black keys take one row and overlap the white keys.
        /// </summary>
        public static double WhiteKeyHeight(int keyNo, double oneKeyHeight)
        {
            return keyNo % 12 < 5 ? oneKeyHeight * (5.0 / 3.0) : oneKeyHeight * 1.75;
        }

        /// <summary>
        /// The label of a key: only C keys get one, with octave = note / 12 - 2, so note 60 reads
        /// "C3". Other keys have none (null).
        /// </summary>
        public static string OctaveLabel(int keyNo)
        {
            return keyNo % 12 == 0 ? "C" + (keyNo / 12 - 2) : null;
        }

        /// <summary>
        /// The note number of the row at y in a view of the given height, counted from the bottom
        /// and kept on the keyboard.
        /// </summary>
        public static int NoteNumberAt(double height, double y, double oneKeyHeight)
        {
            return Math.Clamp((int)((height - y) / oneKeyHeight), 0, MainViewModel.MaxKeyCount - 1);
        }
    }
}
