/*
 * Reads only a WAV file's header and returns its per-channel sample count and sample rate, or (0,
 * 0) if reading fails.
 */
using System;

namespace Ralleria.VOCALOID
{
    public class AudioFileTool
    {
        public static Tuple<long, int> GetAssetProperty(string path)
        {
            var waveFile = new WaveFile();
            var waveFileError = waveFile.ReadWave(path, true);
            if (waveFileError != WaveFileError.None)
            {
                return Tuple.Create<long, int>(0, 0);
            }

            return Tuple.Create(waveFile.NumSamples, waveFile.SampleRate);
        }
    }
}
