/*
 * Sequential-layout structs that mirror native score records read by marshalling, so field order
 * and types must match the native layout. Pitches use float.MinValue to mean unused. Zero is the
 * default record, and IsZero compares every field against it.
 */
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM;

[StructLayout(LayoutKind.Sequential)]
public struct VSMPhoneme
{
    public int FwIdx { get; set; }
    public int BwIdx { get; set; }
    public int LeftDur { get; set; }
    public int RightDur { get; set; }
    public IntPtr FromPhU { get; set; }
    public IntPtr ToPhU { get; set; }
    /// <summary>
    /// True only when all six fields are 0 or a null pointer, since Zero holds exactly those
    /// values.
    /// </summary>
    public bool IsZero => FwIdx == Zero.FwIdx && BwIdx == Zero.BwIdx && LeftDur == Zero.LeftDur && RightDur == Zero.RightDur && FromPhU == Zero.FromPhU && ToPhU == Zero.ToPhU;

    public static readonly VSMPhoneme Zero = new() { FwIdx = 0, BwIdx = 0, LeftDur = 0, RightDur = 0, FromPhU = IntPtr.Zero, ToPhU = IntPtr.Zero };
}

[StructLayout(LayoutKind.Sequential)]
public struct VSMScore
{
    public float NotePit { get; set; }
    public float ExpPit { get; set; }
    public float DirectPit { get; set; }
    public float PbPit { get; set; }
    public float VibPit { get; set; }
    public float S5Vibrato { get; set; }
    public float ExpDyn { get; set; }
    public float PeriodPos { get; set; }
    public VSMPhoneme PhnDur { get; set; }
    /// <summary>
    /// Sentinel for an absent pitch; exact equality works because the value is stored and compared
    /// unchanged.
    /// </summary>
    public static float UnusedPitchData { get => float.MinValue; }
    public bool IsZero
    {
        get
        {
            var pitchesAreZero = NotePit == Zero.NotePit && ExpPit == Zero.ExpPit && DirectPit == Zero.DirectPit && PbPit == Zero.PbPit && VibPit == Zero.VibPit && S5Vibrato == Zero.S5Vibrato;
            // Comparing against Zero means a default-constructed VSMScore, whose pitches are 0
            // rather than the sentinel, is not IsZero.
            var othersAreZero = ExpDyn == Zero.ExpDyn && PeriodPos == Zero.PeriodPos && PhnDur.IsZero;
            return pitchesAreZero && othersAreZero;
        }
    }

    public readonly bool HasDirectPit
        => DirectPit != UnusedPitchData;


    /// <summary>
    /// Besides the unused pitches, ExpDyn is 0.5 and PeriodPos is -1, so an all-zero struct differs
    /// from this.
    /// </summary>
    public static readonly VSMScore Zero = new()
    {
        NotePit     = UnusedPitchData,
        ExpPit      = UnusedPitchData,
        DirectPit   = UnusedPitchData,
        PbPit       = UnusedPitchData,
        VibPit      = UnusedPitchData,
        S5Vibrato   = UnusedPitchData,
        ExpDyn      = .5f,
        PeriodPos   = -1f,
        PhnDur      = VSMPhoneme.Zero,
    };

    /// <summary>
    /// A pitch of 0 gives note 69 and 100 gives 70; the inverse maps 60 to -900.
    /// </summary>
    public static float GetRawNoteNumberFromPitch(float pitch) { return (pitch + 6900f) / 100f; }
    public static float GetPitchFromRawNoteNumber(float number) { return number * 100f - 6900f; }
}
