/*
 * Pairs a Metric member with an integer Value and takes Name from that member.
 */
using Ralleria.VOCALOID.Analytics;

namespace Ralleria.VOCALOID.Analytics
{
    using static EnumExtension;

    public class AnalyticsCustomMetric : IAnalyticsCustomMetric
    {
        public Metric CustomMetric { get; set; }
        public string Name => CustomMetric.GetItemName();
        public int Value { get; set; }
        /// <summary>
        /// The explicit interface member boxes the int so interface callers get it as an object.
        /// </summary>
        object IAnalyticsCustomMetric.Value => Value;

        public enum Metric
        {
            [ItemName("cm1")] InstallationDate,
            [ItemName("cm2")] Uptime,

            [ItemName("track_count")] TrackCount,
            [ItemName("part_count")] PartCount,
        }
    }
}
