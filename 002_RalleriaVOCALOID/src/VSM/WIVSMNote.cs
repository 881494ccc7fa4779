/*
 * Wraps one native note object, reached through a raw pointer, and exposes its timing, pitch,
 * lyric, phoneme, expression and vibrato data as C# properties and methods. Nearly every member
 * forwards to an extern Cdecl function that takes CppObjPtr as its first argument, so all wrappers
 * holding the same pointer read and write the same note, and equality and hashing follow that
 * pointer. Members that return related objects (parent part, sequence, neighbouring notes, vibrato
 * events) wrap the returned pointer in a fresh object and turn a zero pointer into null. Absolute
 * ticks come from adding the note's relative ticks to the parent part's absolute tick, with
 * int.MinValue as the invalid marker. Helpers such as ClearVibrato, ResetAiVibratoDefault and
 * CopyAiParameterTo chain several native setters in order and stop at the first reported failure,
 * leaving earlier steps applied.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM {
    public class WIVSMNote {

        #region P/Invoke

        /// <summary>
        /// Every import binds to the native "vsm" library with the Cdecl convention, and the
        /// search-path attribute limits where the loader looks for that library to user-added
        /// directories. Each function takes the native note pointer first. This one returns a
        /// VSMResult, which LastError exposes unchanged on every read.
        /// </summary>
        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern VSMResult VIS_VSM_WIVSMNote_lastError(
            IntPtr cppobjptr );

        /// <summary>
        /// Returns a pointer or zero; the Sequence property wraps a non-zero result in a new
        /// WIVSMSequence and maps zero to null.
        /// </summary>
        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMNote_sequence(
            IntPtr cppobjptr );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMNote_parent(
            IntPtr cppobjptr );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMNote_langID(
            IntPtr cppobjptr );

        /// <summary>
        /// U1 marshals the return value as a one-byte bool to match a C++ bool; without it the
        /// marshaller would read a four-byte Win32 BOOL, whose upper bytes could hold unrelated
        /// data.
        /// </summary>
        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs( UnmanagedType.U1 )]
        private static extern bool VIS_VSM_WIVSMNote_setLangID(
            IntPtr cppobjptr,
            int langID );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMNote_next(
            IntPtr cppobjptr );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMNote_prev(
            IntPtr cppobjptr );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs( UnmanagedType.U1 )]
        private static extern bool VIS_VSM_WIVSMNote_isSelected(
            IntPtr cppobjptr );

        /// <summary>
        /// Bool arguments are also marshalled as one byte. This call returns nothing, so the
        /// IsSelected setter has no way to learn whether the selection change took effect.
        /// </summary>
        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMNote_select(
            IntPtr cppobjptr,
            [MarshalAs( UnmanagedType.U1 )] bool select );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs( UnmanagedType.U1 )]
        private static extern bool VIS_VSM_WIVSMNote_isProtected(
            IntPtr cppobjptr );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs( UnmanagedType.U1 )]
        private static extern bool VIS_VSM_WIVSMNote_protect(
            IntPtr cppobjptr,
            [MarshalAs( UnmanagedType.U1 )] bool enabled );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs( UnmanagedType.U1 )]
        private static extern bool VIS_VSM_WIVSMNote_isAiVibratoEnabled(
            IntPtr cppobjptr );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs( UnmanagedType.U1 )]
        private static extern bool VIS_VSM_WIVSMNote_setAiVibratoEnabled(
            IntPtr cppobjptr,
            [MarshalAs( UnmanagedType.U1 )] bool enabled );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMNote_posTick(
            IntPtr cppobjptr );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMNote_duration(
            IntPtr cppobjptr );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs( UnmanagedType.U1 )]
        private static extern bool VIS_VSM_WIVSMNote_setDuration(
            IntPtr cppobjptr,
            int relPosTick );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMNote_noteNumber(
            IntPtr cppobjptr );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs( UnmanagedType.U1 )]
        private static extern bool VIS_VSM_WIVSMNote_setNoteNumber(
            IntPtr cppobjptr,
            int noteNumber );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMNote_minPosTickResizable(
            IntPtr cppobjptr );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMNote_maxPosTickResizable(
            IntPtr cppobjptr );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs( UnmanagedType.U1 )]
        private static extern bool VIS_VSM_WIVSMNote_resizeLeft(
            IntPtr cppobjptr,
            int tick );

        /// <summary>
        /// Returns a pointer to a null-terminated UTF-16 string; the Lyric getter copies it with
        /// Marshal.PtrToStringUni and frees nothing.
        /// </summary>
        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMNote_lyric(
            IntPtr cppobjptr );

        /// <summary>
        /// LPWStr passes the managed string as a null-terminated UTF-16 buffer that exists only for
        /// the duration of the call.
        /// </summary>
        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs( UnmanagedType.U1 )]
        private static extern bool VIS_VSM_WIVSMNote_setLyric(
            IntPtr cppobjptr,
            [In][MarshalAs( UnmanagedType.LPWStr )] string lyric );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMNote_phonemes(
            IntPtr cppobjptr );

        /// <summary>
        /// The phoneme text goes in as UTF-16, together with a validity flag and a language ID;
        /// SetPhonemes forwards all three unchanged.
        /// </summary>
        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs( UnmanagedType.U1 )]
        private static extern bool VIS_VSM_WIVSMNote_setPhonemes(
            IntPtr cppobjptr,
            [In][MarshalAs( UnmanagedType.LPWStr )] string phonemes,
            [MarshalAs( UnmanagedType.U1 )] bool isValidPhonemes,
            int langID);

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs( UnmanagedType.U1 )]
        private static extern bool VIS_VSM_WIVSMNote_isValidPhonemes(
            IntPtr cppobjptr );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMNote_noteVelocity(
            IntPtr cppobjptr );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs( UnmanagedType.U1 )]
        private static extern bool VIS_VSM_WIVSMNote_setNoteVelocity (
            IntPtr cppobjptr,
            int noteVelocity);

        /// <summary>
        /// Phoneme positions are read as a count plus one call per index;
        /// GetOriginalPhonemePositions and GetPhonemePositions loop index from 0 to count minus
        /// one.
        /// </summary>
        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMNote_numOriginalPhonemePosition(
            IntPtr cppobjptr );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMNote_originalPhonemePosition(
            IntPtr cppobjptr,
            int index );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMNote_numPhonemePosition(
            IntPtr cppobjptr );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMNote_phonemePosition(
            IntPtr cppobjptr,
            int index );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs( UnmanagedType.U1 )]
        private static extern bool VIS_VSM_WIVSMNote_setEditedPhonemePosition(
            IntPtr cppobjptr,
            int index,
            int position );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs( UnmanagedType.U1 )]
        private static extern bool VIS_VSM_WIVSMNote_resetEditedPhonemePosition(
            IntPtr cppobjptr,
            int index );

        /// <summary>
        /// Returns VSMTickRange by value, so the managed struct layout has to match the native one
        /// field for field.
        /// </summary>
        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern VSMTickRange VIS_VSM_WIVSMNote_acceptablePhonemePositionRange(
            IntPtr cppobjptr,
            int index);

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMNote_prevIdenticalPhonemePositionNote(
            IntPtr cppobjptr,
            int index);

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMNote_nextIdenticalPhonemePositionNote(
            IntPtr cppobjptr,
            int index);

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMNote_beginPhonemePosition(
            IntPtr cppobjptr );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMNote_endPhonemePosition(
            IntPtr cppobjptr );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs( UnmanagedType.U1 )]
        private static extern bool VIS_VSM_WIVSMNote_setDirectPitch(
            IntPtr cppobjptr,
            int tick,
            float value );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs( UnmanagedType.U1 )]
        private static extern bool VIS_VSM_WIVSMNote_clearDirectPitches(
            IntPtr cppobjptr,
            int beginTick,
            int endTick  );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs( UnmanagedType.U1 )]
        private static extern bool VIS_VSM_WIVSMNote_clearOutsideDirectPitches(
            IntPtr cppobjptr );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs( UnmanagedType.U1 )]
        private static extern bool VIS_VSM_WIVSMNote_shiftDirectPitches(
            IntPtr cppobjptr,
            int additionalTick);

        /// <summary>
        /// nuint maps to size_t, so the count is pointer-sized in both 32-bit and 64-bit processes;
        /// NumDirectPitches widens it to ulong.
        /// </summary>
        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nuint VIS_VSM_WIVSMNote_numDirectPitches(
            IntPtr cppobjptr );

        /// <summary>
        /// Writes the struct through an out parameter and returns a success flag; DirectPitchData
        /// returns null when the flag is false and ignores the struct.
        /// </summary>
        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs( UnmanagedType.U1 )]
        private static extern bool VIS_VSM_WIVSMNote_directPitchData(
            IntPtr cppobjptr,
            nuint index,
            out VSMDirectPitchData pitchData );

        /// <summary>
        /// Both expression getters return void and write the whole struct through out, so the
        /// wrapper cannot tell a failed read from a real value.
        /// </summary>
        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMNote_expression(
            IntPtr cppobjptr,
            out VSMNoteExpression noteExpression );

        /// <summary>
        /// [In] ref passes the struct by address but copies nothing back, so the caller's struct
        /// stays unchanged after the call.
        /// </summary>
        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs( UnmanagedType.U1 )]
        private static extern bool VIS_VSM_WIVSMNote_setExpression(
            IntPtr cppobjptr,
            [In] ref VSMNoteExpression noteExpression );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMNote_aiExpression(
            IntPtr cppobjptr,
            out VSMAiNoteExpression aiNoteExpression );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs( UnmanagedType.U1 )]
        private static extern bool VIS_VSM_WIVSMNote_setAiExpression(
            IntPtr cppobjptr,
            [In] ref VSMAiNoteExpression aiNoteExpression );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern VSMVibratoType VIS_VSM_WIVSMNote_vibratoType(
            IntPtr cppobjptr );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs( UnmanagedType.U1 )]
        private static extern bool VIS_VSM_WIVSMNote_setVibratoType(
            IntPtr cppobjptr,
            VSMVibratoType type );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMNote_vibratoDuration(
            IntPtr cppobjptr );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs( UnmanagedType.U1 )]
        private static extern bool VIS_VSM_WIVSMNote_setVibratoDuration(
            IntPtr cppobjptr,
            int duration );

        /// <summary>
        /// Vibrato events are counted and indexed separately for each VSMVibratoEventType. The
        /// index type is size_t, so the C# methods cast their ulong indexes to UIntPtr.
        /// </summary>
        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern nuint VIS_VSM_WIVSMNote_numVibratoEvent(
            IntPtr cppobjptr,
            VSMVibratoEventType type );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMNote_vibratoEvent(
            IntPtr cppobjptr,
            VSMVibratoEventType type,
            nuint size_t_index );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs( UnmanagedType.U1 )]
        private static extern bool VIS_VSM_WIVSMNote_hasVibratoEvent(
            IntPtr cppobjptr,
            VSMVibratoEventType type,
            IntPtr vibratoEvent );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMNote_minVibratoEventValue(
            IntPtr cppobjptr,
            VSMVibratoEventType type );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMNote_maxVibratoEventValue(
            IntPtr cppobjptr,
            VSMVibratoEventType type );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMNote_defaultVibratoEventValue(
            IntPtr cppobjptr,
            VSMVibratoEventType type );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMNote_defaultAiVibratoEventValue(
            IntPtr cppobjptr,
            VSMVibratoEventType type );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMNote_defaultAiVibratoDuration(
            IntPtr cppobjptr,
            int duration );

        /// <summary>
        /// Insert, duplicate and move each return the pointer of the resulting event, or zero; the
        /// public wrappers map zero to null.
        /// </summary>
        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMNote_insertVibratoEvent(
            IntPtr cppobjptr,
            int tick,
            VSMVibratoEventType type,
            int value );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMNote_duplicateVibratoEvent(
            IntPtr cppobjptr,
            int tick,
            VSMVibratoEventType type,
            IntPtr vibratoEvent );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs( UnmanagedType.U1 )]
        private static extern bool VIS_VSM_WIVSMNote_removeVibratoEvent(
            IntPtr cppobjptr,
            VSMVibratoEventType type,
            IntPtr vibratoEvent );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMNote_moveVibratoEvent(
            IntPtr cppobjptr,
            int tick,
            VSMVibratoEventType type,
            IntPtr vibratoEvent );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMNote_accent(
            IntPtr cppobjptr );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMNote_hmmWeightDuration(
            IntPtr cppobjptr );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs( UnmanagedType.U1 )]
        private static extern bool VIS_VSM_WIVSMNote_setHmmWeightDuration(
            IntPtr cppobjptr,
            int duration );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMNote_defaultHmmWeightDuration(
            IntPtr cppobjptr,
            int duration);

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMNote_preHmmWeight(
            IntPtr cppobjptr );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMNote_postHmmWeight(
            IntPtr cppobjptr );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs( UnmanagedType.U1 )]
        private static extern bool VIS_VSM_WIVSMNote_setHmmWeight(
            IntPtr cppobjptr,
            int pre,
            int post );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMNote_consonantOffset(
            IntPtr cppobjptr );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs( UnmanagedType.U1 )]
        private static extern bool VIS_VSM_WIVSMNote_setConsonantOffset(
            IntPtr cppobjptr,
            int offset );

        /// <summary>
        /// The bool chooses between the note's two dvqm slots, the attack slot when true.
        /// </summary>
        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMNote_dvqm(
            IntPtr cppobjptr,
            [MarshalAs( UnmanagedType.U1 )] bool attack );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs( UnmanagedType.U1 )]
        private static extern bool VIS_VSM_WIVSMNote_hasDvqm(
            IntPtr cppobjptr,
            [MarshalAs( UnmanagedType.U1 )] bool attack );

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl )]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs( UnmanagedType.U1 )]
        private static extern bool VIS_VSM_WIVSMNote_isVowel(
            IntPtr cppobjptr,
            [In][MarshalAs( UnmanagedType.LPWStr )] string phoneme );

        #endregion

        #region Factory methods

        /// <summary>
        /// Yields the raw native pointer for passing to native calls. A null wrapper becomes
        /// IntPtr.Zero rather than throwing, which the null-conditional and coalescing operators
        /// provide.
        /// </summary>
        public static explicit operator IntPtr( WIVSMNote obj ) {
            return obj?.CppObjPtr ?? IntPtr.Zero;
        }

        /// <summary>
        /// Two wrappers are equal when they hold the same native pointer, so wrappers produced by
        /// separate calls to Next, Prev or the copy constructor compare equal. No == operator is
        /// declared, so == still compares references.
        /// </summary>
        public override bool Equals( object obj ) {
            if( obj is null ) {
                return false;
            }

            if( obj is not WIVSMNote rightHandSide ) {
                return false;
            }

            return this.CppObjPtr == rightHandSide.CppObjPtr;
        }

        /// <summary>
        /// The unchecked cast keeps the low 32 bits of the pointer. Equal pointers give equal
        /// hashes, which keeps this consistent with Equals, while different pointers can still
        /// collide.
        /// </summary>
        public override int GetHashCode() {
            return ( int )CppObjPtr.ToInt64();
        }
        
        #endregion

        #region Properties

        #region Public properties
        /// <summary>
        /// The wrapper's only state. Every instance member passes it as the first native argument,
        /// and only the constructors assign it because the setter is private.
        /// </summary>
        public IntPtr CppObjPtr { get; private set; } = IntPtr.Zero;
        #endregion

        #region Internal constructor
        /// <summary>
        /// Only code in the same assembly can wrap a raw pointer. A zero pointer is rejected with
        /// ArgumentException, so a constructed wrapper never holds IntPtr.Zero.
        /// </summary>
        internal WIVSMNote( IntPtr pNote ) {
            if( pNote == IntPtr.Zero ) {
                throw new ArgumentException( "アンマネージオブジェクトではない" );
            }

            CppObjPtr = pNote;
        }
        #endregion

        #region Instance constructor
        /// <summary>
        /// Copies the pointer, not the note, so both wrappers address the same native object and
        /// see each other's edits. A null argument throws ArgumentNullException; with no ==
        /// overload, the null test is a reference check.
        /// </summary>
        public WIVSMNote( WIVSMNote note ) {
            if( note == null ) {
                throw new ArgumentNullException( nameof( note ), "オブジェクトがnull" );
            }

            CppObjPtr = note.CppObjPtr;
        }
        #endregion

        #region Last error
        /// <summary>
        /// Each read makes a fresh native call; the wrapper caches nothing.
        /// </summary>
        public VSMResult LastError {
            get { return VIS_VSM_WIVSMNote_lastError( CppObjPtr ); }
        }
        #endregion

        #region Contained sequence
        /// <summary>
        /// Builds a new WIVSMSequence on every access, or returns null when the native call returns
        /// zero.
        /// </summary>
        public WIVSMSequence Sequence {
            get {
                IntPtr p = VIS_VSM_WIVSMNote_sequence( CppObjPtr );
                if( p != IntPtr.Zero ) {
                    return new WIVSMSequence( p, false );
                } else {
                    return null;
                }
            }
        }
        #endregion

        #region Parent
        /// <summary>
        /// Builds a new WIVSMMidiPart on every access. AbsPosTick, AbsEndTick and IsAi all treat a
        /// null result here as having no parent.
        /// </summary>
        public WIVSMMidiPart Parent {
            get {
                IntPtr p = VIS_VSM_WIVSMNote_parent( CppObjPtr );
                if( p != IntPtr.Zero ) {
                    return new WIVSMMidiPart( p );
                } else {
                    return null;
                }
            }
        }
        #endregion

        #region Language ID
        /// <summary>
        /// The setter discards the native success flag; SetLangID makes the same call and returns
        /// the flag.
        /// </summary>
        public int LangID {
            get {
                return VIS_VSM_WIVSMNote_langID( CppObjPtr );
            }
            set {
                VIS_VSM_WIVSMNote_setLangID( CppObjPtr, value );
            }
        }

        public bool SetLangID( int langID ) {
            return VIS_VSM_WIVSMNote_setLangID( CppObjPtr, langID );
        }
        #endregion

        #region Next
        /// <summary>
        /// Next and Prev each cost one native call and a new wrapper; null marks the end of the
        /// chain in either direction.
        /// </summary>
        public WIVSMNote Next {
            get {
                IntPtr p = VIS_VSM_WIVSMNote_next( CppObjPtr );
                if( p != IntPtr.Zero ) {
                    return new WIVSMNote( p );
                } else {
                    return null;
                }
            }
        }
        #endregion

        #region Previous
        public WIVSMNote Prev {
            get {
                IntPtr p = VIS_VSM_WIVSMNote_prev( CppObjPtr );
                if( p != IntPtr.Zero ) {
                    return new WIVSMNote( p );
                } else {
                    return null;
                }
            }
        }
        #endregion

        #region Relative position tick
        /// <summary>
        /// Tick relative to the parent part, since AbsPosTick adds it to the parent's absolute
        /// tick. AbsPosTick treats int.MinValue from here as invalid.
        /// </summary>
        public VSMRelTick RelPosTick {
            get { return new VSMRelTick( VIS_VSM_WIVSMNote_posTick( CppObjPtr ) ); }
        }
        #endregion

        #region Begin phoneme tick
        /// <summary>
        /// Begin and end phoneme ticks are offsets from the note's own position;
        /// AbsBeginPhonemeTick and AbsEndPhonemeTick add them to AbsPosTick.
        /// </summary>
        public VSMRelTick BeginPhonemeTick {
            get { return new VSMRelTick( VIS_VSM_WIVSMNote_beginPhonemePosition( CppObjPtr ) ); }
        }
        #endregion

        #region End phoneme tick
        public VSMRelTick EndPhonemeTick {
            get { return new VSMRelTick( VIS_VSM_WIVSMNote_endPhonemePosition( CppObjPtr ) ); }
        }
        #endregion

        #region Absolute position tick
        /// <summary>
        /// シーケンス開始からの絶対位置tickを返す
        /// </summary>
        public VSMAbsTick AbsPosTick {
            get {
                // The value is widened to long so that adding the parent's absolute tick cannot
                // overflow int. Example: relative 480 with the parent at 1920 gives 2400.
                long relPosTickValue = this.RelPosTick.Value;

                // 相対座標が無効な値ならば無効な絶対位置座標を返す
                if( relPosTickValue == int.MinValue ) {
                    return ( VSMAbsTick )relPosTickValue;
                }

                // Reading Parent costs a native call and a new wrapper, so it is read once and
                // reused below.
                var parent = this.Parent;
                // 親がnullptrならば無効な絶対位置座標を返す
                if( parent == null ) {
                    return ( VSMAbsTick )( long )int.MinValue;
                }

                return new VSMAbsTick( relPosTickValue + parent.AbsPosTick.Value );
            }
        }

        public VSMAbsTick AbsBeginPhonemeTick {
            get {
                // Example: a note at absolute 2400 with a begin phoneme offset of 30 gives 2430.
                // An invalid note position is passed through unchanged rather than offset.
                long absPosTickValue = this.AbsPosTick.Value;

                // 絶対位置座標が無効な値ならば無効な絶対位置座標を返す
                if( absPosTickValue == int.MinValue ) {
                    return this.AbsPosTick;
                }

                return new VSMAbsTick( absPosTickValue + this.BeginPhonemeTick.Value );
            }
        }

        public VSMAbsTick AbsEndPhonemeTick {
            get {
                // Same rule as AbsBeginPhonemeTick, using the end phoneme offset: absolute 2400
                // plus an offset of 500 gives 2900.
                long absPosTickValue = this.AbsPosTick.Value;

                // 絶対位置座標が無効な値ならば無効な絶対位置座標を返す
                if( absPosTickValue == int.MinValue ) {
                    return this.AbsPosTick;
                }

                return new VSMAbsTick( absPosTickValue + this.EndPhonemeTick.Value );
            }
        }
        #endregion

        #region End tick
        /// <summary>
        /// Position plus length through VSMRelTick's + operator, e.g. 480 + 240 = 720. It does not
        /// make the invalid-marker check that the absolute variants make.
        /// </summary>
        public VSMRelTick RelEndTick {
            get { return this.RelPosTick + this.DurationTick; }
        }

        /// <summary>
        /// シーケンス開始からの絶対位置tickを返す
        /// </summary>
        public VSMAbsTick AbsEndTick {
            get {
                // Position and length are added in long before the invalid check and the parent
                // offset. Example: relative 480, length 240 and the parent at 1920 give 2640.
                long relEndTick =
                    this.RelPosTick.Value + this.DurationTick.Value;

                // 相対座標が無効な値ならば無効な絶対位置座標を返す
                if( relEndTick == int.MinValue ) {
                    return ( VSMAbsTick )relEndTick;
                }

                var parent = this.Parent;
                // 親がnullptrならば無効な絶対位置座標を返す
                if( parent == null ) {
                    return ( VSMAbsTick )( long )int.MinValue;
                }

                return new VSMAbsTick( relEndTick + parent.AbsPosTick.Value );
            }
        }
        #endregion

        #region Duration tick
        /// <summary>
        /// Note length in ticks. VibratoDurationRatio, ClearVibrato and the default AI vibrato and
        /// HMM lengths all use it as their base.
        /// </summary>
        public VSMRelTick DurationTick {
            get { return new VSMRelTick( VIS_VSM_WIVSMNote_duration( CppObjPtr ) ); }
        }

        /// <summary>
        /// The length is narrowed to int for the native call, and the native bool reports whether
        /// it was accepted.
        /// </summary>
        public bool SetDuration( VSMRelTick durationTick ) {
            return VIS_VSM_WIVSMNote_setDuration( CppObjPtr, ( int )durationTick.Value );
        }
        #endregion

        #region Tick range
        /// <summary>
        /// Pairs AbsPosTick with AbsEndTick; either end carries the int.MinValue marker when the
        /// note has no parent.
        /// </summary>
        public VSMAbsTickRange AbsTickRange {
            get { return new VSMAbsTickRange( this.AbsPosTick, this.AbsEndTick ); }
        }
        #endregion

        #region Note number
        public int NoteNumber {
            get { return VIS_VSM_WIVSMNote_noteNumber( CppObjPtr ); }
        }

        public bool SetNoteNumber( int number ) {
            return VIS_VSM_WIVSMNote_setNoteNumber( CppObjPtr, number );
        }
        #endregion

        #region Velocity
        /// <summary>
        /// Velocity range is 0 to 127 with a default of 64. NoteVelocity does not apply these
        /// bounds itself and sends its value to the native call as given.
        /// </summary>
        public static int MinVelocity {
            get { return 0; }
        }
        public static int MaxVelocity {
            get { return 127; }
        }
        public static int DefaultVelocity {
            get { return 64; }
        }

        public int NoteVelocity {
            get {
                return VIS_VSM_WIVSMNote_noteVelocity( CppObjPtr );
            }
            set {
                VIS_VSM_WIVSMNote_setNoteVelocity( CppObjPtr, value );
            }
        }
        #endregion

        #region IsProtected
        /// <summary>
        /// The setter calls protect and discards its success flag.
        /// </summary>
        public bool IsProtected {
            get {
                return VIS_VSM_WIVSMNote_isProtected( CppObjPtr );
            }
            set {
                VIS_VSM_WIVSMNote_protect( CppObjPtr, value );
            }
        }
        #endregion

        #region IsAiVibratoEnabled
        /// <summary>
        /// Read-only here; enabling goes through SetAiVibratoEnabled so the caller gets the success
        /// flag, which CopyAiParameterTo checks.
        /// </summary>
        public bool IsAiVibratoEnabled {
            get {
                return VIS_VSM_WIVSMNote_isAiVibratoEnabled( CppObjPtr );
            }
        }
        public bool SetAiVibratoEnabled( bool enabled ) {
            return VIS_VSM_WIVSMNote_setAiVibratoEnabled( CppObjPtr, enabled );
        }
        #endregion

        #region IsSelected
        public bool IsSelected {
            get {
                return VIS_VSM_WIVSMNote_isSelected( CppObjPtr );
            }
            set {
                VIS_VSM_WIVSMNote_select( CppObjPtr, value );
            }
        }
        #endregion

        #region Lyric
        /// <summary>
        /// Marshal.PtrToStringUni returns null for a zero pointer, so a missing lyric reads as an
        /// empty string. The setter discards the native flag.
        /// </summary>
        public string Lyric {
            get {
                IntPtr ptr = VIS_VSM_WIVSMNote_lyric( CppObjPtr );
                return Marshal.PtrToStringUni( ptr ) ?? string.Empty;
            }
            set {
                VIS_VSM_WIVSMNote_setLyric( CppObjPtr, value );
            }
        }
        #endregion

        #region Phonemes
        /// <summary>
        /// Read-only; changes go through SetPhonemes, which also takes the validity flag and the
        /// language ID.
        /// </summary>
        public string Phonemes {
            get {
                IntPtr ptr = VIS_VSM_WIVSMNote_phonemes( CppObjPtr );
                return Marshal.PtrToStringUni( ptr ) ?? string.Empty;
            }
        }

        public bool IsValidPhonemes {
            get {
                return VIS_VSM_WIVSMNote_isValidPhonemes( CppObjPtr );
            }
        }

        public bool SetPhonemes( string phonemes, bool isValidPhonemes, int langID ) {
            return VIS_VSM_WIVSMNote_setPhonemes ( CppObjPtr, phonemes, isValidPhonemes, langID );
        }
        #endregion

        #region IsMelismaNote
        /// <summary>
        /// True only when the phoneme text starts with '-'; null or empty text gives false.
        /// Phonemes is read twice, with one native call each time.
        /// </summary>
        public bool IsMelismaNote {
            get {
                return !string.IsNullOrEmpty( this.Phonemes ) && Phonemes[0] == '-';
            }
        }
        #endregion

        #region IsChainNote
        public bool IsChainNote {
            get {
                // Only language IDs 1 and 3 can yield a chain note; any other ID returns false
                // before the lyric is read.
                var langID = this.LangID;
                if ( !( langID == 1 ||
                     langID == 3 ) ) {
                    return false;
                }

                // The lyric must be longer than one character and end in '-': "ka-" qualifies, a
                // lone "-" does not.
                return this.Lyric.Length > 1 &&
                    this.Lyric.Substring( this.Lyric.Length - 1, 1 ) == "-";
            }
        }
        #endregion

        #region Vibrate type
        /// <summary>
        /// The setter discards the native result; ClearVibrato and CopyAiParameterTo set the type
        /// this way.
        /// </summary>
        public VSMVibratoType VibratoType {
            get {
                return VIS_VSM_WIVSMNote_vibratoType( CppObjPtr );
            }
            set {
                VIS_VSM_WIVSMNote_setVibratoType( CppObjPtr, value );
            }
        }
        #endregion

        #region AI Vibrato

        #region IsAi
        /// <summary>
        /// Defers to the parent MIDI part, so a note without a parent is never AI.
        /// </summary>
        public bool IsAi {
            get {
                var midiPart = this.Parent;
                return midiPart != null && midiPart.IsAi;
            }
        }
        #endregion

        #region VibratoDuration
        /// <summary>
        /// The raw int is converted through VSMRelTick's explicit conversion.
        /// </summary>
        public VSMRelTick VibratoDurationTick {
            get => ( VSMRelTick )VIS_VSM_WIVSMNote_vibratoDuration( CppObjPtr );
        }
        #endregion

        #region VibratoDurationRatio
        public float VibratoDurationRatio {
            get {
                var vibratoDuration = this.VibratoDurationTick;
                var duration = this.DurationTick;
                // A zero-length note returns 0, which avoids dividing by zero. Example: a 240-tick
                // vibrato on a 960-tick note gives 0.25, and a vibrato longer than the note clamps
                // to 1.
                if( duration.Value == 0 )
                {
                    return 0;
                }
                return Math.Clamp( ( float )vibratoDuration.Value / duration.Value, 0.0f, 1.0f );
            }
        }
        #endregion

        #region VibratoDepth
        public int VibratoDepth {
            get {
                // vibrato_depthイベントを取得します
                if( 0 < GetNumVibratoEvent( VSMVibratoEventType.Depth ) ) {
                    // Only the first Depth event (index 0) is read. With no events, or a null
                    // wrapper at index 0, the depth is 0.
                    var vibratoDepthEvent = GetVibratoEvent( VSMVibratoEventType.Depth, 0 );
                    if( vibratoDepthEvent != null )
                    {
                        return vibratoDepthEvent.Value;
                    }
                }
                return 0;
            }
        }
        #endregion

        #region VibratoLeadingDepth
        public int VibratoLeadingDepth {
            get
            {
                // Converts the stored 0..1 value into a UI handle value through
                // CalcUIVibratoLeadingDepth.
                return CalcUIVibratoLeadingDepth( GetAiNoteExpression().VibratoLeadingDepth );
            }
        }
        #endregion

        #region VibratoFollowingDepth
        public int VibratoFollowingDepth {
            get {
                return CalcUIVibratoFollowingDepth( GetAiNoteExpression().VibratoFollowingDepth );
            }
        }
        #endregion

        #region SetVibratoLeadingDepth
        public bool SetVibratoLeadingDepth( int leadingDepth ) {
            // Read-modify-write: the whole AI expression is fetched, one field is changed and the
            // struct is written back, so other fields keep their values. The handle value is
            // divided by Design.UI.Note.maxAiVibratoDepthHandleValue and clamped to
            // MinAiNoteExpression..MaxAiNoteExpression. Half the maximum handle gives 0.5;
            // negative input gives 0.
            VSMAiNoteExpression ainote = GetAiNoteExpression();
            ainote.VibratoLeadingDepth =
                Math.Clamp( ( float )leadingDepth /
                Design.UI.Note.maxAiVibratoDepthHandleValue,
                MinAiNoteExpression,
                MaxAiNoteExpression );
            return SetAiNoteExpression( ainote );
        }
        #endregion

        #region SetVibratoFollowingDepth
        public bool SetVibratoFollowingDepth( int followingDepth ) {
            // Same conversion and clamping as SetVibratoLeadingDepth, applied to the following
            // depth field.
            VSMAiNoteExpression ainote = GetAiNoteExpression();
            ainote.VibratoFollowingDepth =
                Math.Clamp( ( float )followingDepth /
                Design.UI.Note.maxAiVibratoDepthHandleValue,
                MinAiNoteExpression,
                MaxAiNoteExpression );
            return SetAiNoteExpression( ainote );
        }
        #endregion

        #region CalcUIVibratoLeadingDepth
        /// <summary>
        /// Inverse of the setters' scaling: 0.5 times the maximum handle value, rounded with
        /// Math.Round's default to-even rule at midpoints. Nothing is clamped here.
        /// </summary>
        public static int CalcUIVibratoLeadingDepth( float leadingDepth ) {
            return ( int )Math.Round( leadingDepth * Design.UI.Note.maxAiVibratoDepthHandleValue );
        }
        #endregion

        #region CalcUIVibratoFollowingDepth
        /// <summary>
        /// Same scaling as CalcUIVibratoLeadingDepth; both are static, so stored values can be
        /// converted without a note.
        /// </summary>
        public static int CalcUIVibratoFollowingDepth( float followingDepth ) {
            return ( int )Math.Round( followingDepth * Design.UI.Note.maxAiVibratoDepthHandleValue );
        }
        #endregion

        #region ClearVibrato
        /// <summary>
        /// Order: the type is set to None, the vibrato length goes back to the full note length,
        /// then every Depth and Rate event is removed. It stops at the first failing step and
        /// leaves earlier changes in place; the type change never reports failure.
        /// </summary>
        public bool ClearVibrato() {
            // ビブラートのタイプを無効にする
            VibratoType = VSMVibratoType.None;
            if( !SetVibratoDuration( this.DurationTick ) ) {
                return false;
            }
            if( !RemoveAllVibratoEvents( VSMVibratoEventType.Depth ) ||
                !RemoveAllVibratoEvents( VSMVibratoEventType.Rate ) ) {
                return false;
            }
            return true;
        }
        #endregion

        #region RemoveAllVibratoEvents
        public bool RemoveAllVibratoEvents( VSMVibratoEventType type ) {
            // Always removes index 0, so the list shrinks from the front until the count reaches
            // 0. The `is var` pattern matches even null; RemoveVibratoEvent then returns false,
            // and the method returns false.
            while ( 0 < GetNumVibratoEvent( type ) && GetVibratoEvent( type, 0 ) is var vibratoEvent )
            {
                if( !RemoveVibratoEvent( type, vibratoEvent ) ) {
                    return false;
                }
            }
            return true;
        }
        #endregion

        #region ResetAiVibratoDefault
        /// <summary>
        /// Builds on ClearVibrato, replaces the full-length vibrato with the native default AI
        /// length for the current note length, and adds one Depth and one Rate event at tick 0 with
        /// their AI defaults. Any failure returns false and leaves earlier steps applied.
        /// </summary>
        public bool ResetAiVibratoDefault() {
            // ビブラートを初期状態にする
            if( !ClearVibrato() ) {
                return false;
            }

            // 長さを初期値にする
            if( !SetVibratoDuration( GetDefaultAiVibratoDuration( DurationTick ) ) ) {
                return false;
            }

            // デフォルト値のdepthを挿入する
            if( null == InsertVibratoEvent(
                    VSMRelTick.Zero,
                    VSMVibratoEventType.Depth,
                    GetDefaultAiVibratoEventValue( VSMVibratoEventType.Depth ) ) ) {
                return false;
            }

            // デフォルト値のrateを先頭に挿入する
            if( null == InsertVibratoEvent(
                    VSMRelTick.Zero,
                    VSMVibratoEventType.Rate,
                    GetDefaultAiVibratoEventValue( VSMVibratoEventType.Rate ) ) ) {
                return false;
            }
            return true;
        }
        #endregion

        #region CopyAiParameterTo
        /// <summary>
        /// Copies the parameters selected in noteProperty from this note onto the target. Both
        /// notes must be AI and the target non-null; otherwise nothing changes and false is
        /// returned. Flags fall into three groups: AI expression fields, standard vibrato, and the
        /// AI vibrato assist flag.
        /// </summary>
        public bool CopyAiParameterTo( WIVSMNote note, NoteProperty noteProperty ) {
            if( note == null ||
                !this.IsAi ||
                !note.IsAi ){
                return false;
            }

            if ( ( noteProperty & NoteProperty.AiExpressionAll ) != 0 )
            {
                // The target's expression is read first and only flagged fields are overwritten,
                // so unflagged fields keep the target's own values; a single write at the end
                // applies them all.
                VSMAiNoteExpression currentNoteGise = this.GetAiNoteExpression();
                var anotherNoteGise = note.GetAiNoteExpression();

                if (noteProperty.HasFlag(NoteProperty.PitchFine))
                {
                    anotherNoteGise.PitchFine = currentNoteGise.PitchFine;
                }
                if (noteProperty.HasFlag(NoteProperty.PitchDriftStart))
                {
                    anotherNoteGise.PitchDriftStart = currentNoteGise.PitchDriftStart;
                }
                if (noteProperty.HasFlag(NoteProperty.PitchDriftEnd))
                {
                    anotherNoteGise.PitchDriftEnd = currentNoteGise.PitchDriftEnd;
                }
                if (noteProperty.HasFlag(NoteProperty.PitchScalingOrigin))
                {
                    anotherNoteGise.PitchScalingOrigin = currentNoteGise.PitchScalingOrigin;
                }
                if (noteProperty.HasFlag(NoteProperty.PitchTransitionStart))
                {
                    anotherNoteGise.PitchTransitionStart = currentNoteGise.PitchTransitionStart;
                }
                if (noteProperty.HasFlag(NoteProperty.PitchTransitionEnd))
                {
                    anotherNoteGise.PitchTransitionEnd = currentNoteGise.PitchTransitionEnd;
                }
                if (noteProperty.HasFlag(NoteProperty.AmplitudeWhole))
                {
                    anotherNoteGise.AmplitudeWhole = currentNoteGise.AmplitudeWhole;
                }
                if (noteProperty.HasFlag(NoteProperty.AmplitudeStart))
                {
                    anotherNoteGise.AmplitudeStart = currentNoteGise.AmplitudeStart;
                }
                if (noteProperty.HasFlag(NoteProperty.AmplitudeEnd))
                {
                    anotherNoteGise.AmplitudeEnd = currentNoteGise.AmplitudeEnd;
                }
                if (noteProperty.HasFlag(NoteProperty.VibratoLeadingDepth))
                {
                    anotherNoteGise.VibratoLeadingDepth = currentNoteGise.VibratoLeadingDepth;
                }
                if (noteProperty.HasFlag(NoteProperty.VibratoFollowingDepth))
                {
                    anotherNoteGise.VibratoFollowingDepth = currentNoteGise.VibratoFollowingDepth;
                }
            
                if( !note.SetAiNoteExpression( anotherNoteGise ) ) {
                    // Debug.Assert fires only in debug builds; release builds just return false,
                    // with no rollback of earlier groups.
                    Debug.Assert( false, "WIVSMNote::SetAiNoteExpression failed." );
                    return false;
                }
            }

            // 通常ビブラートのパラメータを設定
            if( ( noteProperty & NoteProperty.StandardVibratoAll ) != 0 ) {
                // The vibrato type is copied whenever any standard vibrato flag is set, even when
                // only depth or rate was requested.
                note.VibratoType = VibratoType;
                if( noteProperty.HasFlag(NoteProperty.VibratoDuration)) {
                    var duration = note.DurationTick;
                    // The length is scaled to the target, not copied. Example: a source ratio of
                    // 0.25 on a 1920-tick target gives 480 ticks, through VSMRelTick's
                    // multiplication by float.
                    if( !note.SetVibratoDuration( duration * VibratoDurationRatio ) ) {
                        Debug.Assert( false, "WIVSMNote::SetVibratoDuration failed." );
                        return false;
                    }
                }
                if( noteProperty.HasFlag(NoteProperty.VibratoDepth)) {
                    // The target's Depth events are replaced by one event at tick 0 that carries
                    // the source's first depth value, or 0 when the source has none. Rate below
                    // follows the same rule.
                    int vibratoDepth = VibratoDepth;
                    if( !note.RemoveAllVibratoEvents( VSMVibratoEventType.Depth ) ||
                        null == note.InsertVibratoEvent( VSMRelTick.Zero, VSMVibratoEventType.Depth, vibratoDepth ) ) {
                        Debug.Assert( false, "SetVibratoEvent failed." );
                        return false;
                    }
                }
                if( noteProperty.HasFlag(NoteProperty.VibratoRate)) {
                    int vibratoRate = VibratoRate;
                    if( !note.RemoveAllVibratoEvents( VSMVibratoEventType.Rate ) ||
                        null == note.InsertVibratoEvent( VSMRelTick.Zero, VSMVibratoEventType.Rate, vibratoRate ) ) {
                        Debug.Assert( false, "SetVibratoEvent failed." );
                        return false;
                    }
                }
            }

            // AIビブラートアシストを含んでいるなら処理する
            if( ( noteProperty & NoteProperty.AiVibratoAssist ) != 0 ) {

                // Copies only the enabled flag; the AI vibrato depths travel with the AI
                // expression flags above.
                bool isAiVibratoEnabled = IsAiVibratoEnabled;

                if( !note.SetAiVibratoEnabled( isAiVibratoEnabled ) ) {
                    Debug.Assert( false, "GetMaxPosTickResizable failed." );
                    return false;
                }
            }
            // Reached only when every requested step succeeded; a flag set that selects nothing
            // also ends here, returning true with no changes.
            return true;
        }
        #endregion

        #endregion

        #region Rate and Depth
        public int VibratoRate {
            get {
                // vibrato_rate(1系ではranとよばれていた)を返します
                if( 0 < GetNumVibratoEvent( VSMVibratoEventType.Rate ) ) {
                    // Same rule as VibratoDepth, applied to the first Rate event: 0 when none
                    // exists or index 0 yields null.
                    var vibratoRateEvent = GetVibratoEvent( VSMVibratoEventType.Rate, 0 );
                    if( vibratoRateEvent != null )
                    {
                        return vibratoRateEvent.Value;
                    }
                }
                return 0;
            }
        }
        #endregion

        #region Min/Max pos tick
        /// <summary>
        /// Native bounds for resizing. ResizeLeft narrows its relative tick to int and returns the
        /// native result.
        /// </summary>
        public int GetMinPosTickResizable() {
            return VIS_VSM_WIVSMNote_minPosTickResizable( CppObjPtr );
        }

        public int GetMaxPosTickResizable() {
            return VIS_VSM_WIVSMNote_maxPosTickResizable( CppObjPtr );
        }

        public bool ResizeLeft( VSMRelTick relPosTick ) {
            return VIS_VSM_WIVSMNote_resizeLeft( CppObjPtr, ( int )relPosTick.Value );
        }
        #endregion

        #region HMM
        public int HmmWeightDuration {
            get {
                return VIS_VSM_WIVSMNote_hmmWeightDuration( CppObjPtr );
            }
        }

        public int PreHmmWeight {
            get {
                return VIS_VSM_WIVSMNote_preHmmWeight( CppObjPtr );
            }
        }

        public int PostHmmWeight {
            get {
                return VIS_VSM_WIVSMNote_postHmmWeight( CppObjPtr );
            }
        }

        /// <summary>
        /// Sets the pre and post weights together in one native call.
        /// </summary>
        public bool SetHmmWeight( int pre, int post ) {
            return VIS_VSM_WIVSMNote_setHmmWeight( CppObjPtr, pre, post );
        }

        public bool SetHmmWeightDuration( VSMRelTick durationTick ) {
            return VIS_VSM_WIVSMNote_setHmmWeightDuration( CppObjPtr, ( int )durationTick.Value );
        }

        public VSMRelTick GetDefaultHmmWeightDuration( VSMRelTick durationTick ) {
            return ( VSMRelTick )VIS_VSM_WIVSMNote_defaultHmmWeightDuration( CppObjPtr, ( int )durationTick.Value );
        }

        /// <summary>
        /// Sets the HMM weight length to the native default for the current note length, then sets
        /// both weights to 64. It stops at the first failure.
        /// </summary>
        public bool ResetHmmWeightDefault() {
            if( !SetHmmWeightDuration( GetDefaultHmmWeightDuration( DurationTick ) ) ) {
                return false;
            }
            if( !SetHmmWeight( 64, 64 ) ) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Vibrato length in ticks, narrowed to int. ClearVibrato, ResetAiVibratoDefault and
        /// CopyAiParameterTo all set the length here.
        /// </summary>
        public bool SetVibratoDuration( VSMRelTick durationTick ) {
            return VIS_VSM_WIVSMNote_setVibratoDuration( CppObjPtr, ( int )durationTick.Value );
        }
        #endregion

        #region ConsonantOffset
        public int ConsonantOffset {
            get {
                return VIS_VSM_WIVSMNote_consonantOffset( CppObjPtr );
            }
            set {
                VIS_VSM_WIVSMNote_setConsonantOffset( CppObjPtr, value );
            }
        }
        #endregion

        #region Dvqm
        /// <summary>
        /// The flag selects the attack slot when true and the other slot when false; a zero pointer
        /// from the native side gives null.
        /// </summary>
        public WIVSMDvqm GetDvqm( bool isAttack ) {
            IntPtr ptr = VIS_VSM_WIVSMNote_dvqm( CppObjPtr, isAttack );
            if( ptr != IntPtr.Zero ) {
                return new WIVSMDvqm( ptr );
            } else {
                return null;
            }
        }

        public bool HasDvqm( bool isAttack ) {
            return VIS_VSM_WIVSMNote_hasDvqm( CppObjPtr, isAttack );
        }
        #endregion

        #region OriginalPhonemePositions
        public List<int> GetOriginalPhonemePositions() {
            // The count is read once, then one native call is made per index. A count of 0 yields
            // an empty list; a negative count would make Enumerable.Range throw
            // ArgumentOutOfRangeException.
            return Enumerable.Range( 0, NumOriginalPhonemePosition )
                .Select( i => VIS_VSM_WIVSMNote_originalPhonemePosition( CppObjPtr, i ) )
                .ToList();
        }
        
        public int NumOriginalPhonemePosition {
            get => VIS_VSM_WIVSMNote_numOriginalPhonemePosition( CppObjPtr );
        }
        #endregion

        #region PhonemePositions
        /// <summary>
        /// Same pattern for the edited positions, using NumPhonemePosition as the count.
        /// </summary>
        public List<int> GetPhonemePositions() {
            return Enumerable.Range( 0, this.NumPhonemePosition )
                .Select( i => VIS_VSM_WIVSMNote_phonemePosition( CppObjPtr, i ) )
                .ToList();
        }

        /// <summary>
        /// 編集されている音素位置の数、(始点を含むかも)
        /// </summary>
        public int NumPhonemePosition {
            get => VIS_VSM_WIVSMNote_numPhonemePosition( CppObjPtr );
        }
        #endregion

        #region SetEditedPhonemePosition
        /// <summary>
        /// The index counts from 0, as in GetPhonemePositions; the tick is narrowed to int and the
        /// native flag is returned.
        /// </summary>
        public bool SetEditedPhonemePosition( int index, VSMRelTick position ) {
            return VIS_VSM_WIVSMNote_setEditedPhonemePosition( CppObjPtr, index, ( int )position.Value );
        }
        #endregion

        #region ResetEditedPhonemePosition
        public bool ResetEditedPhonemePosition( int index ) {
            return VIS_VSM_WIVSMNote_resetEditedPhonemePosition( CppObjPtr, index );
        }
        #endregion

        #region GetAcceptablePhonemePositionRange
        public VSMTickRange GetAcceptablePhonemePositionRange( int index ) {
            return VIS_VSM_WIVSMNote_acceptablePhonemePositionRange( CppObjPtr, index );
        }
        #endregion

        #region Prev / Next notes which have phoneme position
        /// <summary>
        /// Both neighbour searches return null when the native call yields zero for that index.
        /// </summary>
        public WIVSMNote PrevIdenticalPhonemePositionNote( int index ) {
            var notePtr = VIS_VSM_WIVSMNote_prevIdenticalPhonemePositionNote( CppObjPtr, index );
            if( notePtr == IntPtr.Zero ) {
                return null;
            }
            return new WIVSMNote( notePtr );
        }
        public WIVSMNote NextIdenticalPhonemePositionNote( int index ) {
            var notePtr = VIS_VSM_WIVSMNote_nextIdenticalPhonemePositionNote( CppObjPtr, index );
            if( notePtr == IntPtr.Zero ) {
                return null;
            }
            return new WIVSMNote( notePtr );
        }

        #endregion

        #region PitchPoint
        /// <summary>
        /// ダイレクトピッチを設定する、unsetなら<see cref="UnsetDirectPitchValue"/>
        /// </summary>
        /// <param name="value">unsetならfloat.minvalue</param>
        public bool SetDirectPitch( VSMRelTick tick, float value ) {
            return VIS_VSM_WIVSMNote_setDirectPitch( CppObjPtr, ( int )tick.Value, value );
        }
        /// <summary>
        /// Passing DirectPitchClearingBeginTick and DirectPitchClearingEndTick (int.MinValue and
        /// int.MaxValue) spans every int tick.
        /// </summary>
        public bool ClearDirectPitches( VSMRelTick beginTick, VSMRelTick endTick ) {
            return VIS_VSM_WIVSMNote_clearDirectPitches( CppObjPtr, ( int )beginTick.Value, ( int )endTick.Value );
        }

        public bool ClearOutsideDirectPitches() {
            return VIS_VSM_WIVSMNote_clearOutsideDirectPitches( CppObjPtr );
        }
        public static VSMRelTick DirectPitchClearingBeginTick {
            get => ( VSMRelTick )int.MinValue;
        }

        public static VSMRelTick DirectPitchClearingEndTick {
            get => ( VSMRelTick )int.MaxValue;
        }
        /// <summary>
        /// Moves the note's direct pitches by the given offset, narrowed to int.
        /// </summary>
        public bool ShiftDirectPitches( VSMRelTick additionalTick ) {
            return VIS_VSM_WIVSMNote_shiftDirectPitches( CppObjPtr, ( int )additionalTick.Value );
        }
        public ulong NumDirectPitches {
            get => VIS_VSM_WIVSMNote_numDirectPitches( CppObjPtr ).ToUInt64();
        }
        /// <summary>
        /// Lazy iterator: nothing is read until enumeration starts, and the count is read again
        /// before each element, so pitches added or removed meanwhile change how far the loop runs.
        /// Indexes whose native read fails are skipped.
        /// </summary>
        public IEnumerable<VSMDirectPitchData> DirectPitches {
            get {
                ulong i = 0;
                for( ; i < ( ulong )this.NumDirectPitches; ++i ) {
                    var pitchData = this.DirectPitchData( i );
                    if( pitchData.HasValue ) {
                        yield return pitchData.Value;
                    }
                }
            }
        }
        public VSMDirectPitchData? DirectPitchData( ulong index ) {

            // The index is converted to UIntPtr to match size_t; the struct is returned only when
            // the native flag is true.
            var result = VIS_VSM_WIVSMNote_directPitchData( CppObjPtr, ( UIntPtr )index, out VSMDirectPitchData pitchData );
            if( result ) {
                return pitchData;
            }
            return null;
        }
        public static float UnsetDirectPitchValue {

            get {
                return float.MinValue;
            }
        }

        #endregion

        #region Note Expression
        /// <summary>
        /// The result is a value-type copy; changing it alters nothing until it is passed to
        /// SetNoteExpression.
        /// </summary>
        public VSMNoteExpression GetNoteExpression() {
            VIS_VSM_WIVSMNote_expression( CppObjPtr, out VSMNoteExpression noteExpression );
            return noteExpression;
        }

        public bool SetNoteExpression( VSMNoteExpression noteExpression ) {
            return VIS_VSM_WIVSMNote_setExpression( CppObjPtr, ref noteExpression );
        }

        /// <summary>
        /// Also a copy. The vibrato depth helpers and CopyAiParameterTo fetch it, change fields and
        /// write it back through SetAiNoteExpression.
        /// </summary>
        public VSMAiNoteExpression GetAiNoteExpression() {
            VIS_VSM_WIVSMNote_aiExpression( CppObjPtr, out VSMAiNoteExpression aiNoteExpression );
            return aiNoteExpression;
        }

        public bool SetAiNoteExpression( VSMAiNoteExpression aiNoteExpression ) {
            return VIS_VSM_WIVSMNote_setAiExpression( CppObjPtr, ref aiNoteExpression );
        }
        #endregion

        #region Vibrato
        public ulong GetNumVibratoEvent( VSMVibratoEventType type ) {
            return VIS_VSM_WIVSMNote_numVibratoEvent( CppObjPtr, type ).ToUInt64();
        }

        /// <summary>
        /// Valid indexes run from 0 to GetNumVibratoEvent(type) minus one; a zero pointer from the
        /// native side gives null.
        /// </summary>
        public WIVSMVibratoEvent GetVibratoEvent( VSMVibratoEventType type, ulong index ) {
            IntPtr ptr = VIS_VSM_WIVSMNote_vibratoEvent( CppObjPtr, type, ( UIntPtr )index );
            if( ptr != IntPtr.Zero ) {
                return new WIVSMVibratoEvent( ptr );
            } else {
                return null;
            }
        }

        /// <summary>
        /// A null event returns false without a native call; the explicit IntPtr conversion
        /// supplies the raw pointer.
        /// </summary>
        public bool HasVibratoEvent( VSMVibratoEventType type, WIVSMVibratoEvent vibratoEvent ) {
            if( vibratoEvent == null ) {
                return false;
            }
            return VIS_VSM_WIVSMNote_hasVibratoEvent( CppObjPtr, type, ( IntPtr )vibratoEvent );
        }

        public int GetMinVibratoEventValue( VSMVibratoEventType type ) {
            return VIS_VSM_WIVSMNote_minVibratoEventValue( CppObjPtr, type );
        }

        public int GetMaxVibratoEventValue( VSMVibratoEventType type ) {
            return VIS_VSM_WIVSMNote_maxVibratoEventValue( CppObjPtr, type );
        }

        public int GetDefaultVibratoEventValue( VSMVibratoEventType type ) {
            return VIS_VSM_WIVSMNote_defaultVibratoEventValue( CppObjPtr, type );
        }

        public int GetDefaultAiVibratoEventValue( VSMVibratoEventType type ) {
            return VIS_VSM_WIVSMNote_defaultAiVibratoEventValue( CppObjPtr, type );
        }

        /// <summary>
        /// The default is derived from the note length passed in; ResetAiVibratoDefault passes
        /// DurationTick.
        /// </summary>
        public VSMRelTick GetDefaultAiVibratoDuration( VSMRelTick durationTick ) {
            return ( VSMRelTick )VIS_VSM_WIVSMNote_defaultAiVibratoDuration( CppObjPtr, ( int )durationTick.Value );
        }

        public WIVSMVibratoEvent InsertVibratoEvent(
            VSMRelTick insertPosition,
            VSMVibratoEventType type,
            int value ) {
            IntPtr ptr = VIS_VSM_WIVSMNote_insertVibratoEvent(
                CppObjPtr, ( int )insertPosition.Value, type, value );
            if( ptr != IntPtr.Zero ) {
                return new WIVSMVibratoEvent( ptr );
            } else {
                return null;
            }
        }

        /// <summary>
        /// A null source returns null without calling native code. The returned wrapper addresses
        /// whatever pointer the native call returns, which need not equal the source event's
        /// pointer.
        /// </summary>
        public WIVSMVibratoEvent DuplicateVibratoEvent(
            VSMRelTick duplicatePosition,
            VSMVibratoEventType type,
            WIVSMVibratoEvent vibratoEvent ) {
            if( vibratoEvent == null ) {
                return null;
            }
            IntPtr ptr = VIS_VSM_WIVSMNote_duplicateVibratoEvent(
                CppObjPtr, ( int )duplicatePosition.Value, type, ( IntPtr )vibratoEvent );
            if( ptr != IntPtr.Zero ) {
                return new WIVSMVibratoEvent( ptr );
            } else {
                return null;
            }
        }

        /// <summary>
        /// A null event returns false without a native call; RemoveAllVibratoEvents relies on this
        /// to end its loop.
        /// </summary>
        public bool RemoveVibratoEvent( VSMVibratoEventType type, WIVSMVibratoEvent vibratoEvent ) {
            if( vibratoEvent == null ) {
                return false;
            }
            return VIS_VSM_WIVSMNote_removeVibratoEvent( CppObjPtr, type, ( IntPtr )vibratoEvent );
        }

        /// <summary>
        /// Returns a wrapper for the pointer the native call gives back after the move, or null for
        /// a null event or a zero result.
        /// </summary>
        public WIVSMVibratoEvent MoveVibratoEvent(
            VSMRelTick movePosition,
            VSMVibratoEventType type,
            WIVSMVibratoEvent vibratoEvent ) {
            if( vibratoEvent == null ) {
                return null;
            }
            IntPtr ptr = VIS_VSM_WIVSMNote_moveVibratoEvent(
                CppObjPtr, ( int )movePosition.Value, type, ( IntPtr )vibratoEvent );
            if( ptr != IntPtr.Zero ) {
                return new WIVSMVibratoEvent( ptr );
            } else {
                return null;
            }
        }
        #endregion

        #region その他メソッド
        #region GetAbsPositionFromNoteBaseTick
        /// <summary>
        /// ノートベース内のtickをシーケンス座標系の絶対位置に変換する
        /// ノートベース内に配置されているノートのみ有効。
        /// </summary>
        public VSMAbsTick GetAbsPositionFromNoteBaseTick( int noteBaseTick ) {
            // Example: AbsPosTick 2400 plus a note-base tick of 120 gives 2520, through
            // VSMAbsTick's + operator.
            return this.AbsPosTick + noteBaseTick;
        }
        #endregion

        #region GetNoteBaseTickFromAbsPosition
        /// <summary>
        /// シーケンス座標系の絶対位置をノートベース内のtickに変換する
        /// ノートベース外の座標は正しくない値になる。
        /// </summary>
        public VSMRelTick GetNoteBaseTickFromAbsPosition( VSMAbsTick absPosTick ) {
            // Inverse of GetAbsPositionFromNoteBaseTick: 2520 minus 2400 gives 120, and an
            // absolute tick before the note gives a negative result.
            return absPosTick - this.AbsPosTick;
        }
        #endregion
        #endregion

        #region IsVowel
        /// <summary>
        /// 母音かどうか
        /// </summary>
        public bool IsVowel( string phoneme ) {
            // Null or empty text returns false without a native call.
            if( string.IsNullOrEmpty( phoneme ) ) {
                return false;
            }
            return VIS_VSM_WIVSMNote_isVowel( CppObjPtr, phoneme );
        }
        #endregion

        #region Constant
        /// <summary>
        /// The mouth range is 0 to 127, and DefaultMouth returns MaxMouth, so the default is 127.
        /// </summary>
        public static int MinMouth {
            get {
                return 0;
            }
        }

        public static int MaxMouth {
            get {
                return 127;
            }
        }

        public static int DefaultMouth {
            get {
                return MaxMouth;
            }
        }

        /// <summary>
        /// Bounds for AI expression values; SetVibratoLeadingDepth and SetVibratoFollowingDepth
        /// clamp to them.
        /// </summary>
        public static float MinAiNoteExpression {
            get {
                return 0.0f;
            }
        }

        public static float MaxAiNoteExpression {
            get {
                return 1.0f;
            }
        }
        #endregion
        #endregion
    }
}
