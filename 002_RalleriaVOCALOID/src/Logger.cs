/*
 * Print takes a message; caller-info attributes fill in the calling file, line and member when
 * callers leave them out.
 */
using System.Runtime.CompilerServices;

namespace Ralleria.VOCALOID
{
    public static class Logger
    {
        private static readonly object fileResourceLock = new object();

        public static void Print(string message,
            [CallerFilePath] string? filePath = null,
            [CallerLineNumber] int lineNumber = default,
            [CallerMemberName] string? funcName = null)
        {
        }
    }
}
