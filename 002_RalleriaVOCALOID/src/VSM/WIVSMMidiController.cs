/*
 * Wraps one native controller point, reached through an unmanaged pointer, and forwards its reads
 * and writes to the vsm library through P/Invoke. The point sits in a chain walked with Next and
 * Prev and belongs to the part that Parent returns. Each of these reads builds a fresh wrapper, or
 * returns null when the native side gives a zero pointer. Positions come back relative to the
 * parent part, and AbsPosTick adds the part's start tick to them. Static overloads answer default,
 * minimum and maximum values per controller type from fixed tables, without any native call.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM
{
    public class WIVSMMidiController
    {
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static extern VSMResult VIS_VSM_WIVSMMidiController_lastError(IntPtr cppobjptr);

        /// <summary>
        /// These lookups fetch the sequence, the owning part and the neighbours in the chain. Each
        /// may return zero, and the properties turn that into null.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static extern IntPtr VIS_VSM_WIVSMMidiController_sequence(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static extern IntPtr VIS_VSM_WIVSMMidiController_parent(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static extern IntPtr VIS_VSM_WIVSMMidiController_next(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static extern IntPtr VIS_VSM_WIVSMMidiController_prev(IntPtr cppobjptr);

        /// <summary>
        /// Selection is native state that the Selected property reads and writes directly, with
        /// nothing kept on the managed side.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VSM_WIVSMMidiController_isSelected(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static extern void VIS_VSM_WIVSMMidiController_select(IntPtr cppobjptr, [MarshalAs(UnmanagedType.U1)] bool select);

        /// <summary>
        /// The tick is relative to the parent part. RelPosTick wraps it, and AbsPosTick turns it
        /// into an absolute position.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static extern int VIS_VSM_WIVSMMidiController_posTick(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static extern int VIS_VSM_WIVSMMidiController_value(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VSM_WIVSMMidiController_setValue(IntPtr cppobjptr, int value);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static extern int VIS_VSM_WIVSMMidiController_minValue(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static extern int VIS_VSM_WIVSMMidiController_maxValue(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static extern int VIS_VSM_WIVSMMidiController_defaultValue(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static extern VSMControllerType VIS_VSM_WIVSMMidiController_type(IntPtr cppobjptr);

        // ===================================
        // public operators
        // ===================================
        public static explicit operator IntPtr(WIVSMMidiController obj)
        {
            // A null reference casts to a zero pointer instead of throwing.
            return obj != null ? obj.CppObjPtr : IntPtr.Zero;
        }

        /// <summary>
        /// Equality is by native pointer, so a copy made with the copying constructor compares
        /// equal to its source.
        /// </summary>
        public override bool Equals(object? obj)
        {
            if (obj == null)
            {
                return false;
            }

            var p = obj as WIVSMMidiController;
            if (p == null)
            {
                return false;
            }
            return this.CppObjPtr == p.CppObjPtr;
        }

        public override int GetHashCode()
        {
            // Keeps only the low 32 bits of the address in the default unchecked context. Equal
            // pointers still hash alike.
            return (int)CppObjPtr.ToInt64();
        }

        // ===================================
        // protected properties
        // ===================================
        protected IntPtr CppObjPtr { get; set; } = IntPtr.Zero;

        // ===================================
        // constructor
        // ===================================
        internal WIVSMMidiController(IntPtr pMidiController)
        {
            // The native calls take CppObjPtr unchecked, so a zero pointer is refused here.
            if (pMidiController == IntPtr.Zero)
            {
                throw new ArgumentException("アンマネージオブジェクトではない");
            }

            this.CppObjPtr = pMidiController;
        }

        /// <summary>
        /// Copies only the pointer, so both wrappers address the same native point and a change
        /// made through one shows through the other.
        /// </summary>
        public WIVSMMidiController(WIVSMMidiController midiController)
        {
            if (midiController == null)
            {
                throw new ArgumentNullException("midiController", "オブジェクトがnull");
            }

            this.CppObjPtr = midiController.CppObjPtr;
        }

        // ===================================
        // interface WIVSMMidiController
        // ===================================
        public VSMResult LastError => VIS_VSM_WIVSMMidiController_lastError(CppObjPtr);

        public WIVSMSequence? Sequence
        {
            get
            {
                var pSequence = VIS_VSM_WIVSMMidiController_sequence(CppObjPtr);
                if (pSequence != IntPtr.Zero)
                {
                    return new WIVSMSequence(pSequence, false);
                }
                return null;
            }
        }

        public WIVSMMidiPart? Parent
        {
            get
            {
                var pMidiPart = VIS_VSM_WIVSMMidiController_parent(CppObjPtr);
                if (pMidiPart != IntPtr.Zero)
                {
                    return new WIVSMMidiPart(pMidiPart);
                }
                return null;
            }
        }

        public bool Selected
        {
            get => VIS_VSM_WIVSMMidiController_isSelected(CppObjPtr);
            // Selection goes straight to native code, and the void import gives this setter no way
            // to report failure.
            set => VIS_VSM_WIVSMMidiController_select(CppObjPtr, value);
        }

        /// <summary>
        /// Steps forward in the native chain, returning null past the last point. Each step
        /// allocates a new wrapper.
        /// </summary>
        public WIVSMMidiController? Next
        {
            get
            {
                var pMidiController = VIS_VSM_WIVSMMidiController_next(CppObjPtr);
                if (pMidiController != IntPtr.Zero)
                {
                    return new WIVSMMidiController(pMidiController);
                }
                return null;
            }
        }

        public WIVSMMidiController? Prev
        {
            get
            {
                var pMidiController = VIS_VSM_WIVSMMidiController_prev(CppObjPtr);
                if (pMidiController != IntPtr.Zero)
                {
                    return new WIVSMMidiController(pMidiController);
                }
                return null;
            }
        }

        public VSMControllerType Type => VIS_VSM_WIVSMMidiController_type(CppObjPtr);

        /// <summary>
        /// The native int is wrapped in a new VSMRelTick on each read.
        /// </summary>
        public VSMRelTick RelPosTick => new VSMRelTick(VIS_VSM_WIVSMMidiController_posTick(CppObjPtr));

        public int Value
        {
            get => VIS_VSM_WIVSMMidiController_value(CppObjPtr);
            // The native setter's bool result is not kept, since a property setter cannot return
            // it. LastError can be read afterwards.
            set => VIS_VSM_WIVSMMidiController_setValue(CppObjPtr, value);
        }

        /// <summary>
        /// These instance getters ask the native object, while the static overloads below answer by
        /// type alone.
        /// </summary>
        public int GetMinValue()
        {
            return VIS_VSM_WIVSMMidiController_minValue(CppObjPtr);
        }

        public int GetMaxValue()
        {
            return VIS_VSM_WIVSMMidiController_maxValue(CppObjPtr);
        }

        public int GetDefaultValue()
        {
            return VIS_VSM_WIVSMMidiController_defaultValue(CppObjPtr);
        }

        public VSMAbsTick AbsPosTick
        {
            get
            {
                // Parent is read once, which costs one native call and one wrapper. Example: for a
                // part starting at absolute tick 1920 and a relative position of 480 the result is
                // 2400. With no parent, the relative 480 is counted from absolute zero and gives
                // 480.
                var midiPart = Parent;
                if (midiPart == null)
                {
                    return VSMAbsTick.Zero + RelPosTick;
                }

                return midiPart.AbsBeginTick + RelPosTick;
            }
        }

        /// <summary>
        /// Types not listed default to 0. For example, Dynamics gives 64, PitchBendSens 2,
        /// Expression 50, and PitchBend falls through to 0.
        /// </summary>
        public static int GetDefaultValue(VSMControllerType type)
        {
            switch (type)
            {
                case VSMControllerType.Dynamics:
                case VSMControllerType.WeightHmm:
                case VSMControllerType.Brightness:
                case VSMControllerType.Portamento:
                    return 64;
                case VSMControllerType.PitchBendSens:
                    return 2;
                case VSMControllerType.Expression:
                    return 50;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Types not listed start at 0. PitchBend reaches down to -8192 and S5Air to -100.
        /// </summary>
        public static int GetMinValue(VSMControllerType type)
        {
            switch (type)
            {
                case VSMControllerType.PitchBend:
                    return -8192;
                case VSMControllerType.Exciter:
                case VSMControllerType.Character:
                case VSMControllerType.S5Character:
                    return -64;
                case VSMControllerType.S5Air:
                    return -100;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Types not listed top out at 127. Together with GetMinValue, PitchBend spans -8192 to
        /// 8191, Character -64 to 63, Expression 0 to 100, and Dynamics 0 to 127 with its default
        /// of 64 inside that range.
        /// </summary>
        public static int GetMaxValue(VSMControllerType type)
        {
            switch (type)
            {
                case VSMControllerType.PitchBend:
                    return 8191;
                case VSMControllerType.PitchBendSens:
                    return 24;
                case VSMControllerType.Exciter:
                case VSMControllerType.Character:
                case VSMControllerType.S5Character:
                    return 63;
                case VSMControllerType.Expression:
                case VSMControllerType.S5Air:
                    return 100;
                default:
                    return 127;
            }
        }
    }
}
