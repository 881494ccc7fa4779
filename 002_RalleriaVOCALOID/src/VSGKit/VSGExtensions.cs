/*
 * Formats an app version as Major.Minor.Revision, for example 1.2.3, and gives an empty string for
 * a null version.
 */
using Ralleria.VOCALOID.VCSLib;

namespace Ralleria.VOCALOID.VSGKit
{
    public static class VSGExtensions
    {
        public static string DisplayDescription(this VCSAppVersion version)
        {
            if (version == null)
            {
                return string.Empty;
            }

            return $"{version.Major}.{version.Minor}.{version.Revision}";
        }
    }
}
