using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// The transpose rules of the musical editor (<see cref="TransposeNoteDlg"/> and
    /// MusicalEditorViewModel.TransposeNote), kept apart so they run without a window.
    /// </summary>
    public static class TransposeRules
    {
        /// <summary>The amount the dialog shows when the saved amount gives no text.</summary>
        public const int DefaultAmount = 2;

        public const int Step = 1;

        public const int OctaveStep = 12;

        /// <summary>
        /// The allowed range is two octaves down to two octaves up, in semitones.
        /// </summary>
        public const int MinAmount = -24;

        public const int MaxAmount = 24;

        /// <summary>
        /// The pattern accepts an empty string, a lone sign, or up to two digits with an optional
        /// sign. Range limits are checked separately, so "99" passes here but disables OK.
        /// </summary>
        private static readonly Regex amountPattern = new("^[0-9]{0,2}$|^-[0-9]{0,2}$|^\\+[0-9]{0,2}$");

        /// <summary>Whether the text may stand in the amount box while typing.</summary>
        public static bool IsAcceptableText(string text) => amountPattern.IsMatch(text ?? string.Empty);

        /// <summary>Clamping means that 20 plus an octave shows 24, not 32.</summary>
        public static int ClampAmount(int value) => Math.Clamp(value, MinAmount, MaxAmount);

        /// <summary>
        /// Whether the text is an amount that can be applied. Zero is refused too, since
        /// transposing by zero semitones would change nothing.
        /// </summary>
        public static bool CanApply(string text)
        {
            return int.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out int value)
                && value >= MinAmount && value <= MaxAmount && value != 0;
        }

        /// <summary>
        /// The note number after transposing, kept on the keyboard (0 to 127): a note at an edge
        /// stays there.
        /// </summary>
        public static int TransposedNoteNumber(int noteNumber, int offset)
        {
            return Math.Clamp(noteNumber + offset, MainViewModel.MinKeyNumber, MainViewModel.MaxKeyNumber);
        }
    }
}
