/*
 * Wraps a string in double quotes without escaping any characters inside it.
 */
using System;

namespace Ralleria.VOCALOID.VCSLib
{
    public static class VCSStringExtension
    {
        public static string DoubleQuatation(this String name)
        {
            return "\"" + name + "\"";
        }
    }
}
