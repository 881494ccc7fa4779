using Ralleria.VOCALOID.VAE;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// Represents level meter information for left and right channels.
    /// </summary>
    public struct LevelMeterInfo
    {
        /// <summary>
        /// Level meter value for the left channel.
        /// </summary>
        public VELevelMeterValue ChL { get; set; }
        /// <summary>
        /// Level meter value for the right channel.
        /// </summary>
        public VELevelMeterValue ChR { get; set; }
    }
}
