/*
 * Adds batch and query helpers on top of the clipboard's per-kind native lists. The Push… methods
 * feed a sequence into the single-item push methods. Each stops with false at the first null item
 * or failed push, and items pushed before that stay on the clipboard. The GetFirstPositionPushed…
 * methods walk a list with its count and indexed getter and keep the smallest tick, returning
 * long.MaxValue as a sentinel when nothing is found. ClearAll, HasCopyMidiController and
 * HasCopiedOneTrackObjects reset or inspect several lists at once, enumerating controller and
 * vibrato types through Enum.GetValues.
 */
using System;
using System.Collections.Generic;

namespace Ralleria.VOCALOID.VSM
{
    public partial class WIVSMClipboard : IDisposable
    {
        ////--- ↑共通
        ////--- ↓VOCALOIDで使用するC＃専用処理

        /// <summary>
        /// クリップボードの内容をすべてクリアする。
        /// </summary>
        public void ClearAll()
        {
            ClearMasterVolume();
            ClearMidiPart();
            // Controller and vibrato lists are kept per type, so each enum value is cleared in
            // turn; a new enum member is covered without editing this method. The track-order
            // paste objects are not cleared here.
            foreach (VSMControllerType controllerType in Enum.GetValues(typeof(VSMControllerType)))
            {
                ClearMidiPartController(controllerType);
            }
            ClearNote();
            ClearPanpot();
            ClearTempo();
            ClearTimeSig();
            ClearTrack();
            ClearTrackVolume();
            foreach (VSMVibratoEventType vibratoEventType in Enum.GetValues(typeof(VSMVibratoEventType)))
            {
                ClearVibratoEvent(vibratoEventType);
            }
            ClearAudioPart();
        }

        /// <summary>
        /// インスタンスマネージャのタイムシグニチャを元にプッシュする。 
        /// </summary>
        /// <param name="timesigs">タイムシグニチャのインスタンスマネージャ。</param>
        public bool PushTimeSigs(IEnumerable<WIVSMTimeSig> timesigs)
        {
            // A null sequence returns false before any push; an empty sequence returns true with
            // nothing pushed.
            if (timesigs == null)
            {
                return false;
            }

            foreach (var timesig in timesigs)
            {
                // PushTimeSig returns null both for a null element and for a native failure, so
                // either one stops the loop; time signatures pushed earlier are kept.
                if (PushTimeSig(timesig) == null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// プッシュしているタイムシグニチャのうち、最小位置の絶対ティックを取得する。 
        /// </summary>
        /// <param name="vsmSequence"></param>
        /// <returns></returns>
        public VSMAbsTick GetFirstPositionPushedTimeSigs(WIVSMSequence? vsmSequence)
        {
            // Without a sequence no bar can be turned into a tick, so the long.MaxValue sentinel
            // is returned, the same value an empty list gives.
            if (vsmSequence == null)
            {
                return new(long.MaxValue);
            }
            long posTickFoundMin = long.MaxValue;
            for (ulong index = 0; index < NumTimeSig; index++)
            {
                var timesig = GetTimeSig(index);
                if (timesig != null)
                {
                    // Time signatures are placed by bar, so each PosBar is converted through the
                    // sequence; e.g. if the pushed bars map to ticks 7680 and 3840, the result is
                    // 3840.
                    posTickFoundMin = Math.Min(posTickFoundMin, vsmSequence.GetTickFromBar(timesig.PosBar).Value);
                }
            }
            return (VSMAbsTick)posTickFoundMin;
        }

        /// <summary>
        /// インスタンスマネージャのテンポを元にプッシュする。 
        /// </summary>
        /// <param name="tempos">テンポのインスタンスマネージャ。</param>
        public bool PushTempos(IEnumerable<WIVSMTempo> tempos)
        {
            if (tempos == null)
            {
                return false;
            }

            foreach (var tempo in tempos)
            {
                if (PushTempo(tempo) == null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// プッシュしているテンポのうち、最小位置の相対ティックを取得する。 
        /// </summary>
        public VSMAbsTick GetFirstPositionPushedTempos()
        {
            // Tempos take RelPosTick directly, without a sequence; e.g. pushed tempos at 960 and
            // 480 give 480, and no tempos give long.MaxValue.
            long posTickFoundMin = long.MaxValue;
            for (ulong index = 0; index < NumTempo; index++)
            {
                var tempo = GetTempo(index);
                if (tempo != null)
                {
                    posTickFoundMin = Math.Min(posTickFoundMin, (long)(int)(long)tempo.RelPosTick);
                }
            }
            return (VSMAbsTick)posTickFoundMin;
        }

        /// <summary>
        /// インスタンスマネージャのマスターボリュームを元にプッシュする。 
        /// </summary>
        /// <param name="volumes">マスターボリュームのインスタンスマネージャ。</param>
        public bool PushMasterVolumes(IEnumerable<WIVSMMasterVolume> volumes)
        {
            if (volumes == null)
            {
                return false;
            }

            foreach (var volume in volumes)
            {
                if (PushMasterVolume(volume) == null)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// プッシュしているマスターボリュームのうち、最小位置の相対ティックを取得する。 
        /// </summary>
        public VSMAbsTick GetFirstPositionPushedMasterVolumes()
        {
            // Same scan as for tempos, over master volumes and their RelPosTick.
            long posTickFoundMin = long.MaxValue;
            for (ulong index = 0; index < NumMasterVolume; index++)
            {
                var volume = GetMasterVolume(index);
                if (volume != null)
                {
                    posTickFoundMin = Math.Min(posTickFoundMin, (long)(int)(long)volume.RelPosTick);
                }
            }
            return (VSMAbsTick)posTickFoundMin;
        }

        /// <summary>
        /// インスタンスマネージャのトラックを元にプッシュする。 
        /// </summary>
        /// <param name="tracks">トラックのインスタンスマネージャ。</param>
        public bool PushTracks(IEnumerable<WIVSMTrack> tracks)
        {
            if (tracks == null)
            {
                return false;
            }

            foreach (var track in tracks)
            {
                if (PushTrack(track) == null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// インスタンスマネージャのパートを元にプッシュする。
        /// </summary>
        /// <param name="parts">パートのインスタンスマネージャ。</param>
        public bool PushParts(IEnumerable<WIVSMPart> parts)
        {
            if (parts == null)
            {
                return false;
            }

            foreach (var part in parts)
            {
                // A null part or a part with no parent track ends the push with false; the parent
                // is read below for MIDI parts.
                if (part?.Parent == null)
                {
                    return false;
                }
                if (part.Type == VSMPartType.Midi)
                {
                    // The generic part is rewrapped as the typed wrapper before pushing. Parts
                    // whose Type is neither Midi nor Audio are skipped without failing.
                    var midiPart = new WIVSMMidiPart(part);
                    // クリップボードにプッシュしたパートのトラックビュー種別を残しておく
                    midiPart.SetClipboardParentTrackType(part.Parent.Type);
                    if (PushMidiPart(midiPart) == null)
                    {
                        return false;
                    }
                }
                else if (part.Type == VSMPartType.Audio)
                {
                    var audioPart = new WIVSMAudioPart(part);
                    if (PushAudioPart(audioPart) == null)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// プッシュしているパートのうち、最小位置の絶対ティックを取得する。
        /// </summary>
        public VSMAbsTick GetFirstPositionPushedParts()
        {
            long posTickFoundMin = long.MaxValue;
            // Both lists empty: returns the sentinel at once.
            if (NumMidiPart == 0 && NumAudioPart == 0)
            {
                return (VSMAbsTick)posTickFoundMin;
            }

            for (ulong index = 0; index < NumMidiPart; index++)
            {
                var midiPart = GetMidiPart(index);
                if (midiPart != null)
                {
                    // MIDI parts use AbsPosTick and audio parts use AbsBeginTick, and the minimum
                    // spans both lists; e.g. a MIDI part at 1920 and an audio part at 960 give
                    // 960.
                    posTickFoundMin = Math.Min(posTickFoundMin, midiPart.AbsPosTick.Value);
                }
            }

            for (ulong index = 0; index < NumAudioPart; index++)
            {
                var audioPart = GetAudioPart(index);
                if (audioPart != null)
                {
                    posTickFoundMin = Math.Min(posTickFoundMin, audioPart.AbsBeginTick.Value);
                }
            }

            return (VSMAbsTick)posTickFoundMin;
        }

        /// <summary>
        /// インスタンスマネージャのトラックのボリュームを元にプッシュする。
        /// </summary>
        /// <param name="volumes">トラックのボリュームのインスタンスマネージャ。</param>
        public bool PushTrackVolumes(IEnumerable<WIVSMTrackVolume> volumes)
        {
            if (volumes == null)
            {
                return false;
            }

            foreach (var volume in volumes)
            {
                if (PushTrackVolume(volume) == null)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// プッシュしているトラックのボリュームのうち、最小位置の絶対ティックを取得する。
        /// </summary>
        public VSMAbsTick GetFirstPositionPushedTrackVolumes()
        {
            long posTickFoundMin = long.MaxValue;
            for (ulong index = 0; index < NumTrackVolume; index++)
            {
                var volume = GetTrackVolume(index);
                if (volume != null)
                {
                    // Uses each volume's RelPosTick value; an empty list leaves long.MaxValue.
                    posTickFoundMin = Math.Min(posTickFoundMin, volume.RelPosTick.Value);
                }
            }
            return (VSMAbsTick)posTickFoundMin;
        }

        /// <summary>
        /// インスタンスマネージャのトラックのパンポットを元にプッシュする。
        /// </summary>
        /// <param name="panpots">トラックのパンポットのインスタンスマネージャ。</param>
        public bool PushPanpots(IEnumerable<WIVSMPanpot> panpots)
        {
            if (panpots == null)
            {
                return false;
            }

            foreach (var panpot in panpots)
            {
                if (PushPanpot(panpot) == null)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// プッシュしているトラックのパンポットのうち、最小位置の絶対ティックを取得する。
        /// </summary>
        public VSMAbsTick GetFirstPositionPushedPanpots()
        {
            long posTickFoundMin = long.MaxValue;
            for (ulong index = 0; index < NumPanpot; index++)
            {
                var panpot = GetPanpot(index);
                if (panpot != null)
                {
                    posTickFoundMin = Math.Min(posTickFoundMin, panpot.RelPosTick.Value);
                }
            }
            return (VSMAbsTick)posTickFoundMin;
        }

        /// <summary>
        /// MIDIコントローラがコピーされているかどうかを判定する。 
        /// </summary>
        public bool HasCopyMidiController()
        {
            // Returns true at the first counted type with at least one entry. It returns false
            // when every list is empty, or when only the three skipped types hold entries.
            foreach (VSMControllerType controllerType in Enum.GetValues(typeof(VSMControllerType)))
            {
                // Ai専用データであるダイナミクスコントローラー、ピッチベンドコントローラー、ウェイトコントローラーはチェック対象から除外する
                bool skip = controllerType switch
                {
                    VSMControllerType.DynamicsHmm => true,
                    VSMControllerType.PitchBendHmm => true,
                    VSMControllerType.WeightHmm => true,
                    _ => false,
                };
                if (skip)
                {
                    continue;
                }
                if (0 < GetNumMidiPartController(controllerType))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True only when every pushed MIDI part, audio part, track volume and panpot has the same
        /// parent track, and a parent was found at all. Time signatures, tempos, master volumes,
        /// notes and controllers are not considered. The first non-null Parent becomes the
        /// reference, and later parents are compared with WIVSMTrack.Equals.
        /// </summary>
        public bool HasCopiedOneTrackObjects()
        {
            WIVSMTrack? baseCopiedTrack = null;

            // パート
            for (ulong index = 0; index < NumMidiPart; index++)
            {
                var copiedPart = GetMidiPart(index);
                if (copiedPart != null)
                {
                  if ((baseCopiedTrack == null))
                  {
                    // If this part's Parent is null the reference stays unset, and the next item's
                    // parent is tried.
                    baseCopiedTrack = copiedPart.Parent;
                  }
                  else if (!baseCopiedTrack.Equals(copiedPart.Parent))
                  {
                    return false;
                  }
                }
            }

            for (ulong index = 0; index < NumAudioPart; index++)
            {
                var copiedAudioPart = GetAudioPart(index);
                if (copiedAudioPart != null)
                {
                  if (baseCopiedTrack == null)
                  {
                    baseCopiedTrack = copiedAudioPart.Parent;
                  }
                  else if (!baseCopiedTrack.Equals(copiedAudioPart.Parent))
                  {
                    return false;
                  }
                }
            }

            // トラックボリューム
            for (ulong index = 0; index < NumTrackVolume; index++)
            {
                var copiedTrackVolume = GetTrackVolume(index);
                if (copiedTrackVolume != null)
                {
                    if (baseCopiedTrack == null)
                    {
                        baseCopiedTrack = copiedTrackVolume.Parent;
                    }
                    else if (!baseCopiedTrack.Equals(copiedTrackVolume.Parent))
                    {
                        return false;
                    }
                }
            }

            // パンポット
            for (ulong index = 0; index < NumPanpot; index++)
            {
                var copiedPanpot = GetPanpot(index);
                if (copiedPanpot != null)
                {
                    if (baseCopiedTrack == null)
                    {
                        baseCopiedTrack = copiedPanpot.Parent;
                    }
                    else if (!baseCopiedTrack.Equals(copiedPanpot.Parent))
                    {
                        return false;
                    }
                }
            }

            // An empty clipboard, or one whose checked items all have null parents, gives false.
            return baseCopiedTrack != null;
        }

        /// <summary>
        /// クリップボードからトラックの入れ替え貼り付け用オブジェクトの一覧を取得する。
        /// </summary>
        /// <returns>トラックの入れ替え貼り付け用オブジェクトの一覧</returns>
        public List<WIVSMClipboardTrackOrderPasteObject> GetTrackOrderPasteObjects()
        {
            // Entries whose native pointer is zero are dropped, so the list can be shorter than
            // NumTrackOrderPasteObject.
            var result = new List<WIVSMClipboardTrackOrderPasteObject>();
            for (ulong index = 0; index < NumTrackOrderPasteObject; ++index)
            {
                var trackOrderObject = GetTrackOrderPasteObject(index);
                if (trackOrderObject != null)
                {
                    result.Add(trackOrderObject);
                }
            }
            return result;
        }
    }
}
