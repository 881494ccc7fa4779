/*
 * Extension methods on VSM.WIVSMSequence that read and edit a sequence along its time axis: they
 * collect the singer and voice-changer names in use, snap ticks to bar lines or to a quantize
 * grid, and compute a loop range while a marker is dragged. They also insert silence into, or
 * delete a span of time from, every timeline: time signatures, tempos, master volume, track parts,
 * volume and panpot. InsertSilence and DeleteTime run their private helpers in a fixed order: the
 * time-signature track first, then the tempo and master-volume track, then each track's parts and
 * automation. Each step returns a bool, and the caller stops at the first false; steps that
 * already ran are not undone here. Shifting code walks events in the direction that keeps a moved
 * event from landing on one that has not moved yet.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralleria.VOCALOID
{
    // WIVSMSequenceの拡張メソッド
    public static class WIVSMSequenceExtension
    {
        #region Used Voice Bank and Voice Changer Target

        // 返回sequence中所有使用的歌手名。
        // 顺序不保证，不包含空字符串。
        public static HashSet<string> UsedVoiceBankNames(this VSM.WIVSMSequence sequence)
        {
            // A null sequence or null MidiParts gives an empty set instead of null, so callers can
            // enumerate the result without a check.
            if (sequence == null || sequence.MidiParts == null)
                return new HashSet<string>();
            // Parts whose VoiceBank() is null, or whose name is empty, map to an empty string and
            // are filtered out. The HashSet keeps one entry when several parts share a singer.
            return sequence.MidiParts
                .Select(part => part.VoiceBank()?.Name ?? string.Empty)
                .Where(name => !string.IsNullOrEmpty(name))
                .ToHashSet();
        }

        // 返回sequence中所有使用的VoiceChangerTarget名。
        // 顺序不保证，不包含空字符串。
        public static HashSet<string> UsedVoiceChangerTargetNames(this VSM.WIVSMSequence sequence)
        {
            // Same scheme as UsedVoiceBankNames, applied to audio parts and their
            // VoiceChangerTarget.
            if (sequence == null || sequence.AudioParts == null)
                return new HashSet<string>();
            return sequence.AudioParts
                .Select(part => part.VoiceChangerTarget()?.Name ?? string.Empty)
                .Where(name => !string.IsNullOrEmpty(name))
                .ToHashSet();
        }

        #endregion

        #region Bar Snapping

        // tickの小節単位での量子化
        // Down: tick以下の小節始点のうち最大のもの
        // Up: tickより厳密に大きい小節始点のうち最小のもの
        // Nearest: DownまたはUpのうちtickに近いもの。同じならUpを返す。
        public static VSM.VSMAbsTick GetBarQuantizedTick(this VSM.WIVSMSequence vsmSequence, VSM.VSMAbsTick tick, QuantizeStrategy strategy)
        {
            // With no sequence there is no bar grid, so the tick comes back unchanged.
            if (vsmSequence == null)
                return tick;

            switch (strategy)
            {
                case QuantizeStrategy.Down:
                    {
                        // Finds the bar that contains tick and returns that bar's start. A tick
                        // already on a bar start therefore returns itself.
                        VSM.VSMBeatTime beatTimeOnTick = vsmSequence.GetBeatTimeFromTick(tick);
                        return vsmSequence.GetTickFromBar(beatTimeOnTick.Bar);
                    }
                case QuantizeStrategy.Up:
                    {
                        // Looks up the bar holding tick - 1 and returns the start of the following
                        // bar. With 1920-tick bars, tick 1921 gives 3840, while tick 1920 looks up
                        // 1919 in the first bar and gives 1920, so a tick on a bar start maps back
                        // to itself.
                        VSM.VSMBeatTime beatTimeOnPrevTick = vsmSequence.GetBeatTimeFromTick(tick - 1);
                        return vsmSequence.GetTickFromBar(beatTimeOnPrevTick.Bar + 1);
                    }
                case QuantizeStrategy.Nearest:
                    {
                        VSM.VSMAbsTick downValue = GetBarQuantizedTick(vsmSequence, tick, QuantizeStrategy.Down);
                        VSM.VSMAbsTick upValue = GetBarQuantizedTick(vsmSequence, tick, QuantizeStrategy.Up);
                        // The strict < sends ties to upValue. Example: with bars at 0 and 1920,
                        // tick 960 is 960 from each side, and 960 < 960 is false, so the result is
                        // 1920.
                        return tick - downValue < upValue - tick ? downValue : upValue;
                    }
                // None and any unlisted strategy leave the tick as it is.
                case QuantizeStrategy.None:
                default:
                    return tick;
            }
        }

        // ループ範囲を計算する
        // - 範囲の長さがDesign.Sequence.minLoopDuration未満になる場合、動かした端はもう一方の端に吸着する
        // - 始端と終端は0未満にならないように調整される
        // - 範囲の始端が終端よりも大きくなる場合、入れ替える
        public static VSM.VSMTickRange CalcLoopRange(this VSM.WIVSMSequence vsmSequence, bool isStartMarker, long posTick, bool allowReverse)
        {
            // Without a sequence there is no current loop to adjust, so an empty range at tick 0
            // is returned.
            if (vsmSequence == null)
                return new VSM.VSMTickRange(0, 0);

            int minimumLength = Design.Sequence.minLoopDuration;
            int initBegin;
            int initEnd;
            // Dragging the start marker keeps the current end fixed and computes only the new
            // begin; the else branch mirrors this for the end marker.
            if (isStartMarker)
            {
                initEnd = vsmSequence.LoopRange.End;
                if (MathHelper.RoundUnit(posTick - vsmSequence.LoopRange.End, minimumLength) == 0)
                {
                    // ポインタが終端と近い場合、長さが下限より小さくならないように吸着を優先
                    initBegin = vsmSequence.LoopRange.End;
                }
                else if (posTick < vsmSequence.LoopRange.End)
                {
                    // Caps begin at End - minimumLength so the loop keeps its minimum length.
                    // Example: End 1920 and minimumLength 480 with the pointer at 1700 give begin
                    // = min(1700, 1440) = 1440.
                    initBegin = Math.Min((int)posTick, vsmSequence.LoopRange.End - minimumLength);
                }
                else if (allowReverse)
                {
                    // The pointer is past the end: begin is pushed to at least End +
                    // minimumLength, and Normalize later swaps the two ends, so the old end
                    // becomes the begin.
                    initBegin = Math.Max((int)posTick, vsmSequence.LoopRange.End + minimumLength);
                }
                else
                {
                    // Without allowReverse, dragging the start past the end collapses the range
                    // onto the end marker.
                    initBegin = vsmSequence.LoopRange.End;
                }
            }
            else
            {
                initBegin = vsmSequence.LoopRange.Begin;
                if (MathHelper.RoundUnit(posTick - vsmSequence.LoopRange.Begin, minimumLength) == 0)
                {
                    // ポインタが始端と近い場合、長さが下限より小さくならないように吸着を優先
                    initEnd = vsmSequence.LoopRange.Begin;
                }
                else if (posTick < vsmSequence.LoopRange.Begin)
                {
                    if (allowReverse)
                    {
                        // Mirror of the start-marker case: end goes to at most Begin -
                        // minimumLength, and Normalize then makes it the begin.
                        initEnd = Math.Min((int)posTick, vsmSequence.LoopRange.Begin - minimumLength);
                    }
                    else
                    {
                        // Without allowReverse, dragging the end before the begin collapses the
                        // range onto the begin marker.
                        initEnd = vsmSequence.LoopRange.Begin;
                    }
                }
                else
                {
                    // Holds end at least minimumLength after Begin. Example: Begin 0 and
                    // minimumLength 480 with the pointer at 100 give end 480.
                    initEnd = Math.Max((int)posTick, vsmSequence.LoopRange.Begin + minimumLength);
                }
            }

            // Clamping runs after the minimum-length step, so near tick 0 the range can end up
            // shorter than minimumLength. Example: Begin 200 with the end dragged below it gives
            // end ≤ -280, which clamps to 0, leaving [0, 200].
            initBegin = Math.Max(initBegin, 0);
            initEnd = Math.Max(initEnd, 0);

            VSM.VSMTickRange range = new VSM.VSMTickRange(initBegin, initEnd);
            // Here a reversed drag becomes a forward range; which input ended up as begin does not
            // matter to the caller.
            range.Normalize();
            return range;
        }
        #endregion

        #region Insert Silence

        // 時刻範囲[range.Begin, range.End)に空白を挿入する。テンポも合わせて移動するかどうかはshouldEditTempoで選べます。
        //  1. range.Begin以降に始まるパートはrange.DurationTickだけ後ろに移動し、
        //  2. range.Beginをまたぐパートはrange.Beginで切断して空白を挿入し、
        //  3. 拍子情報は小節単位で、マスターボリューム・ボリューム・パンはrange.DurationTickだけ後ろに移動する
        public static bool InsertSilence(this VSM.WIVSMSequence vsmSequence, VSM.VSMTickRange range, bool shouldEditTempo)
        {
            if (vsmSequence == null)
                return false;

            // Time signatures go first and are shifted by whole bars. If this step fails, nothing
            // else has been touched yet.
            if (!InsertSpaceIntoTimeSigTrack(vsmSequence, range))
                return false;

            if (shouldEditTempo)
            {
                // Only tempos strictly after range.Begin move, so a tempo exactly at Begin stays
                // and still applies before the gap. Walking from the latest tempo backwards means
                // a tempo is never moved onto the position of one that has not moved yet.
                foreach (VSM.WIVSMTempo tempo in vsmSequence.Tempos
                    .Where(tempo => range.Begin < tempo.RelPosTick)
                    .OrderByDescending(tempo => tempo.RelPosTick))
                {
                    if (!vsmSequence.MoveTempo(tempo.RelPosTick + range.DurationTick, tempo))
                        return false;
                }
            }

            // Master volume is shifted before the tracks, using the same interpolation scheme as
            // the per-track automation.
            if (!InsertSpaceIntoMainTrack(vsmSequence, range))
                return false;

            foreach (VSM.WIVSMTrack track in vsmSequence.Tracks)
            {
                // Parts starting at or after range.Begin move back by the full duration. The move
                // goes through the part's parent track, so a part with no parent makes the whole
                // call fail.
                foreach (VSM.WIVSMPart part in track.Parts.Where(part => range.Begin <= part.AbsBeginTick))
                {
                    if (part.Parent?.MovePart(part.AbsPosTick + range.DurationTick, part.Parent, part) != true)
                        return false;
                }

                // This runs after the move loop: moved parts now start at range.End or later, so
                // only parts that straddle range.Begin match here.
                foreach (VSM.WIVSMPart part in track.Parts.Where(part => part.AbsBeginTick < range.Begin && range.Begin < part.AbsEndTick))
                {
                    if (!InsertSilenceIntoPart(part, range))
                        return false;
                }

                // Automation is shifted per track after that track's parts, using the same
                // split-and-hold rule as the master volume.
                if (!InsertSpaceIntoVolumeAutomation(track, range) ||
                    !InsertSpaceIntoPanpotAutomation(track, range))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Opens a gap of range.DurationTick inside a single part that strictly straddles
        /// range.Begin, keeping it as one part for MIDI or as two parts for audio.
        /// </summary>
        private static bool InsertSilenceIntoPart(VSM.WIVSMPart part, VSM.VSMTickRange range)
        {
            if (part == null)
                return false;
            // A part that starts at or after Begin, or ends at or before it, has nothing to split,
            // and the call is refused.
            if (range.Begin <= part.AbsBeginTick || part.AbsEndTick.Value <= range.Begin)
                return false;

            switch (part)
            {
                case VSM.WIVSMMidiPart midiPart:
                    {
                        // The split point is expressed relative to the part's position, because
                        // DividePart takes a relative tick.
                        VSM.VSMRelTick relRange = new((long)range.Begin - midiPart.AbsPosTick.Value);
                        // DividePart leaves the left half in midiPart and returns the right half.
                        VSM.WIVSMMidiPart? rightPart = midiPart.Parent?.DividePart(relRange, midiPart);
                        if (rightPart == null)
                            return false;
                        // The right half is copied to start at range.End, and then the original
                        // right half is removed. This is how the tail gets pushed past the gap.
                        VSM.WIVSMMidiPart? duplicatedRightPart = rightPart.Parent
                            ?.DuplicatePart((long)range.End, rightPart);
                        if (duplicatedRightPart == null)
                            return false;
                        if (rightPart.Parent?.RemovePart(rightPart) != true)
                            return false;
                        // Joining the left half with the moved copy gives one part with an empty
                        // stretch in it. Example: a part over 0–1920 with range 960–1440 becomes
                        // one part over 0–2400 with no notes between 960 and 1440.
                        VSM.WIVSMMidiPart? joinedPart = midiPart.Parent
                            ?.JoinParts([midiPart, duplicatedRightPart]);
                        if (joinedPart == null)
                            return false;
                        // Phonemes are reset because the notes around the cut now sit in a
                        // different context.
                        if (!joinedPart.ResetPhonemes())
                            return false;
                        return true;
                    }
                case VSM.WIVSMAudioPart audioPart:
                    {
                        // The whole audio part is copied DurationTick later. Only its region
                        // decides which audio each copy plays.
                        VSM.WIVSMAudioPart? digitalPart =
                            audioPart.Parent?.DuplicatePart(audioPart.AbsPosTick + range.DurationTick, audioPart);
                        if (digitalPart == null)
                            return false;
                        VSM.VSMAudioPartRegion origRegion = audioPart.Region;
                        // The original's region end is pulled in by the amount of the part lying
                        // after range.Begin (AbsEndTick - range.Begin), so it stops sounding at
                        // range.Begin.
                        VSM.VSMAudioPartRegion newRegion =
                            new(origRegion.TickBegin, (int)(origRegion.TickEnd - audioPart.AbsEndTick.Value + range.Begin));
                        // The copy plays exactly the remaining tail, from the new cut point to the
                        // old region end; because the copy sits DurationTick later, that tail
                        // starts at range.End.
                        VSM.VSMAudioPartRegion digitalRegion =
                            new(newRegion.TickEnd, origRegion.TickEnd);
                        if (!audioPart.SetRegion(newRegion) || !digitalPart.SetRegion(digitalRegion))
                            return false;
                        return true;
                    }
                default:
                    // Part types other than MIDI and audio are not handled and report failure.
                    return false;
            }
        }

        private static bool InsertSpaceIntoTimeSigTrack(VSM.WIVSMSequence vsmSequence, VSM.VSMTickRange range)
        {
            if (vsmSequence == null)
                return false;
            // Every later time signature moves by the bar count computed from this one.
            VSM.WIVSMTimeSig? currentTimeSig = vsmSequence.GetTimeSig(range.Begin, true, false);
            if (currentTimeSig == null)
                return false;

            // Ticks per bar from the signature. Example: with resolution R, 3/4 gives R*4*3/4 =
            // 3R.
            int ticksPerMeasure = Design.Sequence.resolution * 4 * currentTimeSig.Numer / currentTimeSig.Denom;
            // Rounds up to whole bars, so the time signatures can move further than the tick gap.
            // Example: 2000 ticks at 1440 ticks per bar gives ceil(1.39) = 2 bars.
            int measuresToInsert = (int)Math.Ceiling((double)(long)range.DurationTick / ticksPerMeasure);

            // Only signatures after the current one move. Descending order keeps each one from
            // landing on a signature that has not moved yet.
            foreach (VSM.WIVSMTimeSig timeSig in vsmSequence.TimeSigs
                .Where(timeSig => currentTimeSig.PosBar < timeSig.PosBar)
                .OrderByDescending(timeSig => timeSig.PosBar))
            {
                if (!vsmSequence.MoveTimeSig(timeSig.PosBar + measuresToInsert, timeSig))
                    return false;
            }
            return true;
        }

        private static double Lerp(double value1, double value2, double amount)
        {
            // Linear blend: amount 0 gives value1, amount 1 gives value2, 0.5 gives the midpoint.
            return value1 * (1 - amount) + value2 * amount;
        }

        private static double Lerp(double x1, double x2, double y1, double y2, double x)
        {
            // Maps x from the span x1..x2 onto y1..y2. The callers here always pass x1 < x2, with
            // x strictly between them.
            return Lerp(y1, y2, (x - x1) / (x2 - x1));
        }

        private static bool InsertSpaceIntoMainTrack(VSM.WIVSMSequence vsmSequence, VSM.VSMTickRange range)
        {
            if (vsmSequence == null)
                return false;

            VSM.VSMRelTick inserted = range.DurationTick;
            VSM.VSMRelTick splitTick = (long)range.Begin;

            // SkipWhile relies on the events being sorted by position: the result is every event
            // from the first one at or after the split point.
            VSM.WIVSMMasterVolume[] masterVolumes = vsmSequence.MasterVolumes.SkipWhile(x => x.RelPosTick < splitTick).ToArray();

            VSM.WIVSMMasterVolume? right = masterVolumes.FirstOrDefault();
            // No event at or after the split point means nothing needs to move.
            if (right == null)
                return true;

            // Records whether an event sits exactly at the split point; that case is handled
            // differently once everything has moved.
            bool flag1 = right.RelPosTick == splitTick;
            // The original position is saved, because right is moved in the loop below and the
            // interpolation needs where it was.
            VSM.VSMRelTick tick2 = right.RelPosTick;
            // Reverse order moves the latest event first, so no event is moved onto one that has
            // not shifted yet.
            foreach (VSM.WIVSMMasterVolume masterVolume in masterVolumes.Reverse())
            {
                if (!vsmSequence.MoveMasterVolume(masterVolume.RelPosTick + inserted, masterVolume))
                    return false;
            }
            if (flag1)
            {
                // The event at the split point now sits after the gap. If no event follows it, or
                // the next one has the same value, moving it back to the split point keeps the
                // level flat across the gap with one event.
                VSM.WIVSMMasterVolume? next = right.Next;
                if (next == null || next.Value == right.Value)
                {
                    if (!vsmSequence.MoveMasterVolume(splitTick, right))
                        return false;
                }
                else
                {
                    // Otherwise a copy is left at the split point, so the value holds flat across
                    // the gap and the original ramp resumes after it.
                    if (vsmSequence.DuplicateMasterVolume(splitTick, right) == null)
                        return false;
                }
            }
            else
            {
                VSM.WIVSMMasterVolume? prev = right.Prev;
                // An event after the split with none before it returns false rather than shifting
                // silently.
                if (prev == null)
                    return false;

                // Equal neighbours form a flat line, so the shifted layout already holds that
                // value across the gap.
                if(prev.Value == right.Value)
                    return true;

                // Interpolates the level at the split using the pre-move positions, then places it
                // at both edges of the gap. Example: prev value 0 at tick 0 and right value 100 at
                // tick 1000, split at 400, gives 40 at 400 and at 400 + inserted.
                int tempoValue = (int)Lerp(prev.RelPosTick.Value, tick2.Value, prev.Value, right.Value, splitTick.Value);
                if (vsmSequence.InsertMasterVolume(splitTick, tempoValue) == null
                    || vsmSequence.InsertMasterVolume(splitTick + inserted, tempoValue) == null)
                    return false;
            }
            return true;
        }

        private static bool InsertSpaceIntoVolumeAutomation(VSM.WIVSMTrack track, VSM.VSMTickRange range)
        {
            if (track == null)
                return false;

            VSM.VSMRelTick inserted = range.DurationTick;
            VSM.VSMRelTick splitTick = (long)range.Begin;

            // Same split-and-hold scheme as InsertSpaceIntoMainTrack, applied to one track's
            // volume events.
            VSM.WIVSMTrackVolume[] volumes = track.Volumes.SkipWhile(x => x.RelPosTick < splitTick).ToArray();

            VSM.WIVSMTrackVolume? right = volumes.FirstOrDefault();
            if (right == null)
                return true;

            bool flag1 = right.RelPosTick == splitTick;
            VSM.VSMRelTick tick = right.RelPosTick;
            foreach (VSM.WIVSMTrackVolume volume in volumes.Reverse())
            {
                if (!track.MoveVolume(volume.RelPosTick + inserted, volume))
                    return false;
            }
            if (flag1)
            {
                VSM.WIVSMTrackVolume? next = right.Next;
                if (next == null || next.Value == right.Value)
                {
                    if (!track.MoveVolume(splitTick, right))
                        return false;
                }
                else
                {
                    if (track.DuplicateVolume(splitTick, right) == null)
                        return false;
                }
            }
            else
            {
                VSM.WIVSMTrackVolume? prev = right.Prev;
                if (prev == null)
                    return false;

                if (prev.Value == right.Value)
                    return true;

                // Interpolated at the split from the pre-move position of right, then written at
                // both gap edges so the level stays flat through the inserted silence.
                int value = (int)Lerp(prev.RelPosTick.Value, tick.Value, prev.Value, right.Value, splitTick.Value);
                if (track.InsertVolume(splitTick, value) == null || track.InsertVolume(splitTick + inserted, value) == null)
                    return false;
            }
            return true;
        }

        private static bool InsertSpaceIntoPanpotAutomation(VSM.WIVSMTrack track, VSM.VSMTickRange range)
        {
            if (track == null)
                return false;

            VSM.VSMRelTick inserted = range.DurationTick;
            VSM.VSMRelTick splitTick = (long)range.Begin;

            // Same split-and-hold scheme as InsertSpaceIntoMainTrack, applied to one track's
            // panpot events.
            VSM.WIVSMPanpot[] panpots = track.Panpots.SkipWhile(x => x.RelPosTick < splitTick).ToArray();

            VSM.WIVSMPanpot? right = panpots.FirstOrDefault();
            if (right == null)
                return true;

            bool flag1 = right.RelPosTick == splitTick;
            VSM.VSMRelTick tick = right.RelPosTick;
            foreach (VSM.WIVSMPanpot panpot in panpots.Reverse())
            {
                if (!track.MovePanpot(panpot.RelPosTick + inserted, panpot))
                    return false;
            }
            if (flag1)
            {
                VSM.WIVSMPanpot? next = right.Next;
                if (next == null || next.Value == right.Value)
                {
                    if (!track.MovePanpot(splitTick, right))
                        return false;
                }
                else
                {
                    if (track.DuplicatePanpot(splitTick, right) == null)
                        return false;
                }
            }
            else
            {
                VSM.WIVSMPanpot? prev = right.Prev;
                if (prev == null)
                    return false;

                if (prev.Value == right.Value)
                    return true;

                // The pan value at the split is interpolated and held across the gap, as for
                // volume.
                int value = (int)Lerp(prev.RelPosTick.Value, tick.Value, prev.Value, right.Value, splitTick.Value);
                if (track.InsertPanpot(splitTick, value) == null || track.InsertPanpot(splitTick + inserted, value) == null)
                    return false;
            }
            return true;
        }
        #endregion

        #region Delete Time

        // 時刻範囲[range.Begin, range.End)をシーケンス上から削除し、range.End以降のイベントをrange.DurationTickだけ前に詰める。
        // range.DurationTickが0ならtrue、負ならfalseを返す。
        // パートは削除範囲の始端と終端で切断し、範囲内のパートを削除する。
        // 拍子情報は小節単位で削除し、始端と終端で拍子が異なる場合は終端の拍子を始端の小節に挿入する。
        // マスターボリューム・ボリューム・パンは範囲の両端に補間した値を挿入してから、範囲内のイベントを削除する。
        // テンポ情報を編集するかどうかはshouldEditTempoで選べる。
        public static bool DeleteTime(this VSM.WIVSMSequence vsmSequence, VSM.VSMTickRange range, bool shouldEditTempo)
        {
            if (vsmSequence == null)
                return false;
            if(range.DurationTick == 0)
                return true;
            if (range.DurationTick < 0)
                return false;

            // Time signatures are handled first and master volume second. Then each track is
            // processed, and tempos come last.
            if (!DeleteTimeInTimeSigTrack(vsmSequence, range))
                return false;

            if (!DeleteTimeInMainTrack(vsmSequence, range))
                return false;

            foreach (VSM.WIVSMTrack track in vsmSequence.Tracks)
            {
                // After splitting at both ends, no part straddles a range boundary: every part
                // lies wholly before, inside or after the deleted span.
                if (!DivideParts(track, range.End))
                    return false;
                if (!DivideParts(track, range.Begin))
                    return false;

                // Parts wholly inside the span are removed; the pieces left outside it stay.
                foreach (var part in track.Parts.Where(x => range.Begin <= x.AbsBeginTick && x.AbsEndTick <= range.End))
                {
                    if (!track.RemovePart(part))
                        return false;
                }

                // Parts at or after range.End close the gap. Tempos are edited only after this, so
                // MovePart's tick–time conversions for trimmed audio still use the unchanged tempo
                // map.
                foreach (var part in track.Parts.Where(x => range.End <= x.AbsBeginTick))
                {
                    if (!MovePart(vsmSequence, part, -range.DurationTick.Value))
                        return false;
                }

                if (!DeleteTimeInVolumeAutomation(track, range) ||
                    !DeleteTimeInPanpotAutomation(track, range))
                    return false;
            }

            // Tempo editing is optional and runs last; see the note on the part-moving loop above.
            if (shouldEditTempo && !DeleteTimeInTempoTrack(vsmSequence, range))
                return false;

            return true;
        }

        private static bool DeleteTimeInTimeSigTrack(VSM.WIVSMSequence vsmSequence, VSM.VSMTickRange range)
        {
            if (vsmSequence == null)
                return false;
            if (range.DurationTick == 0)
                return true;
            if (range.DurationTick < 0)
                return false;
            // The signatures in force at both ends are compared below to decide whether a
            // signature must be inserted.
            VSM.WIVSMTimeSig? currentTimeSigAtTheBegin = vsmSequence.GetTimeSig(range.Begin, true, false);
            VSM.WIVSMTimeSig? currentTimeSigAtTheEnd = vsmSequence.GetTimeSig(range.End, true, false);
            if (currentTimeSigAtTheBegin == null || currentTimeSigAtTheEnd == null)
                return false;

            int beginBar = vsmSequence.GetMostRecentBarFromTick(range.Begin);
            int endBar = vsmSequence.GetMostRecentBarFromTick(range.End);
            // Bars are removed as whole units. A span that starts and ends in the same bar removes
            // none, and the method returns true.
            int bars = endBar - beginBar;
            if (bars == 0)
                return true;

            // When the signatures at the two ends differ, the end's signature is placed at
            // beginBar, so the bars that slide back keep their signature.
            if (currentTimeSigAtTheBegin.Numer != currentTimeSigAtTheEnd.Numer
                || currentTimeSigAtTheBegin.Denom != currentTimeSigAtTheEnd.Denom)
            {
                if (vsmSequence.InsertTimeSig(beginBar, currentTimeSigAtTheEnd.Value) == null)
                    return false;
            }

            // Removes signatures in (beginBar, endBar]; a signature exactly at beginBar, including
            // one just inserted, is kept.
            var removeTarget = vsmSequence.TimeSigs.Where(timeSig => timeSig != null && beginBar < timeSig.PosBar && timeSig.PosBar <= endBar);
            if (!vsmSequence.RemoveTimeSigsEx(removeTarget))
                return false;

            // Later signatures move earlier by the bar count, walked in ascending order so none
            // lands on an unmoved one.
            foreach (VSM.WIVSMTimeSig timeSig in vsmSequence.TimeSigs.Where(timeSig => timeSig != null && endBar < timeSig.PosBar))
            {
                if (!vsmSequence.MoveTimeSig(timeSig.PosBar - bars, timeSig))
                    return false;
            }
            return true;
        }

        private static bool DeleteTimeInTempoTrack(VSM.WIVSMSequence vsmSequence, VSM.VSMTickRange range)
        {
            if (vsmSequence == null)
                return false;
            if (range.DurationTick == 0)
                return true;
            if (range.DurationTick < 0)
                return false;

            // Positions are taken from a snapshot, so the insert and remove calls below do not
            // shift these indices.
            List<VSM.WIVSMTempo> tempos = vsmSequence.Tempos.Where(x => x != null).ToList();
            List<long> posTicks = tempos.Select(x => x.RelPosTick.Value).ToList();

            // The returned index is used directly. The check after it keeps only the case where
            // that tempo lies inside [Begin, End).
            int rightIdx = posTicks.ReversedLowerBound(range.End);
            if (range.Begin <= posTicks[rightIdx] && posTicks[rightIdx] < range.End)
            {
                // The tempo in force at the end of the span is re-inserted at range.End, so after
                // the cut the music after the gap keeps its tempo.
                if (vsmSequence.InsertTempo(range.End, tempos[rightIdx].Value) == null)
                    return false;
            }

            // Removes the tempos inside the span. The tempo placed at range.End survives and then
            // slides to range.Begin.
            List<VSM.WIVSMTempo> removeTarget = vsmSequence.Tempos.Where(x => x != null && range.Begin <= x.RelPosTick && x.RelPosTick < range.End).ToList();
            if (!vsmSequence.RemoveTempos(removeTarget))
                return false;
            // Shifting back by the duration closes the gap; the order is ascending, and moves go
            // toward earlier ticks.
            foreach (VSM.WIVSMTempo tempo in vsmSequence.Tempos.Where(x => x != null && range.End <= x.RelPosTick))
            {
                if (!vsmSequence.MoveTempo(tempo.RelPosTick - range.DurationTick, tempo))
                    return false;
            }

            return true;
        }

        private static bool DeleteTimeInMainTrack(VSM.WIVSMSequence vsmSequence, VSM.VSMTickRange range)
        {
            if (vsmSequence == null)
                return false;
            if (range.DurationTick == 0)
                return true;
            if (range.DurationTick < 0)
                return false;

            List<VSM.WIVSMMasterVolume> masterVolumes = vsmSequence.MasterVolumes.Where(x => x != null).ToList();
            // Unlike the insert path, an empty master-volume list makes the delete fail.
            if (masterVolumes.Count == 0)
                return false;

            List<long> posTicks = masterVolumes.Select(x => x.RelPosTick.Value).ToList();

            int left = posTicks.LowerBound(range.Begin);
            int right = posTicks.ReversedLowerBound(range.End);

            int leftTick = range.Begin - 1; // range.Beginの値は削除されるので、その直前に補間値を置く。

            // Stops when the lower-bound search finds no index, leaving the events as they are.
            if (left == -1)
                return true;
            // A level is needed just before the cut only when an earlier event lies before
            // leftTick; if one already sits at leftTick, it serves.
            if (left > 0 && posTicks[left - 1] < leftTick)
            {
                long posLeft = posTicks[left - 1];
                long posRight = posTicks[left];
                int valueLeft = masterVolumes[left - 1].Value;
                int valueRight = masterVolumes[left].Value;
                // Integer interpolation between the neighbours. Example: 0 at tick 0 and 100 at
                // tick 1000, with Begin 400, gives leftTick 399 and 0 + 100*399/1000 = 39.
                int valueMiddle = (int)(valueLeft + (valueRight - valueLeft) * (leftTick - posLeft) / (posRight - posLeft));
                if (vsmSequence.InsertMasterVolume(leftTick, valueMiddle) == null)
                    return false;
            }

            VSM.WIVSMMasterVolume rightMasterVolume = masterVolumes[right];
            // An event before End means the level at End must be written explicitly, because
            // events inside the span are about to be removed.
            if (rightMasterVolume.RelPosTick.Value < range.End)
            {
                int valueMiddle;
                if (right == masterVolumes.Count - 1)
                {
                    // With no later event, the last level simply continues to End.
                    valueMiddle = rightMasterVolume.Value;
                }
                else
                {
                    VSM.WIVSMMasterVolume nextRightVolume = masterVolumes[right + 1];
                    long posLeft = rightMasterVolume.RelPosTick.Value;
                    long posRight = nextRightVolume.RelPosTick.Value;
                    int valueLeft = rightMasterVolume.Value;
                    int valueRight = nextRightVolume.Value;
                    // Otherwise the level at End is interpolated toward the next event, so the
                    // curve after the cut is unchanged.
                    valueMiddle = (int)(valueLeft + (valueRight - valueLeft) * (range.End - posLeft) / (posRight - posLeft));
                }
                if (vsmSequence.InsertMasterVolume(range.End, valueMiddle) == null)
                    return false;
            }

            // Removes [Begin, End). The value at Begin-1 lies before the span and is kept; the
            // value at End survives and moves to Begin.
            List<VSM.WIVSMMasterVolume> removeTarget = vsmSequence.MasterVolumes.Where(x => x != null && range.Begin <= x.RelPosTick && x.RelPosTick < range.End).ToList();
            if (!vsmSequence.RemoveMasterVolumes(removeTarget))
                return false;

            // After the shift, the value from End lands at range.Begin, next to the value at
            // Begin-1, joining the two sides of the cut.
            foreach (VSM.WIVSMMasterVolume masterVolume in vsmSequence.MasterVolumes.Where(x => x != null && range.End <= x.RelPosTick))
                if (!vsmSequence.MoveMasterVolume(masterVolume.RelPosTick - range.DurationTick, masterVolume)) // rangeの前に向けて詰める。
                    return false;

            return true;
        }

        /// <summary>
        /// Splits every part of the track that strictly straddles absPosTick into two adjacent
        /// parts. The split method is chosen by the track's type, not the part's.
        /// </summary>
        private static bool DivideParts(VSM.WIVSMTrack track, VSM.VSMAbsTick absPosTick)
        {
            if (track == null)
                return false;
            // Parts starting or ending exactly at absPosTick do not match, so calling this twice
            // at the same tick splits nothing the second time.
            foreach (VSM.WIVSMPart part in track.Parts.Where(x => x.AbsBeginTick < absPosTick && absPosTick < x.AbsEndTick))
            {
                switch (track)
                {
                case VSM.WIVSMMidiTrack midiTrack:
                    {
                        VSM.WIVSMMidiPart? copyPart = new(part);
                        if (copyPart == null)
                            return false;
                        // Divides at absPosTick's offset from the part position, then resets
                        // phonemes on both halves, since each now has a new edge.
                        VSM.WIVSMMidiPart? divided = midiTrack.DividePart(absPosTick - part.AbsPosTick, copyPart);
                        if (divided == null)
                            return false;
                        if (!copyPart.ResetPhonemes())
                            return false;
                        if (!divided.ResetPhonemes())
                            return false;
                        break;
                    }
                case VSM.WIVSMAudioTrack audioTrack:
                    {
                        // The copy starts at the same position as the original; only the regions
                        // below separate the two halves.
                        VSM.WIVSMAudioPart? copyPart = audioTrack.DuplicatePart(part.AbsPosTick, part) as VSM.WIVSMAudioPart;
                        if (copyPart == null)
                            return false;
                        VSM.WIVSMAudioPart originalPart = new(part);
                        VSM.VSMAudioPartRegion origRegion = originalPart.Region;
                        VSM.VSMAudioPartRegion newRegion =
                            new(origRegion.TickBegin, (int)(origRegion.TickEnd - originalPart.AbsEndTick + absPosTick).Value);
                        VSM.VSMAudioPartRegion copyRegion =
                            new(newRegion.TickEnd, origRegion.TickEnd);
                        if (!originalPart.SetRegion(newRegion) || !copyPart.SetRegion(copyRegion))
                            return false;
                        break;
                    }
                default:
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Shifts one part by amountOfTick; negative values move it earlier. The move goes through
        /// the part's parent track.
        /// </summary>
        private static bool MovePart(VSM.WIVSMSequence vsmSequence, VSM.WIVSMPart part, long amountOfTick)
        {
            if (vsmSequence == null || part == null)
                return false;
            switch (part)
            {
            case VSM.WIVSMMidiPart midiPart:
                {
                    VSM.WIVSMMidiTrack? parent = midiPart.Parent;
                    if (parent == null)
                        return false;
                    // A MIDI part is a plain shift of its position.
                    if (!parent.MovePart(midiPart.AbsPosTick + amountOfTick, parent, midiPart))
                        return false;
                    break;
                }
            case VSM.WIVSMAudioPart digitalPart:
                {
                    VSM.VSMAbsTick tickMoveTo;
                    if (digitalPart.Region.TickBegin <= 0)
                    {
                        // 先頭が切り取られていない場合は、そのまま平行移動する。
                        tickMoveTo = digitalPart.AbsPosTick + amountOfTick;
                    }
                    else
                    {
                        // 先頭が切り取られている場合は、パート位置から再生開始位置までの時間を保ったまま移動する。
                        double fixedTime = vsmSequence.GetTimeFromTick(digitalPart.AbsPosTick, digitalPart.AbsBeginTick);
                        VSM.VSMAbsTick tickToProcess = digitalPart.AbsBeginTick + amountOfTick;
                        tickMoveTo = vsmSequence.GetTickFromTime(tickToProcess, -fixedTime);
                    }
                    VSM.WIVSMAudioTrack? parent = digitalPart.Parent;
                    if (parent == null)
                        return false;
                    // A missing parent track or a refused move fails the whole delete.
                    if (!parent.MovePart(tickMoveTo, parent, digitalPart))
                        return false;
                    break;
                }
            default:
                return false;
            }
            return true;
        }

        private static bool DeleteTimeInVolumeAutomation(VSM.WIVSMTrack track, VSM.VSMTickRange range)
        {
            if (track == null)
                return false;
            if (range.DurationTick == 0)
                return true;
            if (range.DurationTick < 0)
                return false;

            // Same scheme as DeleteTimeInMainTrack, applied to one track's volume events:
            // interpolated levels at Begin-1 and End, removal of the span, then a shift back.
            List<VSM.WIVSMTrackVolume> volumes = track.Volumes.Where(x => x != null).ToList();
            if (volumes.Count == 0)
                return false;
            List<long> posTicks = volumes.Select(x => x.RelPosTick.Value).ToList();

            int left = posTicks.LowerBound(range.Begin);
            int right = posTicks.ReversedLowerBound(range.End);

            int leftTick = range.Begin - 1; // range.Beginの値は削除されるので、その直前に補間値を置く。

            if (left == -1)
                return true;
            if (left > 0 && posTicks[left - 1] < leftTick)
            {
                long posLeft = posTicks[left - 1];
                long posRight = posTicks[left];
                int valueLeft = volumes[left - 1].Value;
                int valueRight = volumes[left].Value;
                // The level at Begin-1 is found by integer linear interpolation between the events
                // on either side of range.Begin.
                int valueMiddle = (int)(valueLeft + (valueRight - valueLeft) * (leftTick - posLeft) / (posRight - posLeft));
                if (track.InsertVolume(leftTick, valueMiddle) == null)
                    return false;
            }

            VSM.WIVSMTrackVolume rightVolume = volumes[right];
            if (rightVolume.RelPosTick.Value < range.End)
            {
                int valueMiddle;
                if (right == volumes.Count - 1)
                {
                    valueMiddle = rightVolume.Value;
                }
                else
                {
                    VSM.WIVSMTrackVolume nextRightVolume = volumes[right + 1];
                    long posLeft = rightVolume.RelPosTick.Value;
                    long posRight = nextRightVolume.RelPosTick.Value;
                    int valueLeft = rightVolume.Value;
                    int valueRight = nextRightVolume.Value;
                    // The level at range.End is interpolated toward the next event, or copied when
                    // there is none, so the curve after the cut is unchanged.
                    valueMiddle = (int)(valueLeft + (valueRight - valueLeft) * (range.End - posLeft) / (posRight - posLeft));
                }
                if (track.InsertVolume(range.End, valueMiddle) == null)
                    return false;
            }

            foreach (VSM.WIVSMTrackVolume volume in track.Volumes.Where(x => x != null && range.Begin <= x.RelPosTick && x.RelPosTick < range.End))
            {
                if (!track.RemoveVolume(volume))
                    return false;
            }

            foreach (VSM.WIVSMTrackVolume volume in track.Volumes.Where(x => x != null && range.End <= x.RelPosTick))
                if (!track.MoveVolume(volume.RelPosTick - range.DurationTick, volume)) // rangeの前に向けて詰める。
                    return false;
            return true;
        }

        private static bool DeleteTimeInPanpotAutomation(VSM.WIVSMTrack track, VSM.VSMTickRange range)
        {
            if (track == null)
                return false;
            if (range.DurationTick == 0)
                return true;
            if (range.DurationTick < 0)
                return false;

            // Same scheme as DeleteTimeInMainTrack, applied to one track's panpot events.
            List<VSM.WIVSMPanpot> panpots = track.Panpots.Where(x => x != null).ToList();
            if (panpots.Count == 0)
                return false;
            List<long> posTicks = panpots.Select(x => x.RelPosTick.Value).ToList();

            int left = posTicks.LowerBound(range.Begin);
            int right = posTicks.ReversedLowerBound(range.End);

            int leftTick = range.Begin - 1; // range.Beginの値は削除されるので、その直前に補間値を置く。

            if (left == -1)
                return true;
            if (left > 0 && posTicks[left - 1] < leftTick)
            {
                long posLeft = posTicks[left - 1];
                long posRight = posTicks[left];
                int valueLeft = panpots[left - 1].Value;
                int valueRight = panpots[left].Value;
                // Integer interpolation of the pan at Begin-1, written before the span is removed.
                int valueMiddle = (int)(valueLeft + (valueRight - valueLeft) * (leftTick - posLeft) / (posRight - posLeft));
                if (track.InsertPanpot(leftTick, valueMiddle) == null)
                    return false;
            }

            VSM.WIVSMPanpot rightPanpot = panpots[right];
            if (rightPanpot.RelPosTick.Value < range.End)
            {
                int valueMiddle;
                if (right == panpots.Count - 1)
                {
                    valueMiddle = rightPanpot.Value;
                }
                else
                {
                    VSM.WIVSMPanpot nextRightPanpot = panpots[right + 1];
                    long posLeft = rightPanpot.RelPosTick.Value;
                    long posRight = nextRightPanpot.RelPosTick.Value;
                    int valueLeft = rightPanpot.Value;
                    int valueRight = nextRightPanpot.Value;
                    // The pan at range.End comes from the next event, or is copied from the last
                    // one, and then slides to range.Begin.
                    valueMiddle = (int)(valueLeft + (valueRight - valueLeft) * (range.End - posLeft) / (posRight - posLeft));
                }
                if (track.InsertPanpot(range.End, valueMiddle) == null)
                    return false;
            }

            foreach (VSM.WIVSMPanpot panpot in track.Panpots.Where(x => x != null && range.Begin <= x.RelPosTick && x.RelPosTick < range.End))
            {
                if (!track.RemovePanpot(panpot))
                    return false;
            }

            foreach (VSM.WIVSMPanpot panpot in track.Panpots.Where(x => x != null && range.End <= x.RelPosTick))
                if (!track.MovePanpot(panpot.RelPosTick - range.DurationTick, panpot)) // rangeの前に向けて詰める。
                    return false;
            return true;
        }

        #endregion

        #region Sequence Resolution and Quantize
        // 1拍のtick数。
        public static int GetTicksPerBeatFromTimeSigDenominator(int denominator)
        {
            // Ticks per beat from the denominator. Example: with resolution R, a denominator of 4
            // gives R and a denominator of 8 gives R/2. A denominator of 0 throws
            // DivideByZeroException.
            return Design.Sequence.resolution * 4 / denominator;

        }

        // 1小節のtick数。
        public static int GetTicksPerMeasure(this VSM.WIVSMSequence vsmSequence, VSM.WIVSMTimeSig? timeSig)
        {
            // Falls back to 4/4 when neither a time signature nor a sequence is given. An explicit
            // timeSig takes priority over the sequence default.
            int numer = 4;
            int denom = 4;
            if (timeSig != null)
            {
                numer = timeSig.Numer;
                denom = timeSig.Denom;
            }
            else if (vsmSequence != null)
            {
                VSM.VSMTimeSigEvent value = vsmSequence.DefaultTimeSigValue;
                numer = value.Numer;
                denom = value.Denom;
            }

            // Example: 6/8 with resolution R gives (R/2)*6 = 3R ticks per bar.
            return GetTicksPerBeatFromTimeSigDenominator(denom) * numer;
        }
        // tickのQuantizeTypeEnumでの量子化
        // Up: tick以上でQuantizeTypeEnumの位置に対応する最小のtick値
        // Down: tick以下でQuantizeTypeEnumの位置に対応する最大のtick値
        // Nearest: DownかUpのうちtickに近いほう。同じならDownを返す。
        public static VSM.VSMAbsTick GetQuantizedTick(this VSM.WIVSMSequence vsmSequence, VSM.VSMAbsTick tick, QuantizeStrategy strategy, QuantizeTypeEnum quantize)
        {
            // Quantize Off, strategy None or a null sequence return the tick unchanged.
            if (vsmSequence == null || QuantizeTypeEnum.Off == quantize || QuantizeStrategy.None == strategy)
                return tick;

            ulong index = 0;
            ulong numTimeSigs = vsmSequence.NumTimeSigs;
            VSM.WIVSMTimeSig? timeSig = vsmSequence.GetTimeSig(0ul);
            VSM.WIVSMTimeSig? tempTimeSig = null;

            int ticksPerMeasure;
            // A first signature at bar 0 sets the starting bar length and is skipped by the scan;
            // otherwise the sequence default applies from tick 0.
            if (timeSig != null && timeSig.PosBar < 1)
            {
                ticksPerMeasure = vsmSequence.GetTicksPerMeasure(timeSig);
                ++index;
            }
            else
            {
                ticksPerMeasure = vsmSequence.GetTicksPerMeasure(null);
            }

            int posBar = 0;
            VSM.VSMAbsTick tickAtPosBar = VSM.VSMAbsTick.Zero;
            // Advances to the last signature starting at or before tick. On break, tempTimeSig and
            // index point at the first signature after tick.
            for (; index < numTimeSigs; ++index)
            {
                tempTimeSig = vsmSequence.GetTimeSig(index);
                // A missing signature at a valid index makes the method return tick 0.
                if (tempTimeSig == null)
                    return VSM.VSMAbsTick.Zero;
                int tempPosBar = tempTimeSig.PosBar;
                VSM.VSMAbsTick tempTickAtPosBar = vsmSequence.GetTickFromBar(tempPosBar);
                if (tick < tempTickAtPosBar)
                {
                    break;
                }
                timeSig = tempTimeSig;
                tempTimeSig = null;
                tickAtPosBar = tempTickAtPosBar;
                VSM.WIVSMTimeSig? currentTimeSig = timeSig;
                if (currentTimeSig == null)
                    return VSM.VSMAbsTick.Zero;
                posBar = currentTimeSig.PosBar;
                ticksPerMeasure = vsmSequence.GetTicksPerMeasure(currentTimeSig);
            }

            // Skips whole bars of the current length until tickAtPosBar is the start of the bar
            // holding tick.
            while (tickAtPosBar + (long)ticksPerMeasure <= tick)
            {
                tickAtPosBar += (long)ticksPerMeasure;
                ++posBar;
            }

            // A tick on a bar line is already on the grid for every quantize type.
            if (tickAtPosBar == tick)
                return tick;

            while (tickAtPosBar < tick)
            {
                // When the scan reaches the bar of the next signature, the bar length switches to
                // it and the look-ahead advances.
                if (tempTimeSig != null && posBar == tempTimeSig.PosBar)
                {
                    ticksPerMeasure = vsmSequence.GetTicksPerMeasure(tempTimeSig);
                    ++index;
                    if (index < numTimeSigs)
                        tempTimeSig = vsmSequence.GetTimeSig(index);
                    else
                        tempTimeSig = null;
                }
                VSM.VSMAbsTick nextBarTick = tickAtPosBar + (long)ticksPerMeasure;

                // Grid lines are measured from the bar start, so the grid restarts at every bar
                // line.
                VSM.VSMAbsTick absTickQuantized = tickAtPosBar + (long)MainViewModel.GetTickPerQuantize(quantize, ticksPerMeasure);
                while (true)
                {
                    // A grid cell ends at the next grid line or the bar end, whichever is earlier,
                    // so a last cell shorter than the grid step is still a cell.
                    VSM.VSMAbsTick tickTemp = VSM.VSMAbsTick.Min(nextBarTick, absTickQuantized);
                    if (tickAtPosBar <= tick && tick < tickTemp)
                    {
                        // Nearest uses <=, so ties go to Down, unlike bar snapping. Example: a
                        // cell of 0..240 with tick 120 gives 120 <= 120, so the result is 0.
                        return strategy switch
                        {
                            QuantizeStrategy.Up => tickTemp,
                            QuantizeStrategy.Down => tickAtPosBar,
                            QuantizeStrategy.Nearest => tick <= (tickAtPosBar.Value + tickTemp) / 2 ? tickAtPosBar : tickTemp,
                            _ => tick,
                        };
                    }

                    // When the grid reaches the bar end, scanning moves on to the next bar, where
                    // the outer loop may switch the bar length.
                    if (nextBarTick <= absTickQuantized)
                    {
                        tickAtPosBar = nextBarTick;
                        ++posBar;
                        break;
                    }
                    else
                    {
                        tickAtPosBar = absTickQuantized;
                        absTickQuantized += (long)MainViewModel.GetTickPerQuantize(quantize, ticksPerMeasure);
                    }
                }
            }
            // Returned only if the scan ends without a grid cell containing tick.
            return VSM.VSMAbsTick.Zero;
        }
        #endregion

        #region Tempo Adjustment
        /// <summary>
        /// Keeps a tempo within WIVSMTempo's range: values below MinValue return MinValue and
        /// values above MaxValue return MaxValue.
        /// </summary>
        public static int GetClampedTempo(int tempoValue) => Math.Clamp(tempoValue, VSM.WIVSMTempo.MinValue, VSM.WIVSMTempo.MaxValue);
        #endregion
    }
}
