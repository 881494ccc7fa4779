using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM;

/// <summary>
/// Read-only view of a clip's tags (singer groups, vendors, languages, types, genres). The
/// enumerators re-read the count on every step, like the other list wrappers.
/// </summary>
public class Filter
{
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern nuint VIS_VMM_Filter_numSingerGroups(nint filter);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern nint VIS_VMM_Filter_singerGroup(nint filter, nuint index);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern nuint VIS_VMM_Filter_numVendors(nint filter);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern nint VIS_VMM_Filter_vendor(nint filter, nuint index);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern nuint VIS_VMM_Filter_numLanguages(nint filter);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern int VIS_VMM_Filter_language(nint filter, nuint index);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern nuint VIS_VMM_Filter_numTypes(nint filter);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern nint VIS_VMM_Filter_type(nint filter, nuint index);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern nuint VIS_VMM_Filter_numGenres(nint filter);
    [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    static extern nint VIS_VMM_Filter_genre(nint filter, nuint index);

    /// <summary>
    /// Zero only before construction finishes. This class never releases the pointer.
    /// </summary>
    protected nint CppObjPtr { get; set; } = IntPtr.Zero;

    internal Filter(nint pFilter)
    {
        if (pFilter == IntPtr.Zero)
        {
            throw new ArgumentException(@"アンマネージオブジェクトではない");
        }

        this.CppObjPtr = pFilter;
    }

    /// <summary>
    /// The native count is a nuint, which widens to ulong without loss.
    /// </summary>
    public ulong NumTypes => VIS_VMM_Filter_numTypes(CppObjPtr);

    /// <summary>
    /// Null pointers (an index out of range) become an empty string.
    /// </summary>
    public string Type(ulong index)
        => Marshal.PtrToStringUni(VIS_VMM_Filter_type(CppObjPtr, (nuint)index)) ?? string.Empty;

    public ulong NumGenres => VIS_VMM_Filter_numGenres(CppObjPtr);

    public string Genre(ulong index)
        => Marshal.PtrToStringUni(VIS_VMM_Filter_genre(CppObjPtr, (nuint)index)) ?? string.Empty;

    public IEnumerable<string> SingerGroupEnumerator()
    {
        // The enumerators are lazy, so nothing is read from the native object until iteration
        // starts. A null entry becomes an empty string.
        for (nuint i = 0; i < VIS_VMM_Filter_numSingerGroups(CppObjPtr); ++i)
        {
            yield return Marshal.PtrToStringUni(VIS_VMM_Filter_singerGroup(CppObjPtr, i)) ?? string.Empty;
        }
    }

    public IEnumerable<string> VendorEnumerator()
    {
        for (nuint i = 0; i < VIS_VMM_Filter_numVendors(CppObjPtr); ++i)
        {
            yield return Marshal.PtrToStringUni(VIS_VMM_Filter_vendor(CppObjPtr, i)) ?? string.Empty;
        }
    }

    public IEnumerable<int> LanguageEnumerator()
    {
        for (nuint i = 0; i < VIS_VMM_Filter_numLanguages(CppObjPtr); ++i)
        {
            // Languages come back as plain int codes with no null case, unlike the string lists.
            yield return VIS_VMM_Filter_language(CppObjPtr, i);
        }
    }

    public IEnumerable<string> TypeEnumerator()
    {
        // This goes through NumTypes and Type, so it gets the same empty-string handling as
        // indexed access.
        for (ulong i = 0; i < NumTypes; ++i)
        {
            yield return Type(i);
        }
    }

    public IEnumerable<string> GenreEnumerator()
    {
        for (ulong i = 0; i < NumGenres; ++i)
        {
            yield return Genre(i);
        }
    }
}
