/*
 * Keeps loaded wave data for audio parts in memory, keyed by each part's pointer value, so that
 * playback can read samples through GetSampleEnumerator. After ConnectUpdateObserver subscribes to
 * a sequence, insert and remove notifications for tracks or parts add or drop the buffers of the
 * affected audio parts. A wave-file update reloads a part's buffer only when its path changed.
 * AddAllAudioBuffer rebuilds the whole map for a sequence, and RemoveAllAudioBuffer empties it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ralleria.VOCALOID.VAE;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID;

/// <summary>
/// このクラスは、音声パートの波形データをメモリ上に保持します
/// </summary>
public class AudioPartCacheManager
{
    /// <summary>
    /// バッファーマップ
    /// </summary>
    private readonly Dictionary<IntPtr, AugmentedAudioBuffer> audioBuffers = [];

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public AudioPartCacheManager()
    {
    }

    /// <summary>
    /// VSMシーケンスのアップデートオブザーバーに監視先を登録する
    /// </summary>
    public void ConnectUpdateObserver(Sequence? sequence)
    {
        if (sequence is null)
        {
            return;
        }
        var observer = sequence.UpdateObserver;
        if (observer is null)
        {
            return;
        }
        // Each subscription adds the handler once more, so connecting the same sequence twice
        // makes every notification run twice; pair each call with DisconnectUpdateObserver on the
        // same sequence.
        observer.Notified += OnUpdateObserverNotified;
    }

    /// <summary>
    /// VSMシーケンスのアップデートオブザーバーに登録された監視先を解除する
    /// </summary>
    public void DisconnectUpdateObserver(Sequence? sequence)
    {
        if (sequence is null)
        {
            return;
        }
        var observer = sequence.UpdateObserver;
        if (observer is null)
        {
            return;
        }
        // Removing a handler that was never added does nothing.
        observer.Notified -= OnUpdateObserverNotified;
    }

    /// <summary>
    /// アップデートオブザーバーからイベントを受け取ったときの処理
    /// </summary>
    private void OnUpdateObserverNotified(UpdateObserverNotifyEventArgs e)
    {
        // Dispatches first on the type of the notified objects, then on the kind of notification;
        // any other type or kind is ignored.
        Type? t = e.ObjectsType;
        var n = e.NotifyType;

        if (t == typeof(WIVSMAudioTrack))
        {
            switch (n)
            {
                case VSMNotifyType.DidInsert:
                    {
                        // A track inserted or removed carries its parts, so each of its audio
                        // parts is handled as if it were inserted or removed on its own; OfType
                        // skips other part types.
                        var targets = e.Objects.OfType<WIVSMAudioTrack>();
                        foreach (var track in targets)
                        {
                            var items = track.Parts.OfType<WIVSMAudioPart>();
                            foreach (var item in items)
                            {
                                AddAudioBuffer(item);
                            }
                        }
                        break;
                    }
                case VSMNotifyType.DidRemove:
                    {
                        var targets = e.Objects.OfType<WIVSMAudioTrack>();
                        foreach (var track in targets)
                        {
                            var items = track.Parts.OfType<WIVSMAudioPart>();
                            foreach (var item in items)
                            {
                                RemoveAudioBuffer(item);
                            }
                        }
                        break;
                    }
                default:
                    break;
            }
            return;
        }

        if (t == typeof(WIVSMAudioPart))
        {
            switch (n)
            {
                case VSMNotifyType.DidInsert:
                    {
                        var targets = e.Objects.OfType<WIVSMAudioPart>();
                        foreach (var part in targets)
                        {
                            AddAudioBuffer(part);
                        }
                        break;
                    }
                case VSMNotifyType.DidRemove:
                    {
                        var targets = e.Objects.OfType<WIVSMAudioPart>();
                        foreach (var part in targets)
                        {
                            RemoveAudioBuffer(part);
                        }
                        break;
                    }
                case VSMNotifyType.DidUpdateWaveFile:
                    {
                        var targets = e.Objects.OfType<WIVSMAudioPart>();
                        foreach (var part in targets)
                        {
                            ReplaceAudioBuffer(part);
                        }
                        break;
                    }
                default:
                    break;
            }
            return;
        }
    }

    /// <summary>
    /// 指定された音声パートの音声バッファを追加する<br/>
    /// 音声パートの波形情報を読みとって AugmentedAudioBuffer に格納し、
    /// バッファー マップに音声パートのアドレスをキーに追加する
    /// </summary>
    /// <param name="audioPart">音声パート</param>
    private void AddAudioBuffer(WIVSMAudioPart? audioPart)
    {
        if (audioPart is null)
        {
            return;
        }
        var filePath = audioPart.GetWaveFilePath();
        // A part without a wave path gets no buffer, and an entry it already had is left in place.
        if (filePath is null || string.IsNullOrEmpty(filePath))
        {
            return;
        }

        AugmentedAudioBuffer buffer = new();
        // Only a successful load is stored; the indexer overwrites any earlier buffer of the same
        // part, while a failed load keeps the earlier one.
        if (buffer.Load(filePath))
        {
            // Keyed by the part's nint value; every method converts the part the same way, so one
            // part always maps to one entry.
            audioBuffers[(nint)audioPart] = buffer;
        }
    }

    /// <summary>
    /// 指定された音声パートの音声バッファを削除する<br/>
    /// バッファマップから音声パートのアドレスをキーに音声バッファを削除する
    /// </summary>
    /// <param name="audioPart">音声パート</param>
    private void RemoveAudioBuffer(WIVSMAudioPart? audioPart)
    {
        if (audioPart is null)
        {
            return;
        }
        IntPtr key = (nint)audioPart;
        // Removing a part that has no buffer just returns false.
        audioBuffers.Remove(key);
    }

    /// <summary>
    /// 指定された音声パートの音声バッファを置き換える<br/>
    /// 波形ファイルのパスが変わっている場合、
    /// 音声パートの波形情報を読みとり直し、
    /// AugmentedAudioBuffer に格納する
    /// </summary>
    /// <param name="audioPart">音声パート</param>
    private void ReplaceAudioBuffer(WIVSMAudioPart? audioPart)
    {
        if (audioPart is null)
        {
            return;
        }
        if (audioBuffers.TryGetValue((nint)audioPart, out var buffer))
        {
            // A matching path means the cached buffer is current. E.g. a cached a.wav against a
            // part now on b.wav falls through, loads b.wav and replaces the entry.
            if (buffer.Path == audioPart.GetWaveFilePath())
            {
                return;
            }
        }
        AddAudioBuffer(audioPart);
    }

    /// <summary>
    /// 指定されたVSMシーケンスに含まれる全音声パートの音声バッファを追加する
    /// </summary>
    /// <param name="vsmSequence">VSMシーケンス</param>
    public void AddAllAudioBuffer(WIVSMSequence? vsmSequence)
    {
        // Cleared first so that no buffer from a previous sequence survives; a null sequence
        // leaves the map empty.
        audioBuffers.Clear();
        if (vsmSequence is not null)
        {
            // Flattens the parts of every audio track, keeping only WIVSMAudioPart, which the
            // pattern below then casts.
            var targets = from track in vsmSequence.AudioTracks
                          from part in track.Parts.Where(obj => obj is WIVSMAudioPart)
                          select part;

            foreach (var item in targets)
            {
                if (item is not WIVSMAudioPart part)
                {
                    continue;
                }
                AddAudioBuffer(part);
            }
        }
    }

    /// <summary>
    /// 全音声パートの音声バッファを削除する
    /// </summary>
    public void RemoveAllAudioBuffer()
    {
        audioBuffers.Clear();
    }

    /// <summary>
    /// 指定された音声パートの音声バッファを列挙するための列挙子を返す
    /// </summary>
    /// <param name="audioPart">音声パート</param>
    /// <returns>音声パートの音声バッファを列挙するための列挙子</returns>
    public IVSMSampleEnumerator? GetSampleEnumerator(WIVSMAudioPart audioPart)
    {
        if (audioBuffers.TryGetValue((nint)audioPart, out var audioBuffer))
        {
            // The cached buffer itself serves as the enumerator; null when the part was never
            // loaded, failed to load or was removed.
            return audioBuffer;
        }
        else
        {
            return null;
        }
    }
}
