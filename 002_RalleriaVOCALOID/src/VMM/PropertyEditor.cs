/*
 * Wraps a native property editor, such as the one UserClip.CreatePropertyEditor returns. Callers
 * can set the clip name, filter types and genres, part key and tempo, then save. Every setter
 * returns the library's success flag, and equality is decided by the wrapped pointer rather than
 * by object identity.
 */
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM;

public class PropertyEditor
{
    /// <summary>
    /// Readonly, and non-zero for instances made by the internal constructor. Only the private
    /// constructor leaves it as IntPtr.Zero.
    /// </summary>
    private readonly IntPtr unmanagedPtr;

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    static extern bool VIS_VMM_PropertyEditor_setClipName(nint unmanagedPtr, [In, MarshalAs(UnmanagedType.LPWStr)] string name);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    static extern bool VIS_VMM_PropertyEditor_addFilterType(nint unmanagedPtr, [In, MarshalAs(UnmanagedType.LPWStr)] string type);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    static extern bool VIS_VMM_PropertyEditor_addFilterGenre(nint unmanagedPtr, [In, MarshalAs(UnmanagedType.LPWStr)] string genre);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    static extern bool VIS_VMM_PropertyEditor_setPartKey(nint unmanagedPtr, Key key);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    static extern bool VIS_VMM_PropertyEditor_setPartTempo(nint unmanagedPtr, int tempo);

    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    static extern bool VIS_VMM_PropertyEditor_save(nint unmanagedPtr, [MarshalAs(UnmanagedType.U1)] bool prettify);

    public bool SetClipName(string name)
    {
        return VIS_VMM_PropertyEditor_setClipName(unmanagedPtr, name);
    }

    public bool AddFilterType(string type)
    {
        return VIS_VMM_PropertyEditor_addFilterType(unmanagedPtr, type);
    }

    public bool AddFilterGenre(string genre)
    {
        return VIS_VMM_PropertyEditor_addFilterGenre(unmanagedPtr, genre);
    }

    public bool SetPartKey(VMM.Key key)
    {
        return VIS_VMM_PropertyEditor_setPartKey(unmanagedPtr, key);
    }

    public bool SetPartTempo(int tempo)
    {
        return VIS_VMM_PropertyEditor_setPartTempo(unmanagedPtr, tempo);
    }

    /// <summary>
    /// prettify is marshalled as a one-byte bool and the result is the native flag. Nothing here
    /// destroys the editor afterwards.
    /// </summary>
    public bool Save(bool prettify)
    {
        return VIS_VMM_PropertyEditor_save(unmanagedPtr, prettify);
    }

    public static bool operator ==(PropertyEditor l, PropertyEditor r)
    {
        // This is a lifted comparison on nullable pointers. Two null editors are equal, a null and
        // a non-null editor are not, and two wrappers around one pointer are equal.
        return l?.unmanagedPtr == r?.unmanagedPtr;
    }

    public static bool operator !=(PropertyEditor l, PropertyEditor r)
    {
        return !(l?.unmanagedPtr == r?.unmanagedPtr);
    }

    public override bool Equals(object? obj)
    {
        // An editor holding IntPtr.Zero returns false here. Otherwise obj must be a PropertyEditor
        // with the same pointer.
        if (this.unmanagedPtr == IntPtr.Zero)
        {
            return false;
        }
        return (obj as PropertyEditor)?.unmanagedPtr == this.unmanagedPtr;
    }

    public override int GetHashCode()
    {
        // Hashes the pointer alone, matching Equals, so wrappers for one native editor hash the
        // same.
        return unmanagedPtr.GetHashCode();
    }

    internal PropertyEditor(IntPtr propertyEditorPtr)
    {
        // Zero is rejected, so callers such as CreatePropertyEditor check for zero first and
        // return null instead.
        if (propertyEditorPtr == IntPtr.Zero)
        {
            throw new ArgumentException("unmanagedPtr(VMM PropertyEditor) is null");
        }

        unmanagedPtr = propertyEditorPtr;
    }

    private PropertyEditor()
    {
    }
}
