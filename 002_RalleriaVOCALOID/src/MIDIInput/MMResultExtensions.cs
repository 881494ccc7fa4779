/*
 * Turns an MMResult into control flow: NoError returns quietly, and any other value throws an
 * Exception that names the result.
 */
using System;
using System.Reactive;
using System.Windows;
using System.Windows.Controls;
namespace Ralleria.VOCALOID.MIDIInput;

public static class MMResultExtensions
{
    public static void Throw(this MMResult result)
    {
        if (result == MMResult.NoError) return;

        throw new Exception($"MIDIInput error. [{result}]");
    }
}
