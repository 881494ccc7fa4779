using System;
using System.Runtime.InteropServices;


namespace Ralleria.VOCALOID.VMM
{
    /// <summary>
    /// This class is a mutable version of the NoteBase class, providing methods to modify the properties of a musical note.
    /// It extends the NoteBase class and implements various setter methods to change the note's attributes.
    /// These methods invoke corresponding DLL functions to perform the actual modifications on the note data structure.
    /// The class serves as a bridge between the managed C# environment and the unmanaged C++ code, allowing for dynamic
    /// manipulation of musical elements such as lyrics, pitch, duration, and numerous other musical parameters.
    /// </summary>
    public class MutableNote : NoteBase
    {
        /// <summary>
        /// These private static methods are external C-style functions imported from a DLL file with the library name "vmm".
        /// They are marked with the DllImport attribute specifying the entry point for each function in the DLL.
        /// The functions correspond directly to methods in the MutableNote class and allow the C# code to interact with native code.
        /// For example:
        /// - VIS_VMM_MutableNote_remove removes the note
        /// - VIS_VMM_MutableNote_parent gets the parent MIDI part of this note
        /// - VIS_VMM_MutableNote_setLyric sets the lyric text for the note
        /// - and so on for many musical parameter setters
        /// These methods use "nint" (native int) to represent pointers to the native mutable note object,
        /// along with standard data types for parameters like strings, booleans, floats and integers.
        /// </summary>

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VMM_MutableNote_remove"), DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)] [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableNote_remove(nint mutableNote);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VMM_MutableNote_parent"), DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VMM_MutableNote_parent(nint mutableNote);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VMM_MutableNote_setLyric"), DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)] [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableNote_setLyric(nint mutableNote, [MarshalAs(UnmanagedType.LPWStr), In] string lyric);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VMM_MutableNote_setPhoneme"), DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)] [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableNote_setPhoneme(nint mutableNote, [MarshalAs(UnmanagedType.LPWStr), In] string phoneme);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VMM_MutableNote_setProtected"), DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)] [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableNote_setProtected(nint mutableNote, [MarshalAs(UnmanagedType.U1)] bool isProtected);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VMM_MutableNote_setAiVibratoEnabled"), DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)] [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableNote_setAiVibratoEnabled(nint mutableNote, [MarshalAs(UnmanagedType.U1)] bool enabled);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VMM_MutableNote_move"), DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)] [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableNote_move(nint mutableNote, int pos);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VMM_MutableNote_setDuration"), DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)] [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableNote_setDuration(nint mutableNote, int duration);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VMM_MutableNote_setNumber"), DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)] [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableNote_setNumber(nint mutableNote, int number);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VMM_MutableNote_setVelocity"), DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)] [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableNote_setVelocity(nint mutableNote, int velocity);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VMM_MutableNote_setAccent"), DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)] [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableNote_setAccent(nint mutableNote, int accent);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VMM_MutableNote_setBendDepth"), DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)] [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableNote_setBendDepth(nint mutableNote, int bendDepth);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VMM_MutableNote_setBendLength"), DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)] [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableNote_setBendLength(nint mutableNote, int bendLength);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VMM_MutableNote_setDecay"), DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)] [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableNote_setDecay(nint mutableNote, int decay);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VMM_MutableNote_setOpening"), DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)] [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableNote_setOpening(nint mutableNote, int opening);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VMM_MutableNote_setFallPort"), DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)] [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableNote_setFallPort(nint mutableNote, [MarshalAs(UnmanagedType.U1)] bool fallPort);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VMM_MutableNote_setRisePort"), DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)] [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableNote_setRisePort(nint mutableNote, [MarshalAs(UnmanagedType.U1)] bool risePort);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VMM_MutableNote_setPitchFine"), DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)] [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableNote_setPitchFine(nint mutableNote, float pitchFine);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VMM_MutableNote_setPitchDriftStart"), DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)] [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableNote_setPitchDriftStart(nint mutableNote, float pitchDriftStart);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VMM_MutableNote_setPitchDriftEnd"), DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)] [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableNote_setPitchDriftEnd(nint mutableNote, float pitchDriftEnd);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VMM_MutableNote_setPitchScalingCenter"), DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)] [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableNote_setPitchScalingCenter(nint mutableNote, float pitchScalingCenter);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VMM_MutableNote_setPitchScalingOrigin"), DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)] [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableNote_setPitchScalingOrigin(nint mutableNote, float pitchScalingOrigin);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VMM_MutableNote_setPitchTransitionStart"), DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)] [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableNote_setPitchTransitionStart(nint mutableNote, float pitchTransitionStart);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VMM_MutableNote_setPitchTransitionEnd"), DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)] [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableNote_setPitchTransitionEnd(nint mutableNote, float pitchTransitionEnd);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VMM_MutableNote_setAmplitudeWhole"), DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)] [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableNote_setAmplitudeWhole(nint mutableNote, float amplitudeWhole);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VMM_MutableNote_setAmplitudeStart"), DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)] [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableNote_setAmplitudeStart(nint mutableNote, float amplitudeStart);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VMM_MutableNote_setAmplitudeEnd"), DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)] [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableNote_setAmplitudeEnd(nint mutableNote, float amplitudeEnd);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VMM_MutableNote_setVibratoLeadingDepth"), DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)] [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableNote_setVibratoLeadingDepth(nint mutableNote, float vibratoLeadingDepth);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VMM_MutableNote_setVibratoFollowingDepth"), DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)] [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableNote_setVibratoFollowingDepth(nint mutableNote, float vibratoFollowingDepth);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VMM_MutableNote_vibrato"), DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VMM_MutableNote_vibrato(nint mutableNote);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VMM_MutableNote_dvqm"), DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VMM_MutableNote_dvqm(nint mutableNote, [MarshalAs(UnmanagedType.U1)] bool isAttack);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VMM_MutableNote_singingSkill"), DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VMM_MutableNote_singingSkill(nint mutableNote);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl, EntryPoint = "VIS_VMM_MutableNote_setDirectPitch"), DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)] [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableNote_setDirectPitch(nint mutableNote, int pos, float value);


        internal MutableNote(nint pMutableNote) : base(pMutableNote)
        {

        }

        public MutableNote(MutableNote mutableNote) : base(mutableNote)
        {

        }

        // These public properties and methods provide a managed interface for working with mutable notes.
        // They call the native methods defined above, passing the C++ pointer and parameters as needed.
        // The MutableNote class serves as the main managed wrapper for note operations in the system.

        /// <summary>
        /// Remove this note.
        /// </summary>
        public bool Remove
        {
            // Reading this property calls into the engine and removes the note, so merely
            // evaluating it, even in a debugger watch window, has that side effect. The return
            // value is the native success flag, marshalled from a single byte.
            get
            {
                return VIS_VMM_MutableNote_remove(this.CppObjPtr);
            }
        }

        /// <summary>
        /// Get the parent mutable MIDI part of this note.
        /// </summary>
        public MutableMidiPart Parent
        {
            get
            {
                // The native call returns a pointer to the part that holds this note. A zero
                // pointer means the note has no parent part, for example after it has been
                // removed.
                nint parent = VIS_VMM_MutableNote_parent(this.CppObjPtr);
                if (parent != nint.Zero)
                {
                    // Each read builds a new wrapper around the same native pointer. Two reads
                    // therefore give distinct managed objects, and reference equality between them
                    // will not hold.
                    return new MutableMidiPart(parent);
                }

                // Callers must handle null here rather than expecting an exception when the note
                // has no parent.
                return null;
            }
        }

        /// <summary>
        /// Get the vibrato object associated with this note.
        /// </summary>
        public MutableVibrato Vibrato
        {
            get
            {
                // The vibrato pointer is fetched fresh on every read, so any change to the note's
                // vibrato in the engine is reflected without caching.
                nint vibrato = VIS_VMM_MutableNote_vibrato(this.CppObjPtr);
                if (vibrato != nint.Zero)
                {
                    // The wrapper does not own the native vibrato object. It only holds the
                    // pointer the engine handed back, so the wrapper is only usable while the note
                    // still exists in the engine.
                    return new MutableVibrato(vibrato);
                }

                // A zero pointer from the engine is mapped to null instead of a wrapper around an
                // invalid pointer, so no later native call receives a null object.
                return null;
            }
        }

        /// <summary>
        /// Get the singing skill object associated with this note.
        /// </summary>
        public MutableSingingSkill SingingSkill
        {
            get
            {
                // Like the other getters, this asks the engine on every access and never stores
                // the result on the note.
                nint singingSkill = VIS_VMM_MutableNote_singingSkill(this.CppObjPtr);
                if (singingSkill != nint.Zero)
                {
                    // The singing skill wrapper can walk back to this note through its own Parent
                    // property, which builds another new MutableNote around the engine pointer.
                    return new MutableSingingSkill(singingSkill);
                }

                // Null means the engine reported no singing skill object for this note.
                return null;
            }
        }

        /// <summary>
        /// Set lyric characters for this note.
        /// </summary>
        /// <param name="lyric">The lyric characters to set for the note</param>
        /// <returns>True if the operation was successful, false otherwise</returns>
        public bool SetLyric(string lyric)
        {
            // The lyric is marshalled as a null-terminated UTF-16 string and passed in one
            // direction only. A null string is passed to the engine as a null pointer, and the
            // engine's reply decides the result.
            return VIS_VMM_MutableNote_setLyric(this.CppObjPtr, lyric);
        }

        /// <summary>
        /// Set phonemic symbols for this note.
        /// </summary>
        /// <param name="phoneme">The phonemic symbols to set for the note</param>
        /// <returns>True if the operation was successful, false otherwise</returns>
        public bool SetPhoneme(string phoneme)
        {
            // Phoneme text is marshalled the same way as the lyric. Whether lyric and phoneme
            // affect each other is decided by the engine, not here.
            return VIS_VMM_MutableNote_setPhoneme(this.CppObjPtr, phoneme);
        }

        /// <summary>
        /// Set protection attribute of the note. If set to true, the note is considered protected.
        /// </summary>
        /// <param name="isProtected">The protection state to set</param>
        /// <returns>True if the operation was successful, false otherwise</returns>
        public bool SetProtected(bool isProtected)
        {
            // The flag is sent as a single byte, matching the native boolean layout. Widening it
            // to four bytes would misread the native argument.
            return VIS_VMM_MutableNote_setProtected(this.CppObjPtr, isProtected);
        }

        /// <summary>
        /// Set AI vibrato enabled attribute of the note. If set to true, AI vibrato is enabled.
        /// </summary>
        /// <param name="enabled">The AI vibrato enabled state to set</param>
        /// <returns>True if the operation was successful, false otherwise</returns>
        public bool SetAiVibratoEnabled(bool enabled)
        {
            return VIS_VMM_MutableNote_setAiVibratoEnabled(this.CppObjPtr, enabled);
        }

        /// <summary>
        /// Move the note to the specified position.
        /// </summary>
        /// <param name="pos">The position to move the note to</param>
        /// <returns>True if the operation was successful, false otherwise</returns>
        public bool Move(int pos)
        {
            // The position is passed unchanged as a 32-bit integer. Range checks, such as
            // rejecting a negative position, happen only in the engine, which reports a refusal by
            // returning false.
            return VIS_VMM_MutableNote_move(this.CppObjPtr, pos);
        }

        /// <summary>
        /// Set duration of the note.
        /// </summary>
        /// <param name="duration">The duration of the note</param>
        /// <returns>True if the operation was successful, false otherwise</returns>
        public bool SetDuration(int duration)
        {
            // There is no managed check for zero or negative durations. The engine alone decides
            // whether the value is accepted.
            return VIS_VMM_MutableNote_setDuration(this.CppObjPtr, duration);
        }

        /// <summary>
        /// Set note number of the note.
        /// </summary>
        /// <param name="number">The note number of the note</param>
        /// <returns>True if the operation was successful, false otherwise</returns>
        public bool SetNumber(int number)
        {
            // The note number is forwarded without clamping, so out-of-range values surface only
            // as a false return.
            return VIS_VMM_MutableNote_setNumber(this.CppObjPtr, number);
        }

        /// <summary>
        /// Set velocity of the note.
        /// </summary>
        /// <param name="velocity">The velocity of the note</param>
        /// <returns>True if the operation was successful, false otherwise</returns>
        public bool SetVelocity(int velocity)
        {
            return VIS_VMM_MutableNote_setVelocity(this.CppObjPtr, velocity);
        }

        /// <summary>
        /// Set accent of the note.
        /// </summary>
        /// <param name="accent">Accent value to set</param>
        /// <returns>True if the operation was successful, false otherwise</returns>
        public bool SetAccent(int accent)
        {
            return VIS_VMM_MutableNote_setAccent(this.CppObjPtr, accent);
        }

        /// <summary>
        /// Set bend depth of the note.
        /// </summary>
        /// <param name="bendDepth">Bend depth value to set</param>
        /// <returns>True if the operation was successful, false otherwise</returns>
        public bool SetBendDepth(int bendDepth)
        {
            return VIS_VMM_MutableNote_setBendDepth(this.CppObjPtr, bendDepth);
        }

        /// <summary>
        /// Set bend length of the note.
        /// </summary>
        /// <param name="bendLength">Bend length value to set</param>
        /// <returns>True if the operation was successful, false otherwise</returns>
        public bool SetBendLength(int bendLength)
        {
            return VIS_VMM_MutableNote_setBendLength(this.CppObjPtr, bendLength);
        }

        /// <summary>
        /// Set decay value of the note.
        /// </summary>
        /// <param name="decay">Decay value to set</param>
        /// <returns>True if the operation was successful, false otherwise</returns>
        public bool SetDecay(int decay)
        {
            return VIS_VMM_MutableNote_setDecay(this.CppObjPtr, decay);
        }

        /// <summary>
        /// Set opening value of the note.
        /// </summary>
        /// <param name="opening">Opening value to set</param>
        /// <returns>True if the operation was successful, false otherwise</returns>
        public bool SetOpening(int opening)
        {
            return VIS_VMM_MutableNote_setOpening(this.CppObjPtr, opening);
        }

        /// <summary>
        /// Set fall port flag of the note.
        /// </summary>
        /// <param name="fallPort">True if fall port is enabled, false otherwise</param>
        /// <returns>True if the operation was successful, false otherwise</returns>
        public bool SetFallPort(bool fallPort)
        {
            return VIS_VMM_MutableNote_setFallPort(this.CppObjPtr, fallPort);
        }

        /// <summary>
        /// Set rise port flag of the note.
        /// </summary>
        /// <param name="risePort">True if rise port is enabled, false otherwise</param>
        /// <returns>True if the operation was successful, false otherwise</returns>
        public bool SetRisePort(bool risePort)
        {
            return VIS_VMM_MutableNote_setRisePort(this.CppObjPtr, risePort);
        }

        /// <summary>
        /// Set pitch fine of the note.
        /// </summary>
        /// <param name="pitchFine">Pitch fine value to set</param>
        /// <returns>True if the operation was successful, false otherwise</returns>
        public bool SetPitchFine(float pitchFine)
        {
            // All float parameters from here on are passed as 32-bit values by value. The engine
            // defines their valid ranges.
            return VIS_VMM_MutableNote_setPitchFine(this.CppObjPtr, pitchFine);
        }

        /// <summary>
        /// Set pitch drift start of the note.
        /// </summary>
        /// <param name="pitchDriftStart">Pitch drift start value to set</param>
        /// <returns>True if the operation was successful, false otherwise</returns>
        public bool SetPitchDriftStart(float pitchDriftStart)
        {
            return VIS_VMM_MutableNote_setPitchDriftStart(this.CppObjPtr, pitchDriftStart);
        }

        /// <summary>
        /// Set pitch drift end of the note.
        /// </summary>
        /// <param name="pitchDriftEnd">Pitch drift end value to set</param>
        /// <returns>True if the operation was successful, false otherwise</returns>
        public bool SetPitchDriftEnd(float pitchDriftEnd)
        {
            return VIS_VMM_MutableNote_setPitchDriftEnd(this.CppObjPtr, pitchDriftEnd);
        }

        /// <summary>
        /// Set pitch scaling center of the note.
        /// </summary>
        /// <param name="pitchScalingCenter">Pitch scaling center value to set</param>
        /// <returns>True if the operation was successful, false otherwise</returns>
        public bool SetPitchScalingCenter(float pitchScalingCenter)
        {
            return VIS_VMM_MutableNote_setPitchScalingCenter(this.CppObjPtr, pitchScalingCenter);
        }

        /// <summary>
        /// Set pitch scaling origin of the note.
        /// </summary>
        /// <param name="pitchScalingOrigin">Pitch scaling origin value to set</param>
        /// <returns>True if the operation was successful, false otherwise</returns>
        public bool SetPitchScalingOrigin(float pitchScalingOrigin)
        {
            return VIS_VMM_MutableNote_setPitchScalingOrigin(this.CppObjPtr, pitchScalingOrigin);
        }

        /// <summary>
        /// Set pitch transition start of the note.
        /// </summary>
        /// <param name="pitchTransitionStart">Pitch transition start value to set</param>
        /// <returns>True if the operation was successful, false otherwise</returns>
        public bool SetPitchTransitionStart(float pitchTransitionStart)
        {
            return VIS_VMM_MutableNote_setPitchTransitionStart(this.CppObjPtr, pitchTransitionStart);
        }

        /// <summary>
        /// Set pitch transition end of the note.
        /// </summary>
        /// <param name="pitchTransitionEnd">Pitch transition end value to set</param>
        /// <returns>True if the operation was successful, false otherwise</returns>
        public bool SetPitchTransitionEnd(float pitchTransitionEnd)
        {
            return VIS_VMM_MutableNote_setPitchTransitionEnd(this.CppObjPtr, pitchTransitionEnd);
        }

        /// <summary>
        /// Set amplitude whole of the note.
        /// </summary>
        /// <param name="amplitudeWhole">Amplitude whole value to set</param>
        /// <returns>True if the operation was successful, false otherwise</returns>
        public bool SetAmplitudeWhole(float amplitudeWhole)
        {
            return VIS_VMM_MutableNote_setAmplitudeWhole(this.CppObjPtr, amplitudeWhole);
        }

        /// <summary>
        /// Set amplitude start of the note.
        /// </summary>
        /// <param name="amplitudeStart">Amplitude start value to set</param>
        /// <returns>True if the operation was successful, false otherwise</returns>
        public bool SetAmplitudeStart(float amplitudeStart)
        {
            return VIS_VMM_MutableNote_setAmplitudeStart(this.CppObjPtr, amplitudeStart);
        }

        /// <summary>
        /// Set amplitude end of the note.
        /// </summary>
        /// <param name="amplitudeEnd">Amplitude end value to set</param>
        /// <returns>True if the operation was successful, false otherwise</returns>
        public bool SetAmplitudeEnd(float amplitudeEnd)
        {
            return VIS_VMM_MutableNote_setAmplitudeEnd(this.CppObjPtr, amplitudeEnd);
        }

        /// <summary>
        /// Set vibrato leading depth of the note.
        /// </summary>
        /// <param name="vibratoLeadingDepth">Vibrato leading depth value to set</param>
        /// <returns>True if the operation was successful, false otherwise</returns>
        public bool SetVibratoLeadingDepth(float vibratoLeadingDepth)
        {
            return VIS_VMM_MutableNote_setVibratoLeadingDepth(this.CppObjPtr, vibratoLeadingDepth);
        }

        /// <summary>
        /// Set vibrato following depth of the note.
        /// </summary>
        /// <param name="vibratoFollowingDepth">Vibrato following depth value to set</param>
        /// <returns>True if the operation was successful, false otherwise</returns>
        public bool SetVibratoFollowingDepth(float vibratoFollowingDepth)
        {
            return VIS_VMM_MutableNote_setVibratoFollowingDepth(this.CppObjPtr, vibratoFollowingDepth);
        }

        /// <summary>
        /// Get a DVQM object of this note.
        /// </summary>
        /// <param name="isAttack">True to get the attack DVQM</param>
        /// <returns>The MutableDvqm object or null if not available</returns>
        public MutableDvqm GetDvqm(bool isAttack)
        {
            // The same native entry point serves both DVQM objects, and the boolean chooses
            // between them. True returns the attack object; false returns the other one.
            nint mutableDvqm = VIS_VMM_MutableNote_dvqm(this.CppObjPtr, isAttack);
            if (mutableDvqm != nint.Zero)
            {
                // A new wrapper is created on each call, so callers that need the object
                // repeatedly may hold on to it while the note remains alive.
                return new MutableDvqm(mutableDvqm);
            }

            // Null is returned when the engine has no DVQM object of the requested kind for this
            // note.
            return null;
        }

        /// <summary>
        /// Set direct pitch of the note at the specified position.
        /// </summary>
        /// <param name="pos">The position to set the pitch</param>
        /// <param name="value">The pitch value to set</param>
        /// <returns>True if the operation was successful, false otherwise</returns>
        public bool SetDirectPitch(int pos, float value)
        {
            // The position and value are forwarded as they are. The engine decides whether a
            // position outside the note is accepted, and reports that through the returned flag.
            return VIS_VMM_MutableNote_setDirectPitch(this.CppObjPtr, pos, value);
        }
    }
}
