using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// A base class for rendering lyrics.
    /// </summary>
    public class UILyricBase : UIControl
    {
        #region Properties
        /// <summary>
        /// ViewModel of MusicalEditor
        /// </summary>
        public MusicalEditorViewModel? VM { get; set; }

        /// <summary>
        /// Relative note position, where the track start position is 0, in ticks.
        /// </summary>
        public Ralleria.VOCALOID.VSM.VSMRelTick RelPosTick { get; set; }

        /// <summary>
        /// WIVSMNote that is the target of processing.
        /// </summary>
        public Ralleria.VOCALOID.VSM.WIVSMNote? Note { get; set; }

        /// <summary>
        /// Note duration, in ticks.
        /// </summary>
        public Ralleria.VOCALOID.VSM.VSMRelTick DurationTick { get; set; }

        /// <summary>
        /// The note number, where the lowest note on each track is 0. Creating an array when rendering, for example.
        /// </summary>
        public int Number { get; set; }

        /// <summary>
        /// Lyrics. String.Empty if not reference to Note.
        /// </summary>
        public string Lyrics { get; set; } = string.Empty;

        /// <summary>
        /// Lyrics and Phoneme FormattedText.
        /// </summary>
        public NoteFormattedText? FormattedTexts { get; set; }
        #endregion

        /// <summary>
        /// Adds nothing to the base rendering; lyric drawing is left to derived classes.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
        }
    }

    public class NoteFormattedText
    {
        /// <summary>
        /// Both arrays hold one slot per LyricInputModeEnum value and are indexed by (int)mode,
        /// which assumes the enum values run from 0 without gaps.
        /// </summary>
        private readonly FormattedText[] lyricFormattedTexts = new FormattedText[Enum.GetValues(typeof(LyricInputModeEnum)).Length];
        private readonly FormattedText[] phonemeFormattedTexts = new FormattedText[Enum.GetValues(typeof(LyricInputModeEnum)).Length];

        public FormattedText GetLyricFormattedText(LyricInputModeEnum mode) => lyricFormattedTexts[(int)mode];

        public FormattedText GetPhonemeFormattedText(LyricInputModeEnum mode) => phonemeFormattedTexts[(int)mode];

        /// <summary>
        /// Builds all lyric and phoneme texts up front; the caller chooses brushes per mode and
        /// part.
        /// </summary>
        public NoteFormattedText(Typeface typeface, string lyrics, string phoneme, double fontSizeLyric, double fontSizePhoneme, Brush letterModeLyricBrush, Brush phoneticSymbolModeLyricBrush, Brush letterModePhonemeBrush, Brush phoneticSymbolModePhonemeBrush)
        {
            var pianorollView = (Application.Current?.MainWindow as MainWindow)?.xMusicalEditorDiv?.xPianorollView;
            // When there is no main window or piano roll view, nothing is built and both getters
            // return null for every mode.
            if (pianorollView != null)
            {
                // Each mode gets its own lyric and phoneme text, differing only in brush, so
                // switching input mode needs only a lookup and no rebuild.
                foreach (LyricInputModeEnum mode in Enum.GetValues(typeof(LyricInputModeEnum)))
                {
                    // A mode without a case here leaves its slots null, so a new enum value needs
                    // a new case.
                    switch (mode)
                    {
                        case LyricInputModeEnum.Letter:
                            // Text is measured at the piano roll view's DPI so glyph widths match
                            // what that view renders.
                            lyricFormattedTexts[(int)mode] = new FormattedText(lyrics, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                                typeface, fontSizeLyric, letterModeLyricBrush, VisualTreeHelper.GetDpi(pianorollView).PixelsPerDip);
                            phonemeFormattedTexts[(int)mode] = new FormattedText(phoneme, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                                typeface, fontSizePhoneme, letterModePhonemeBrush, VisualTreeHelper.GetDpi(pianorollView).PixelsPerDip);
                            break;
                        case LyricInputModeEnum.PhoneticSymbol:
                            lyricFormattedTexts[(int)mode] = new FormattedText(lyrics, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                                typeface, fontSizeLyric, phoneticSymbolModeLyricBrush, VisualTreeHelper.GetDpi(pianorollView).PixelsPerDip);
                            phonemeFormattedTexts[(int)mode] = new FormattedText(phoneme, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                                typeface, fontSizePhoneme, phoneticSymbolModePhonemeBrush, VisualTreeHelper.GetDpi(pianorollView).PixelsPerDip);
                            break;
                    }
                }
            }
        }
    }
}
