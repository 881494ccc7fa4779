/*
 * Holds a reference-counted native score list handle. The constructor adds a reference, and
 * Dispose or the finalizer releases it once. Each call to NumScores or ScoreAtIndex queries the
 * native list, and a score is copied out into a managed VSMScore.
 */
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM;

public class VSMScoreList : IDisposable, IVSMScoreEnumerator
{
    private bool disposed;
    private IntPtr scoreListHandle = IntPtr.Zero;

    public int RawState { get; set; }

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern long VIS_VSM_ScoreList_numScores(IntPtr scoreListHandle);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern IntPtr VIS_VSM_ScoreList_scoreAtIndex(IntPtr scoreListHandle, long index);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern int VIS_VSM_ScoreList_addRef(IntPtr scoreListHandle);

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern int VIS_VSM_ScoreList_release(IntPtr scoreListHandle);

    /// <summary>
    /// The passed handle is not checked, so a zero handle is stored and addRef is still called on
    /// it.
    /// </summary>
    public VSMScoreList(IntPtr scoreListHandle)
    {
        this.scoreListHandle = scoreListHandle;
        VIS_VSM_ScoreList_addRef(scoreListHandle);
    }

    /// <summary>
    /// For a handle that already carries a reference the caller is giving up, the constructor's
    /// addRef plus this release leave the native count unchanged: 1 becomes 2, then 1 again, now
    /// held by the wrapper.
    /// </summary>
    public static VSMScoreList CreateWithRetainedHandle(IntPtr scoreListHandle)
    {
        var scoreList = new VSMScoreList(scoreListHandle);
        VIS_VSM_ScoreList_release(scoreListHandle);
        return scoreList;
    }

    ~VSMScoreList()
    {
        Dispose(false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// After release the handle is zero, so NumScores and ScoreAtIndex then pass a zero handle to
    /// native code.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposed)
        {
            VIS_VSM_ScoreList_release(scoreListHandle);
            scoreListHandle = IntPtr.Zero;
            disposed = true;
        }
    }

    public long NumScores => VIS_VSM_ScoreList_numScores(scoreListHandle);

    public bool IsEmpty => NumScores == 0;

    /// <summary>
    /// A null native pointer or a marshalling ArgumentException or MissingMethodException all fall
    /// back to VSMScore.Zero instead of throwing.
    /// </summary>
    public VSMScore ScoreAtIndex(long index)
    {
        var score = VIS_VSM_ScoreList_scoreAtIndex(scoreListHandle, index);
        if (score == IntPtr.Zero)
        {
            return VSMScore.Zero;
        }

        try
        {
            // PtrToStructure copies the native bytes into a new boxed VSMScore, so later native
            // changes do not affect the returned value.
            var res = Marshal.PtrToStructure(score, typeof(VSMScore));
            return res is null ? VSMScore.Zero : (VSMScore)res;
        }
        catch (ArgumentException)
        {
            return VSMScore.Zero;
        }
        catch (MissingMethodException)
        {
            return VSMScore.Zero;
        }
    }

    /// <summary>
    /// The index is ignored; the settable RawState is returned for every position.
    /// </summary>
    public int State(long index)
    {
        return RawState;
    }
}
