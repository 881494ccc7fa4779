/*
 * Builds WPF pack URIs for resources compiled into the executing assembly, using its simple name,
 * or an empty string if it has none, as the component prefix.
 */
using System;
using System.Reflection;

namespace Ralleria.VOCALOID
{
    public static class AssemblyHelper
    {
        public static string GetAssemblyName()
        {
            return Assembly.GetExecutingAssembly().GetName().Name ?? string.Empty;
        }

        public static Uri GetAbsoluteUri(string relativePath)
        {
            return new Uri("pack://application:,,,/" + GetAssemblyName() + ";component/" + relativePath, UriKind.Absolute);
        }
    }
}
