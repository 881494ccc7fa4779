/*
 * Wraps a native part object from the vsm library and forwards name, selection, type, position,
 * owning-sequence and owning-track queries to native functions using its pointer. Properties that
 * differ between MIDI and audio parts switch on the native Type and build a WIVSMMidiPart or
 * WIVSMAudioPart from this part to read the value; for tick values, any non-MIDI type is treated
 * as audio. Values in seconds come from the owning sequence converting ticks, and they fall back
 * to 0.0 when there is no sequence. Nothing is cached, so each property read issues fresh native
 * calls.
 */
using System;
using System.Runtime.InteropServices;


namespace Ralleria.VOCALOID.VSM {
    public class WIVSMPart {
        /// <summary>
        /// Results come back raw: enums as 32-bit integers, strings as pointers to native UTF-16
        /// text, and booleans as single bytes.
        /// </summary>
        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern VSMResult VIS_VSM_WIVSMPart_lastError(
            [MarshalAs(UnmanagedType.SysInt)]
            IntPtr cppobjptr);

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.SysInt)]
        private static extern IntPtr VIS_VSM_WIVSMPart_sequence(
            [MarshalAs(UnmanagedType.SysInt)]
            IntPtr cppobjptr);

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.SysInt)]
        private static extern IntPtr VIS_VSM_WIVSMPart_parent(
            [MarshalAs(UnmanagedType.SysInt)]
            IntPtr cppobjptr);

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern VSMPartType VIS_VSM_WIVSMPart_type(
            [MarshalAs(UnmanagedType.SysInt)]
            IntPtr cppobjptr);

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.SysInt)]
        private static extern IntPtr VIS_VSM_WIVSMPart_name(
            [MarshalAs(UnmanagedType.SysInt)]
            IntPtr cppobjptr);

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMPart_setName(
            [MarshalAs(UnmanagedType.SysInt)]
            IntPtr cppobjptr,
            [MarshalAs(UnmanagedType.LPWStr), In]
            string name);

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMPart_isSelected(
            [MarshalAs(UnmanagedType.SysInt)]
            IntPtr cppobjptr);

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMPart_select(
            [MarshalAs(UnmanagedType.SysInt)]
            IntPtr cppobjptr,
            [MarshalAs(UnmanagedType.U1)]
            bool select);

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern int VIS_VSM_WIVSMPart_posTick(
            [MarshalAs(UnmanagedType.SysInt)]
            IntPtr cppobjptr);


        /// <summary>
        /// Null converts to IntPtr.Zero rather than throwing.
        /// </summary>
        public static explicit operator IntPtr(WIVSMPart obj)
        {
            if (obj != null)
            {
                return obj.CppObjPtr;
            }
            return IntPtr.Zero;
        }


        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            WIVSMPart obj1 = obj as WIVSMPart;
            if ((System.Object)obj1 == null)
                return false;
            // Compares native pointers, so two wrappers for one part, such as two reads of
            // Parent's part, compare equal.
            return (this.CppObjPtr == obj1.CppObjPtr);
        }


        public override int GetHashCode()
        {
            // Uses the low 32 bits of the pointer, which matches the pointer-based Equals.
            return (int)this.CppObjPtr.ToInt64();
        }


        /// <summary>
        /// This pointer is the only state a part holds, and derived classes can reassign it through
        /// the protected setter.
        /// </summary>
        protected IntPtr CppObjPtr { get; set; } = IntPtr.Zero;


        internal WIVSMPart(IntPtr pPart)
        {
            // Rejects a zero pointer up front, so a wrapper built by this constructor always
            // starts with a nonzero address for later native calls.
            if (pPart == IntPtr.Zero)
            {
                throw new ArgumentException("アンマネージオブジェクトではない");
            }
            this.CppObjPtr = pPart;
        }


        /// <summary>
        /// Builds another wrapper over the same native object as part by copying only its pointer.
        /// Throws ArgumentNullException when part is null.
        /// </summary>
        protected WIVSMPart(WIVSMPart part)
        {
            if (part == null)
            {
                throw new ArgumentNullException("part", "オブジェクトがnull");
            }
            this.CppObjPtr = part.CppObjPtr;
        }


        public VSMResult LastError
        {
            get
            {
                return VIS_VSM_WIVSMPart_lastError(this.CppObjPtr);
            }
        }


        public WIVSMSequence? Sequence
        {
            get
            {
                // A zero pointer means the part has no sequence and yields null, which makes
                // BeginSec, DurationSec and EndSec fall back to 0.0.
                IntPtr sequence_ptr = VIS_VSM_WIVSMPart_sequence(this.CppObjPtr);
                if (sequence_ptr != IntPtr.Zero)
                {
                    return new WIVSMSequence(sequence_ptr, false);
                }
                return null;
            }
        }


        public WIVSMTrack? Parent
        {
            get
            {
                IntPtr track_ptr = VIS_VSM_WIVSMPart_parent(this.CppObjPtr);
                if (track_ptr != IntPtr.Zero)
                {
                    return new WIVSMTrack(track_ptr);
                }
                return null;
            }
        }


        public VSMPartType Type
        {
            get
            {
                return VIS_VSM_WIVSMPart_type(this.CppObjPtr);
            }
        }


        public string Name
        {
            get
            {
                IntPtr nameptr = VIS_VSM_WIVSMPart_name(this.CppObjPtr);
                // PtrToStringUni reads UTF-16 text up to the terminator and returns null for a
                // zero pointer, which becomes an empty string here. The native buffer is not freed
                // by this wrapper.
                return Marshal.PtrToStringUni(nameptr) ?? string.Empty;
            }
        }


        public bool IsSelected
        {
            set
            {
                VIS_VSM_WIVSMPart_select(this.CppObjPtr, value);
            }

            get
            {
                return VIS_VSM_WIVSMPart_isSelected(this.CppObjPtr);
            }
        }


        public VSMAbsTick AbsPosTick
        {
            get
            {
                // Wraps the raw native tick with no offset; for audio parts, AbsBeginTick adds the
                // region start to this value.
                return new VSMAbsTick(VIS_VSM_WIVSMPart_posTick(this.CppObjPtr));
            }
        }


        public bool SetName(string name)
        {
            // The name is marshalled as a null-terminated UTF-16 string, and the returned flag
            // comes straight from the native setter.
            return VIS_VSM_WIVSMPart_setName(this.CppObjPtr, name);
        }


        public virtual VSMAbsTick AbsEndTick
        {
            get
            {
                // Type is read from native code on every access. MIDI parts take their end from a
                // WIVSMMidiPart, and every other type, not only Audio, takes it from a
                // WIVSMAudioPart.
                switch (this.Type)
                {
                    case VSMPartType.Midi:
                        WIVSMMidiPart midi_part = new WIVSMMidiPart(this);
                        return midi_part.AbsEndTick;
                    default:
                        WIVSMAudioPart audio_part = new WIVSMAudioPart(this);
                        return audio_part.AbsEndTick;
                }
            }
        }


        public double BeginSec
        {
            get
            {
                // Sequence is fetched anew here and in each of the other seconds-based properties.
                // With no sequence, the null-conditional chain yields 0.0.
                return this.Sequence?.GetTimeFromTick(this.AbsBeginTick) ?? 0.0;
            }
        }


        public double DurationSec
        {
            get
            {
                // Uses the two-tick overload of GetTimeFromTick on the begin and end ticks rather
                // than subtracting BeginSec from EndSec.
                return this.Sequence?.GetTimeFromTick(this.AbsBeginTick, this.AbsEndTick) ?? 0.0;
            }
        }


        public double EndSec
        {
            get
            {
                return this.Sequence?.GetTimeFromTick(this.AbsEndTick) ?? 0.0;
            }
        }


        public VAE.VETimeRange TimeRange
        {
            get
            {
                // Each bound re-queries the sequence and the part type, so one read of TimeRange
                // costs several native calls.
                return new VAE.VETimeRange(this.BeginSec, this.EndSec);
            }
        }


        public VSMAbsTickRange AbsTickRange
        {
            get
            {
                return new VSMAbsTickRange(this.AbsBeginTick, this.AbsEndTick);
            }
        }


        public VSMAbsTick AbsBeginTick
        {
            get
            {
                switch (this.Type)
                {
                    case VSMPartType.Midi:
                        WIVSMMidiPart midi_part = new WIVSMMidiPart(this);
                        return midi_part.AbsPosTick;
                    default:
                        WIVSMAudioPart audio_part = new WIVSMAudioPart(this);
                        // An audio part begins at its position plus the region's TickBegin, so
                        // position 1920 with TickBegin 480 gives 2400. MIDI parts begin at their
                        // position.
                        return new VSMAbsTick(audio_part.AbsPosTick.Value + audio_part.Region.TickBegin);
                }
            }
        }


        public VSMRelTick DurationTick
        {
            get
            {
                switch (this.Type)
                {
                    case VSMPartType.Midi:
                        WIVSMMidiPart midi_part = new WIVSMMidiPart(this);
                        return midi_part.DurationTick;
                    default:
                        WIVSMAudioPart audio_part = new WIVSMAudioPart(this);
                        // Audio duration comes from the region alone, which matches the
                        // region-based begin tick above.
                        return audio_part.Region.DurationTick;
                }
            }
        }


        public WIVSMEffectManager? EffectManager
        {
            get
            {
                // Unlike the tick properties, only Midi and Audio are matched here, and any other
                // type returns null.
                switch (this.Type)
                {
                    case VSMPartType.Midi:
                        WIVSMMidiPart midi_part = new WIVSMMidiPart(this);
                        return midi_part.EffectManager;
                    case VSMPartType.Audio:
                        WIVSMAudioPart audio_part = new WIVSMAudioPart(this);
                        return audio_part.EffectManager;
                }
                return null;
            }
        }


        public string PartFilePath
        {
            get
            {
                var result = string.Empty;
                switch (this.Type)
                {
                    case VSMPartType.Midi:
                        // Uses a type test on this object instead of building a new wrapper. The
                        // path is filled only when this wrapper is itself of the subtype matching
                        // Type; otherwise the result stays empty.
                        if (this is WIVSMMidiPart midiPart)
                        {
                            result = midiPart.WaveFilePath;
                        }
                        break;
                    case VSMPartType.Audio:
                        if (this is WIVSMAudioPart audioPart)
                        {
                            result = audioPart.GetWaveFilePath();
                        }
                        break;
                }
                return result;
            }
        }


        public string WaveFileName
        {
            get
            {
                // GetFileName strips the directories, so "dir/take.wav" gives "take.wav", and an
                // empty path gives an empty name.
                return System.IO.Path.GetFileName(this.PartFilePath);
            }
        }
    }
}
