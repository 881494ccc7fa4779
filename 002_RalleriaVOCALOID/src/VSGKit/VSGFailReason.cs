/*
 * Pairs a failure category with a detail string and turns them into user-facing text taken from
 * resources. Only server and API failures append the detail in parentheses, and the raw detail
 * stays available for debugging.
 */
using Ralleria.VOCALOID.Properties;

namespace Ralleria.VOCALOID.VSGKit
{
    public struct VSGFailReason
    {
        public enum EnumVSGFailReason
        {
            Network,
            Server,
            Api,
            Other
        }

        public EnumVSGFailReason Value { get;
            private set;
        }

        private string FailString { get; set; }

        public VSGFailReason(EnumVSGFailReason value, string failString)
        {
            Value = value;
            FailString = failString;
        }

        public string DisplayDescription
        {
            get
            {
                // A null detail becomes empty, so a server failure without detail shows its text
                // followed by " ()".
                var failString = FailString ?? string.Empty;
                switch (Value)
                {
                    case EnumVSGFailReason.Network:
                        return Resources.VSGFailReason_Network;
                    case EnumVSGFailReason.Server:
                        return Resources.VSGFailReason_Server + " (" + failString + ")";
                    case EnumVSGFailReason.Api:
                        return Resources.VSGFailReason_API + " (" + failString + ")";
                    case EnumVSGFailReason.Other:
                        return Resources.VSGFailReason_Other;
                    default:
                        return string.Empty;
                }
            }
        }

        public string DebugDescription
        {
            get
            {
                // Returns the raw detail, which is null for a default-constructed value.
                return FailString;
            }
        }
    }
}
