using System;
using System.Globalization;

namespace Ralleria.VOCALOID.AudioEffect
{
    /// <summary>
    /// テンポ同期エフェクトの音価表記とTick長の変換
    /// </summary>
    public static class SyncNoteLength
    {
        /// <summary>
        /// 音価表記("1/4", "1/8D", "1/16T", "2/1" など)を四分音符 resolution Tick としたTick長にする。
        /// D は付点(1.5倍)、T は3連(2/3倍)。読めなければ0
        /// </summary>
        public static double ToTick(string note, int resolution)
        {
            if (string.IsNullOrWhiteSpace(note))
            {
                return 0.0;
            }
            string s = note.Trim().ToUpperInvariant();
            double factor = 1.0;
            if (s.EndsWith("D", StringComparison.Ordinal) || s.EndsWith(".", StringComparison.Ordinal))
            {
                factor = 1.5;
                s = s.Substring(0, s.Length - 1).TrimEnd();
            }
            else if (s.EndsWith("T", StringComparison.Ordinal))
            {
                factor = 2.0 / 3.0;
                s = s.Substring(0, s.Length - 1).TrimEnd();
            }
            string[] fraction = s.Split('/');
            if (!double.TryParse(fraction[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double numer))
            {
                return 0.0;
            }
            double denom = 1.0;
            if (fraction.Length == 2 &&
                (!double.TryParse(fraction[1], NumberStyles.Float, CultureInfo.InvariantCulture, out denom) || denom == 0.0))
            {
                return 0.0;
            }
            if (fraction.Length > 2)
            {
                return 0.0;
            }
            // 全音符 = 4 * resolution
            return 4.0 * resolution * numer / denom * factor;
        }
    }
}
