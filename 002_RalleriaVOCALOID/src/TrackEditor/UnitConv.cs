using Ralleria.VOCALOID.VSM;

namespace UnitConv
{
    /// <summary>
    /// Unit conversions brought in with "using static UnitConv.UC".
    /// </summary>
    public static class UC
    {
        /// <summary>
        /// A plain tick count as a relative tick.
        /// </summary>
        public static VSMRelTick toVSMRelTick(this int value)
        {
            return new VSMRelTick(value);
        }
    }
}
