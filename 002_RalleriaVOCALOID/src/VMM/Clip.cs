/*
 * Defines two clip wrappers over native pointers. SystemClip adds nothing to Clip. UserClip can
 * remove itself, and can create and destroy a property editor through the vmm library.
 */
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM;

public class SystemClip : Clip
{
    internal SystemClip(nint pSystemClip) : base(pSystemClip)
    {
    }

    public SystemClip(SystemClip systemClip) : base(systemClip)
    {
    }
}

public class UserClip : Clip
{
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    static extern bool VIS_VMM_UserClip_remove(nint userClip);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern nint VIS_VMM_UserClip_createPropertyEditor(nint userClip);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern void VIS_VMM_UserClip_destroyPropertyEditor(nint userClip);

    internal UserClip(nint pUserClip) : base(pUserClip)
    {
    }

    public UserClip(UserClip userClip) : base(userClip)
    {
    }

    public bool Remove()
        => VIS_VMM_UserClip_remove(CppObjPtr);

    public PropertyEditor? CreatePropertyEditor()
    {
        var ptr = VIS_VMM_UserClip_createPropertyEditor(CppObjPtr);
        // Zero from the library becomes null, because PropertyEditor's constructor throws
        // ArgumentException on a zero pointer.
        if (ptr != IntPtr.Zero)
        {
            return new PropertyEditor(ptr);
        }
        return null;
    }

    /// <summary>
    /// Takes only the clip pointer, so it acts on whatever editor the native clip holds. Any
    /// PropertyEditor wrapper still keeps its pointer afterwards.
    /// </summary>
    public void DestroyPropertyEditor()
        => VIS_VMM_UserClip_destroyPropertyEditor(CppObjPtr);
}
