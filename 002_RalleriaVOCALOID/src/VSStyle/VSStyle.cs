/*
 * Wraps editable style objects from the native vsstyle library. Each class here holds a raw handle
 * in CppObjPtr, and most members pass that handle to a Cdecl P/Invoke entry point. MutableStyle is
 * where edits begin: it edits its language, singer, genre and color lists, inserts audio and MIDI
 * effects, and finally saves or overwrites to produce a UserStyle. Effects move to their
 * neighbours with Next and Prev, return to their style through Parent, and hand out
 * MutableParameter wrappers whose setters write straight to native code. Creating or copying a
 * wrapper copies only the handle, never the native object.
 */
namespace Ralleria.VOCALOID.VSStyle;

using System;
using System.Runtime.InteropServices;

/// <summary>
/// Audio-effect view of an effect handle. It adds only neighbour navigation to MutableEffect, using
/// the audio-specific native entry points.
/// </summary>
public class MutableAudioEffect : MutableEffect
{
    /// <summary>
    /// Used when the handle comes from native code. The base constructor rejects IntPtr.Zero with
    /// ArgumentException, so callers that may receive zero must check first, as Next and Prev do.
    /// </summary>
    internal MutableAudioEffect(IntPtr pMutableEffect) : base(pMutableEffect) { }
    /// <summary>
    /// Makes a second wrapper around the same native effect. Only the handle is copied, so edits
    /// through either wrapper reach the same object.
    /// </summary>
    public MutableAudioEffect(MutableAudioEffect mutableEffect)
           : base(mutableEffect) { }
    /// <summary>
    /// Returns the following audio effect in the chain, or null at the end. Each read builds a
    /// fresh wrapper, so two reads give distinct C# objects with equal handles, and reference
    /// comparison between them is false.
    /// </summary>
    public MutableAudioEffect? Next
    {
        get
        {
            IntPtr pMutableEffect = MutableAudioEffect_next(CppObjPtr);
            // Native code returns zero when there is no neighbour. Checking here turns that into
            // null instead of letting the constructor throw.
            if (pMutableEffect != IntPtr.Zero)
            {
                return new MutableAudioEffect(pMutableEffect);
            }

            return null;
        }
    }
    /// <summary>
    /// Same as Next but toward the start of the chain; null for the first effect.
    /// </summary>
    public MutableAudioEffect? Prev
    {
        get
        {
            IntPtr pMutableEffect = MutableAudioEffect_prev(CppObjPtr);
            if (pMutableEffect != IntPtr.Zero)
            {
                return new MutableAudioEffect(pMutableEffect);
            }

            return null;
        }
    }
    /// <summary>
    /// Every import here binds to the vsstyle library with the C calling convention, and
    /// DllImportSearchPath.UserDirectories limits the lookup to directories the process has added.
    /// The library must therefore be reachable from such a directory before the first call.
    /// </summary>
    [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern IntPtr MutableAudioEffect_next(IntPtr mutableAudioEffectHandle);
    [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern IntPtr MutableAudioEffect_prev(IntPtr mutableAudioEffectHandle);
}

/// <summary>
/// Base wrapper for both effect kinds. It holds the handle and the operations that audio and MIDI
/// effects share.
/// </summary>
public class MutableEffect
{
    /// <summary>
    /// Handle passed as the first argument of every native call. It stays zero only until a
    /// constructor runs, and both constructors either assign it or throw.
    /// </summary>
    protected IntPtr CppObjPtr { get; set; } = IntPtr.Zero;
    internal MutableEffect(IntPtr pMutableEffect)
    {
        // Keeps the rule that a constructed effect wrapper never carries a zero handle.
        if (pMutableEffect == IntPtr.Zero)
            throw new ArgumentException("アンマネージオブジェクトではない");
        CppObjPtr = pMutableEffect;
    }
    /// <summary>
    /// Copy path for the derived copy constructors. It shares the handle rather than duplicating
    /// the native object, and a null source throws ArgumentNullException.
    /// </summary>
    protected MutableEffect(MutableEffect mutableEffect)
    {
        if (mutableEffect == null)
            throw new ArgumentNullException(nameof(mutableEffect), "オブジェクトがnull");
        CppObjPtr = mutableEffect.CppObjPtr;
    }
    /// <summary>
    /// Explicit cast for passing a wrapper to native code. A null wrapper becomes IntPtr.Zero
    /// instead of throwing, so (IntPtr)(MutableEffect?)null yields zero.
    /// </summary>
    public static explicit operator IntPtr(MutableEffect? obj)
    {
        return (obj != null) ? obj.CppObjPtr : IntPtr.Zero;
    }

    /// <summary>
    /// Navigates to the owning style, or returns null when native code returns zero.
    /// </summary>
    public MutableStyle? Parent
    {
        get
        {
            IntPtr pMutableStyle = MutableEffect_parent(CppObjPtr);
            if (pMutableStyle != IntPtr.Zero)
            {
                return new MutableStyle(pMutableStyle);
            }

            return null;
        }
    }
    /// <summary>
    /// The index is converted to UIntPtr to match the native size_t parameter. The returned handle
    /// is wrapped without a zero check here, so the MutableParameter constructor chain decides what
    /// a bad index does.
    /// </summary>
    public MutableParameter Parameter(ulong index)
    {
        IntPtr pMutableParameter = MutableEffect_parameter(CppObjPtr, (UIntPtr)index);
        return new MutableParameter(pMutableParameter);
    }
    /// <summary>
    /// Asks native code to move this effect to position index and returns its success flag
    /// unchanged.
    /// </summary>
    public bool Move(ulong index)
    {
        return MutableEffect_move(CppObjPtr, (UIntPtr)index);
    }
    /// <summary>
    /// The name is sent as a null-terminated UTF-16 string. The new parameter's handle is wrapped
    /// without a zero check in this method.
    /// </summary>
    public MutableParameter AddParameter(String name)
    {
        IntPtr pMutableParameter = MutableEffect_addParameter(CppObjPtr, name);
        return new MutableParameter(pMutableParameter);
    }
    [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern void MutableEffect_destroy(IntPtr mutableEffectHandle);
    [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern IntPtr MutableEffect_parent(IntPtr mutableEffectHandle);
    [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern IntPtr MutableEffect_parameter(IntPtr mutableEffectHandle, UIntPtr size_t_index);
    /// <summary>
    /// U1 reads the native return as a single byte, matching a one-byte C++ bool rather than the
    /// default four-byte BOOL.
    /// </summary>
    [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool MutableEffect_move(IntPtr mutableEffectHandle, UIntPtr size_t_index);
    [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern IntPtr MutableEffect_addParameter(IntPtr mutableEffectHandle, [In][MarshalAs(UnmanagedType.LPWStr)] string name);
}

/// <summary>
/// MIDI counterpart of MutableAudioEffect. It has the same navigation logic but uses the MIDI entry
/// points, so changes to one class usually belong in the other as well.
/// </summary>
public class MutableMidiEffect : MutableEffect
{
    internal MutableMidiEffect(IntPtr pMutableMidiEffect) : base(pMutableMidiEffect) { }
    public MutableMidiEffect(MutableMidiEffect mutableMidiEffect)
           : base(mutableMidiEffect) { }
    /// <summary>
    /// Returns the next MIDI effect, or null at the end of the chain. Each read builds a fresh
    /// wrapper.
    /// </summary>
    public MutableMidiEffect? Next
    {
        get
        {
            IntPtr pMutableMidiEffect = MutableMidiEffect_next(CppObjPtr);
            if (pMutableMidiEffect != IntPtr.Zero)
            {
                return new MutableMidiEffect(pMutableMidiEffect);
            }

            return null;
        }
    }
    /// <summary>
    /// Returns the previous MIDI effect, or null at the start of the chain.
    /// </summary>
    public MutableMidiEffect? Prev
    {
        get
        {
            IntPtr pMutableMidiEffect = MutableMidiEffect_prev(CppObjPtr);
            if (pMutableMidiEffect != IntPtr.Zero)
            {
                return new MutableMidiEffect(pMutableMidiEffect);
            }

            return null;
        }
    }
    [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern IntPtr MutableMidiEffect_next(IntPtr mutableMidiEffectHandle);
    [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern IntPtr MutableMidiEffect_prev(IntPtr mutableMidiEffectHandle);
}

/// <summary>
/// Writable view of a parameter: getters come from Parameter, setters go straight to native code.
/// The members use new, not override, so code holding a MutableParameter through a Parameter
/// reference sees only the base members.
/// </summary>
public class MutableParameter : Parameter
{
    internal MutableParameter(IntPtr pMutableParameter) : base(pMutableParameter) { }
    public MutableParameter(Parameter mutableParameter)
           : base(mutableParameter) { }
    /// <summary>
    /// The getter defers to Parameter. The setter applies the null-forgiving operator, so a null
    /// value is marshalled as a null string pointer.
    /// </summary>
    public new string? Name
    {
        get
        {
            return base.Name;
        }
        set
        {
            MutableParameter_setName(CppObjPtr, value!);
        }
    }
    /// <summary>
    /// Writes go to native code at once with no C# cache, so the next get returns whatever
    /// base.ValueInt reads back.
    /// </summary>
    public new int ValueInt
    {
        get => base.ValueInt;
        set => MutableParameter_setValueInt(CppObjPtr, value);
    }
    public new float ValueFloat
    {
        get => base.ValueFloat;
        set => MutableParameter_setValueFloat(CppObjPtr, value);
    }
    /// <summary>
    /// Null handling matches Name: a null value is passed on as a null pointer.
    /// </summary>
    public new string? ValueString
    {
        get => base.ValueString;
        set => MutableParameter_setValueString(CppObjPtr, value!);
    }
    [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern void MutableParameter_destroy(IntPtr mutableParameterHandle);
    [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern IntPtr MutableParameter_parent(IntPtr mutableParameterHandle);
    [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern IntPtr MutableParameter_next(IntPtr mutableParameterHandle);
    [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern IntPtr MutableParameter_prev(IntPtr mutableParameterHandle);
    /// <summary>
    /// Reports success as a one-byte bool.
    /// </summary>
    [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool MutableParameter_setName(IntPtr mutableParameterHandle, [In][MarshalAs(UnmanagedType.LPWStr)] string name);
    [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern void MutableParameter_setValueInt(IntPtr mutableParameterHandle, int value);
    [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern void MutableParameter_setValueFloat(IntPtr mutableParameterHandle, float value);
    [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern void MutableParameter_setValueString(IntPtr mutableParameterHandle, [In][MarshalAs(UnmanagedType.LPWStr)] string value);
}

/// <summary>
/// Writable style that owns list and effect edits. Save or Overwrite then turns the edits into a
/// UserStyle.
/// </summary>
public class MutableStyle : Style
{
    /// <summary>
    /// The getter never returns null, because a null base name becomes string.Empty.
    /// </summary>
    public new string Name
    {
        get
        {
            return base.Name ?? string.Empty;
        }
        set
        {
            MutableStyle_setName(CppObjPtr, value);
        }
    }
    internal MutableStyle(IntPtr pMutableStyle) : base(pMutableStyle) { }
    public MutableStyle(MutableStyle mutableStyle)
           : base(mutableStyle) { }
    /// <summary>
    /// Releases the native style. CppObjPtr keeps its value afterwards, so later calls on this
    /// wrapper still pass the same handle to native code.
    /// </summary>
    public void Destroy()
    {
        MutableStyle_destroy(CppObjPtr);
    }
    /// <summary>
    /// Returns a read-only wrapper for the audio effect at index. InsertAudioEffect, by contrast,
    /// returns a mutable one.
    /// </summary>
    public AudioEffect AudioEffect(ulong index)
    {
        IntPtr pAudioEffect = MutableStyle_audioEffect(CppObjPtr, (UIntPtr)index);
        return new AudioEffect(pAudioEffect);
    }
    public MidiEffect MidiEffect(ulong index)
    {
        IntPtr pMidiEffect = MutableStyle_midiEffect(CppObjPtr, (UIntPtr)index);
        return new MidiEffect(pMidiEffect);
    }
    /// <summary>
    /// Each Add/Delete pair forwards one value and returns the native success flag. No copy of the
    /// lists is kept in C#, so native code decides how duplicates and missing entries are handled.
    /// </summary>
    public bool AddLanguage(int langID)
    {
        return MutableStyle_addLanguage(CppObjPtr, langID);
    }
    public bool DeleteLanguage(int langID)
    {
        return MutableStyle_deleteLanguage(CppObjPtr, langID);
    }
    /// <summary>
    /// Names are marshalled as UTF-16, and the same applies to every string-taking Add/Delete
    /// method below.
    /// </summary>
    public bool AddSingerGroup(String singerGroupName)
    {
        return MutableStyle_addSingerGroup(CppObjPtr, singerGroupName);
    }
    public bool DeleteSingerGroup(String singerGroupName)
    {
        return MutableStyle_deleteSingerGroup(CppObjPtr, singerGroupName);
    }
    public bool AddSingerID(String singerID)
    {
        return MutableStyle_addSingerID(CppObjPtr, singerID);
    }
    public bool DeleteSingerID(String singerID)
    {
        return MutableStyle_deleteSingerID(CppObjPtr, singerID);
    }
    public bool AddGenre(String genreName)
    {
        return MutableStyle_addGenre(CppObjPtr, genreName);
    }
    public bool DeleteGenre(String genreName)
    {
        return MutableStyle_deleteGenre(CppObjPtr, genreName);
    }
    public bool AddSubGenre(String subGenreName)
    {
        return MutableStyle_addSubGenre(CppObjPtr, subGenreName);
    }
    public bool DeleteSubGenre(String subGenreName)
    {
        return MutableStyle_deleteSubGenre(CppObjPtr, subGenreName);
    }
    public bool AddColor(String colorName)
    {
        return MutableStyle_addColor(CppObjPtr, colorName);
    }
    public bool DeleteColor(String colorName)
    {
        return MutableStyle_deleteColor(CppObjPtr, colorName);
    }
    /// <summary>
    /// Inserts the effect at index and wraps the new handle. If native code returns zero, the
    /// MutableEffect constructor throws ArgumentException, so a failed insert shows up as an
    /// exception rather than null.
    /// </summary>
    public MutableAudioEffect InsertAudioEffect(ulong index, String effectID)
    {
        IntPtr pMutableAudioEffect = MutableStyle_insertAudioEffect(CppObjPtr, (UIntPtr)index, effectID);
        return new MutableAudioEffect(pMutableAudioEffect);
    }
    public MutableMidiEffect InsertMidiEffect(ulong index, String effectID)
    {
        IntPtr pMutableMidiEffect = MutableStyle_insertMidiEffect(CppObjPtr, (UIntPtr)index, effectID);
        return new MutableMidiEffect(pMutableMidiEffect);
    }
    /// <summary>
    /// Native code reports failure through error; any value other than VSStyleError.None gives null
    /// and drops the returned pointer. Because error is passed by ref, its current value goes in,
    /// so callers should initialise it.
    /// </summary>
    public UserStyle? Save(bool prettify, ref VSStyleError error)
    {
        IntPtr pUserStyle = MutableStyle_save(CppObjPtr, prettify, ref error);
        // The check is on error, not on the pointer, so a zero pointer with error None still
        // reaches the UserStyle constructor.
        if (error != VSStyleError.None)
        {
            return null;
        }
        return new UserStyle(pUserStyle);
    }
    /// <summary>
    /// Works like Save but targets the existing style named by styleID; error handling is the same.
    /// </summary>
    public UserStyle? Overwrite(String styleID, bool prettify, ref VSStyleError error)
    {
        IntPtr pUserStyle = MutableStyle_overwrite(CppObjPtr, styleID, prettify, ref error);
        if (error != VSStyleError.None)
        {
            return null;
        }
        return new UserStyle(pUserStyle);
    }
    [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern void MutableStyle_destroy(IntPtr mutableStyleHandle);
    /// <summary>
    /// The native index is size_t, hence UIntPtr.
    /// </summary>
    [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern IntPtr MutableStyle_audioEffect(IntPtr mutableStyleHandle, UIntPtr size_t_index);
    [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern IntPtr MutableStyle_midiEffect(IntPtr mutableStyleHandle, UIntPtr size_t_index);
    [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool MutableStyle_setName(IntPtr mutableStyleHandle, [In][MarshalAs(UnmanagedType.LPWStr)] string name);
    [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool MutableStyle_addLanguage(IntPtr mutableStyleHandle, int langID);
    [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool MutableStyle_deleteLanguage(IntPtr mutableStyleHandle, int langID);
    [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool MutableStyle_addSingerGroup(IntPtr mutableStyleHandle, [In][MarshalAs(UnmanagedType.LPWStr)] string singerGroupName);
    [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool MutableStyle_deleteSingerGroup(IntPtr mutableStyleHandle, [In][MarshalAs(UnmanagedType.LPWStr)] string singerGroupName);
    [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool MutableStyle_addSingerID(IntPtr mutableStyleHandle, [In][MarshalAs(UnmanagedType.LPWStr)] string singerID);
    [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool MutableStyle_deleteSingerID(IntPtr mutableStyleHandle, [In][MarshalAs(UnmanagedType.LPWStr)] string singerID);
    [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool MutableStyle_addGenre(IntPtr mutableStyleHandle, [In][MarshalAs(UnmanagedType.LPWStr)] string genreName);
    [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool MutableStyle_deleteGenre(IntPtr mutableStyleHandle, [In][MarshalAs(UnmanagedType.LPWStr)] string genreName);
    [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool MutableStyle_addSubGenre(IntPtr mutableStyleHandle, [In][MarshalAs(UnmanagedType.LPWStr)] string subGenreName);
    [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool MutableStyle_deleteSubGenre(IntPtr mutableStyleHandle, [In][MarshalAs(UnmanagedType.LPWStr)] string subGenreName);
    [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool MutableStyle_addColor(IntPtr mutableStyleHandle, [In][MarshalAs(UnmanagedType.LPWStr)] string colorName);
    [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool MutableStyle_deleteColor(IntPtr mutableStyleHandle, [In][MarshalAs(UnmanagedType.LPWStr)] string colorName);
    /// <summary>
    /// Returns the handle of the inserted effect, which InsertAudioEffect wraps.
    /// </summary>
    [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern IntPtr MutableStyle_insertAudioEffect(IntPtr mutableStyleHandle, UIntPtr size_t_index, [In][MarshalAs(UnmanagedType.LPWStr)] string effectID);
    [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern IntPtr MutableStyle_insertMidiEffect(IntPtr mutableStyleHandle, UIntPtr size_t_index, [In][MarshalAs(UnmanagedType.LPWStr)] string effectID);
    /// <summary>
    /// prettify has no MarshalAs, so it uses the default four-byte bool marshalling. error is
    /// passed by reference so native code can write its result code into the caller's variable.
    /// </summary>
    [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern IntPtr MutableStyle_save(IntPtr mutableStyleHandle, bool prettify, ref VSStyleError error);
    [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern IntPtr MutableStyle_overwrite(IntPtr mutableStyleHandle, [In][MarshalAs(UnmanagedType.LPWStr)] string styleID, bool prettify, ref VSStyleError error);
}
