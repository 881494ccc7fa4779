/*
 * Exception marking a user-cancelled operation, printed as a fixed message.
 */
using System;

namespace Ralleria.VOCALOID.VCSLib
{
    public class VCSOperationCanceledException : Exception
    {
        public override string ToString()
        {
            return "VCS: canceled by user";
        }
    }
}
