/*
 * Reads and writes 16-bit PCM WAV files at 44100 Hz with one or two channels. The format fields
 * are kept in a WaveHeader, and the samples are split into one short array per channel in
 * WaveData. ReadWave walks the RIFF chunks until both fmt and data are seen, while WriteWave emits
 * a fixed header followed by interleaved samples. Writing needs a valid header and one array per
 * channel: DuplicateWaveHeader copies a format, SetupSamples allocates the arrays and sets the
 * data size, and SetSampleAtIndex fills them before WriteWave. Thumb summarises a sample range as
 * its minimum and maximum.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// Holds the fmt chunk's fields plus the data chunk's byte size; BlockSize is the number of
    /// bytes per sample frame across all channels.
    /// </summary>
    public struct WaveHeader
    {
        public WaveFormatType FormatType { get; set; } // 標本フォーマット
        public ushort Channel { get; set; }            // チャンネル数
        public uint SampleRate { get; set; }           // サンプリング周波数
        public uint BytePerSec { get; set; }           // データ速度
        public ushort BlockSize { get; set; }          // ブロックサイズ
        public ushort BitPerSample { get; set; }       // 標本当たりのビット率
        public uint DataChunkSize { get; set; }        // データ部分のサイズ
        public double PlayTimeSec
        {
            get
            {
                // Bytes per second is SampleRate times BlockSize; for stereo 16-bit audio at 44100
                // Hz that is 176400, so a 176400-byte data chunk plays for 1 second.
                double sample = SampleRate * BlockSize;
                return DataChunkSize / sample;// byte/byte/sec = sec
            }
        }
    }

    public class WaveFile
    {
        private WaveHeader waveHeader; // WAV ファイルの情報

        public int ChannelCount => waveHeader.Channel;
        public int SampleRate => (int)waveHeader.SampleRate;
        public double PlayTimeSec => waveHeader.PlayTimeSec;
        /// <summary>
        /// Counts sample frames, that is, samples per channel: a 176400-byte stereo data chunk with
        /// BlockSize 4 gives 44100.
        /// </summary>
        public long NumSamples => waveHeader.DataChunkSize / waveHeader.BlockSize;

        /// <summary>
        /// Indexed by channel, then by sample; ReadWave appends one array per channel, and
        /// SetupSamples replaces them all.
        /// </summary>
        public readonly List<short[]> WaveData = [];

        /// <summary>
        /// Packs a four-character chunk tag into a uint via BitConverter, so it can be compared
        /// with values read by ReadUInt32 and written by BinaryWriter.
        /// </summary>
        private static uint ToUInt32ID(string chunkID)
        {
            return BitConverter.ToUInt32(Encoding.ASCII.GetBytes(chunkID), 0);
        }


        public WaveFile() { }

        /// <summary>
        /// Reads the whole file, samples included.
        /// </summary>
        public virtual WaveFileError ReadWave(string waveFilePath)
        {
            return ReadWave(waveFilePath, false);
        }

        /// <summary>
        /// ファイルの FMT チャンクのみを取得する場合は onlyFmtChunk に true を指定します
        /// </summary>
        public WaveFileError ReadWave(string waveFilePath, bool onlyFmtChunk)
        {
            // Errors are returned as WaveFileError values rather than thrown; a stream that ends
            // before both chunks are found surfaces as OtherException from the catch below.
            if (!File.Exists(waveFilePath))
            {
                return WaveFileError.FileNotExist;
            }

            try
            {
                using (var fs = new FileStream(waveFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (BinaryReader reader = new BinaryReader(fs))
                {
                    // The RIFF header is three uints: the "RIFF" tag, the size field and the
                    // "WAVE" form type.
                    uint chunkID = reader.ReadUInt32();
                    uint chunkSize = reader.ReadUInt32();
                    uint riffType = reader.ReadUInt32();

                    if (chunkID != ToUInt32ID("RIFF") || riffType != ToUInt32ID("WAVE"))
                    {
                        return WaveFileError.InvalidFormat;
                    }

                    uint? fmtChunkID = null;
                    uint? dataChunkID = null;

                    // Loops over chunks in file order until both fmt and data have been met; any
                    // other chunk is skipped by its declared size.
                    while (!fmtChunkID.HasValue || !dataChunkID.HasValue)
                    {
                        chunkID = reader.ReadUInt32();

                        if (chunkID == ToUInt32ID("fmt "))
                        {
                            fmtChunkID = chunkID;

                            // fmt_size counts the bytes after this field; the next 16 bytes read
                            // are the standard PCM fields.
                            uint fmt_size = reader.ReadUInt32();
                            waveHeader.FormatType = (WaveFormatType)reader.ReadUInt16();
                            waveHeader.Channel = reader.ReadUInt16();
                            waveHeader.SampleRate = reader.ReadUInt32();
                            waveHeader.BytePerSec = reader.ReadUInt32();
                            waveHeader.BlockSize = reader.ReadUInt16();
                            waveHeader.BitPerSample = reader.ReadUInt16();

                            if (waveHeader.Channel < 1 || 2 < waveHeader.Channel)
                            {
                                return WaveFileError.InvalidChannel;
                            }

                            // Only uncompressed PCM at 44100 Hz with 16 bits per sample is
                            // accepted; a 48000 Hz file, for example, returns InvalidFormat.
                            if (waveHeader.FormatType != WaveFormatType.Pcm ||
                                waveHeader.SampleRate != 44100 ||
                                waveHeader.BitPerSample != 16)
                            {
                                return WaveFileError.InvalidFormat;
                            }

                            // fmt チャンクのサイズが 16 より大きい時は残っているデータを読み捨てます
                            int remainder = (int)fmt_size - 16;
                            // An 18-byte fmt chunk leaves 2 bytes to skip; a 16-byte one leaves
                            // none.
                            if (0 < remainder)
                            {
                                reader.ReadBytes(remainder);
                            }
                        }
                        else if (chunkID == ToUInt32ID("data"))
                        {
                            dataChunkID = chunkID;
                            // DataChunkSize is stored in both modes, so NumSamples and PlayTimeSec
                            // work after a header-only read.
                            waveHeader.DataChunkSize = reader.ReadUInt32();

                            // With onlyFmtChunk the samples stay unread; the loop still ends
                            // because both chunks have now been seen.
                            if (!onlyFmtChunk)
                            {
                                // Samples per channel use the channel count already taken from
                                // fmt, at 2 bytes per sample: 176400 bytes of stereo give 44100
                                // per channel.
                                var dataSize = waveHeader.DataChunkSize / (waveHeader.Channel * 2);
                                for (var i = 0; i < waveHeader.Channel; i++)
                                {
                                    try
                                    {
                                        // A failed allocation of a channel buffer is reported as
                                        // OutOfMemory instead of OtherException.
                                        WaveData.Add(new short[dataSize]);
                                    }
                                    catch (OutOfMemoryException)
                                    {
                                        return WaveFileError.OutOfMemory;
                                    }
                                }

                                // Samples in the file are interleaved frame by frame (left, right,
                                // left, ...) and are split into the per-channel arrays here.
                                for (var i = 0; i < dataSize; i++)
                                {
                                    for (var j = 0; j < waveHeader.Channel; j++)
                                    {
                                        WaveData[j][i] = reader.ReadInt16();
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Unknown chunks, such as LIST, are skipped by reading their declared
                            // size.
                            uint size = reader.ReadUInt32();
                            if (0 < size)
                            {
                                reader.ReadBytes((int)size);
                            }
                        }
                    }
                }
            }
            catch
            {
                return WaveFileError.OtherException;
            }

            return WaveFileError.None;
        }

        /// <summary>
        /// Copies another file's format so a new file can be written with the same settings;
        /// returns false for null.
        /// </summary>
        public bool DuplicateWaveHeader(WaveFile original)
        {
            if (original == null)
            {
                return false;
            }

            waveHeader = original.waveHeader; // struct なのでフィールドまでコピーされる
            // The data size is reset because this object holds no samples yet; SetupSamples sets
            // it once buffers exist.
            waveHeader.DataChunkSize = 0;

            return true;
        }

        /// <summary>
        /// The sample count written comes from WaveData[0], while the size field comes from
        /// waveHeader.DataChunkSize, so the two must agree; SetupSamples keeps them in step.
        /// </summary>
        public WaveFileError WriteWave(string waveFilePath)
        {
            if (waveHeader.Channel < 1 || 2 < waveHeader.Channel)
            {
                return WaveFileError.InvalidChannel;
            }

            if (waveHeader.FormatType != WaveFormatType.Pcm ||
                waveHeader.SampleRate != 44100 ||
                waveHeader.BitPerSample != 16)
            {
                return WaveFileError.InvalidFormat;
            }

            for (var i = 0; i < waveHeader.Channel; i++)
            {
                if (WaveData[i] == null)
                {
                    return WaveFileError.WaveDataNotExist;
                }
            }

            // Stereo output needs channels of equal length because samples are written
            // interleaved, frame by frame.
            if (waveHeader.Channel == 2 && WaveData[0].Length != WaveData[1].Length)
            {
                return WaveFileError.InvalidWaveData;
            }

            try
            {
                using (var fs = new FileStream(waveFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                using (var writer = new BinaryWriter(fs))
                {
                    // Only the 16 standard fmt bytes are written, whatever fmt chunk size the
                    // source file had.
                    uint chunkSize = 16;
                    uint loopCount = (uint)WaveData[0].Length;

                    writer.Write(ToUInt32ID("RIFF"));

                    // The RIFF size excludes the file's first 8 bytes; with 176400 data bytes it
                    // is 176436.
                    uint wavSize = chunkSize // fmt チャンクサイズ
                        + 8 + (waveHeader.DataChunkSize + 8)
                        + 4; // 各チャンクのヘッダは 8 バイト、WAVE 識別子は 4 バイト
                    writer.Write(wavSize);
                    writer.Write(ToUInt32ID("WAVE"));

                    // FMT chunk
                    writer.Write(ToUInt32ID("fmt "));
                    writer.Write(chunkSize);
                    writer.Write((ushort)waveHeader.FormatType);
                    writer.Write(waveHeader.Channel);
                    writer.Write(waveHeader.SampleRate);
                    writer.Write(waveHeader.BytePerSec);
                    writer.Write(waveHeader.BlockSize);
                    writer.Write(waveHeader.BitPerSample);

                    // DATA chunk
                    writer.Write(ToUInt32ID("data"));
                    writer.Write(waveHeader.DataChunkSize);

                    // Re-interleaves the channel arrays frame by frame, matching the layout that
                    // ReadWave splits apart.
                    for (var loop = 0; loop < loopCount; loop++)
                    {
                        for (var chan = 0; chan < waveHeader.Channel; chan++)
                        {
                            writer.Write(WaveData[chan][loop]);
                        }
                    }
                }
            }
            catch
            {
                return WaveFileError.OtherException;
            }

            return WaveFileError.None;
        }

        /// <summary>
        /// Returns 0 instead of throwing when nothing is loaded, when channel is not below
        /// ChannelCount, or when index is past the end of that channel.
        /// </summary>
        public short SampleAtIndex(long index, int channel)
        {
            if (WaveData.Count == 0)
            {
                return 0;
            }

            if (channel >= ChannelCount)
            {
                return 0;
            }

            if ((int)index < WaveData[channel].Length)
            {
                return WaveData[channel][index];
            }

            return 0;
        }

        /// <summary>
        /// Writes are silently ignored when the channel is not below ChannelCount, when it is not
        /// yet allocated in WaveData, or when index is past the end.
        /// </summary>
        public void SetSampleAtIndex(long index, int channel, short value)
        {
            if (channel >= ChannelCount) { return; }
            if (channel >= WaveData.Count) { return; }

            if ((int)index < WaveData[channel].Length)
            {
                WaveData[channel][index] = value;
            }
        }

        /// <summary>
        /// Replaces any existing buffers with zeroed arrays of numSamples each, one per
        /// ChannelCount, so a header must be set first.
        /// </summary>
        public void SetupSamples(long numSamples)
        {
            WaveData.Clear();
            for (var i = 0; i < ChannelCount; i++)
            {
                WaveData.Add(new short[numSamples]);
            }
            // Keeps the header's byte size in step with the buffers at 2 bytes per sample: 44100
            // stereo samples give 176400.
            waveHeader.DataChunkSize = (uint)(numSamples * 2 * ChannelCount);
        }

        /// <summary>
        /// Summarises samples [beginIndex, endIndex) of one channel as their minimum and maximum,
        /// and returns null for an empty range.
        /// </summary>
        public VSMAudioThumb? Thumb(long beginIndex, long endIndex, int channel)
        {
            // Both ends are clamped into the array, with the end kept no lower than the start:
            // with 1000 samples, -5 and 2000 become 0 and 1000, while 600 and 400 become 600 and
            // 600, which gives null.
            var minIndex = Math.Clamp(beginIndex, 0, WaveData[channel].Length);
            var maxIndex = Math.Clamp(endIndex, minIndex, WaveData[channel].Length);
            if (minIndex < maxIndex)
            {
                var span = WaveData[channel].AsSpan((int)minIndex, (int)(maxIndex - minIndex));
                DSP.MinV(ref span, out short minValue);
                DSP.MaxV(ref span, out short maxValue);
                var thumb = new VSMAudioThumb
                {
                    Min = minValue,
                    Max = maxValue,
                };

                return thumb;
            }

            return null;
        }
    }
}
