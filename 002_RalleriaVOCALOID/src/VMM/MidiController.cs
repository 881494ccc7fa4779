/*
 * Wraps native MIDI controller and event objects from the vmm library. MidiControllerBase holds
 * the pointer and reads the controller's type, value range and event count. MidiController adds
 * navigation up to its MidiPart and down to events by index, and MidiEvent navigates back up to
 * its controller. The classes declared here define no Dispose or finalizer; they are views over a
 * pointer, and their copy constructors share that same pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM
{
    public class MidiController : MidiControllerBase
    {
        /// <summary>
        /// Used for pointers that come back from native calls; the base rejects a zero pointer.
        /// </summary>
        internal MidiController(IntPtr pMidiController) : base(pMidiController) { }

        /// <summary>
        /// Makes a second wrapper over the same native controller; nothing is duplicated on the
        /// native side.
        /// </summary>
        public MidiController(MidiController midiController) : base(midiController) { }

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static private extern IntPtr VIS_VMM_MidiController_parent(IntPtr midiController);
        public MidiPart Parent
        {
            get
            {
                // Each read builds a new MidiPart wrapper, so two reads give different managed
                // objects over one native part. A zero pointer gives null.
                IntPtr ptr = VIS_VMM_MidiController_parent(this.CppObjPtr);
                if (ptr != IntPtr.Zero)
                {
                    return new MidiPart(ptr);
                }
                return null;
            }
        }

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static private extern IntPtr VIS_VMM_MidiController_event(IntPtr midiController, UIntPtr index);
        public MidiEvent GetEvent(UInt64 index)
        {
            // The index is passed pointer-sized. A zero pointer from the native side comes back as
            // null instead of being wrapped.
            IntPtr ptr = VIS_VMM_MidiController_event(this.CppObjPtr, (UIntPtr)index);
            if (ptr != IntPtr.Zero)
            {
                return new MidiEvent(ptr);
            }
            return null;
        }

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        static private extern bool VIS_VMM_MidiController_hasEvent(IntPtr midiController, IntPtr midiEvent);
        public bool HasEvent(MidiEvent midiEvent)
        {
            return VIS_VMM_MidiController_hasEvent(this.CppObjPtr, (IntPtr)midiEvent);
        }
    }

    /// <summary>
    /// Holds the native pointer that controller wrappers share, plus the queries that need only
    /// that pointer.
    /// </summary>
    public class MidiControllerBase
    {
        public static explicit operator IntPtr(MidiControllerBase obj)
        {
            // Null maps to IntPtr.Zero, so passing a null wrapper to a Has method sends a zero
            // pointer.
            return obj != null ? obj.CppObjPtr : IntPtr.Zero;
        }

        /// <summary>
        /// Set only by the two constructors; derived classes read it to address the native
        /// controller.
        /// </summary>
        protected IntPtr CppObjPtr { get; set; } = IntPtr.Zero;
        internal MidiControllerBase(IntPtr pMidiController)
        {
            if (pMidiController == IntPtr.Zero)
            {
                // A zero pointer is refused, so every wrapper holds a non-zero address when it is
                // built.
                throw new ArgumentException("アンマネージオブジェクトではない");
            }
            this.CppObjPtr = pMidiController;
        }

        protected MidiControllerBase(MidiControllerBase midiController)
        {
            if (midiController == null)
            {
                // Copying a null wrapper throws ArgumentNullException rather than producing a
                // wrapper with a zero pointer.
                throw new ArgumentNullException("midiController", "オブジェクトがnull");
            }
            this.CppObjPtr = midiController.CppObjPtr;
        }

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static private extern VMMMidiControllerType VIS_VMM_MidiControllerBase_type(IntPtr controller);
        public VMMMidiControllerType Type
        {
            get
            {
                return VIS_VMM_MidiControllerBase_type(this.CppObjPtr);
            }
        }

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static private extern Int32 VIS_VMM_MidiControllerBase_minEventValue(IntPtr controller);
        public Int32 MinEventValue
        {
            get
            {
                // The range is reported by the native controller; this class does no clamping
                // against it.
                return VIS_VMM_MidiControllerBase_minEventValue(this.CppObjPtr);
            }
        }

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static private extern Int32 VIS_VMM_MidiControllerBase_maxEventValue(IntPtr controller);
        public Int32 MaxEventValue
        {
            get
            {
                return VIS_VMM_MidiControllerBase_maxEventValue(this.CppObjPtr);
            }
        }

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        static private extern bool VIS_VMM_MidiControllerBase_numEvents(IntPtr controller, out UIntPtr numEvents);
        public UInt64 NumEvents
        {
            get
            {
                UIntPtr _numEvents;
                if (!VIS_VMM_MidiControllerBase_numEvents(this.CppObjPtr, out _numEvents))
                {
                    // A failed query reads as 0 events, the same as an empty controller.
                    return 0;
                }
                // Widened from 32 bits in a 32-bit process, so the property is UInt64 on every
                // platform.
                return UIntPtr.Size == 4 ? _numEvents.ToUInt32() : _numEvents.ToUInt64();
            }
        }
    }

    public class MidiEvent : MidiEventBase
    {
        internal MidiEvent(IntPtr pMidiEvent) : base(pMidiEvent) { }

        public MidiEvent(MidiEvent midiEvent) : base(midiEvent) { }

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static private extern IntPtr VIS_VMM_MidiEvent_parent(IntPtr midiEvent);
        public MidiController Parent
        {
            get
            {
                IntPtr ptr = VIS_VMM_MidiEvent_parent(this.CppObjPtr);
                if (ptr != IntPtr.Zero)
                {
                    // Returned as a new MidiController on each read. Compare two parents through
                    // the explicit IntPtr conversion, because reference equality fails across
                    // reads.
                    return new MidiController(ptr);
                }
                return null;
            }
        }
    }
}
