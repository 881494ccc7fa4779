/*
 * Offline audio processing for an audio part. Each public Apply method reads the part's original
 * wave path and renders a processed copy into a temporary wave file through one of the WOR
 * renderers. It then hands that file back to the part and deletes the temporary file. The private
 * Create helpers each wrap a single renderer call and report the WORError with the output path as
 * a CreationResult, which the Apply methods turn into a Result. Time stretch and reverse also
 * rewrite the part's region and may move the part on its track, so they need the sequence for
 * tick, time and sample conversions.
 */
using System;
using Ralleria.VOCALOID.VDM;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.WOR;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// オフライン処理用クラス
    /// </summary>
    public static class OfflineProcessor
    {
        /// <summary>
        /// 既定のピッチシフト値
        /// </summary>
        private const float DefaultPitchShiftValue = 0;

        /// <summary>
        /// Returns HaveNoUseRenderer without rendering when the shift is 0. Otherwise it renders
        /// into destPath, which the caller supplies and deletes. The shift value is scaled by 100
        /// (for example 3 becomes 300) and the stretch ratio is 1.
        /// </summary>
        private static WORError CreatePitchShiftAudioFile(string srcPath, string destPath, int pitchShiftValue)
        {
            if (pitchShiftValue == 0)
            {
                return WORError.HaveNoUseRenderer;
            }
            using (TimeStretchRenderer renderer = new TimeStretchRenderer())
            {
                float pitchShift = (float)pitchShiftValue * 100;
                return renderer.RenderAudioFile(srcPath, destPath, 1f, pitchShift);
            }
        }

        /// <summary>
        /// Writes the reversed audio into a new temporary file, passing silentSampleLength extra
        /// silent samples to the renderer. The returned path is that temporary path whether or not
        /// rendering fails.
        /// </summary>
        private static CreationResult CreateReverseAudioFile(string path, long silentSampleLength)
        {
            string destPath = FileManager.TemporaryWaveFilePath;

            using (ReverseRenderer renderer = new ReverseRenderer())
            {
                WORError error = renderer.RenderAudioFile(path, destPath, silentSampleLength);
                if (error != WORError.None)
                {
                    return new CreationResult(error, destPath);
                }
            }
            return new CreationResult(WORError.None, destPath);
        }

        /// <summary>
        /// Returns the renderer's error together with the new temporary path, and the renderer is
        /// disposed before the result reaches the caller.
        /// </summary>
        private static CreationResult CreateNormalizedAudioFile(string path)
        {
            using (NormalizeRenderer renderer = new NormalizeRenderer())
            {
                string destPath = FileManager.TemporaryWaveFilePath;
                WORError error = renderer.RenderAudioFile(path, destPath);
                return new CreationResult(error, destPath);
            }
        }

        /// <summary>
        /// Stretches by bpmMag with the pitch shift left at the default of zero; a ratio of 1.5 is
        /// passed as 1.5f.
        /// </summary>
        private static CreationResult CreateTimeStretchAudioFile(string path, double bpmMag)
        {
            using (TimeStretchRenderer renderer = new TimeStretchRenderer())
            {
                string destPath = FileManager.TemporaryWaveFilePath;
                WORError error = renderer.RenderAudioFile(path, destPath, (float)bpmMag, DefaultPitchShiftValue);
                return new CreationResult(error, destPath);
            }
        }

        /// <summary>
        /// Copies the part's audible span out of the source wave into a new temporary wave file and
        /// returns its path. It returns null when an argument is null or when reading, header
        /// copying or writing fails. The start offset is the time from the part position to its
        /// begin tick, and the length is the part duration, both counted in samples at 44100 Hz.
        /// </summary>
        private static string CreatePartRegionFile(WIVSMSequence sequence, WIVSMAudioPart part, string path)
        {
            if (sequence == null || part == null)
            {
                return null;
            }

            WaveFile waveFile = new WaveFile();
            if (waveFile.ReadWave(path) != WaveFileError.None)
            {
                return null;
            }

            // NOTE: pipeline 44,100
            long offsetSmpCount = sequence.GetSampleFromTime(sequence.GetTimeFromTick(part.AbsPosTick, part.AbsBeginTick), VSMSamplingRate._44100);
            long lengthSmpCount = sequence.GetSampleFromTime(part.DurationSec, VSMSamplingRate._44100);

            WaveFile regionFile = new WaveFile();
            if (!regionFile.DuplicateWaveHeader(waveFile))
            {
                return null;
            }

            // Allocates lengthSmpCount samples per channel, and the header copied above supplies
            // the channel count the loop walks.
            regionFile.SetupSamples(lengthSmpCount);

            for (int ch = 0; ch < regionFile.ChannelCount; ch++)
            {
                for (int i = 0; i < lengthSmpCount; i++)
                {
                    long idx = i + offsetSmpCount;
                    short val = 0;
                    // Samples past the end of the source are zero-padded. With offset 1000, length
                    // 500 and a 1200-sample source, indices 1000 to 1199 are copied and the last
                    // 300 output samples stay silent.
                    if (idx < waveFile.NumSamples)
                    {
                        val = waveFile.SampleAtIndex(idx, ch);
                    }
                    regionFile.SetSampleAtIndex(i, ch, val);
                }
            }

            // 一時ファイルに書き出し
            string regionFilePath = FileManager.TemporaryWaveFilePath;
            WaveFileError error = regionFile.WriteWave(regionFilePath);
            if (error != WaveFileError.None)
            {
                // On a failed write the partial temporary file is deleted, so a null result leaves
                // no file behind.
                FileManager.RemoveFile(regionFilePath);
                return null;
            }

            return regionFilePath;
        }

        #region Voice Change

        /// <summary>
        /// ボイスチェンジ済みのオーディオファイルを取得
        /// </summary>
        public static CreationResult CreateVoiceChangeAudioFile(VoiceChangeRenderer renderer, WIVSMAudioPart part, VoiceBank voiceBank, int pitchShiftValue)
        {
            // Null arguments give InvalidArguments, and a part without an original wave gives
            // HaveNoUseRenderer; both come with an empty path and no file is created.
            if (renderer == null || part == null || voiceBank == null)
            {
                return new CreationResult(WORError.InvalidArguments, string.Empty);
            }

            string path = part.GetOriginalWaveFilePath();
            if (string.IsNullOrEmpty(path))
            {
                return new CreationResult(WORError.HaveNoUseRenderer, string.Empty);
            }

            // 一時ファイル名を用意
            string destPath = FileManager.TemporaryWaveFilePath;

            if (renderer == null)
            {
                return new CreationResult(WORError.InvalidArguments, string.Empty);
            }

            // The voice bank table path is the bank folder joined with its group name and a .vtbr
            // extension, and NPIndex selects the entry inside it. The pitch value is scaled by 100
            // as in CreatePitchShiftAudioFile.
            string vtbrPath = voiceBank.Path + "/" + voiceBank.GroupName + ".vtbr";
            int vtbrIndex = voiceBank.NPIndex;
            float pitchShift = (float)pitchShiftValue * 100;

            // ボイスチェンジ済み音声を取得
            var creationError = renderer.RenderAudioFile(path, destPath, vtbrPath, vtbrIndex, pitchShift);

            // The temporary path is returned even when rendering failed, and nothing here deletes
            // it.
            return new CreationResult(creationError, destPath);
        }

        #endregion Voice Change

        #region Apply Functions

        /// <summary>
        /// Outcome of an Apply method: Success, a plain Fail, or FailWithWORError carrying the
        /// renderer error. Only Success counts as IsSuccess.
        /// </summary>
        public struct Result
        {
            /// <summary>
            /// 結果のタイプ
            /// </summary>
            public ResultType Type { get; }

            /// <summary>
            /// 生成時のエラー
            /// </summary>
            public WORError Error { get; }

            /// <summary>
            /// 成功したか
            /// </summary>
            public bool IsSuccess => Type == ResultType.Success;

            /// <summary>
            /// Being private, this constructor is reached only through the Success and Fail
            /// properties, which leave Error as None.
            /// </summary>
            private Result(ResultType type)
            {
                Type = type;
                Error = WORError.None;
            }

            public Result(WORError error)
            {
                Type = ResultType.FailWithWORError;
                Error = error;
            }

            /// <summary>
            /// 成功
            /// </summary>
            public static Result Success => new Result(ResultType.Success);

            /// <summary>
            /// 失敗
            /// </summary>
            public static Result Fail => new Result(ResultType.Fail);
        }

        /// <summary>
        /// Success is the first member and so the default value, which makes default(Result) a
        /// success with Error None.
        /// </summary>
        public enum ResultType
        {
            Success,
            Fail,
            FailWithWORError,
        }

        /// <summary>
        /// Pairs a renderer error with the output file path that the render targeted.
        /// </summary>
        public struct CreationResult
        {
            /// <summary>
            /// 生成時のエラー
            /// </summary>
            public WORError Error { get; }

            /// <summary>
            /// 生成されたPathを返す
            /// エラーが発生した時、空文字列
            /// </summary>
            public string Path { get; }

            /// <summary>
            /// 成功したか
            /// </summary>
            public bool IsSuccess => Error == WORError.None;

            /// <summary>
            /// PathがEmptyではなく、WORErrorも成功した
            /// </summary>
            public bool HasValidOriginalPath => (Error == WORError.None && !string.IsNullOrEmpty(Path));

            /// <summary>
            /// ResultTypeの値を返す
            /// </summary>
            public Result Result
            {
                get
                {
                    // None and HaveNoUseRenderer both map to a default Result, which reads as
                    // Success. Any other error becomes FailWithWORError.
                    if (Error == WORError.None ||
                        Error == WORError.HaveNoUseRenderer)
                    {
                        return new Result();
                    }
                    return new Result(Error);
                }
            }

            public CreationResult(WORError error, string path)
            {
                Error = error;
                Path = path;
            }

            /// <summary>
            /// Deletes the file at Path; the Apply methods call this after the part has taken the
            /// file.
            /// </summary>
            public void RemoveFiles()
            {
                FileManager.RemoveFile(Path);
            }
        }

        /// <summary>
        /// ピッチシフトを適用する
        /// </summary>
        public static Result ApplyPitchShift(WIVSMAudioPart part)
        {
            // A null part fails, while a part without an original wave succeeds unchanged.
            if (part == null)
            {
                return Result.Fail;
            }

            string path = part.GetOriginalWaveFilePath();
            if (string.IsNullOrEmpty(path))
            {
                return Result.Success;
            }

            int pitchShiftValue = part.GetPitchShiftValue();
            // With a shift of 0 no temporary file is made and destPath stays empty. No render runs
            // in that case, and SetWaveFile receives the empty string.
            string destPath = pitchShiftValue != 0 ? FileManager.TemporaryWaveFilePath : string.Empty;
            if (!string.IsNullOrEmpty(destPath))
            {
                WORError error = CreatePitchShiftAudioFile(path, destPath, pitchShiftValue);
                if (error != WORError.None)
                {
                    return new Result(error);
                }
            }

            // The part takes the file before the temporary copy is deleted, and the delete runs
            // whether or not SetWaveFile succeeds.
            var success = part.SetWaveFile(destPath);

            FileManager.RemoveFile(destPath);

            if (!success)
            {
                return Result.Fail;
            }

            return Result.Success;
        }

        /// <summary>
        /// ノーマライズを適用する
        /// </summary>
        public static Result ApplyNormalize(WIVSMAudioPart part)
        {
            if (part == null)
            {
                return Result.Fail;
            }

            string path = part.GetOriginalWaveFilePath();
            if (string.IsNullOrEmpty(path))
            {
                return Result.Success;
            }

            // The path and the original file name are both needed, because SetOriginalWaveFile
            // stores the new audio under that name. A part missing either is left untouched and
            // reported as a success.
            string fileName = part.GetOriginalWaveFileName();
            if (string.IsNullOrEmpty(fileName))
            {
                return Result.Success;
            }

            CreationResult result = CreateNormalizedAudioFile(path);
            // HaveNoUseRenderer from the normalizer is reported as success. Other errors give a
            // plain Fail without the error code, unlike the time stretch and reverse paths.
            if (result.Error == WORError.HaveNoUseRenderer)
            {
                return Result.Success;
            }
            else if (result.Error != WORError.None)
            {
                return Result.Fail;
            }

            var success = part.SetOriginalWaveFile(result.Path, fileName);
            result.RemoveFiles();

            if (!success)
            {
                return Result.Fail;
            }

            return Result.Success;
        }

        /// <summary>
        /// タイムストレッチを適用する
        /// </summary>
        public static Result ApplyTimeStretch(WIVSMSequence sequence, WIVSMAudioPart part, double mag)
        {
            if (sequence == null || part == null)
            {
                return Result.Fail;
            }

            // A ratio of exactly 1 changes nothing, so no file is created.
            if (mag == 1)
            {
                return Result.Success;
            }

            string fileName = part.GetOriginalWaveFileName();
            string path = part.GetOriginalWaveFilePath();
            if (string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(path))
            {
                return Result.Success;
            }

            // タイムストレッチ用のWaveファイルを作成
            string regionPath = CreatePartRegionFile(sequence, part, path);
            if (string.IsNullOrEmpty(regionPath))
            {
                return Result.Fail;
            }

            // 作成したWaveファイルからタイムストレッチ
            CreationResult result = CreateTimeStretchAudioFile(regionPath, mag);
            // The region file is deleted before the stretch result is checked, so it is removed on
            // both outcomes.
            FileManager.RemoveFile(regionPath);
            if (result.Error != WORError.None)
            {
                return new Result(result.Error);
            }

            var success = part.SetOriginalWaveFile(result.Path, fileName);
            result.RemoveFiles();
            if (!success)
            {
                return Result.Fail;
            }

            // リージョン調整
            VSMAudioPartRegion region = part.Region;

            // origBegin is the part's begin tick converted to time and back to a tick, giving the
            // absolute tick where audible playback started.
            VSMAbsTick origBegin = sequence.GetTickFromTime(sequence.GetTimeFromTick(part.AbsBeginTick));
            // Because the new asset starts at the old region start, a positive region begin is
            // reset to 0. The part is then moved to origBegin so the audio stays at the same place
            // on the timeline.
            if (region.TickBegin > 0)
            {
                // 始点リージョンを矯正
                region.TickBegin = 0;
                VSMAbsTick newBegin = origBegin;

                var track = part.Parent;
                if (track?.MovePart(newBegin, track, part) != true)
                    return Result.Fail;
            }

            // 終端秒数からカット後の終端tickを求め、リージョンを矯正
            var changedDurSec = part.DurationSec * mag;
            VSMAbsTick changedEnd = sequence.GetTickFromTime(origBegin, changedDurSec);
            region.TickEnd = (int)(changedEnd - origBegin);

            // The region edits only take effect through SetRegion. A rejection returns Fail after
            // the asset has already been replaced.
            if (!part.SetRegion(region))
            {
                return Result.Fail;
            }

            return Result.Success;
        }

        /// <summary>
        /// 逆再生を適用する
        /// </summary>
        public static Result ApplyReverse(WIVSMSequence sequence, WIVSMAudioPart part, bool isReversed)
        {
            if (sequence == null || part == null)
            {
                return Result.Fail;
            }

            string fileName = part.GetOriginalWaveFileName();
            if (string.IsNullOrEmpty(fileName))
            {
                return Result.Success;
            }

            string path = part.GetOriginalWaveFilePath();
            if (string.IsNullOrEmpty(path))
            {
                return Result.Success;
            }

            // 元ファイルのassetプロパティを取得
            var origAssetProp = AudioFileTool.GetAssetProperty(path);
            // Item1 of the asset property is the sample count and Item2 the sampling rate; a zero
            // count fails before any rendering.
            if (origAssetProp.Item1 == 0)
            {
                return Result.Fail;
            }

            // 遅らせる無音サンプル数を求める
            // 逆再生サンプル数はPartが伴うサンプル数から求める
            long CalcSilence()
            {
                long origAssetLength = origAssetProp.Item1; // 元Assetのサンプル数
                double partPlayableDurSec = sequence.GetTimeFromTick(part.AbsPosTick, part.AbsEndTick);// リバース後のPart再生終了秒数
                return Math.Max(sequence.GetSampleFromTime(partPlayableDurSec, sequence.GetSamplingRate()) - origAssetLength, 0);
            }
            long silentSampleLength = CalcSilence();

            // 逆再生用のWaveファイルを作成
            CreationResult result = CreateReverseAudioFile(path, silentSampleLength);
            if (result.Error != WORError.None)
            {
                return new Result(result.Error);
            }

            // アセットの差し替え
            var success = part.SetOriginalWaveFile(result.Path, fileName);
            // The temporary reversed file is deleted whether or not the part accepted it. The
            // reverse flag is set only after the asset swap succeeds.
            result.RemoveFiles();
            if (success)
            {
                // リバースのフラグを立てる
                success = part.SetReverse(isReversed);
            }
            // 始点、終点のリージョン位置・パート位置を再調整
            if (success)
            {
                // リバース前の始点
                VSMAbsTick origBegin = part.AbsPosTick;
                // リバース前のリージョン設定値
                int origRegionBegin = part.Region.TickBegin;
                int origRegionEnd = part.Region.TickEnd;

                // リバース後Assetを再生し切った後の元Part再生終了位置
                int origDurTick = 0;
                // When silence was added, the asset spans the part from its position to its end
                // tick. Otherwise the duration comes from the original asset length, converted to
                // seconds at its own rate and then to ticks from the part position.
                if (silentSampleLength > 0)
                {
                    origDurTick = (int)(part.AbsEndTick - part.AbsPosTick);
                }
                else // リバース後Assetのサンプル数が元Asset以下
                {
                    double origAssetLength = sequence.GetTimeFromSample(origAssetProp.Item1, (VSMSamplingRate)origAssetProp.Item2);
                    origDurTick = (int)(sequence.GetTickFromTime(part.AbsPosTick, origAssetLength) - part.AbsPosTick);
                }

                // 新たな始点
                VSMAbsTick newBegin = origBegin + origRegionBegin + origRegionEnd - origDurTick;

                // The part is moved only when its start changes, and a part without a parent track
                // turns success false.
                if (origBegin != newBegin)
                {
                    // 始点を移動
                    var track = part.Parent;
                    success = track?.MovePart(newBegin, track, part) ?? false;
                }
                if (success)
                {
                    // 新たなリージョンの長さ
                    int neoDurTick = (int)(origDurTick);
                    // 新たなリージョンの始点
                    int neoRegionBegin = neoDurTick - origRegionEnd;
                    // 新たなリージョンの終点
                    int neoRegionEnd = neoDurTick - origRegionBegin;

                    // SetRegion is skipped when the mirrored region equals the old one, which
                    // happens when region begin plus region end equals origDurTick.
                    if (origRegionBegin != neoRegionBegin || origRegionEnd != neoRegionEnd)
                    {
                        var region = new VSMAudioPartRegion(neoRegionBegin, neoRegionEnd);
                        success = part.SetRegion(region);
                    }
                }
            }

            // A failure at any step after the asset swap returns Fail without undoing the earlier
            // steps.
            if (!success)
            {
                return Result.Fail;
            }

            return Result.Success;
        }

        #endregion Apply Functions
    }
}
