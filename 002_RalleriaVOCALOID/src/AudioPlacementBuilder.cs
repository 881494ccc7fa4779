/*
 * Turns VSM parts and frozen MIDI tracks into VAE audio placements, converting tick positions to
 * seconds. CreateTimeRange or CreateTimeRangeFrozenTrack computes the start and length first. The
 * matching placement method takes that range and adds the offset into the source, the bus number
 * and the part or track pointer, then sets a fade on the placement. Invalid input or a missing bus
 * number yields null instead of a placement.
 */
using System;
using Ralleria.VOCALOID.VAE;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID;

public static class AudioPlacementBuilder
{
    /// <summary>
    /// VAEのVEAudioPlacementをVSMのWIVSMPartから作る
    /// </summary>
    public static VEAudioPlacement? CreateAudioPlacement(WIVSMSequence vsmSequence, WIVSMPart? part, PlacementStorageType storageType, VEAudioBufferList audioBufferList, VETimeRange timeRange)
    {
        // File storage needs the part's file path and Memory storage needs a valid buffer list;
        // any other storage type gives null.
        if (vsmSequence is null || part is null || !IsValidParameter(part, storageType, audioBufferList)) return null;

        // オーディオパートを、ビート数ではなく、秒数を元に、左端基準で配置する。
        double offsetSec = -1.0 * vsmSequence.GetTimeFromTick(part.AbsPosTick, part.AbsBeginTick);

        // offsetSec above is the negated time from AbsPosTick to AbsBeginTick; e.g. a 2.0 s span
        // gives -2.0.
        uint busNo;
        // A part with no bus number is not placed.
        var cIndex = AudioPlacementManager.GetBusNoFromPart(vsmSequence, part);
        if (cIndex is not null and var idx)
        {
            busNo = (uint)idx;
        }
        else
        {
            // 該当なしの場合。
            return null;
        }

        // The part's pointer value is handed to the placement along with the bus number.
        nint pAudioPart = (nint)part;
        VEAudioPlacement? audioPlacement;
        try
        {
            switch (storageType)
            {
                case PlacementStorageType.File:
                    audioPlacement = new VEAudioPlacement(part.PartFilePath, timeRange, offsetSec, pAudioPart, busNo);
                    break;
                case PlacementStorageType.Memory:
                    if (audioBufferList is null)
                    {
                        return null;
                    }
                    // Memory storage plays from the buffer list handle instead of a file.
                    audioPlacement = new VEAudioPlacement(audioBufferList.Handle, timeRange, offsetSec, pAudioPart, busNo);
                    break;
                default:
                    return null;
            }
        }
        catch (ArgumentException)
        {
            // パートの設定に問題がある場合は、配置されない。
            return null;
        }

        // MIDI parts get the VOCALOID fade, which takes the presend time; every other part type
        // gets the audio-part fade.
        if (part.Type is VSMPartType.Midi)
        {
            VEAudioEngine.SetVocaloidPartFade(audioPlacement, vsmSequence.PresendTimeSec);
        }
        else
        {
            VEAudioEngine.SetAudioPartFade(audioPlacement);
        }
        return audioPlacement;
    }

    /// <summary>
    /// 引数の妥当性を検証する
    /// </summary>
    /// <returns>妥当であると検証された場合 true、それ以外 false</returns>
    private static bool IsValidParameter(WIVSMPart? part, PlacementStorageType storageType, VEAudioBufferList? audioBufferList)
    {
        if (part is null) return false;

        switch (storageType)
        {
            case PlacementStorageType.File:
                return !string.IsNullOrEmpty(part.PartFilePath);
            case PlacementStorageType.Memory:
                return audioBufferList is not null && audioBufferList.IsValid;
            default:
                return false;
        }
    }

    /// <summary>
    /// <see cref="VEAudioPlacement"/> 用の <see cref="VETimeRange"/> を作成して返す
    /// </summary>
    public static VETimeRange CreateTimeRange(WIVSMSequence? vsmSequence, WIVSMPart? part, PlacementStorageType storageType, VEAudioBufferList? audioBufferList)
    {
        VETimeRange timeRange = new();
        if (vsmSequence is null || part is null)
        {
            return timeRange;
        }

        // Only MIDI parts are shifted by the presend time; e.g. a begin at 10.0 s with 0.1 s
        // presend gives Pos 9.9, and a 4.0 s part gives Len 4.1 under File storage.
        double presendTimeSec = part.Type is VSMPartType.Midi ? vsmSequence.PresendTimeSec : 0;

        // timeRange は、パートの開始位置と長さを秒数で表したもの。
        // VOCALOID パートはプリセンド時間分だけ前から開始する。
        timeRange.Pos = vsmSequence.GetTimeFromTick(part.AbsBeginTick) - presendTimeSec;

        switch (storageType)
        {
            case PlacementStorageType.File:
                timeRange.Len = vsmSequence.GetTimeFromTick(part.AbsBeginTick, part.AbsEndTick) + presendTimeSec;
                break;
            case PlacementStorageType.Memory:
                if (audioBufferList is null)
                {
                    timeRange.Len = 0.0;
                    break;
                }
                // Memory length comes from the sample count at a fixed 44100 Hz, whatever the
                // part's end tick; e.g. 88200 samples give 2.0 s.
                timeRange.Len = audioBufferList.NumSamples / (double)44100;
                break;
            // Other storage types keep the default length.
            default:
                break;
        }

        return timeRange;
    }

    /// <summary>
    /// フリーズトラック用の <see cref="VETimeRange"/> を作成して返す
    /// </summary>
    public static VETimeRange CreateTimeRangeFrozenTrack(WIVSMSequence vsmSequence, WIVSMMidiTrack track)
    {
        VETimeRange timeRange = new();

        // Only the track's first part, which must be a MIDI part, sets the range, and the presend
        // shift always applies.
        if (vsmSequence is null || track is null || track.Parts.Count == 0)
        {
            return timeRange;
        }

        if (track.Parts[0] is not WIVSMMidiPart front)
        {
            return timeRange;
        }

        double presendTimeSec = vsmSequence.PresendTimeSec;

        // timeRange は、パートの開始位置と長さを秒数で表したもの。
        // プリセンド時間分だけ前から開始する。
        timeRange.Pos = vsmSequence.GetTimeFromTick(front.AbsBeginTick) - presendTimeSec;
        timeRange.Len = vsmSequence.GetTimeFromTick(front.AbsBeginTick, front.AbsEndTick) + presendTimeSec;

        return timeRange;
    }

    /// <summary>
    /// フリーズトラック用の <see cref="VEAudioPlacement"/> を作成して返す
    /// </summary>
    public static VEAudioPlacement? CreateAudioPlacementFrozenTrack(WIVSMSequence vsmSequence, WIVSMMidiTrack? track, VETimeRange timeRange)
    {
        if (vsmSequence is null || track is null || track.Parts.Count == 0)
        {
            return null;
        }

        // The frozen audio comes from the track's WaveFilePath, while the first part supplies the
        // offset.
        if (track.Parts[0] is not WIVSMMidiPart part || string.IsNullOrEmpty(track.WaveFilePath))
        {
            return null;
        }

        // オーディオパートを、ビート数ではなく、秒数を元に、左端基準で配置する。
        double offsetSec = -1.0 * vsmSequence.GetTimeFromTick(part.AbsPosTick, part.AbsBeginTick);

        // バス番号を取得できない場合は配置しない。
        uint busNo;
        try
        {
            // The track's index in the sequence is its bus number; a null index or any exception
            // gives null.
            ulong? nulIndex = vsmSequence.IndexOf(track);
            if (nulIndex is not null and var ulIndex)
            {
                busNo = (uint)ulIndex;
            }
            else
            {
                // 該当なしの場合。
                return null;
            }
        }
        catch
        {
            return null;
        }

        // The track is converted as WIVSMTrack before its pointer value is taken.
        nint pITrack = (nint)(WIVSMTrack)track;
        VEAudioPlacement? audioPlacement;
        try
        {
            // Any exception from the constructor gives null here, unlike CreateAudioPlacement,
            // which catches only ArgumentException.
            audioPlacement = new VEAudioPlacement(track.WaveFilePath, timeRange, offsetSec, pITrack, busNo);
        }
        catch
        {
            return null;
        }

        // Frozen tracks always get the VOCALOID fade with the presend time.
        VEAudioEngine.SetVocaloidPartFade(audioPlacement, vsmSequence.PresendTimeSec);
        return audioPlacement;
    }
}
