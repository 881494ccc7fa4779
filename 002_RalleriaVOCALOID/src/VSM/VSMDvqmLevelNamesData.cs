/*
 * Owns one native level-names object, created in the constructor and destroyed by Dispose or the
 * finalizer, whichever runs first. The explicit IntPtr conversion exposes the raw handle for
 * passing to other native calls.
 */
using System.Runtime.InteropServices;
namespace Ralleria.VOCALOID.VSM;

public class VSMDvqmLevelNamesData : IDisposable
{
    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern IntPtr VIS_VSM_VSMDvqmLevelNamesDataWrap_create();

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern void VIS_VSM_VSMDvqmLevelNamesDataWrap_destroy(IntPtr cppobjptr);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool VIS_VSM_VSMDvqmLevelNamesDataWrap_addLevelName(IntPtr cppobjptr, [In][MarshalAs(UnmanagedType.LPWStr)] string levelName);

    /// <summary>
    /// Yields IntPtr.Zero for a null instance, and also after disposal because the handle is reset.
    /// </summary>
    public static explicit operator IntPtr(VSMDvqmLevelNamesData? obj)
    {
        return obj?.cppObjPtr ?? IntPtr.Zero;
    }

    private IntPtr cppObjPtr = IntPtr.Zero;

    public VSMDvqmLevelNamesData()
    {
        cppObjPtr = VIS_VSM_VSMDvqmLevelNamesDataWrap_create();
    }

    /// <summary>
    /// Zeroing the handle makes later Dispose calls and the finalizer skip destroy; finalization is
    /// suppressed only when a destroy actually ran.
    /// </summary>
    public void Dispose()
    {
        if (cppObjPtr is not 0)
        {
            VIS_VSM_VSMDvqmLevelNamesDataWrap_destroy(cppObjPtr);
            cppObjPtr = IntPtr.Zero;
            GC.SuppressFinalize(this);
        }
    }

    ~VSMDvqmLevelNamesData()
    {
        if (cppObjPtr is not 0)
        {
            VIS_VSM_VSMDvqmLevelNamesDataWrap_destroy(cppObjPtr);
            cppObjPtr = IntPtr.Zero;
        }
    }

    /// <summary>
    /// The name goes across as a UTF-16 string, and the native one-byte result is read as bool;
    /// after disposal the zero handle is passed.
    /// </summary>
    public bool AddLevelName(string levelName)
    {
        return VIS_VSM_VSMDvqmLevelNamesDataWrap_addLevelName(cppObjPtr, levelName);
    }
}
