using System;
using System.Collections.Generic;
using Ralleria.VOCALOID.VDM;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.WOR;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// オーディオパートの元の波形を加工する処理(タイムストレッチ、ノーマライズ、プロパティのコピー等)を
    /// 行ったあと、加工後の元波形からボイスチェンジとピッチシフトを掛け直す。
    /// </summary>
    public class OfflineController
    {
        /// <summary>
        /// items ごとに originalProcess を行い、true(変更あり)ならそのオーディオパートにボイスチェンジと
        /// ピッチシフトを掛け直す。false(失敗)ならそこで止める。null(変更なし)なら何もしない。
        /// 最後に completion に結果を渡す。失敗したときはトランザクションを取り消す。
        /// </summary>
        public void ApplyVoiceChangeAndPitchShiftWithOriginalProcess<T>(Transaction trans, IEnumerable<T> items, Func<T, bool?> originalProcess, Action<Transaction, OfflineProcessor.Result> completion)
        {
            // This starts as Success, so with no items or no process the completion still receives
            // Success.
            OfflineProcessor.Result result = OfflineProcessor.Result.Success;
            if (items != null && originalProcess != null)
            {
                foreach (T item in items)
                {
                    bool? changed = originalProcess(item);
                    // The first failing item stops the loop, and later items are not processed.
                    if (changed == false)
                    {
                        result = OfflineProcessor.Result.Fail;
                        break;
                    }
                    // Unchanged items and items that are not audio parts are skipped without
                    // re-rendering.
                    if (changed == null || ToAudioPart(item) is not WIVSMAudioPart audioPart)
                    {
                        continue;
                    }
                    result = ApplyVoiceChangeAndPitchShift(audioPart);
                    if (!result.IsSuccess)
                    {
                        break;
                    }
                }
            }
            // Any failure, including one from re-rendering, marks the transaction as failed.
            if (trans != null && !result.IsSuccess)
            {
                trans.Result = false;
            }
            // The completion is called on every path, and trans may be null.
            completion?.Invoke(trans, result);
        }

        /// <summary>
        /// 失敗していて、ユーザーが取り消したのでなければエラーを表示する。
        /// </summary>
        public static void ShowErrorMessageIfNeeded(string message, OfflineProcessor.Result result)
        {
            if (result.IsSuccess)
            {
                return;
            }
            // A cancelled render is treated as a user cancel, so no message is shown.
            if (result.Type == OfflineProcessor.ResultType.FailWithWORError && result.Error == WORError.RendererCancelled)
            {
                return;
            }
            MessageBoxDeliverer.GeneralError(message);
        }

        /// <summary>
        /// ボイスチェンジの変換先があれば(ピッチシフト込みで)ボイスチェンジし、無ければピッチシフトだけを掛ける。
        /// </summary>
        private static OfflineProcessor.Result ApplyVoiceChangeAndPitchShift(WIVSMAudioPart part)
        {
            if (part.VoiceChangerTarget() is not VoiceBank voiceBank)
            {
                return OfflineProcessor.ApplyPitchShift(part);
            }
            using var renderer = new VoiceChangeRenderer();
            // The pitch shift value goes into the voice change render, so no separate pitch shift
            // is applied.
            OfflineProcessor.CreationResult creation = OfflineProcessor.CreateVoiceChangeAudioFile(renderer, part, voiceBank, part.GetPitchShiftValue());
            if (!creation.IsSuccess)
            {
                // Files from a failed creation are removed before the error is returned.
                creation.RemoveFiles();
                return new OfflineProcessor.Result(creation.Error);
            }
            bool success = part.SetWaveFile(creation.Path);
            // The part has taken in the rendered audio, so the temporary file is deleted either way.
            creation.RemoveFiles();
            return success ? OfflineProcessor.Result.Success : OfflineProcessor.Result.Fail;
        }

        private static WIVSMAudioPart? ToAudioPart<T>(T item)
        {
            switch (item)
            {
                case WIVSMAudioPart audioPart:
                    return audioPart;
                // A pair counts only through its Target, and each match is wrapped in a new
                // WIVSMAudioPart.
                case Pair<WIVSMPart> pair when pair.Target?.Type == VSMPartType.Audio:
                    return new WIVSMAudioPart(pair.Target);
                case WIVSMPart part when part.Type == VSMPartType.Audio:
                    return new WIVSMAudioPart(part);
                default:
                    return null;
            }
        }
    }
}
