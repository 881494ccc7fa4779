using System.Text.RegularExpressions;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.Design.Job
{
    /// <summary>
    /// ノート分割ジョブの既定値と制限です。移調の範囲と入力の書式は移調ジョブと同じです。
    /// </summary>
    public static class SplitNote
    {
        /// <summary>
        /// 分割したノートの移調量の既定値（移調しない）
        /// </summary>
        public static readonly int TransposeNoteDefaultValue = 0;

        /// <summary>
        /// 移調量の下限
        /// </summary>
        public static readonly int MinimumTransposeNote = -24;

        /// <summary>
        /// 移調量の上限
        /// </summary>
        public static readonly int MaximumTransposeNote = 24;

        /// <summary>
        /// 入力途中も含めて受け付ける移調量の文字列（符号と 2 桁までの数字）
        /// </summary>
        public static readonly Regex TransposedAmountRegexPattern = new Regex("^[0-9]{0,2}$|^-[0-9]{0,2}$|^\\+[0-9]{0,2}$");

        /// <summary>
        /// 分割した後に残るノートの最短の長さ。これより短くなる分割はできません。
        /// </summary>
        public static readonly VSMRelTick MinimumSplitNoteDuration = Sequence.minNoteTick;
    }
}
