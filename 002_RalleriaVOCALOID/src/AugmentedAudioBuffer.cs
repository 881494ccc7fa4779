using System.Collections.Generic;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// 波形ファイルを読み込んだメモリ上の音声。読み込んだファイルのパスを覚えていて、
    /// 波形表示用にサンプルの代表値を返す(IVSMSampleEnumerator)。
    /// </summary>
    public class AugmentedAudioBuffer : WaveFile, IVSMSampleEnumerator
    {
        /// <summary>
        /// 読み込んだファイルのパス。読み込む前は空。
        /// </summary>
        public string Path { get; private set; } = string.Empty;

        /// <summary>
        /// 長さ(sec)
        /// </summary>
        public double TimeLength => PlayTimeSec;

        /// <summary>
        /// 波形ファイルを読み込む。読めなかったら false で、Path は変わらない。
        /// </summary>
        public bool Load(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || ReadWave(filePath) != WaveFileError.None)
            {
                return false;
            }
            Path = filePath;
            return true;
        }

        /// <summary>
        /// [beginSample, endSample) の代表値をチャンネルごとに返す。範囲が空のチャンネルは null。
        /// </summary>
        public IList<VSMAudioThumb?> ThumbWithRange(long beginSample, long endSample)
        {
            var thumbs = new List<VSMAudioThumb?>();
            for (var channel = 0; channel < ChannelCount && channel < WaveData.Count; channel++)
            {
                thumbs.Add(Thumb(beginSample, endSample, channel));
            }
            return thumbs;
        }
    }
}
