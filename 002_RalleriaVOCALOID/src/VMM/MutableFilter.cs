/*
 * Wraps a native filter whose criteria are edited through add and remove calls in pairs: singer
 * groups, vendors, languages, singer IDs, types and genres. Each method passes the pointer and one
 * value to the vmm library and returns its one-byte success flag unchanged. Strings are sent as
 * null-terminated UTF-16 and languages as a plain int. There is no public constructor, so
 * instances are made inside the assembly or by subclasses.
 */
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM;

public class MutableFilter
{
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    static extern bool VIS_VMM_MutableFilter_addSingerGroup(nint mutableFilter, [In, MarshalAs(UnmanagedType.LPWStr)] string singerGroup);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    static extern bool VIS_VMM_MutableFilter_removeSingerGroup(nint mutableFilter, [In, MarshalAs(UnmanagedType.LPWStr)] string singerGroup);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    static extern bool VIS_VMM_MutableFilter_addVendor(nint mutableFilter, [In, MarshalAs(UnmanagedType.LPWStr)] string vendor);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    static extern bool VIS_VMM_MutableFilter_removeVendor(nint mutableFilter, [In, MarshalAs(UnmanagedType.LPWStr)] string vendor);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    static extern bool VIS_VMM_MutableFilter_addLanguage(nint mutableFilter, int langID);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    static extern bool VIS_VMM_MutableFilter_removeLanguage(nint mutableFilter, int langID);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    static extern bool VIS_VMM_MutableFilter_addSingerID(nint mutableFilter, [In, MarshalAs(UnmanagedType.LPWStr)] string singerID);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    static extern bool VIS_VMM_MutableFilter_removeSingerID(nint mutableFilter, [In, MarshalAs(UnmanagedType.LPWStr)] string singerID);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    static extern bool VIS_VMM_MutableFilter_addType(nint mutableFilter, [In, MarshalAs(UnmanagedType.LPWStr)] string type);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    static extern bool VIS_VMM_MutableFilter_removeType(nint mutableFilter, [In, MarshalAs(UnmanagedType.LPWStr)] string type);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    static extern bool VIS_VMM_MutableFilter_addGenre(nint mutableFilter, [In, MarshalAs(UnmanagedType.LPWStr)] string genre);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    static extern bool VIS_VMM_MutableFilter_removeGenre(nint mutableFilter, [In, MarshalAs(UnmanagedType.LPWStr)] string genre);

    /// <summary>
    /// Null maps to IntPtr.Zero, so a missing filter can be handed to a native call as a zero
    /// pointer.
    /// </summary>
    public static explicit operator nint(MutableFilter? obj) =>
        obj == null ? IntPtr.Zero : obj.CppObjPtr;

    protected nint CppObjPtr { get; set; } = IntPtr.Zero;

    internal MutableFilter(nint pMutableFilter)
    {
        // A zero pointer is refused with ArgumentException, so every instance built from a pointer
        // holds a non-zero one.
        if (pMutableFilter == IntPtr.Zero)
        {
            throw new ArgumentException(@"アンマネージオブジェクトではない");
        }

        this.CppObjPtr = pMutableFilter;
    }

    /// <summary>
    /// This copy constructor is protected, unlike the public copy constructors of the effect
    /// wrappers, so only subclasses can copy a filter. The copy points to the same native filter.
    /// </summary>
    protected MutableFilter(MutableFilter mutableFilter)
    {
        if (mutableFilter == null)
        {
            throw new ArgumentNullException(nameof(mutableFilter), @"オブジェクトがnull");
        }

        this.CppObjPtr = mutableFilter.CppObjPtr;
    }

    /// <summary>
    /// A false result is passed on with no further detail, and no exception is raised.
    /// </summary>
    public bool AddSingerGroup(string singerGroup)
        => VIS_VMM_MutableFilter_addSingerGroup(CppObjPtr, singerGroup);

    /// <summary>
    /// Removal takes the same string form as AddSingerGroup and returns the native flag.
    /// </summary>
    public bool RemoveSingerGroup(string singerGroup)
        => VIS_VMM_MutableFilter_removeSingerGroup(CppObjPtr, singerGroup);
    
    /// <summary>
    /// A vendor change affects only the native filter; this wrapper keeps no copy of the criteria.
    /// </summary>
    public bool AddVendor(string vendor)
        => VIS_VMM_MutableFilter_addVendor(CppObjPtr, vendor);
    
    public bool RemoveVendor(string vendor)
        => VIS_VMM_MutableFilter_removeVendor(CppObjPtr, vendor);
    
    /// <summary>
    /// Languages are identified by an int ID, the only criterion here that is passed by value
    /// without string marshalling.
    /// </summary>
    public bool AddLanguage(int langID)
        => VIS_VMM_MutableFilter_addLanguage(CppObjPtr, langID);
    
    public bool RemoveLanguage(int langID)
        => VIS_VMM_MutableFilter_removeLanguage(CppObjPtr, langID);
    
    /// <summary>
    /// Like the other string criteria, singer IDs are marshalled as UTF-16, and the wrapper does no
    /// trimming or validation.
    /// </summary>
    public bool AddSingerID(string singerID)
        => VIS_VMM_MutableFilter_addSingerID(CppObjPtr, singerID);
    
    public bool RemoveSingerID(string singerID)
        => VIS_VMM_MutableFilter_removeSingerID(CppObjPtr, singerID);
    
    /// <summary>
    /// Type and genre follow the same add and remove pattern. Each call stands alone and changes
    /// only the native filter's state.
    /// </summary>
    public bool AddType(string type)
        => VIS_VMM_MutableFilter_addType(CppObjPtr, type);
    
    public bool RemoveType(string type)
        => VIS_VMM_MutableFilter_removeType(CppObjPtr, type);
    
    public bool AddGenre(string genre)
        => VIS_VMM_MutableFilter_addGenre(CppObjPtr, genre);
    
    public bool RemoveGenre(string genre)
        => VIS_VMM_MutableFilter_removeGenre(CppObjPtr, genre);
}
