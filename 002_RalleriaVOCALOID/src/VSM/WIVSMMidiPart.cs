/*
 * Wraps a native part object of the vsm library, held through the CppObjPtr handle inherited from
 * WIVSMPart. Each property and method forwards to one exported function, passing that handle as
 * the first argument, and keeps no state of its own. Pointers that come back are wrapped in a new
 * managed object on every call, and a zero pointer becomes null. Native strings are read as
 * UTF-16, and an absent one becomes an empty string. Score editing and direct pitch editing are
 * split into begin, update and end calls, and these are forwarded in whatever order the caller
 * uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM
{
    #region WIVSMMidiPart

    /// <summary>
    /// シーケンストラック上のMIDIパート
    /// </summary>
    public partial class WIVSMMidiPart : WIVSMPart
    {
        #region DLLImport

        /// <summary>
        /// Every import binds to the vsm library with the C calling convention. The search-path
        /// attribute limits the loader to directories the process has added to its DLL search path.
        /// Each function takes the native part handle as its first argument.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMMidiPart_parent(
            IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMMidiPart_latestParent(
            IntPtr cppobjptr);

        /// <summary>
        /// The duration comes back as a plain int tick count; DurationTick wraps it in VSMRelTick.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMMidiPart_duration(
            IntPtr cppobjptr);

        /// <summary>
        /// A bool result is marshalled as a single byte (U1) to match a one-byte native bool;
        /// without the attribute the marshaller would read a four-byte Win32 BOOL. Every bool
        /// import and bool argument in this block uses the same setting.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMMidiPart_setDuration(
            IntPtr cppobjptr,
            int duration);

        /// <summary>
        /// next and prev return raw pointers to neighbouring parts, or zero. The Next and Prev
        /// properties turn zero into null.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMMidiPart_next(
            IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMMidiPart_prev(
            IntPtr cppobjptr);

        /// <summary>
        /// Both resize limits are plain int ticks, read without conversion by MinTickResizable and
        /// MaxTickResizable.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMMidiPart_minTickResizable(
            IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMMidiPart_maxTickResizable(
            IntPtr cppobjptr);

        /// <summary>
        /// Takes an absolute position as an int, which ResizeLeft produces by casting the tick
        /// value.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMMidiPart_resizeLeft(
            IntPtr cppobjptr,
            int absPosition);

        /// <summary>
        /// Returns a pointer to a UTF-16 string, or zero. The properties read it with
        /// Marshal.PtrToStringUni.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMMidiPart_styleName(
            IntPtr cppobjptr);

        /// <summary>
        /// Strings go out as null-terminated UTF-16 (LPWStr) and are marked [In], so nothing is
        /// marshalled back to the managed string.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMMidiPart_setStyleName(
            IntPtr cppobjptr,
            [In][MarshalAs(UnmanagedType.LPWStr)] string styleName);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMMidiPart_stylePresetID(
            IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMMidiPart_setStylePresetID(
            IntPtr cppobjptr,
            [In][MarshalAs(UnmanagedType.LPWStr)] string stylePresetID);

        /// <summary>
        /// Returns the note count as a pointer-sized integer, matching a native size_t. NumNotes
        /// widens it to ulong according to the process pointer size.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMMidiPart_numNotes(
            IntPtr cppobjptr);

        /// <summary>
        /// The index is a pointer-sized unsigned integer; GetNote casts its ulong index to UIntPtr
        /// for it.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMMidiPart_note(
            IntPtr cppobjptr,
            UIntPtr  size_t_index);

        /// <summary>
        /// Looks a note up by tick. contain and forward each travel as one byte;
        /// GetNote(VSMRelTick, bool, bool) passes them on unchanged.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMMidiPart_noteByTick(
            IntPtr cppobjptr,
            int tick,
            [MarshalAs(UnmanagedType.U1)] bool contain,
            [MarshalAs(UnmanagedType.U1)] bool forward);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMMidiPart_hasNote(
            IntPtr cppobjptr,
            IntPtr pIVSMNote);

        /// <summary>
        /// The three expression structures are passed by reference with [In], so the native side
        /// reads them in place and nothing is copied back. lyric and phonemes go as UTF-16. The
        /// result is the new note's pointer, or zero.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMMidiPart_insertNote(
            IntPtr cppobjptr,
            int relPosTick,
            [In] ref VSMNoteEvent noteEvent,
            [In] ref VSMNoteExpression noteExpression,
            [In] ref VSMAiNoteExpression aiNoteExpression,
            [In][MarshalAs(UnmanagedType.LPWStr)] string lyric,
            [In][MarshalAs(UnmanagedType.LPWStr)] string phonemes,
            [MarshalAs(UnmanagedType.U1)]bool isValidPhonemes,
            int langID);

        /// <summary>
        /// Takes the source note's handle and a relative tick, and returns the duplicate's pointer
        /// or zero.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMMidiPart_duplicateNote(
            IntPtr cppobjptr,
            int relPosTick,
            IntPtr pIVSMNote);

        /// <summary>
        /// Takes a plain array of note handles together with its length; JoinNotes builds both from
        /// its list.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMMidiPart_joinNotes(
            IntPtr cppobjptr,
            IntPtr[] parts,
            int count);

        /// <summary>
        /// Takes the note handle before the tick, unlike duplicateNote, which takes the tick first.
        /// The wrapper keeps the argument order straight.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMMidiPart_divideNote(
            IntPtr cppobjptr,
            IntPtr note,
            int relPosTick);

        /// <summary>
        /// removeNote and moveNote report only success or failure as a byte-sized bool.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMMidiPart_removeNote(
            IntPtr cppobjptr,
            IntPtr pIVSMNote);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMMidiPart_moveNote(
            IntPtr cppobjptr,
            int relPosTick,
            IntPtr note);

        /// <summary>
        /// Returns a note pointer or zero, wrapped by G2paManagerTargetNote.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMMidiPart_g2paManagerTargetNote(
            IntPtr cppobjptr);

        /// <summary>
        /// The min, max and default data functions fill a structure through an out parameter
        /// instead of returning a pointer. maxNoteData is the only one that also takes the note's
        /// start tick.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMMidiPart_minNoteData(
            IntPtr cppobjptr,
            out VSMNoteEvent noteEvent);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMMidiPart_maxNoteData(
            IntPtr cppobjptr,
            int tickNoteStart,
            out VSMNoteEvent noteEvent);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMMidiPart_defaultNoteData(
            IntPtr cppobjptr,
            out VSMNoteEvent noteEvent);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMMidiPart_minNoteExpressionData(
            IntPtr cppobjptr,
            out VSMNoteExpression noteExpression);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMMidiPart_maxNoteExpressionData(
            IntPtr cppobjptr,
            out VSMNoteExpression noteExpression);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMMidiPart_defaultNoteExpressionData(
            IntPtr cppobjptr,
            out VSMNoteExpression noteExpression);

        /// <summary>
        /// These are the AI counterparts of the expression data functions. They fill a
        /// VSMAiNoteExpression, the third value kind that insertNote takes.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMMidiPart_minAiNoteExpressionData(
            IntPtr cppobjptr,
            out VSMAiNoteExpression noteAiExpression);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMMidiPart_maxAiNoteExpressionData(
            IntPtr cppobjptr,
            out VSMAiNoteExpression noteAiExpression);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMMidiPart_defaultAiNoteExpressionData(
            IntPtr cppobjptr,
            out VSMAiNoteExpression noteAiExpression);

        /// <summary>
        /// Controller functions take VSMControllerType as their second argument, so each type has
        /// its own count, index space and value bounds. The count is returned as UIntPtr for a
        /// native size_t.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern UIntPtr VIS_VSM_WIVSMMidiPart_numController(
            IntPtr cppobjptr,
            VSMControllerType type);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMMidiPart_controller(
            IntPtr cppobjptr,
            VSMControllerType type,
            UIntPtr size_t_index);

        /// <summary>
        /// This is the controller counterpart of noteByTick, with the same byte-sized contain and
        /// forward flags.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMMidiPart_controllerByTick(
            IntPtr cppobjptr,
            VSMControllerType type,
            int tick,
            [MarshalAs(UnmanagedType.U1)] bool contain,
            [MarshalAs(UnmanagedType.U1)] bool forward);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMMidiPart_hasController(
            IntPtr cppobjptr,
            IntPtr pIVSMMidiController);

        /// <summary>
        /// The min, max and default controller values are plain ints per controller type.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMMidiPart_minControllerValue(
            IntPtr cppobjptr,
            VSMControllerType type);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMMidiPart_maxControllerValue(
            IntPtr cppobjptr,
            VSMControllerType type);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMMidiPart_defaultControllerValue(
            IntPtr cppobjptr,
            VSMControllerType type);

        /// <summary>
        /// Inserts a controller at a relative tick with the given type and value, and returns its
        /// pointer or zero.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMMidiPart_insertController(
            IntPtr cppobjptr,
            int relPosTick,
            VSMControllerType type,
            int value);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMMidiPart_duplicateController(
            IntPtr cppobjptr,
            int relPosTick,
            IntPtr pIVSMMidiController);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMMidiPart_removeController(
            IntPtr cppobjptr,
            IntPtr pIVSMMidiController);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMMidiPart_moveController(
            IntPtr cppobjptr,
            int relPosTick,
            IntPtr pIVSMMidiController);

        /// <summary>
        /// Both file path functions return UTF-16 string pointers that the properties read with
        /// PtrToStringUni.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMMidiPart_waveFilePath(
            IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMMidiPart_scoreFilePath(
            IntPtr cppobjptr);

        /// <summary>
        /// Two score-list accessors carry "retained" in their names. Their handles go to
        /// VSMScoreList.CreateWithRetainedHandle, while the editing handle is wrapped with the
        /// plain VSMScoreList constructor.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMMidiPart_retainedHoldingScoreListHandle(
            IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMMidiPart_retainedRenderingScoreListHandle(
            IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMMidiPart_editingScoreListHandle(
            IntPtr cppobjptr);

        /// <summary>
        /// Takes a start tick and returns an int duration; RenderableNoteDuration forwards it.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMMidiPart_renderableNoteDuration(
            IntPtr cppobjptr,
            int tickNoteStart);

        /// <summary>
        /// Creation reports success as a bool and destruction returns nothing; the wrapper methods
        /// mirror this pair.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMMidiPart_createPartialRenderer(
            IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMMidiPart_destroyPartialRenderer(
            IntPtr cppobjptr);

        /// <summary>
        /// There are four voice bank ID getters (normal, AI, secondary, secondary AI), each
        /// returning a UTF-16 string pointer.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMMidiPart_voiceBankID(
            IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMMidiPart_aiVoiceBankID(
            IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMMidiPart_secondaryVoiceBankID(
            IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMMidiPart_secondaryAiVoiceBankID(
            IntPtr cppobjptr);

        /// <summary>
        /// The four voice bank ID setters take the ID as an [In] UTF-16 string. The managed
        /// wrappers reject null before calling them.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMMidiPart_setVoiceBankID(
            IntPtr cppobjptr,
            [In][MarshalAs(UnmanagedType.LPWStr)] string compID);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMMidiPart_setAiVoiceBankID(
            IntPtr cppobjptr,
            [In][MarshalAs(UnmanagedType.LPWStr)] string compID);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMMidiPart_setSecondaryVoiceBankID(
            IntPtr cppobjptr,
            [In][MarshalAs(UnmanagedType.LPWStr)] string compID);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMMidiPart_setSecondaryAiVoiceBankID(
            IntPtr cppobjptr,
            [In][MarshalAs(UnmanagedType.LPWStr)] string compID);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMMidiPart_langID(
            IntPtr cppobjptr);

        /// <summary>
        /// The AI language ID count is a size_t returned as UIntPtr, and aiLangIDByIndex takes a
        /// UIntPtr index into that range.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern UIntPtr VIS_VSM_WIVSMMidiPart_aiLangIDSize(
            IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMMidiPart_aiLangIDByIndex(
            IntPtr cppobjptr,
            UIntPtr size_t_index);

        /// <summary>
        /// The four voice name getters follow the same string-pointer pattern as the voice bank ID
        /// getters.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMMidiPart_voiceName(
            IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMMidiPart_aiVoiceName(
            IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMMidiPart_secondaryVoiceName(
            IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMMidiPart_secondaryAiVoiceName(
            IntPtr cppobjptr);

        /// <summary>
        /// Returns the effect manager's pointer or zero, which EffectManager wraps.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMMidiPart_effectManager(
            IntPtr cppobjptr);

        /// <summary>
        /// Returns a VSMResult code rather than a bool, so Render can pass detailed outcomes
        /// through.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern VSMResult VIS_VSM_WIVSMMidiPart_render(
            IntPtr cppobjptr,
            [In][MarshalAs(UnmanagedType.LPWStr)] string path);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMMidiPart_hasValidRenderedWave(
            IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMMidiPart_hasValidRenderedScore(
            IntPtr cppobjptr);

        /// <summary>
        /// Returns VSMRendererProgress directly as the native return value.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern VSMRendererProgress VIS_VSM_WIVSMMidiPart_rendererProgress(
            IntPtr cppobjptr);

        /// <summary>
        /// The score-edit functions come as begin, update, end and cancel; only cancel returns
        /// nothing. updateScoreEdit takes a byte-sized selection flag and two int ticks.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMMidiPart_beginScoreEdit(
            IntPtr cppobjPtr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMMidiPart_updateScoreEdit(
            IntPtr cppobjPtr,
            [MarshalAs(UnmanagedType.U1)] bool selection,
            int beginTick,
            int endTick);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMMidiPart_endScoreEdit(
            IntPtr cppobjPtr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMMidiPart_cancelScoreEdit(
            IntPtr cppobjPtr);

        /// <summary>
        /// Gets and sets a VSMTrackType value stored on the native part; the wrappers add no
        /// checks.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern VSMTrackType VIS_VSM_WIVSMMidiPart_clipboardParentTrackType(
            IntPtr cppobjPtr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMMidiPart_setClipboardParentTrackType(
            IntPtr cppobjPtr,
            VSMTrackType trackType);

        /// <summary>
        /// Renders asynchronously. partialRendererCallback is a raw function pointer passed through
        /// unchanged, and PlaybackGuideSound sends IntPtr.Zero through the guide-sound variant. The
        /// ticks are ints, the bus number is an unsigned 32-bit value and the fade-out is a double.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMMidiPart_renderPartiallyAsync(
            IntPtr cppobjptr,
            int tickFromPartBegin,
            int tickDuration,
            [MarshalAs(UnmanagedType.U1)] bool ignoreMidiEffect,
            UInt32 busNo,
            double fadeOutDuration,
            IntPtr partialRendererCallback);

        /// <summary>
        /// Unlike insertNote, the note event is passed by value here, and a single phoneme string
        /// and language ID stand in for a stored note.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMMidiPart_renderGuideSoundAsync(
            IntPtr cppobjptr,
            int tickFromPartBegin,
            VSMNoteEvent noteEvent,
            [In][MarshalAs(UnmanagedType.LPWStr)] string phonemes,
            int langID,
            UInt32 busNo,
            double fadeOutDuration,
            IntPtr partialRendererCallback);

        /// <summary>
        /// Direct pitch editing follows the same begin, update and end shape as score editing, with
        /// a float pitch at an int tick. clearDirectPitches takes a begin and an end tick.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMMidiPart_beginDirectPitchEdit(
            IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMMidiPart_updateDirectPitchEdit(
            IntPtr cppobjptr,
            int tick,
            float pitch);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMMidiPart_endDirectPitchEdit(
            IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMMidiPart_clearDirectPitches(
            IntPtr cppobjptr,
            int beginTick,
            int endTick);

        #endregion

        #region Constructor

        /// <summary>
        /// Gives the native handle for passing to the imports. A null wrapper converts to
        /// IntPtr.Zero instead of throwing.
        /// </summary>
        public static explicit operator IntPtr(WIVSMMidiPart obj)
        {
            return obj != null ? obj.CppObjPtr : IntPtr.Zero;
        }

        /// <summary>
        /// Wraps an existing native pointer; every non-zero part pointer returned by an import goes
        /// through this constructor.
        /// </summary>
        internal WIVSMMidiPart(IntPtr pPart) : base(pPart) { }

        /// <summary>
        /// Builds a MIDI-part view from a general part through the base constructor. No type check
        /// on the underlying object happens in this code.
        /// </summary>
        public WIVSMMidiPart(WIVSMPart part)
            : base(part)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// トラック
        /// </summary>
        public WIVSMMidiTrack? Parent
        {
            get
            {
                // Each read makes a new WIVSMMidiTrack wrapper, and a zero pointer gives null.
                // IsAi and PlaybackGuideSound both depend on this.
                IntPtr pParent = VIS_VSM_WIVSMMidiPart_parent(CppObjPtr);
                return (pParent != IntPtr.Zero) ? new WIVSMMidiTrack(pParent) : null;
            }
        }

        /// <summary>
        /// 最後に格納されていたトラック
        /// </summary>
        public WIVSMMidiTrack? LatestParent
        {
            get
            {
                // Uses the same wrapping as Parent, over a separate native function.
                IntPtr pParent = VIS_VSM_WIVSMMidiPart_latestParent(CppObjPtr);
                return (pParent != IntPtr.Zero) ? new WIVSMMidiTrack(pParent) : null;
            }
        }
        
        /// <summary>
        /// 継続時間
        /// </summary>
        public VSMRelTick DurationTick
        {
            get
            {
                // AbsEndTick adds this int duration to the part start.
                int duration = VIS_VSM_WIVSMMidiPart_duration(CppObjPtr);
                return new VSMRelTick(duration);
            }
        } 

        /// <summary>
        /// 次のMIDIパート(null は次のパートがないことを表す、パート生成直後は未定義)
        /// </summary>
        public WIVSMMidiPart? Next
        {
            get
            {
                // Each read returns a new wrapper object, so two reads of Next are distinct
                // objects even when they hold the same native pointer.
                IntPtr pNext = VIS_VSM_WIVSMMidiPart_next(CppObjPtr);
                return (pNext != IntPtr.Zero) ? new WIVSMMidiPart(pNext) : null;
            }
        }

        /// <summary>
        /// 前のMIDIパート(null は前のパートがないことを表す、パート生成直後は未定義)
        /// </summary>
        public WIVSMMidiPart? Prev
        {
            get
            {
                IntPtr pPrev = VIS_VSM_WIVSMMidiPart_prev(CppObjPtr);
                return (pPrev != IntPtr.Zero) ? new WIVSMMidiPart(pPrev) : null;
            }
        }

        /// <summary>
        /// リサイズ可能な最小の時間長
        /// </summary>
        public int MinTickResizable
        {
            get { return VIS_VSM_WIVSMMidiPart_minTickResizable(CppObjPtr); }
        }

        /// <summary>
        /// リサイズ可能な最大の時間長
        /// </summary>
        public int MaxTickResizable
        {
            get { return VIS_VSM_WIVSMMidiPart_maxTickResizable(CppObjPtr); }
        }

        /// <summary>
        /// スタイル名
        /// </summary>
        public string StyleName
        {
            get
            {
                // PtrToStringUni reads UTF-16 up to the terminator and gives null for a zero
                // pointer; the ?? operator turns that into an empty string. Every string property
                // below follows this pattern.
                return 
                    Marshal.PtrToStringUni(VIS_VSM_WIVSMMidiPart_styleName(CppObjPtr))
                    ?? string.Empty;
            }
        }

        /// <summary>
        /// スタイルプリセットID
        /// </summary>
        public string StylePresetID
        {
            get
            {
                return
                    Marshal.PtrToStringUni(VIS_VSM_WIVSMMidiPart_stylePresetID(CppObjPtr))
                    ?? string.Empty;
            }
        }

        /// <summary>
        /// ノート数
        /// </summary>
        public ulong NumNotes
        {
            get
            {
                // The native size_t arrives as IntPtr. When pointers are not four bytes it is read
                // as Int64, otherwise as Int32, and then cast to ulong. A count of 5 comes out as
                // 5 either way.
                IntPtr numNotes = VIS_VSM_WIVSMMidiPart_numNotes(CppObjPtr);
                return (IntPtr.Size != 4) ?
                    (ulong)(numNotes.ToInt64()) :
                    (ulong)(numNotes.ToInt32());
            }
        }

        /// <summary>
        /// VoiceBankのID
        /// </summary>
        public string VoiceBankID
        {
            get
            {
                return
                    Marshal.PtrToStringUni(VIS_VSM_WIVSMMidiPart_voiceBankID(CppObjPtr))
                    ?? string.Empty;
            }
        }

        /// <summary>
        /// AiVoiceBankのID
        /// </summary>
        public string AiVoiceBankID
        {
            get
            {
                return
                    Marshal.PtrToStringUni(VIS_VSM_WIVSMMidiPart_aiVoiceBankID(CppObjPtr))
                    ?? string.Empty;
            }
        }

        /// <summary>
        /// SecondaryVoiceBankのID
        /// </summary>
        public string SecondaryVoiceBankID
        {
            get
            {
                return
                    Marshal.PtrToStringUni(VIS_VSM_WIVSMMidiPart_secondaryVoiceBankID(CppObjPtr))
                    ?? string.Empty;
            }
        }

        /// <summary>
        /// SecondaryAiVoiceBankのID
        /// </summary>
        public string SecondaryAiVoiceBankID
        {
            get
            {
                return
                    Marshal.PtrToStringUni(VIS_VSM_WIVSMMidiPart_secondaryAiVoiceBankID(CppObjPtr))
                    ?? string.Empty;
            }
        }

        /// <summary>
        /// VoiceBankの言語ID
        /// </summary>
        public int LangID
        {
            get { return VIS_VSM_WIVSMMidiPart_langID(CppObjPtr); }
        }

        /// <summary>
        /// AiVoiceBankの言語IDのサイズ
        /// </summary>
        public ulong AiLangIDSize
        {
            get
            {
                // Uses the same widening by pointer size as NumNotes, but through UIntPtr, so the
                // value is read unsigned on both sizes.
                UIntPtr value = VIS_VSM_WIVSMMidiPart_aiLangIDSize(CppObjPtr);
                return (UIntPtr.Size != 4) ?
                    (ulong)value.ToUInt64() :
                    (ulong)value.ToUInt32();
            }
        }

        /// <summary>
        /// AiVoiceBankの言語ID
        /// </summary>
        public int AiLangIDByIndex(ulong index)
        {
            // The ulong index is cast to UIntPtr for the native size_t parameter.
            return VIS_VSM_WIVSMMidiPart_aiLangIDByIndex(CppObjPtr, (UIntPtr)index);
        }

        /// <summary>
        /// AiVoiceBankの言語ID
        /// </summary>
        public List<int> AiLangIDs
        {
            get
            {
                List<int> aiLangIDs = new List<int>();
                // AiLangIDSize is re-read at each loop check. Negative IDs are dropped and the
                // rest keep native index order, so native IDs 0, -1 and 3 give the list [0, 3].
                for (ulong i = 0; i < AiLangIDSize; i++)
                {
                    int value = AiLangIDByIndex(i);
                    if (0 <= value)
                    {
                        aiLangIDs.Add(value);
                    }
                }
                return aiLangIDs;
            }
        }

        /// <summary>
        /// 声色名
        /// </summary>
        public string VoiceName
        {
            get
            {
                return
                    Marshal.PtrToStringUni(VIS_VSM_WIVSMMidiPart_voiceName(CppObjPtr))
                    ?? string.Empty;
            }
        }

        /// <summary>
        /// AI声色名
        /// </summary>
        public string AiVoiceName
        {
            get
            {
                return
                    Marshal.PtrToStringUni(VIS_VSM_WIVSMMidiPart_aiVoiceName(CppObjPtr))
                    ?? string.Empty;
            }
        }

        /// <summary>
        /// SecondaryVoice声色名
        /// </summary>
        public string SecondaryVoiceName
        {
            get
            {
                return
                    Marshal.PtrToStringUni(VIS_VSM_WIVSMMidiPart_secondaryVoiceName(CppObjPtr))
                    ?? string.Empty;
            }
        }

        /// <summary>
        /// SecondaryAi声色名
        /// </summary>
        public string SecondaryAiVoiceName
        {
            get
            {
                return
                    Marshal.PtrToStringUni(VIS_VSM_WIVSMMidiPart_secondaryAiVoiceName(CppObjPtr))
                    ?? string.Empty;
            }
        }

        /// <summary>
        /// エフェクトマネージャ
        /// </summary>
        public WIVSMEffectManager? EffectManager
        {
            get
            {
                // Each read makes a new wrapper, and null means the native part reports no
                // manager. GetMidiEffect and SetBypass both start from here.
                IntPtr cppobjptr = VIS_VSM_WIVSMMidiPart_effectManager(CppObjPtr);
                return (cppobjptr != IntPtr.Zero) ?
                    new WIVSMEffectManager(cppobjptr) :
                    null;
            }
        }

        /// <summary>
        /// レンダリング済みWaveが有効か
        /// </summary>
        public bool HasValidRenderedWave
        {
            // The wave and score validity flags are read live from native on each access.
            get { return VIS_VSM_WIVSMMidiPart_hasValidRenderedWave(CppObjPtr); }
        }

        /// <summary>
        /// レンダリング済みScoreが有効か
        /// </summary>
        public bool HasValidRenderedScore
        {
            get { return VIS_VSM_WIVSMMidiPart_hasValidRenderedScore(CppObjPtr); }
        }

        /// <summary>
        /// レンダリング状況
        /// </summary>
        public VSMRendererProgress RendererProgress
        {
            get { return VIS_VSM_WIVSMMidiPart_rendererProgress(CppObjPtr); }
        }

        /// <summary>
        /// レンダリング済み歌声ファイルのパス
        /// </summary>
        public string WaveFilePath
        {
            get
            {
                return 
                    Marshal.PtrToStringUni(VIS_VSM_WIVSMMidiPart_waveFilePath(CppObjPtr))
                    ?? string.Empty;
            }
        }

        /// <summary>
        /// レンダリング済みスコアファイルのパス
        /// </summary>
        public string ScoreFilePath
        {
            get
            {
                return 
                    Marshal.PtrToStringUni(VIS_VSM_WIVSMMidiPart_scoreFilePath(CppObjPtr))
                    ?? string.Empty;
            }
        }

        /// <summary>
        /// レンダリング済みの編集中スコアリスト
        /// </summary>
        public VSMScoreList? EditingScoreList
        {
            get 
            {
                // Wrapped with the plain VSMScoreList constructor, unlike the holding and
                // rendering lists below.
                IntPtr scoreListPtr = VIS_VSM_WIVSMMidiPart_editingScoreListHandle(CppObjPtr);
                return (scoreListPtr != IntPtr.Zero) ?
                    new VSMScoreList(scoreListPtr) :
                    null;
            }
        }

        /// <summary>
        /// 保持用のレンダリング済みスコアリスト
        /// </summary>
        public VSMScoreList? HoldingScoreList
        {
            get
            {
                // The handle comes from the native function named for a retained handle and goes
                // to CreateWithRetainedHandle. Each read produces a new VSMScoreList, and a zero
                // handle gives null.
                IntPtr scoreListPtr = VIS_VSM_WIVSMMidiPart_retainedHoldingScoreListHandle(CppObjPtr);
                if (scoreListPtr == IntPtr.Zero)
                {
                    return null;
                }
                return VSMScoreList.CreateWithRetainedHandle(scoreListPtr);
            }
        }

        /// <summary>
        /// 現在レンダリング対象中のスコアリスト
        /// </summary>
        public VSMScoreList? RenderingScoreList
        {
            get
            {
                // Follows the same pattern as HoldingScoreList, over the rendering-list accessor.
                IntPtr scoreListPtr = VIS_VSM_WIVSMMidiPart_retainedRenderingScoreListHandle(CppObjPtr);
                if (scoreListPtr == IntPtr.Zero)
                {
                    return null;
                }
                return VSMScoreList.CreateWithRetainedHandle(scoreListPtr);
            }
        }

        /// <summary>
        /// G2paManager が直近に処理したノート
        /// </summary>
        public WIVSMNote? G2paManagerTargetNote
        {
            get
            {
                // A zero pointer gives null; otherwise a new note wrapper is returned on each
                // read.
                IntPtr ptr = VIS_VSM_WIVSMMidiPart_g2paManagerTargetNote(CppObjPtr);
                return (ptr != IntPtr.Zero) ? new WIVSMNote(ptr) : null;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// MIDIパートのサイズを変更する（開始時刻は変更しない）
        /// </summary>
        /// <param name="absPosTick">絶対時刻</param>
        /// <returns>trueなら成功</returns>
        public bool ResizeLeft(VSMAbsTick absPosTick)
        {
            // The absolute tick is cast to int before the call, and the native function decides
            // whether the resize succeeds.
            return VIS_VSM_WIVSMMidiPart_resizeLeft(CppObjPtr, (int)absPosTick.Value);
        }

        /// <summary>
        /// 継続時間を変更する
        /// </summary>
        public bool SetDuration(VSMRelTick durationTick)
        {
            // The relative duration is cast to int and forwarded; false is whatever the native
            // setter reports.
            return VIS_VSM_WIVSMMidiPart_setDuration(CppObjPtr, (int)durationTick.Value);
        }

        /// <summary>
        /// VoiceBankのIDを設定する
        /// </summary>
        public bool SetVoiceBankID(string voiceBankID)
        {
            // A null ID is rejected here with false before any marshalling, so the native setter
            // never receives a null string. The same check guards the other three voice bank
            // setters.
            if (voiceBankID == null)
            {
                return false;
            }
            return VIS_VSM_WIVSMMidiPart_setVoiceBankID(CppObjPtr, voiceBankID);
        }

        /// <summary>
        /// AiVoiceBankのIDを設定する
        /// </summary>
        public bool SetAiVoiceBankID(string aiVoiceBankID)
        {
            if (aiVoiceBankID == null)
            {
                return false;
            }
            return VIS_VSM_WIVSMMidiPart_setAiVoiceBankID(CppObjPtr, aiVoiceBankID);
        }

        /// <summary>
        /// SecondaryVoiceBankのIDを設定する
        /// </summary>
        public bool SetSecondaryVoiceBankID(string secondaryVoiceBankID)
        {
            if (secondaryVoiceBankID == null)
            {
                return false;
            }
            return VIS_VSM_WIVSMMidiPart_setSecondaryVoiceBankID(CppObjPtr, secondaryVoiceBankID);
        }

        /// <summary>
        /// SecondaryAiVoiceBankのIDを設定する
        /// </summary>
        public bool SetSecondaryAiVoiceBankID(string secondaryAiVoiceBankID)
        {
            if (secondaryAiVoiceBankID == null)
            {
                return false;
            }
            return VIS_VSM_WIVSMMidiPart_setSecondaryAiVoiceBankID(CppObjPtr, secondaryAiVoiceBankID);
        }

        /// <summary>
        /// スタイル名を設定する
        /// </summary>
        public bool SetStyleName(string styleName)
        {
            // The style name and preset ID are forwarded as UTF-16 without managed-side checks.
            return VIS_VSM_WIVSMMidiPart_setStyleName(CppObjPtr, styleName);
        }

        /// <summary>
        /// スタイルプリセットIDを設定する
        /// </summary>
        public bool SetStylePresetID(string stylePresetID)
        {
            return VIS_VSM_WIVSMMidiPart_setStylePresetID(CppObjPtr, stylePresetID);
        }

        /// <summary>
        /// 指定したindexのノートを返す
        /// </summary>
        public WIVSMNote? GetNote(ulong index)
        {
            // Indexes follow the native order that NotesEnumerator walks. A zero pointer from
            // native gives null.
            IntPtr ptr = VIS_VSM_WIVSMMidiPart_note(CppObjPtr, (UIntPtr)index);
            return (ptr != IntPtr.Zero) ? new WIVSMNote(ptr) : null;
        }

        /// <summary>
        /// 指定した相対時刻からの前、もしくは後ろのノートを返す
        /// </summary>
        public WIVSMNote? GetNote(VSMRelTick relPosTick, bool contain, bool forward)
        {
            // The tick is relative to the part start and is cast to int. contain and forward steer
            // the native search and are not interpreted here.
            IntPtr ptr = VIS_VSM_WIVSMMidiPart_noteByTick(
                CppObjPtr,
                (int)relPosTick.Value,
                contain,
                forward);
            return (ptr != IntPtr.Zero) ? new WIVSMNote(ptr) : null;
        }

        /// <summary>
        /// ノートを保持しているか返す
        /// </summary>
        public bool HasNote(WIVSMNote? note)
        {
            // A null note returns false without a native call; otherwise the note's handle is
            // tested natively.
            if (note == null)
            {
                return false;
            }
            return VIS_VSM_WIVSMMidiPart_hasNote(CppObjPtr, (IntPtr)note);
        }

        /// <summary>
        /// ノートを挿入する
        /// </summary>
        public WIVSMNote? InsertNote(
            VSMRelTick relPosTick,
            VSMNoteEvent noteEvent,
            VSMNoteExpression noteExpression,
            VSMAiNoteExpression aiNoteExpression,
            string lyric,
            string phonemes,
            bool isValidPhonemes,
            int langID)
        {
            // A null lyric or null phonemes return null without a native call. A zero pointer from
            // the native insert also yields null, so null covers both cases. The structures are
            // passed by reference as this method's own parameter values.
            if (lyric == null || phonemes == null)
            {
                return null;
            }

            IntPtr ptr = VIS_VSM_WIVSMMidiPart_insertNote(
                    CppObjPtr,
                    (int)relPosTick.Value,
                    ref noteEvent,
                    ref noteExpression,
                    ref aiNoteExpression,
                    lyric,
                    phonemes,
                    isValidPhonemes,
                    langID);
            return (ptr != IntPtr.Zero) ? new WIVSMNote(ptr) : null;
        }

        /// <summary>
        /// ノートを複製する
        /// </summary>
        public WIVSMNote? DuplicateNote(VSMRelTick relPosTick, WIVSMNote? note)
        {
            // A null source returns null without a native call. The copy's position is relative to
            // this part.
            if (note == null)
            {
                return null;
            }
            IntPtr ptr = VIS_VSM_WIVSMMidiPart_duplicateNote(
                CppObjPtr,
                (int)relPosTick.Value,
                (IntPtr)note);
            return (ptr != IntPtr.Zero) ? new WIVSMNote(ptr) : null;
        }

        /// <summary>
        /// 複数のノートを結合する
        /// </summary>
        public bool JoinNotes(List<WIVSMNote>? notes)
        {
            // A null or empty list returns false without a native call. Each note becomes its
            // native handle in list order, and a null entry becomes IntPtr.Zero. The array and its
            // length then go to native, so three notes produce an array of three handles and a
            // count of 3.
            if (notes == null || notes.Count <= 0)
            {
                return false;
            }

            IntPtr[] nativeArray = new IntPtr[notes.Count];
            for (int i = 0; i < notes.Count; i++)
            {
                nativeArray[i] = notes[i] == null ? IntPtr.Zero : (IntPtr)notes[i];
            }
            return VIS_VSM_WIVSMMidiPart_joinNotes(CppObjPtr, nativeArray, nativeArray.Length);
        }

        /// <summary>
        /// ノートを分割する
        /// </summary>
        public WIVSMNote? DivideNote(WIVSMNote? note, VSMRelTick relPosTick)
        {
            if (note == null)
            {
                return null;
            }
            // The tick is converted with an int cast on VSMRelTick itself. The returned pointer is
            // wrapped as a new note, or gives null when it is zero.
            IntPtr ptr = VIS_VSM_WIVSMMidiPart_divideNote(
                CppObjPtr,
                (IntPtr)note,
                (int)relPosTick);
            return (ptr != IntPtr.Zero) ? new WIVSMNote(ptr) : null;
        }

        /// <summary>
        /// ノートを削除する
        /// </summary>
        public bool RemoveNote(WIVSMNote? note)
        {
            // A null note returns false without a native call. RemoveAllNotes relies on any false
            // here to stop its loop.
            if (note == null)
            {
                return false;
            }
            return VIS_VSM_WIVSMMidiPart_removeNote(CppObjPtr, (IntPtr)note);
        }

        /// <summary>
        /// ノートを移動する
        /// </summary>
        public bool MoveNote(VSMRelTick relPosTick, WIVSMNote? note)
        {
            // A null note returns false. The new position is relative to the part start and cast
            // to int.
            if (note == null)
            {
                return false;
            }
            return VIS_VSM_WIVSMMidiPart_moveNote(CppObjPtr, (int)relPosTick.Value, (IntPtr)note);
        }

        /// <summary>
        /// 最小設定のノートを返す
        /// </summary>
        public VSMNoteEvent GetMinNoteEvent()
        {
            // The min, max and default getters for notes, expressions and AI expressions all share
            // this shape: the native call fills the out value and it is returned as is. They cover
            // the same three value kinds that InsertNote takes.
            VIS_VSM_WIVSMMidiPart_minNoteData(CppObjPtr, out VSMNoteEvent noteEvent);
            return noteEvent;
        }

        /// <summary>
        /// 最大設定のノートを返す
        /// </summary>
        public VSMNoteEvent GetMaxNoteEvent(int tickNoteStart)
        {
            // Unlike the min and default getters, this takes the note's start tick, so the maximum
            // can differ by position.
            VIS_VSM_WIVSMMidiPart_maxNoteData(CppObjPtr, tickNoteStart, out VSMNoteEvent noteEvent);
            return noteEvent;
        }

        /// <summary>
        /// デフォルト設定のノートを返す
        /// </summary>
        public VSMNoteEvent GetDefaultNoteEvent()
        {
            VIS_VSM_WIVSMMidiPart_defaultNoteData(CppObjPtr, out VSMNoteEvent noteEvent);
            return noteEvent;
        }

        /// <summary>
        /// 最小設定のノート式を返す
        /// </summary>
        public VSMNoteExpression GetMinNoteExpression()
        {
            VIS_VSM_WIVSMMidiPart_minNoteExpressionData(CppObjPtr, out VSMNoteExpression noteExpression);
            return noteExpression;
        }

        /// <summary>
        /// 最大設定のノート式を返す
        /// </summary>
        public VSMNoteExpression GetMaxNoteExpression()
        {
            VIS_VSM_WIVSMMidiPart_maxNoteExpressionData(CppObjPtr, out VSMNoteExpression noteExpression);
            return noteExpression;
        }

        /// <summary>
        /// デフォルト設定のノート式を返す
        /// </summary>
        public VSMNoteExpression GetDefaultNoteExpression()
        {
            VIS_VSM_WIVSMMidiPart_defaultNoteExpressionData(CppObjPtr, out VSMNoteExpression noteExpression);
            return noteExpression;
        }

        /// <summary>
        /// 最小設定のAiノート式を返す
        /// </summary>
        public VSMAiNoteExpression GetMinAiNoteExpression()
        {
            VIS_VSM_WIVSMMidiPart_minAiNoteExpressionData(CppObjPtr, out VSMAiNoteExpression noteAiExpression);
            return noteAiExpression;
        }

        /// <summary>
        /// 最大設定のAiノート式を返す
        /// </summary>
        public VSMAiNoteExpression GetMaxAiNoteExpression()
        {
            VIS_VSM_WIVSMMidiPart_maxAiNoteExpressionData(CppObjPtr, out VSMAiNoteExpression noteAiExpression);
            return noteAiExpression;
        }

        /// <summary>
        /// デフォルトのAiノート式を返す
        /// </summary>
        public VSMAiNoteExpression GetDefaultAiNoteExpression()
        {
            VIS_VSM_WIVSMMidiPart_defaultAiNoteExpressionData(CppObjPtr, out VSMAiNoteExpression noteAiExpression);
            return noteAiExpression;
        }

        public int RenderableNoteDuration(int tickNoteStart)
        {
            // Forwards the note start tick and returns the native int result unchanged.
            return VIS_VSM_WIVSMMidiPart_renderableNoteDuration(CppObjPtr, tickNoteStart);
        }

        /// <summary>
        /// コントロールパラメータ数を返す
        /// </summary>
        public ulong GetNumController(VSMControllerType type)
        {
            // Uses the same widening by pointer size as AiLangIDSize. Each controller type has its
            // own count, which GetControlParametersEnumerator uses as its loop bound.
            UIntPtr value = VIS_VSM_WIVSMMidiPart_numController(CppObjPtr, type);
            return (UIntPtr.Size != 4) ?
                (ulong)value.ToUInt64() :
                (ulong)value.ToUInt32();
        }

        /// <summary>
        /// 指定したindexのコントロールパラメータを返す
        /// </summary>
        public WIVSMMidiController? GetController(VSMControllerType type, ulong index)
        {
            // The index is cast to UIntPtr, and a zero pointer gives null, which
            // GetControlParametersEnumerator skips.
            IntPtr ptr = VIS_VSM_WIVSMMidiPart_controller(CppObjPtr, type, (UIntPtr)index);
            return (ptr != IntPtr.Zero) ? new WIVSMMidiController(ptr) : null;
        }

        /// <summary>
        /// 指定した相対時刻からの前、もしくは後ろのコントロールパラメータを返す
        /// </summary>
        public WIVSMMidiController? GetController(
            VSMControllerType type,
            VSMRelTick relPosTick,
            bool contain,
            bool forward)
        {
            // Works like GetNote by tick, but within the index space of one controller type.
            IntPtr ptr = VIS_VSM_WIVSMMidiPart_controllerByTick(
                CppObjPtr,
                type,
                (int)relPosTick.Value,
                contain,
                forward);
            return (ptr != IntPtr.Zero) ? new WIVSMMidiController(ptr) : null;
        }

        /// <summary>
        /// コントロールパラメータを保持しているか返す
        /// </summary>
        public bool HasController(WIVSMMidiController? controller)
        {
            // A null controller returns false without a native call.
            if (controller == null)
            {
                return false;
            }
            return VIS_VSM_WIVSMMidiPart_hasController(CppObjPtr, (IntPtr)controller);
        }

        /// <summary>
        /// 設定可能な最小値を返す
        /// </summary>
        public int MinControllerValue(VSMControllerType type)
        {
            // These per-type bounds come straight from native. InsertController does not compare
            // its value against them on this side.
            return VIS_VSM_WIVSMMidiPart_minControllerValue(CppObjPtr, type);
        }

        /// <summary>
        /// 設定可能な最大値を返す
        /// </summary>
        public int MaxControllerValue(VSMControllerType type)
        {
            return VIS_VSM_WIVSMMidiPart_maxControllerValue(CppObjPtr, type);
        }

        /// <summary>
        /// デフォルトの設定値を返す
        /// </summary>
        public int DefaultControllerValue(VSMControllerType type)
        {
            return VIS_VSM_WIVSMMidiPart_defaultControllerValue(CppObjPtr, type);
        }

        /// <summary>
        /// コントロールパラメータを挿入する
        /// </summary>
        public WIVSMMidiController? InsertController(VSMRelTick relPosTick, VSMControllerType type, int value)
        {
            // The value goes to native unchanged, and a zero pointer back gives null.
            IntPtr ptr = VIS_VSM_WIVSMMidiPart_insertController(
                CppObjPtr,
                (int)relPosTick.Value,
                type,
                value);
            return (ptr != IntPtr.Zero) ? new WIVSMMidiController(ptr) : null;
        }

        /// <summary>
        /// コントロールパラメータを複製する
        /// </summary>
        public WIVSMMidiController? DuplicateController(VSMRelTick relPosTick, WIVSMMidiController? controller)
        {
            // A null source returns null without a native call; otherwise the duplicate is placed
            // at the relative tick.
            if (controller == null)
            {
                return null;
            }
            IntPtr ptr = VIS_VSM_WIVSMMidiPart_duplicateController(
                CppObjPtr,
                (int)relPosTick.Value,
                (IntPtr)controller);
            return (ptr != IntPtr.Zero) ? new WIVSMMidiController(ptr) : null;
        }

        /// <summary>
        /// コントロールパラメータを削除する
        /// </summary>
        public bool RemoveController(WIVSMMidiController? controller)
        {
            // A null controller returns false without reaching native.
            if (controller == null)
            {
                return false;
            }
            return VIS_VSM_WIVSMMidiPart_removeController(CppObjPtr, (IntPtr)controller);
        }

        /// <summary>
        /// コントロールパラメータを移動する
        /// </summary>
        public bool MoveController(VSMRelTick relPosTick, WIVSMMidiController? controller)
        {
            // A null controller returns false; the tick is cast to int.
            if (controller == null)
            {
                return false;
            }
            return VIS_VSM_WIVSMMidiPart_moveController(CppObjPtr, (int)relPosTick.Value, (IntPtr)controller);
        }

        /// <summary>
        /// パートのレンダラーを生成する
        /// </summary>
        public bool CreatePartialRenderer()
        {
            // Paired with DestroyPartialRenderer. The wrapper records nothing about whether a
            // renderer exists, so matching the two calls is up to the caller.
            return VIS_VSM_WIVSMMidiPart_createPartialRenderer(CppObjPtr);
        }

        /// <summary>
        /// パートのレンダラーを破棄する
        /// </summary>
        public void DestroyPartialRenderer()
        {
            VIS_VSM_WIVSMMidiPart_destroyPartialRenderer(CppObjPtr);
        }

        /// <summary>
        /// レンダリングを行う
        /// </summary>
        public VSMResult Render(string? path)
        {
            // A null path returns InvalidArgument without reaching native; otherwise the native
            // VSMResult is returned unchanged.
            if (path == null)
            {
                return VSMResult.InvalidArgument;
            }
            return VIS_VSM_WIVSMMidiPart_render(CppObjPtr, path);
        }

        /// <summary>
        /// ノート編集の元となるスコアリストを取得・固定する。
        /// </summary>
        public bool BeginScoreEdit()
        {
            // Begin, update, end and cancel only forward to native. No flag for an open edit is
            // kept here, so keeping them in order is the caller's job.
            return VIS_VSM_WIVSMMidiPart_beginScoreEdit(CppObjPtr);
        }

        /// <summary>
        /// ノート編集の元となるスコアリストを更新する。
        /// </summary>
        public bool UpdateScoreEdit(bool selection = true, int beginTick = 0, int endTick = 0)
        {
            // Called with no arguments, this sends selection true and a tick range from 0 to 0.
            return VIS_VSM_WIVSMMidiPart_updateScoreEdit(CppObjPtr, selection, beginTick, endTick);
        }

        /// <summary>
        /// ノート編集を終了する。
        /// </summary>
        public bool EndScoreEdit()
        {
            return VIS_VSM_WIVSMMidiPart_endScoreEdit(CppObjPtr);
        }

        /// <summary>
        /// ノート編集をキャンセルする。
        /// </summary>
        public void CancelScoreEdit()
        {
            VIS_VSM_WIVSMMidiPart_cancelScoreEdit(CppObjPtr);
        }

        public VSMTrackType ClipboardParentTrackType()
        {
            // The clipboard track type getter and setter forward the VSMTrackType value in both
            // directions without checks.
            return VIS_VSM_WIVSMMidiPart_clipboardParentTrackType(CppObjPtr);
        }

        public void SetClipboardParentTrackType(VSMTrackType trackType)
        {
            VIS_VSM_WIVSMMidiPart_setClipboardParentTrackType(CppObjPtr, trackType);
        }

        public bool RenderPartiallyAsync(
            long tickFromPartBegin, long tickDuration, bool ignoreMidiEffect, 
            UInt32 busNo, double fadeOutDuration, IntPtr partialRendererCallback)
        {
            // Both tick arguments arrive as long and are cast to int before the call, so callers
            // need to keep them within int range. The callback pointer is passed through as given.
            return VIS_VSM_WIVSMMidiPart_renderPartiallyAsync(
                CppObjPtr, (int)tickFromPartBegin, (int)tickDuration, ignoreMidiEffect,
                busNo, fadeOutDuration, partialRendererCallback);
        }

        public bool RenderGuideSoundAsync(
            int tickFromPartBegin, VSMNoteEvent noteEvent, string phonemes, int langID, 
            UInt32 busNo, double fadeOutDuration, IntPtr partialRendererCallback)
        {
            // This is a direct forward; the note event and the phonemes describe a sound that is
            // not stored as a note in the part.
            return VIS_VSM_WIVSMMidiPart_renderGuideSoundAsync(
                CppObjPtr, tickFromPartBegin, noteEvent, phonemes, langID,
                busNo, fadeOutDuration, partialRendererCallback);
        }

        /// <summary>
        /// Plays the guide sound of one note while notes are drawn or moved: a quarter note of the
        /// given key and phonemes, rendered at the part start on the bus of the part's track.
        /// </summary>
        public bool PlaybackGuideSound(int noteNumber, string phonemes, int langID)
        {
            // A part on no track returns false at once, since the bus number comes from the track.
            if (Parent is not WIVSMMidiTrack track)
            {
                return false;
            }
            const double guideSoundFadeOutSec = 0.05;
            // Built from Design.Sequence.resolution, the key and 64. The sound is rendered from
            // tick 0 of the part with a 0.05 s fade-out, and no callback pointer is passed.
            var noteEvent = new VSMNoteEvent(Design.Sequence.resolution, noteNumber, 64);
            return RenderGuideSoundAsync(0, noteEvent, phonemes, langID, track.GetBusNo(), guideSoundFadeOutSec, IntPtr.Zero);
        }

        public bool BeginDirectPitchEdit()
        {
            // Begin, update and end forward straight to native, and nothing here tracks whether an
            // edit is open.
            return VIS_VSM_WIVSMMidiPart_beginDirectPitchEdit(CppObjPtr);
        }

        public bool UpdateDirectPitchEdit(VSMRelTick tick, float pitch)
        {
            // The tick is relative to the part and cast to int; the pitch is passed as a float
            // unchanged.
            return VIS_VSM_WIVSMMidiPart_updateDirectPitchEdit(CppObjPtr, (int)tick.Value, pitch);
        }

        public bool EndDirectPitchEdit()
        {
            return VIS_VSM_WIVSMMidiPart_endDirectPitchEdit(CppObjPtr);
        }

        public bool ClearDirectPitches(VSMRelTick beginTick, VSMRelTick endTick)
        {
            // Both ends are relative ticks cast to int, and the native function applies the range.
            return VIS_VSM_WIVSMMidiPart_clearDirectPitches(CppObjPtr, (int)beginTick.Value, (int)endTick.Value);
        }

        #endregion
    }

    #endregion
}
