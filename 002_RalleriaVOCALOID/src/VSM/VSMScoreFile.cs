/*
 * Loads a score list from a file path through the native loader and exposes it as a score
 * enumerator. A successful load wraps the handle in VSMScoreList, which adds its own reference,
 * after which this class releases the handle once. If loading returns a zero handle, the list
 * stays null: NumScores is 0, IsEmpty is true, and ScoreAtIndex returns VSMScore.Zero.
 */
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM;

public class VSMScoreFile : IDisposable, IVSMScoreEnumerator
{
    private bool disposed;
    private VSMScoreList? scoreList;

    public int RawState { get; set; }
    public bool IsEmpty => NumScores == 0;
    public string Path { get; private set; } = "";

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern int VIS_VSM_ScoreList_release(IntPtr scoreListHandle);

    public VSMScoreFile()
    {
    }

    ~VSMScoreFile()
    {
        Dispose(false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!disposed)
        {
            scoreList?.Dispose();
            scoreList = null;

            disposed = true;
        }
    }

    public VSMScoreFile(string scoreFilePath)
    {
        // Path is kept even when the load fails.
        Path = scoreFilePath;

        var scoreListHandle = VIS_VSM_ScoreFile_load(scoreFilePath);
        if (scoreListHandle != IntPtr.Zero)
        {
            scoreList = new VSMScoreList(scoreListHandle);
            VIS_VSM_ScoreList_release(scoreListHandle);
        }
    }

    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern IntPtr VIS_VSM_ScoreFile_load([In][MarshalAs(UnmanagedType.LPWStr)] string scoreFilePath);

    public long NumScores => scoreList?.NumScores ?? 0;

    public VSMScore ScoreAtIndex(long index)
    {
        return scoreList?.ScoreAtIndex(index) ?? VSMScore.Zero;
    }

    /// <summary>
    /// The index is ignored; every position reports the same settable RawState.
    /// </summary>
    public int State(long index)
    {
        return RawState;
    }
}
