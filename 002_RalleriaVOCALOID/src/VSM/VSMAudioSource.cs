/*
 * Wraps a native audio buffer list as a mono source at a fixed 44100 Hz. The constructor gathers
 * every non-null buffer from the list so that Dispose can release them together. Length in seconds
 * is derived from the native sample count.
 */
using System.Collections.Generic;

namespace Ralleria.VOCALOID.VSM;

public class VSMAudioSource : IVSMSampleEnumerator, IDisposable
{
    private readonly WIVSMAudioBufferList audioBufferList;

    public int SampleRate => 44100;
    /// <summary>
    /// For example, 88200 samples gives 88200 / 44100 = 2.0 seconds; with a null list NumSamples
    /// stays 0, so this is 0.
    /// </summary>
    public double TimeLength => NumSamples / (double)SampleRate;
    public int ChannelCount => 1;

    private readonly List<WIVSMAudioBuffer> audioBuffers = [];

    public VSMAudioSource(WIVSMAudioBufferList audioBufferList)
    {
        // A null list leaves no buffers and NumSamples at 0, and ThumbWithRange then yields a null
        // first entry.
        if (audioBufferList is null)
        {
            return;
        }

        this.audioBufferList = audioBufferList;

        for (var i = 0; i < audioBufferList.NumAudioBuffers; ++i)
        {
            var buffer = audioBufferList.AudioBuffer(i);

            if (buffer is not null)
            {
                audioBuffers.Add(buffer);
            }
        }

        NumSamples = (long)audioBufferList.NumSamples;
    }

    ~VSMAudioSource()
    {
        Dispose(false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Runs the same way from Dispose and the finalizer; clearing the list makes a second call do
    /// nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        foreach (var buffer in audioBuffers)
        {
            buffer?.Dispose();
        }
        audioBuffers.Clear();
    }

    public long NumSamples { get; private set; }

    /// <summary>
    /// The result always holds two entries: the thumb, or null if there is no list or the native
    /// lookup fails, followed by an unconditional null.
    /// </summary>
    public IList<VSMAudioThumb?> ThumbWithRange(long beginSample, long endSample)
    {
        var result = new List<VSMAudioThumb?>();
        VSMAudioThumb thumb = default;
        if (audioBufferList is not null && audioBufferList.ThumbWithRange(beginSample, endSample, ref thumb))
        {
            result.Add(thumb);
        }
        else
        {
            result.Add(null);
        }

        result.Add(null);

        return result;
    }
}
