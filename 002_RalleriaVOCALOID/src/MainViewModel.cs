using System;
using System.Linq;
using System.Windows;
using Ralleria.VOCALOID.Properties;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// メインウィンドウのビューモデル。開いているシーケンスと、各エディタが共有する状態
    /// (再生位置、ループ、自動スクロール、編集モード、クオンタイズ) を持ちます。
    /// </summary>
    public partial class MainViewModel : DependencyObject
    {
        /// <summary>ピアノロールの最低音 (C-2)</summary>
        public const int MinKeyNumber = 0;

        /// <summary>ピアノロールの最高音 (G8)</summary>
        public const int MaxKeyNumber = 127;

        /// <summary>ピアノロールの鍵盤数</summary>
        public const int MaxKeyCount = MaxKeyNumber - MinKeyNumber + 1;

        /// <summary>持てる VOCALOID トラック数 (エンジンが答えるエディションによる。機能制限版は制限版の数)</summary>
        public static uint MaxNumMidiTrack => App.Yvs == VSM.YVS.E9413638C757 ? Design.Sequence.maxNumMidiTrackLite : Design.Sequence.maxNumMidiTrackStd;

        /// <summary>持てるオーディオトラック数 (エンジンが答えるエディションによる。機能制限版は制限版の数)</summary>
        public static uint MaxNumAudioTrack => App.Yvs == VSM.YVS.E9413638C757 ? Design.Sequence.maxNumAudioTrackLite : Design.Sequence.maxNumAudioTrackStd;

        /// <summary>表示する小節数</summary>
        public static readonly int MeasureCount = Design.UI.General.MeasureCount;

        /// <summary>全音符の長さ [Tick]</summary>
        private const int TicksPerWholeNote = 1920;

        /// <summary>Windows のパスに使えない文字 (制御文字のほか)。コロンは別に調べます。</summary>
        private const string InvalidPathCharacters = "<>\"|?*";

        /// <summary>パス全体の最大長 (MAX_PATH から終端を除いたもの)</summary>
        private const int MaxPathLength = 259;

        /// <summary>
        /// 再生時に使うキャッシュの容量 [byte]。設定するとシーケンスマネージャに渡します。
        /// </summary>
        public static ulong CacheCapacity
        {
            get => cacheCapacity;
            set
            {
                cacheCapacity = value;
                // The value is stored first, so it is kept even while the sequence manager is null
                // and the call is skipped.
                App.SequenceManager?.SetCacheCapacity(value);
            }
        }
        /// <summary>
        /// Stays 0 until the setter runs.
        /// </summary>
        private static ulong cacheCapacity;

        /// <summary>
        /// クオンタイズ 1 つ分の長さ [Tick]。ticksPerMeasure は全音符の長さです。
        /// </summary>
        public static int GetTickPerQuantize(QuantizeTypeEnum quantize, int ticksPerMeasure = TicksPerWholeNote)
            => (int)(ticksPerMeasure / quantize.GetDenom());

        /// <summary>
        /// 保存先のパスとして使えるか調べます。
        /// </summary>
        public static PathError CheckFullPath(string path)
        {
            // Null and empty both give Empty, and CheckFullPathErrorMessage returns no text for
            // Empty.
            if (string.IsNullOrEmpty(path))
            {
                return PathError.Empty;
            }
            // Characters below a space are the control characters 0–31. The checks run in order
            // and the first failure is returned, so a path with several problems reports only one.
            if (path.Any(c => c < ' ' || InvalidPathCharacters.Contains(c)))
            {
                return PathError.ContainsInvalidCharacter;
            }
            // ドライブ名の後ろ (2 文字目) 以外のコロン
            var colonIndex = path.IndexOf(':', StringComparison.Ordinal);
            // "C:\a.wav" passes with its colon at index 1. "a:b" fails because its colon is at
            // index 2, and "C:\a:b" fails on its second colon.
            if (colonIndex >= 0 && (colonIndex != 1 || path.IndexOf(':', colonIndex + 1) >= 0))
            {
                return PathError.ContainsInvalidColon;
            }
            // 親フォルダへの移動はフォルダの外を指しうる
            if (path.Split('\\', '/').Any(segment => segment == ".."))
            {
                // Only a segment that is exactly ".." counts. Names like "..a" or "a.." pass.
                return PathError.NotSecure;
            }
            // Length is checked last, so a 300-character path with a bad character reports the
            // character error. A 260-character path gives TooLongName, and 259 passes.
            if (path.Length > MaxPathLength)
            {
                return PathError.TooLongName;
            }
            return PathError.Valid;
        }

        /// <summary>
        /// CheckFullPath の結果を伝える文。使えるパス (と空のパス) では null です。
        /// </summary>
        public static string CheckFullPathErrorMessage(PathError pathError) => pathError switch
        {
            PathError.ContainsInvalidCharacter or PathError.ContainsInvalidColon or PathError.NotSecure
                => Resources.MsgBox_AudioMixdown_TheFileNameContainsInvalidCharacters,
            PathError.TooLongName => Resources.MsgBox_AudioMixdown_ThePathNameIsTooLong,
            _ => null,
        };
    }
}
