/*
 * Holds a zero-based bar, beat and clock position and formats it for display.
 */
using Newtonsoft.Json;

namespace Ralleria.VOCALOID.VSM
{
    public struct VSMBeatTime
    {
        public VSMBeatTime(int bar, int beat, int clock)
        {
            this.Bar = bar;
            this.Beat = beat;
            this.Clock = clock;
        }

        public int Bar { get; set; }
        public int Beat { get; set; }
        public int Clock { get; set; }

        /// <summary>
        /// 表示用の "小節:拍:クロック"。どれも 1 始まりで、小節には設定の小節オフセットを足し (ルーラーと同じ)、クロックは 120 Tick 単位。
        /// </summary>
        public string ToDisplayString()
        {
            // With MeasureOffset 0, bar 3, beat 0 and clock 250 display as 4:1:3, since 250 / 120
            // truncates to 2.
            return $"{this.Bar + UserSettings.Instance.MeasureOffset + 1}:{this.Beat + 1}:{this.Clock / 120 + 1}";
        }
    }
}
