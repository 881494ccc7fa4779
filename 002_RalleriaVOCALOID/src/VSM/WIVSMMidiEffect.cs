/*
 * Wraps a native MIDI effect object from the "vsm" library as a managed object. The constructor
 * asks the library for the generic effect handle that belongs to a MIDI effect handle, and passes
 * it to the base class. It keeps the MIDI handle for the MIDI-specific calls. Properties forward
 * straight to Cdecl exports, and returned UTF-16 pointers become strings, empty when the pointer
 * is zero. The typed parameter getters and setters first find a value by a linear name search.
 * They then check its type before reading or writing it, and a setter adds a new value when no
 * value has that name.
 */
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM;

/// <summary>
///     MIDI エフェクト。
/// </summary>
public class WIVSMMidiEffect : WIVSMEffect
{
    /// <summary>
    /// Each import uses the Cdecl calling convention and loads "vsm" from the user directories, and
    /// each string argument is marshalled as a UTF-16 pointer.
    /// </summary>
    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern nint VIS_VSM_WIVSMMidiEffect_effectHandle(nint midiEffectHandle);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern VSMResult VIS_VSM_WIVSMMidiEffect_lastError(nint midiEffectHandle);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern nint VIS_VSM_WIVSMMidiEffect_id(nint midiEffectHandle);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern nuint VIS_VSM_WIVSMMidiEffect_numValue(nint midiEffectHandle);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern nint VIS_VSM_WIVSMMidiEffect_valueByIndex(nint midiEffectHandle, nuint size_t_index);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern nint VIS_VSM_WIVSMMidiEffect_valueByName(nint midiEffectHandle,
        [In] [MarshalAs(UnmanagedType.LPWStr)]
        string name);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern nint VIS_VSM_WIVSMMidiEffect_addValueInt(nint midiEffectHandle,
        [In] [MarshalAs(UnmanagedType.LPWStr)] string name, int value);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern nint VIS_VSM_WIVSMMidiEffect_addValueFloat(nint midiEffectHandle,
        [In] [MarshalAs(UnmanagedType.LPWStr)] string name, float value);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern nint VIS_VSM_WIVSMMidiEffect_addValueString(nint midiEffectHandle,
        [In] [MarshalAs(UnmanagedType.LPWStr)] string name, [In] [MarshalAs(UnmanagedType.LPWStr)] string value);

    /// <summary>
    /// A bool return marked U1 is read as one byte, so zero maps to false and any other value maps
    /// to true.
    /// </summary>
    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool VIS_VSM_WIVSMMidiEffect_removeValue(nint midiEffectHandle,
        [In] [MarshalAs(UnmanagedType.LPWStr)] string name);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern nint VIS_VSM_WIVSMMidiEffect_next(nint midiEffectHandle);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern nint VIS_VSM_WIVSMMidiEffect_prev(nint midiEffectHandle);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern nint VIS_VSM_WIVSMMidiEffect_scriptFilePath(nint midiEffectHandle);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool VIS_VSM_WIVSMMidiEffect_setScriptFilePath(nint midiEffectHandle,
        [In] [MarshalAs(UnmanagedType.LPWStr)] string path);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern VSMMidiEffectTiming VIS_VSM_WIVSMMidiEffect_timing(nint midiEffectHandle);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool VIS_VSM_WIVSMMidiEffect_setTiming(nint midiEffectHandle, VSMMidiEffectTiming timing);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern VSMMidiEffectType VIS_VSM_WIVSMMidiEffect_midiEffectType(nint midiEffectHandle);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool VIS_VSM_WIVSMMidiEffect_complementValues(nint midiEffectHandle);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool VIS_VSM_WIVSMMidiEffect_defaultBypassed(nint midiEffectHandle);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool VIS_VSM_WIVSMMidiEffect_hasDefaultValuesAll(nint midiEffectHandle);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool VIS_VSM_WIVSMMidiEffect_hasDefaultValue(nint midiEffectHandle,
        [In] [MarshalAs(UnmanagedType.LPWStr)] string propertyName);

    /// <summary>
    /// This is the native MIDI effect handle, distinct from the effect handle given to the base
    /// class; init lets it be set only during construction.
    /// </summary>
    private nint MidiEffectHandle { get; init; }

    /// <summary>
    /// The base constructor runs before this body, so the effect handle is resolved from the MIDI
    /// handle before MidiEffectHandle is stored.
    /// </summary>
    internal WIVSMMidiEffect(nint midiEffectHandle) : base(VIS_VSM_WIVSMMidiEffect_effectHandle(midiEffectHandle))
    {
        MidiEffectHandle = midiEffectHandle;
    }

    public string ScriptFilePath
    {
        // PtrToStringUni returns null for a zero pointer, and the ?? turns that into an empty
        // string, so this getter never returns null.
        get => Marshal.PtrToStringUni(VIS_VSM_WIVSMMidiEffect_scriptFilePath(MidiEffectHandle)) ?? string.Empty;
        // The native setter's bool result is not returned through the property, so read the value
        // back to confirm the change.
        set => VIS_VSM_WIVSMMidiEffect_setScriptFilePath(MidiEffectHandle, value);
    }

    public VSMMidiEffectTiming Timing
    {
        get => VIS_VSM_WIVSMMidiEffect_timing(MidiEffectHandle);
        // As with ScriptFilePath, the bool returned by the native setter goes unused here.
        set => VIS_VSM_WIVSMMidiEffect_setTiming(MidiEffectHandle, value);
    }

    public VSMMidiEffectType MidiEffectType => VIS_VSM_WIVSMMidiEffect_midiEffectType(MidiEffectHandle);

    public bool DefaultBypassed => VIS_VSM_WIVSMMidiEffect_defaultBypassed(MidiEffectHandle);

    public bool HasDefaultValuesAll => VIS_VSM_WIVSMMidiEffect_hasDefaultValuesAll(MidiEffectHandle);

    public bool ComplementValues()
    {
        return VIS_VSM_WIVSMMidiEffect_complementValues(MidiEffectHandle);
    }

    public bool HasDefaultValue(string propertyName)
    {
        return VIS_VSM_WIVSMMidiEffect_hasDefaultValue(MidiEffectHandle, propertyName);
    }

    /// <summary>
    /// The out value is reset to 0 first so it is defined on every false return; an empty name, an
    /// unknown name or a non-Int value all give false.
    /// </summary>
    public bool GetParameterInt(string paramName, out int parameter)
    {
        parameter = 0;
        if (string.IsNullOrEmpty(paramName)) return false;

        var value = GetEffectValue(paramName);
        // A value stored as Float under the requested name fails here, so GetParameterInt never
        // converts between types.
        if (value == null || value.Type != VSMEffectValueType.Int) return false;

        parameter = value.RawInt;
        return true;
    }

    public bool GetParameterFloat(string paramName, out float parameter)
    {
        // Same pattern as GetParameterInt, with 0.0f as the value left on failure.
        parameter = 0.0f;
        if (string.IsNullOrEmpty(paramName)) return false;


        var value = GetEffectValue(paramName);
        if (value == null || value.Type != VSMEffectValueType.Float) return false;

        parameter = value.RawFloat;
        return true;
    }

    public bool GetParameterString(string paramName, out string parameter)
    {
        // The out value starts empty, but if RawString turns out null it becomes null and the
        // method returns false.
        parameter = string.Empty;
        if (string.IsNullOrEmpty(paramName)) return false;


        var value = GetEffectValue(paramName);
        if (value == null || value.Type != VSMEffectValueType.String) return false;

        parameter = value.RawString;
        return parameter != null;
    }

    /// <summary>
    /// There are three outcomes: no value with this name adds one and succeeds when AddValueInt
    /// returns non-null; a value of another type returns false unchanged; an Int value is
    /// overwritten through SetRawInt.
    /// </summary>
    public bool SetParameterInt(string paramName, int parameter)
    {
        if (string.IsNullOrEmpty(paramName)) return false;

        var value = GetEffectValue(paramName);
        // Adding on a miss makes this a create-or-update call, so a misspelt name quietly creates
        // a new value instead of failing.
        if (value == null) return AddValueInt(paramName, parameter) != null;
        if (value.Type != VSMEffectValueType.Int) return false;

        return value.SetRawInt(parameter);
    }

    public bool SetParameterFloat(string paramName, float parameter)
    {
        if (string.IsNullOrEmpty(paramName)) return false;

        var value = GetEffectValue(paramName);
        // Same create-or-update rule as SetParameterInt, checked against the Float type.
        if (value == null) return AddValueFloat(paramName, parameter) != null;
        if (value.Type != VSMEffectValueType.Float) return false;

        return value.SetRawFloat(parameter);
    }

    public bool SetParameterString(string paramName, string parameter)
    {
        if (string.IsNullOrEmpty(paramName)) return false;
        // A null string is rejected before the lookup, so it can neither add nor overwrite a
        // value.
        if (parameter == null) return false;

        var value = GetEffectValue(paramName);
        if (value == null) return AddValueString(paramName, parameter) != null;
        if (value.Type != VSMEffectValueType.String) return false;

        return value.SetRawString(parameter);
    }

    /// <summary>
    /// The midi part is expected two levels up, at the parent of this effect's parent. A missing
    /// parent at either level, or a grandparent that is not a WIVSMMidiPart, gives false.
    /// </summary>
    public bool IsChildOfMidiPart(WIVSMMidiPart midiPart)
    {
        var myParentMidiPart = Parent?.Parent as WIVSMMidiPart;
        return myParentMidiPart != null && myParentMidiPart.Equals(midiPart);
    }

    /// <summary>
    /// This scans indices 0 to NumValue−1 and returns the first value whose Name equals paramName
    /// under ordinal, case-sensitive ==; duplicate names resolve to the lowest index.
    /// </summary>
    private WIVSMEffectValue? GetEffectValue(string paramName)
    {
        if (string.IsNullOrEmpty(paramName)) return null;

        // The count is read once, so the loop bound stays fixed while it runs; each typed getter
        // or setter costs one full scan.
        var numValue = NumValue;
        for (ulong i = 0; i < numValue; i++)
        {
            var value = GetValueByIndex(i);
            if (value != null && paramName == value.Name) return value;
        }

        return null;
    }
}
