/*
 * Holds an item's install state with an optional failure reason and gives its numeric value and
 * English display text.
 */
namespace Ralleria.VOCALOID.VSGKit
{
    public struct VSGInstallStatus
    {
        public enum EnumVSGInstallStatus
        {
            NotInstalled = 0,
            Installed = 1,
            Failed = 2,
            Skipped = 3
        }

        public EnumVSGInstallStatus Value { get; private set; }

        /// <summary>
        /// Set by the two-argument constructor and null otherwise; it can also be assigned
        /// afterwards.
        /// </summary>
        public VSGFailReason? Reason { get; set; }

        public VSGInstallStatus(EnumVSGInstallStatus value)
        {
            Value = value;
            Reason = null;
        }

        public VSGInstallStatus(EnumVSGInstallStatus value, VSGFailReason reason)
        {
            Value = value;
            Reason = reason;
        }

        /// <summary>
        /// Follows the enum numbering, so Skipped gives 3.
        /// </summary>
        public int Intval { get { return (int)Value; } }

        public string Description
        {
            get
            {
                // The texts are fixed English literals rather than resources; values outside the
                // enum give an empty string.
                switch (Value)
                {
                    case EnumVSGInstallStatus.NotInstalled:
                        return "Not Installed";
                    case EnumVSGInstallStatus.Installed:
                        return "Installed";
                    case EnumVSGInstallStatus.Failed:
                        return "Failed";
                    case EnumVSGInstallStatus.Skipped:
                        return "Skipped";
                    default:
                        return string.Empty;
                }
            }
        }
    }
}
