using System.Reflection;

// The About dialog shows this line; the SDK writes no copyright attribute of its own.
[assembly: AssemblyCopyright("Copyright (c) Ralleria")]
