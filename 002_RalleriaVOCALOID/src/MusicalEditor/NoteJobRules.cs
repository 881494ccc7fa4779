using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// The insert-rest rules (<see cref="InsertRestDlg"/>), kept apart so they run without a
    /// window.
    /// </summary>
    public static class InsertRestRules
    {
        /// <summary>Default and step are both 480 ticks (a quarter note).</summary>
        public const int DefaultLength = 480;

        public const int Step = 480;

        /// <summary>Range 1..19200 ticks (ten whole notes).</summary>
        public const int MinLength = 1;

        public const int MaxLength = 19200;

        /// <summary>
        /// Up to five digits; also matches the empty string, so the box can be cleared while
        /// editing. The five digits allow 99999, which then disables OK.
        /// </summary>
        private static readonly Regex lengthPattern = new("^[0-9]{0,5}$");

        public static bool IsAcceptableText(string text) => lengthPattern.IsMatch(text ?? string.Empty);

        /// <summary>Clamped, so minus from 480 gives 1 rather than 0, and plus stops at 19200.</summary>
        public static int ClampLength(int value) => Math.Clamp(value, MinLength, MaxLength);

        /// <summary>Whether the text is a rest length that can be inserted.</summary>
        public static bool CanApply(string text)
        {
            return int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out int value)
                && value >= MinLength && value <= MaxLength;
        }
    }

    /// <summary>
    /// The divide-note rules (<see cref="DivideNoteDlg"/> and MusicalEditorViewModel.DivideNoteEqually),
    /// kept apart so they run without a window or the model.
    /// </summary>
    public static class DivideNoteRules
    {
        public const int DefaultCount = 2;

        public const int MinCount = 2;

        public const int MaxCount = 50;

        /// <summary>
        /// Minimum length in ticks each divided piece must keep; with 2 pieces a 60-tick note
        /// passes, a 59-tick one fails.
        /// </summary>
        public const int MinPieceLength = 30;

        /// <summary>Clamps to 2..50, so the +/- buttons never leave the range.</summary>
        public static int ClampCount(int value) => Math.Clamp(value, MinCount, MaxCount);

        public static bool IsCountInRange(int count) => count >= MinCount && count <= MaxCount;

        /// <summary>
        /// Whether a note of this length can be divided into this many pieces. Integer division
        /// truncates: a 100-tick note into 3 pieces gives 33, which passes; into 4 gives 25, which
        /// fails.
        /// </summary>
        public static bool CanDivide(long length, int count)
        {
            return count > 0 && length / count >= MinPieceLength;
        }

        /// <summary>
        /// Where a note is cut to divide it equally, in the order the cuts are made: from the
        /// rear, so the original note stays the leftmost piece. A 480-tick note at 0 divided by 3
        /// is cut at 320, then at 160. A count of 1 or less makes no cut.
        /// </summary>
        public static IEnumerable<long> CutPositions(long position, long length, int count)
        {
            if (count <= 1)
            {
                yield break;
            }
            long piece = length / count;
            for (int d = 1; d <= count - 1; d++)
            {
                yield return position + piece * (count - d);
            }
        }
    }
}
