/*
 * Presents a primary and an optional secondary score enumerator as one source. Indices below the
 * primary's count go to the primary; anything at or above goes to the secondary with the same
 * index, not an offset one. With a primary of 10 and a secondary of 25, index 12 reads
 * Secondary.ScoreAtIndex(12) and NumScores is 25.
 */
namespace Ralleria.VOCALOID.VSM;

public class VSMCombinedScore : IDisposable, IVSMScoreEnumerator
{
    private bool disposed;
    private readonly IVSMScoreEnumerator Primary;
    private readonly IVSMScoreEnumerator? Secondary;

    public long NumScores => Secondary is not null ? Math.Max(Primary.NumScores, Secondary.NumScores) : Primary.NumScores;

    public VSMCombinedScore(IVSMScoreEnumerator primary, IVSMScoreEnumerator? secondary = null)
    {
        Primary = primary;
        Secondary = secondary;
    }

    ~VSMCombinedScore()
    {
        Dispose(false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Each inner enumerator that implements IDisposable is disposed once; the flag stops repeated
    /// disposal.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposed)
        {
            if (Primary is IDisposable primary)
            {
                primary.Dispose();
            }

            if (Secondary is IDisposable secondary)
            {
                secondary.Dispose();
            }

            disposed = true;
        }
    }

    public VSMScore ScoreAtIndex(long index)
    {
        if (Secondary is not null && index >= Primary.NumScores)
        {
            return Secondary.ScoreAtIndex(index);
        }

        return Primary.ScoreAtIndex(index);
    }

    public int State(long index)
    {
        if (Secondary is not null && index >= Primary.NumScores)
        {
            return Secondary.State(index);
        }

        return Primary.State(index);
    }
}
