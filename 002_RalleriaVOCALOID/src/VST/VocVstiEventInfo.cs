/*
 * Defines a fixed-layout event record passed to native code through COM interop, plus a readable
 * summary of its fields.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VST
{
#pragma warning disable CA1707 // 識別子からアンダースコアを削除してください
    /// <summary>
    /// Sequential layout with 8-byte packing fixes the field offsets. Reordering or retyping fields
    /// changes the memory layout that the native side must match.
    /// </summary>
    [ComVisible(true), Guid("D2EF2C38-870A-41D1-BEE2-E7F951982743")]
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct VocVstiEventInfo
    {
        public int SampleOffset;
        public double PPQPosition;
        public double CycleBeginPPQPosition;
        public double CycleEndPPQPosition;
        public short EventFlags;
        public short NoteOnOff;
        public short Channel;
        public short Pitch;
        public Single Velocity;

        public string Description {
            // Leaves out the cycle begin and end positions.
            get => $"SampleOffset {this.SampleOffset} PPQPosition {this.PPQPosition} EventFlags {this.EventFlags} NoteOnOff {this.NoteOnOff} Channel {this.Channel} Pitch {this.Pitch} Velocity {this.Velocity}";
        }
    }
#pragma warning restore CA1707 // 識別子からアンダースコアを削除してください
}
