/*
 * Wraps one native sequence object, held as a pointer, in C# properties and methods. Most members
 * pass that pointer as the first argument to a cdecl export of the "vsm" library. Native results
 * come back as raw pointers, which are wrapped in a new wrapper object on each call, or as size_t
 * counts widened to ulong. Higher-level members are built on those calls: indexed loops feed lazy
 * enumerators, which feed selection filters, lists and multi-item edits such as batch removal and
 * paste. The pointer is fixed at construction and cleared only by a successful Close on an owning
 * instance. A managed flag adds changes made outside the edit history to the native dirty state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM {
    /// <summary>
    /// VSM::IVSMSequenceのC#ラッパー
    /// </summary>
    public class WIVSMSequence {
        #region インスタンス変数
        /// <summary>
        /// 編集履歴に記録されない全体変更があった場合に true になる
        /// </summary>
        private bool isModifiedOutsideOfEditHistory;

        /// <summary>
        /// この WIVSMSequence を解放するときに、
        /// C++ 側で new された IVSMSequence のメモリが delete されている必要があるかどうか
        /// </summary>
        private bool isCreateUnmanagedObj;
        #endregion

        #region DLL関数
        /// <summary>
        /// Every import below has this shape: cdecl calling convention, an explicit entry point
        /// named after the native function, DLL lookup limited to user directories, and the native
        /// sequence pointer as the first argument.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_lastError")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern VSMResult VIS_VSM_WIVSMSequence_lastError(nint cppobjptr);

        /// <summary>
        /// Gives the warning that goes with the most recent call, as an enum value. It is read
        /// separately from the error code above.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_lastWarning")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern VSMWarning VIS_VSM_WIVSMSequence_lastWarning(nint cppobjptr);

        /// <summary>
        /// Bool return values are marshalled as one byte (U1) here and on the other bool-returning
        /// imports in this class. The managed side therefore reads a single byte rather than a
        /// four-byte Win32 BOOL.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_isDirty")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_isDirty(nint cppobjptr);

        /// <summary>
        /// The path is marshalled as a null-terminated UTF-16 string (LPWStr) that exists only for
        /// the duration of the call. The prettify flag travels as one byte.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_save")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_save(nint cppobjptr, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string path, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool prettify);

        /// <summary>
        /// The SMF export takes the same UTF-16 path plus an encoding enum passed by value. Unlike
        /// save, its result is not tied to the out-of-history flag by the wrapper.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_saveSMF")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_saveSMF(nint cppobjptr, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string path, VSMEncoding encoding);

        /// <summary>
        /// Returns whether the native close succeeded. Close uses this result to decide whether the
        /// stored pointer is dropped.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_close")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_close(nint cppobjptr);

        /// <summary>
        /// Returns a pointer to a native UTF-16 string rather than a marshalled string. The Title
        /// getter copies it into a managed string itself.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_title")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VSM_WIVSMSequence_title(nint cppobjptr);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_setTitle")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMSequence_setTitle(nint cppobjptr, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string title);

        /// <summary>
        /// Converts a bar to its tick as a 64-bit value, although the other tick-taking imports
        /// here use 32-bit int positions.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_tickFromBar")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern long VIS_VSM_WIVSMSequence_tickFromBar(nint cppobjptr, int bar);

        /// <summary>
        /// Fills a VSMBeatTime struct through an out parameter. The managed side supplies no
        /// initial value.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_beatTimeFromTick")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMSequence_beatTimeFromTick(nint cppobjptr, int absPosition, out VSMBeatTime beatTime);

        /// <summary>
        /// Returns the time spanned between two absolute ticks as a double. The one-argument
        /// GetTimeFromTick overload further down passes tick zero as the start.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_timeFromTick")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern double VIS_VSM_WIVSMSequence_timeFromTick(nint cppobjptr, int beginTick, int endTick);

        /// <summary>
        /// Inverse of timeFromTick: it starts from a tick and a time span and yields the tick
        /// reached, as int.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_tickFromTime")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMSequence_tickFromTime(nint cppobjptr, int beginTick, double time);

        /// <summary>
        /// Quarter-note counterpart of the tick conversions, using double quarter positions for
        /// both ends.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_timeFromQuarter")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern double VIS_VSM_WIVSMSequence_timeFromQuarter(nint cppobjptr, double beginQuarter, double endQuarter);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_quarterFromTime")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern double VIS_VSM_WIVSMSequence_quarterFromTime(nint cppobjptr, double beginQuarter, double time);

        /// <summary>
        /// Returns the frame size in samples as a 64-bit count.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_numSampleInFrame")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern long VIS_VSM_WIVSMSequence_numSampleInFrame(nint cppobjptr);

        /// <summary>
        /// Converts a sample index to time at the given sampling rate enum. sampleFromTime below is
        /// the inverse; its wrapper clamps negative results.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_timeFromSample")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern double VIS_VSM_WIVSMSequence_timeFromSample(nint cppobjptr, long sample, VSMSamplingRate samplingRate);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_sampleFromTime")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern long VIS_VSM_WIVSMSequence_sampleFromTime(nint cppobjptr, double time, VSMSamplingRate samplingRate);

        /// <summary>
        /// Reads the playhead as a 32-bit absolute tick. The setter below takes the same width.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_currentPosition")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMSequence_currentPosition(nint cppobjptr);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_setCurrentPosition")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMSequence_setCurrentPosition(nint cppobjptr, int absPosition);

        /// <summary>
        /// Copies the loop range out into a VSMTickRange struct supplied by the marshaller.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_loopRange")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMSequence_loopRange(nint cppobjptr, out VSMTickRange pVSMTickRange);

        /// <summary>
        /// The range struct is passed by reference but marked In, so the marshaller treats it as
        /// input only. The wrapper passes a copy, so the caller's value is untouched.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_setLoopRange")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_setLoopRange(nint cppobjptr, [System.Runtime.InteropServices.In] ref VSMTickRange pVSMTickRange);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_isLoopOn")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_isLoopOn(nint cppobjptr);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_setLoopOn")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMSequence_setLoopOn(nint cppobjptr, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool loopOn);

        /// <summary>
        /// Returns the presend time as a double. The name marks it as seconds, and no conversion
        /// happens on this side.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_presendTimeSec")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern double VIS_VSM_WIVSMSequence_presendTimeSec(nint cppobjptr);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_samplingRate")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern VSMSamplingRate VIS_VSM_WIVSMSequence_samplingRate(nint cppobjptr);

        /// <summary>
        /// Returns whether the native side accepted the rate. SetSamplingRate hands this flag
        /// straight back to the caller.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_setSamplingRate")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_setSamplingRate(nint cppobjptr, VSMSamplingRate samplingRate);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_mainTuning")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern float VIS_VSM_WIVSMSequence_mainTuning(nint cppobjptr);

        /// <summary>
        /// Returns whether the tuning was accepted. Min and max bounds are exposed by separate
        /// imports below, and this side does not check them.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_setMainTuning")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_setMainTuning(nint cppobjptr, float mainTuning);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_defaultMainTuning")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern float VIS_VSM_WIVSMSequence_defaultMainTuning(nint cppobjptr);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_maxMainTuning")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern float VIS_VSM_WIVSMSequence_maxMainTuning(nint cppobjptr);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_minMainTuning")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern float VIS_VSM_WIVSMSequence_minMainTuning(nint cppobjptr);

        /// <summary>
        /// Starting and stopping asynchronous rendering take no arguments beyond the pointer and
        /// return nothing. Progress is read through isFinishedRendering.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_startAsyncRendering")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMSequence_startAsyncRendering(nint cppobjptr);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_stopAsyncRendering")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMSequence_stopAsyncRendering(nint cppobjptr);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_canAsyncRendering")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_canAsyncRendering(nint cppobjptr);

        /// <summary>
        /// Concurrency values cross the boundary as size_t (nuint). The wrappers clamp every one of
        /// them to at least 1.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_rendererConcurrency")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern nuint VIS_VSM_WIVSMSequence_rendererConcurrency(nint cppobjptr);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_defaultRendererConcurrency")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern nuint VIS_VSM_WIVSMSequence_defaultRendererConcurrency(nint cppobjptr);

        /// <summary>
        /// Returns a size_t value that SetRendererConcurrency passes through the same clamp as the
        /// getter.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_setRendererConcurrency")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern nuint VIS_VSM_WIVSMSequence_setRendererConcurrency(nint cppobjptr, nuint size_t_concurrency);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_blockRenderingEnabled")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_blockRenderingEnabled(nint cppobjptr);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_setBlockRenderingEnabled")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMSequence_setBlockRenderingEnabled(nint cppobjptr, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool blockRenderingLengthMsec);

        /// <summary>
        /// The block length comes back as a double, while the wrapper property exposes it as uint
        /// milliseconds.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_blockRenderingLengthMsec")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern double VIS_VSM_WIVSMSequence_blockRenderingLengthMsec(nint cppobjptr);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_setBlockRenderingLengthMsec")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMSequence_setBlockRenderingLengthMsec(nint cppobjptr, double blockRenderingLengthMsec);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_blockRenderingPartDurationThresholdMsec")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern double VIS_VSM_WIVSMSequence_blockRenderingPartDurationThresholdMsec(nint cppobjptr);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_setBlockRenderingPartDurationThresholdMsec")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMSequence_setBlockRenderingPartDurationThresholdMsec(nint cppobjptr, double partDurationThresholdMsec);

        /// <summary>
        /// Returns the chase flag as one byte. The tolerance below is a separate int setting.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_chaseMode")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_chaseMode(nint cppobjptr);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_setChaseMode")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMSequence_setChaseMode(nint cppobjptr, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool chaseMode);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_chaseTickPositionTolerance")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMSequence_chaseTickPositionTolerance(nint cppobjptr);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_setChaseTickPositionTolerance")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMSequence_setChaseTickPositionTolerance(nint cppobjptr, int chaseTickPositionTolerance);

        /// <summary>
        /// Takes a raw part pointer. SetActivePart passes IntPtr.Zero here when given null.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_setActivePart")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMSequence_setActivePart(nint cppobjptr, nint pMidiPart);

        /// <summary>
        /// Observers are registered by the raw pointer obtained from the observer wrapper's
        /// explicit IntPtr conversion. The removal call below needs that same pointer.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_addRendererObserver")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_addRendererObserver(nint cppobjptr, nint pIVSMRendererObserver);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_removeRendererObserver")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_removeRendererObserver(nint cppobjptr, nint pIVSMRendererObserver);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_canInvokeRendererObservers")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_canInvokeRendererObservers(nint cppobjptr);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_invokeRendererObservers")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_invokeRendererObservers(nint cppobjptr);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_isFinishedRendering")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_isFinishedRendering(nint cppobjptr);

        /// <summary>
        /// Synchronous part rendering. Its only caller is a wrapper marked obsolete as an error, so
        /// no compiled call site can reach it.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_renderMidiPart")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_renderMidiPart(nint cppobjptr, nint pIVSMMidiPart);

        /// <summary>
        /// The undo limit crosses the boundary as size_t in both directions.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_maxUndoCount")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern nuint VIS_VSM_WIVSMSequence_maxUndoCount(nint cppobjptr);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_setMaxUndoCount")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMSequence_setMaxUndoCount(nint cppobjptr, nuint size_t_maxUndoCount);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_isStaged")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_isStaged(nint cppobjptr);

        /// <summary>
        /// Takes a one-byte flag that Commit defaults to true, so a plain Commit() asks for the
        /// history to be updated.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_commit")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_commit(nint cppobjptr, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool updateHistory);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_rollback")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_rollback(nint cppobjptr);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_canUndo")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_canUndo(nint cppobjptr);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_undo")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMSequence_undo(nint cppobjptr);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_canRedo")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_canRedo(nint cppobjptr);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_redo")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMSequence_redo(nint cppobjptr);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_numTempo")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern nuint VIS_VSM_WIVSMSequence_numTempo(nint cppobjptr);

        /// <summary>
        /// Returns the tempo event at a zero-based index as a raw pointer. A zero result becomes
        /// null in GetTempo.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_tempo")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VSM_WIVSMSequence_tempo(nint cppobjptr, nuint size_t_index);

        /// <summary>
        /// Looks up a tempo event by tick. The contain and forward flags are passed through
        /// unchanged as single bytes.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_tempoByTick")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VSM_WIVSMSequence_tempoByTick(nint cppobjptr, int tick, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool contain, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool forward);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_hasTempo")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_hasTempo(nint cppobjptr, nint pIVSMTempo);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_minTempoValue")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMSequence_minTempoValue(nint cppobjptr);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_maxTempoValue")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMSequence_maxTempoValue(nint cppobjptr);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_defaultTempoValue")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMSequence_defaultTempoValue(nint cppobjptr);

        /// <summary>
        /// Inserts a tempo event at a relative tick with an int value and returns the new event's
        /// pointer, or zero.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_insertTempo")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VSM_WIVSMSequence_insertTempo(nint cppobjptr, int relPosTick, int value);

        /// <summary>
        /// Copies an existing tempo event to a new relative tick. Paste uses this to clone
        /// clipboard events.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_duplicateTempo")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VSM_WIVSMSequence_duplicateTempo(nint cppobjptr, int relPosTick, nint pIVSMTempo);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_removeTempo")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_removeTempo(nint cppobjptr, nint pIVSMTempo);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_moveTempo")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_moveTempo(nint cppobjptr, int relPosTick, nint pIVSMTempo);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_isTempoTrackFolded")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_isTempoTrackFolded(nint cppobjptr);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_foldTempoTrack")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMSequence_foldTempoTrack(nint cppobjptr, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool isFolded);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_heightTempoTrack")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern double VIS_VSM_WIVSMSequence_heightTempoTrack(nint cppobjptr);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_setHeightTempoTrack")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_setHeightTempoTrack(nint cppobjptr, double height);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_isGlobalTempoEnabled")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_isGlobalTempoEnabled(nint cppobjptr);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_enableGlobalTempo")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_enableGlobalTempo(nint cppobjptr, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool enable);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_globalTempo")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMSequence_globalTempo(nint cppobjptr);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_setGlobalTempo")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_setGlobalTempo(nint cppobjptr, int value);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_isARATempoEnabled")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_isARATempoEnabled(nint cppobjptr);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_setARATempoEnabled")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_setARATempoEnabled(nint cppobjptr, bool enabled);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_numTimeSig")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern nuint VIS_VSM_WIVSMSequence_numTimeSig(nint cppobjptr);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_timeSig")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VSM_WIVSMSequence_timeSig(nint cppobjptr, nuint size_t_index);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_timeSigByTick")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VSM_WIVSMSequence_timeSigByTick(nint cppobjptr, int tick, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool contain, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool forward);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_hasTimeSig")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_hasTimeSig(nint cppobjptr, nint timeSig);

        /// <summary>
        /// The min, max and default time signatures are each returned by filling a VSMTimeSigEvent
        /// out parameter.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_minTimeSigData")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMSequence_minTimeSigData(nint cppobjptr, out VSMTimeSigEvent timeSig);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_maxTimeSigData")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMSequence_maxTimeSigData(nint cppobjptr, out VSMTimeSigEvent timeSig);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_defaultTimeSigData")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMSequence_defaultTimeSigData(nint cppobjptr, out VSMTimeSigEvent timeSig);

        /// <summary>
        /// Time signatures are placed by bar index, not tick. The event struct is passed by
        /// reference as input only.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_insertTimeSig")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VSM_WIVSMSequence_insertTimeSig(nint cppobjptr, int bar, [System.Runtime.InteropServices.In] ref VSMTimeSigEvent timeSig);

        /// <summary>
        /// EntryPoint must match the exported symbol character for character. The managed method
        /// name may change, but this string must stay exactly as written.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_dupulicateTimeSig")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VSM_WIVSMSequence_dupulicateTimeSig(nint cppobjptr, int bar, nint pIVSMTimeSig);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_removeTimeSig")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_removeTimeSig(nint cppobjptr, nint pIVSMTimeSig);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_moveTimeSig")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_moveTimeSig(nint cppobjptr, int bar, nint pIVSMTimeSig);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_isTimeSigTrackFolded")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_isTimeSigTrackFolded(nint cppobjptr);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_foldTimeSigTrack")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMSequence_foldTimeSigTrack(nint cppobjptr, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool isFolded);

        /// <summary>
        /// The master-volume imports mirror the tempo ones: a count, access by index, membership
        /// test, value bounds, and insert, duplicate, remove and move at relative ticks.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_numMasterVolume")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern nuint VIS_VSM_WIVSMSequence_numMasterVolume(nint cppobjptr);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_masterVolume")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VSM_WIVSMSequence_masterVolume(nint cppobjptr, nuint size_t_index);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_hasMasterVolume")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_hasMasterVolume(nint cppobjptr, nint pIVSMMasterVolume);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_minVolumeValue")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMSequence_minVolumeValue(nint cppobjptr);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_maxVolumeValue")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMSequence_maxVolumeValue(nint cppobjptr);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_defaultVolumeValue")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMSequence_defaultVolumeValue(nint cppobjptr);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_insertMasterVolume")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VSM_WIVSMSequence_insertMasterVolume(nint cppobjptr, int relPosTick, int value);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_duplicateMasterVolume")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VSM_WIVSMSequence_duplicateMasterVolume(nint cppobjptr, int relPosTick, nint pIVSMMasterVolume);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_removeMasterVolume")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_removeMasterVolume(nint cppobjptr, nint pIVSMMasterVolume);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_moveMasterVolume")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_moveMasterVolume(nint cppobjptr, int relPosTick, nint pIVSMMasterVolume);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_isMasterVolumeTrackFolded")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_isMasterVolumeTrackFolded(nint cppobjptr);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_foldMasterVolumeTrack")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMSequence_foldMasterVolumeTrack(nint cppobjptr, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool isFolded);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_heightMasterVolumeTrack")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern double VIS_VSM_WIVSMSequence_heightMasterVolumeTrack(nint cppobjptr);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_setHeightMasterVolumeTrack")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_setHeightMasterVolumeTrack(nint cppobjptr, double height);

        /// <summary>
        /// Total, MIDI and audio track counts are separate calls. The total is the bound for
        /// index-based track access.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_numTrack")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern nuint VIS_VSM_WIVSMSequence_numTrack(nint cppobjptr);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_numMidiTrack")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern nuint VIS_VSM_WIVSMSequence_numMidiTrack(nint cppobjptr);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_numAudioTrack")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern nuint VIS_VSM_WIVSMSequence_numAudioTrack(nint cppobjptr);

        /// <summary>
        /// Returns the track at a zero-based index as an untyped pointer. GetTrack reads its type
        /// to choose the wrapper class.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_track")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VSM_WIVSMSequence_track(nint cppobjptr, nuint size_t_index);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_hasTrack")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_hasTrack(nint cppobjptr, nint pIVSMTrack);

        /// <summary>
        /// The three insert-track imports share this signature: a size_t position and a UTF-16
        /// name. They differ only in the kind of track created.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_insertAudioTrack")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VSM_WIVSMSequence_insertAudioTrack(nint cppobjptr, nuint size_t_index, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string name);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_insertMidiTrack")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VSM_WIVSMSequence_insertMidiTrack(nint cppobjptr, nuint size_t_index, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string name);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_insertMidiAiTrack")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VSM_WIVSMSequence_insertMidiAiTrack(nint cppobjptr, nuint size_t_index, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string name);

        /// <summary>
        /// Duplicates the given track at a position and returns the copy's pointer. Nothing in the
        /// signature says whether the copy is a MIDI or an audio track.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_duplicateTrack")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VSM_WIVSMSequence_duplicateTrack(nint cppobjptr, nuint size_t_index, nint pIVSMTrack);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_removeTrack")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_removeTrack(nint cppobjptr, nint pIVSMTrack);

        /// <summary>
        /// Moves a track between two zero-based positions given as size_t.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_moveTrack")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_moveTrack(nint cppobjptr, nuint size_t_fromIndex, nuint size_t_toIndex);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_maxNumTrack")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern nuint VIS_VSM_WIVSMSequence_maxNumTrack(nint cppobjptr);

        /// <summary>
        /// Returns the effect manager pointer. The property wraps it fresh on every read.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_effectManager")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VSM_WIVSMSequence_effectManager(nint cppobjptr);

        /// <summary>
        /// The lua controller is passed in and out as an opaque pointer with no wrapper type.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_luaController")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern nint VIS_VSM_WIVSMSequence_luaController(nint cppobjptr);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_setLuaController")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMSequence_setLuaController(nint cppobjptr, nint pLuaController);

        /// <summary>
        /// Update observers mirror renderer observers, except that removal returns nothing.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_addUpdateObserver")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMSequence_addUpdateObserver(nint cppobjptr, nint pIVSMUpdateObserver);

        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_removeUpdateObserver")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMSequence_removeUpdateObserver(nint cppobjptr, nint pIVSMUpdateObserver);

        /// <summary>
        /// The version struct is passed by ref, so the native side can read its incoming contents
        /// as well as write them. VprVersion supplies a default-initialised value.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("vsm",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl,
            EntryPoint = "VIS_VSM_WIVSMSequence_vprVersion")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMSequence_vprVersion(nint cppobjptr, ref VSMVprVersion version);
        #endregion

        #region 設定値
        /// <summary>
        /// テンポトラックの縦幅の既定値
        /// </summary>
        public static readonly double defaultHeightTempoTrack = 20.0;

        /// <summary>
        /// マスタートラックの縦幅の既定値
        /// </summary>
        public static readonly double defaultHeightMasterVolumeTrack = 20.0;

        /// <summary>
        /// テンポトラックの縦幅の最小値
        /// </summary>
        public static double MinHeightTempoTrack {
            get {
                // Equals defaultHeightTempoTrack, so the fallback used by HeightTempoTrack is also
                // the smallest allowed height. Nothing in this class clamps values to these
                // bounds.
                return 20.0;
            }
        }

        /// <summary>
        /// テンポトラックの縦幅の最大値
        /// </summary>
        public static double MaxHeightTempoTrack {
            get {
                // Upper bound published for tempo track height. Neither the HeightTempoTrack
                // setter nor the native call path shown applies it.
                return 360.0;
            }
        }

        /// <summary>
        /// マスターボリュームトラックの縦幅の最小値
        /// </summary>
        public static double MinHeightMasterVolumeTrack {
            get {
                // Same minimum as the tempo track, and equal to defaultHeightMasterVolumeTrack.
                return 20.0;
            }
        }

        /// <summary>
        /// マスターボリュームトラックの縦幅の最大値
        /// </summary>
        public static double MaxHeightMasterVolumeTrack {
            get {
                // Same upper bound as the tempo track.
                return 360.0;
            }
        }

        /// <summary>
        /// レンダリングブロック制御の既定値
        /// </summary>
        public static bool DefaultBlockRenderingEnabled {
            get {
                // Default for BlockRenderingEnabled. The property itself reads and writes the
                // native value, so this constant only matters where callers apply it.
                return true;
            }
        }

        /// <summary>
        /// レンダリングブロックの長さの既定値(msec)
        /// </summary>
        public static uint DefaultBlockRenderingBlockSize {
            get {
                // Block length default in milliseconds, so 4000u means 4 seconds. It is in the
                // same unit as BlockRenderingLengthMsec.
                return 4000u;
            }
        }

        /// <summary>
        /// レンダリングブロックのパート長の閾値の既定値(msec)
        /// </summary>
        public static uint DefaultBlockRenderingPartDurationThresholdMsec {
            get {
                // Part-duration threshold default in milliseconds: 600000 ms is 600 s, or 10
                // minutes.
                return 600000u;
            }
        }
        #endregion

        #region プロパティ
        /// <summary>
        /// 操作対象となるアンマネージ側の IVSMSequence へのポインタ
        /// </summary>
        private IntPtr CppObjPtr { get; set; } = IntPtr.Zero;
        #endregion

        #region コンストラクタ/デストラクタ
        /// <summary>
        /// WIVSMSequence のインスタンスを初期化する
        /// </summary>
        /// <param name="pSequence">
        /// 操作対象となるアンマネージ側のオブジェクトへのポインタ
        /// </param>
        /// <param name="isCreateUnmanagedObj">
        /// true なら、
        /// pSequence が指し示している先のアンマネージオブジェクトを
        /// この WIVSMSequence が破棄する。
        /// false なら、そうではない。
        /// </param>
        /// <exception cref="ArgumentException">
        /// 引数が正しくないアンマネージオブジェクトへのポインタだった
        /// </exception>
        internal WIVSMSequence(IntPtr pSequence, bool isCreateUnmanagedObj = false) {
            // A zero pointer is rejected here, so CppObjPtr starts out non-zero and becomes zero
            // only after a successful Close on an owning instance.
            if(pSequence == IntPtr.Zero) {
                throw new ArgumentException("アンマネージオブジェクトではない");
            }

            // The ownership flag decides two things: whether Close calls the native close, and
            // whether the finalizer checks for an unreleased pointer.
            this.isCreateUnmanagedObj = isCreateUnmanagedObj;

            // Later calls use the pointer as given. The wrapper never checks whether the native
            // object is still alive.
            CppObjPtr = pSequence;
        }

        /// <summary>
        /// アンマネージオブジェクトとしてnewされたWIVSMSequenceが破棄されていない場合、
        /// プログラミングエラーを知らせる例外をスローする。
        /// </summary>
        /// <exception cref="ApplicationException"></exception>
        ~WIVSMSequence() {
            // Throws only for an owning wrapper whose pointer was never cleared by a successful
            // Close. Non-owning wrappers, and owning ones that closed successfully, finalize
            // without throwing.
            if(isCreateUnmanagedObj && CppObjPtr != IntPtr.Zero) {
                throw new ApplicationException("アンマネージオブジェクトが破棄されていない");
            }
        }
        #endregion

        #region メソッド

        /// <summary>
        /// WIVSMSequence のポインタを IVSMSequence のポインタにキャストする
        /// </summary>
        /// <param name="obj">キャストする WIVSMSequence</param>
        /// <returns>
        /// キャストされた IVSMSequence のポインタ
        /// (引数が null だったら IntPtr.Zero)
        /// </returns>
        public static explicit operator IntPtr(WIVSMSequence obj) {
            // A null wrapper converts to IntPtr.Zero instead of throwing, so callers can pass an
            // optional sequence straight to native code.
            if(obj != null) {
                return obj.CppObjPtr;
            }
            else {
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// 引数が、
        /// このオブジェクトと同じポインタを保持する WIVSMSequence
        /// だったら true を。
        /// そうでなかったら false を返す
        /// </summary>
        /// <param name="obj">比較対象のオブジェクト</param>
        /// <returns>引数の真偽値</returns>
        public override bool Equals(object obj) {
            // Equality is pointer identity. Two wrappers created separately around the same native
            // sequence compare equal.
            if(obj == null) {
                return false;
            }

            // Objects of any other type fail the 'as' conversion and compare unequal, even if they
            // wrap the same address.
            WIVSMSequence sequence = obj as WIVSMSequence;
            if(sequence == null) {
                return false;
            }

            return CppObjPtr == sequence.CppObjPtr;
        }

        /// <summary>
        /// このオブジェクトの CppObjPtr。...
        /// </summary>
        /// <returns>CppObjPtr.ToInt64()</returns>
        public override int GetHashCode() {
            // Equal pointers give equal hashes, which keeps this consistent with Equals. In the
            // default unchecked context the cast keeps only the low 32 bits of the address.
            return (int)CppObjPtr.ToInt64();
        }

        /// <summary>
        /// 直前にVSMライブラリ入力関数を呼んだ結果を取得します
        /// </summary>
        public VSMResult LastError {
            get {
                // Reports the status of the most recent native call on this sequence. Read it
                // right after the call of interest, because any later call through this wrapper
                // can replace it.
                return VIS_VSM_WIVSMSequence_lastError(CppObjPtr);
            }
        }

        /// <summary>
        /// 直前にVSMライブラリ入力関数を呼んだ結果の警告を取得します
        /// </summary>
        public VSMWarning LastWarning {
            get {
                return VIS_VSM_WIVSMSequence_lastWarning(CppObjPtr);
            }
        }

        /// <summary>
        /// Sequenceの状態がopen中か否か
        /// </summary>
        public bool IsOpen {
            get {
                // Checks only the stored pointer. A non-owning wrapper stays open after Close,
                // because Close returns before touching the pointer.
                return CppObjPtr != IntPtr.Zero;
            }
        }

        /// <summary>
        /// セッション名
        /// </summary>
        public string Title {
            get {
                // If the native side returns a zero pointer, PtrToStringUni yields null and the
                // getter substitutes an empty string, so callers never see null.
                return Marshal.PtrToStringUni(VIS_VSM_WIVSMSequence_title(CppObjPtr)) ?? string.Empty;
            }
            set {
                // The setter sends the string unchanged. A null value marshals as a null pointer.
                VIS_VSM_WIVSMSequence_setTitle(CppObjPtr, value);
            }
        }

        /// <summary>
        /// VSMがデフォルトで持っているフレーム毎のサンプル数
        /// </summary>
        public long NumSampleInFrame {
            get {
                return VIS_VSM_WIVSMSequence_numSampleInFrame(CppObjPtr);
            }
        }

        /// <summary>
        /// メインチューニング
        /// </summary>
        public float MainTuning {
            get {
                // The getter is read-only; changes go through SetMainTuning, which reports whether
                // the native side accepted the value.
                return VIS_VSM_WIVSMSequence_mainTuning(CppObjPtr);
            }
        }

        /// <summary>
        /// VSMがデフォルトで持っているメインチューニングの値
        /// </summary>
        public float DefaultMainTuning {
            get {
                return VIS_VSM_WIVSMSequence_defaultMainTuning(CppObjPtr);
            }
        }

        /// <summary>
        /// VSMがデフォルトで持っているメインチューニングの最大値
        /// </summary>
        public float MaxMainTuning {
            get {
                return VIS_VSM_WIVSMSequence_maxMainTuning(CppObjPtr);
            }
        }

        /// <summary>
        /// VSMがデフォルトで持っているメインチューニングの最小値
        /// </summary>
        public float MinMainTuning {
            get {
                return VIS_VSM_WIVSMSequence_minMainTuning(CppObjPtr);
            }
        }

        /// <summary>
        /// 再生位置を取得します
        /// </summary>
        public VSMAbsTick CurrentPosTick {
            get {
                // The native int position is wrapped into a VSMAbsTick on every read. Nothing is
                // cached.
                VSMAbsTick tick = new(VIS_VSM_WIVSMSequence_currentPosition(CppObjPtr));
                return tick;
            }
            set {
                // Value is cast to the 32-bit position the native call takes. In an unchecked
                // context, a value beyond int range keeps only its low 32 bits.
                VIS_VSM_WIVSMSequence_setCurrentPosition(CppObjPtr, (int)value.Value);
            }
        }

        /// <summary>
        /// ループON/OFF
        /// </summary>
        public bool IsLoopOn {
            get {
                return VIS_VSM_WIVSMSequence_isLoopOn(CppObjPtr);
            }
            set {
                // Only switches looping on or off. The range is set separately through
                // SetLoopRange.
                VIS_VSM_WIVSMSequence_setLoopOn(CppObjPtr, value);
            }
        }

        /// <summary>
        /// 現在のループ設定を取得する
        /// </summary>
        public VSMTickRange LoopRange {
            get {
                // The out struct is filled by native code and returned by value, so changing the
                // result does not change the sequence.
                VIS_VSM_WIVSMSequence_loopRange(CppObjPtr, out VSMTickRange result);
                return result;
            }
        }

        /// <summary>
        /// プリセンド時間を取得する
        /// </summary>
        public double PresendTimeSec {
            get {
                return VIS_VSM_WIVSMSequence_presendTimeSec(CppObjPtr);
            }
        }

        /// <summary>
        /// ステージ状態かどうか
        /// </summary>
        public bool IsStaged {
            get {
                return VIS_VSM_WIVSMSequence_isStaged(CppObjPtr);
            }
        }

        /// <summary>
        /// レンダラオブザーバを起動可能かどうか
        /// </summary>
        public bool CanInvokeRendererObservers {
            get {
                // Lets callers check before calling InvokeRendererObserver. This class does not
                // perform that check itself.
                return VIS_VSM_WIVSMSequence_canInvokeRendererObservers(CppObjPtr);
            }
        }

        /// <summary>
        /// 非同期レンダリングが完了したかどうかを返す
        /// </summary>
        public bool IsFinishedRendering {
            get {
                // Lets callers poll after StartAsyncRendering to see whether the native renderer
                // has finished.
                return VIS_VSM_WIVSMSequence_isFinishedRendering(CppObjPtr);
            }
        }

        /// <summary>
        /// グローバルテンポ
        /// </summary>
        public int GlobalTempo {
            get {
                return VIS_VSM_WIVSMSequence_globalTempo(CppObjPtr);
            }
            set {
                // The setter drops the bool returned by setGlobalTempo. A rejected value is
                // therefore only visible by reading the getter back or checking LastError.
                VIS_VSM_WIVSMSequence_setGlobalTempo(CppObjPtr, value);
            }
        }

        /// <summary>
        /// グローバルテンポの使用 <br/>
        /// true : 使用する, false : 使用しない
        /// </summary>
        public bool IsGlobalTempoEnabled { 
            get {
                return VIS_VSM_WIVSMSequence_isGlobalTempoEnabled(CppObjPtr);
            }
            set {
                // enableGlobalTempo also returns a success flag, and the setter drops it as well.
                VIS_VSM_WIVSMSequence_enableGlobalTempo(CppObjPtr, value);
            }
        }

        /// <summary>
        /// シーケンスからARA側へのテンポ通知を有効にするかどうか
        /// </summary>
        public bool IsARATempoEnabled {
            get {
                return VIS_VSM_WIVSMSequence_isARATempoEnabled(CppObjPtr);
            }
            set {
                // As with the other setters, the native success flag is discarded.
                VIS_VSM_WIVSMSequence_setARATempoEnabled(CppObjPtr, value);
            }
        }

        /// <summary>
        /// テンポイベント数を取得する
        /// </summary>
        public ulong NumTempos {
            get {
                nuint val = VIS_VSM_WIVSMSequence_numTempo(CppObjPtr);
                // On a 32-bit process nuint is 4 bytes and ToUInt32 is used; otherwise ToUInt64 is
                // used. Both widen to ulong, so a native count of 3 returns 3 either way. The
                // other count properties repeat this pattern.
                return UIntPtr.Size == 4 ? val.ToUInt32() : val.ToUInt64();
            }
        }

        /// <summary>
        /// テンポトラックの折り畳み状態
        /// </summary>
        public bool IsTempoTrackFolded {
            get {
                return VIS_VSM_WIVSMSequence_isTempoTrackFolded(CppObjPtr);
            }
            set {
                VIS_VSM_WIVSMSequence_foldTempoTrack(CppObjPtr, value);
            }
        }

        /// <summary>
        /// テンポトラックの縦幅。0以下なら既定値を返す。
        /// </summary>
        public double HeightTempoTrack {
            get {
                double height = VIS_VSM_WIVSMSequence_heightTempoTrack(CppObjPtr);
                // Non-positive native heights fall back to 20.0. For example, a native 0 returns
                // 20.0 and a native 45 returns 45.
                return height <= 0 ? defaultHeightTempoTrack : height;
            }
            set {
                // The bool from setHeightTempoTrack is dropped, so an out-of-range height fails
                // without any signal here.
                VIS_VSM_WIVSMSequence_setHeightTempoTrack(CppObjPtr, value);
            }
        }

        /// <summary>
        /// 拍子イベント数を取得する
        /// </summary>
        public ulong NumTimeSigs {
            get {
                nuint val = VIS_VSM_WIVSMSequence_numTimeSig(CppObjPtr);
                return UIntPtr.Size == 4 ? val.ToUInt32() : val.ToUInt64();
            }
        }

        /// <summary>
        /// 拍子トラックの折り畳み状態
        /// </summary>
        public bool IsTimeSigTrackFolded {
            get {
                return VIS_VSM_WIVSMSequence_isTimeSigTrackFolded(CppObjPtr);
            }
            set {
                VIS_VSM_WIVSMSequence_foldTimeSigTrack(CppObjPtr, value);
            }
        }

        /// <summary>
        /// 設定可能な最小拍子値
        /// </summary>
        public VSMTimeSigEvent MinTimeSigValue {
            get {
                // Each read asks the native side again. The min, max and default time signature
                // properties do not cache.
                VIS_VSM_WIVSMSequence_minTimeSigData(CppObjPtr, out VSMTimeSigEvent timeSig);
                return timeSig;
            }
        }

        /// <summary>
        /// 設定可能な最大拍子値
        /// </summary>
        public VSMTimeSigEvent MaxTimeSigValue {
            get {
                VIS_VSM_WIVSMSequence_maxTimeSigData(CppObjPtr, out VSMTimeSigEvent timeSig);
                return timeSig;
            }
        }

        /// <summary>
        /// デフォルトの拍子値
        /// </summary>
        public VSMTimeSigEvent DefaultTimeSigValue {
            get {
                // RemoveTimeSigEx assigns this default to the bar-0 time signature instead of
                // deleting it.
                VIS_VSM_WIVSMSequence_defaultTimeSigData(CppObjPtr, out VSMTimeSigEvent timeSig);
                return timeSig;
            }
        }

        /// <summary>
        /// マスターボリュームイベント数を取得する
        /// </summary>
        public ulong NumMasterVolumes {
            get {
                nuint val = VIS_VSM_WIVSMSequence_numMasterVolume(CppObjPtr);
                return UIntPtr.Size == 4 ? val.ToUInt32() : val.ToUInt64();
            }
        }

        /// <summary>
        /// マスターボリュームトラックの折り畳み状態
        /// </summary>
        public bool IsMasterVolumeTrackFolded {
            get {
                return VIS_VSM_WIVSMSequence_isMasterVolumeTrackFolded(CppObjPtr);
            }
            set {
                VIS_VSM_WIVSMSequence_foldMasterVolumeTrack(CppObjPtr, value);
            }
        }

        /// <summary>
        /// マスターボリュームトラックの縦幅
        /// </summary>
        public double HeightMasterVolumeTrack {
            get {
                double height = VIS_VSM_WIVSMSequence_heightMasterVolumeTrack(CppObjPtr);
                // Uses the same non-positive fallback as the tempo track: 0 or a negative value
                // returns defaultHeightMasterVolumeTrack.
                return height <= 0 ? defaultHeightMasterVolumeTrack : height;
            }
            set {
                VIS_VSM_WIVSMSequence_setHeightMasterVolumeTrack(CppObjPtr, value);
            }
        }

        /// <summary>
        /// トラック数を取得する
        /// </summary>
        public ulong NumTrack {
            get {
                nuint val = VIS_VSM_WIVSMSequence_numTrack(CppObjPtr);
                // The total track count bounds the index loops in TracksEnumerator, IndexOf,
                // LastMidiTrack and GetTrackInsertIndex.
                return UIntPtr.Size == 4 ? val.ToUInt32() : val.ToUInt64();
            }
        }

        /// <summary>
        /// Midiトラック数を取得する
        /// </summary>
        public ulong NumMidiTrack {
            get {
                nuint val = VIS_VSM_WIVSMSequence_numMidiTrack(CppObjPtr);
                return UIntPtr.Size == 4 ? val.ToUInt32() : val.ToUInt64();
            }
        }

        /// <summary>
        /// オーディオトラック数を取得する
        /// </summary>
        public ulong NumAudioTrack {
            get {
                nuint val = VIS_VSM_WIVSMSequence_numAudioTrack(CppObjPtr);
                return UIntPtr.Size == 4 ? val.ToUInt32() : val.ToUInt64();
            }
        }

        /// <summary>
        /// 最大トラック数を取得する
        /// </summary>
        public ulong MaxNumTrack {
            get {
                nuint val = VIS_VSM_WIVSMSequence_maxNumTrack(CppObjPtr);
                // Compared by equality with NumTrack in IsMaxNumberOfTracks.
                return UIntPtr.Size == 4 ? val.ToUInt32() : val.ToUInt64();
            }
        }

        /// <summary>
        /// VSMEffectManager を取得する
        /// </summary>
        public WIVSMEffectManager EffectManager {
            get {
                IntPtr pEffectManager = VIS_VSM_WIVSMSequence_effectManager(CppObjPtr);
                // Each read builds a new WIVSMEffectManager around the same pointer, or returns
                // null when the native side returns zero.
                return (pEffectManager != IntPtr.Zero) ? new WIVSMEffectManager(pEffectManager) : null;
            }
        }

        /// <summary>
        /// レンダリングブロックロジック制御<br/>
        /// trueなら制御する、falseなら制御しない
        /// </summary>
        public bool BlockRenderingEnabled {
            get {
                return VIS_VSM_WIVSMSequence_blockRenderingEnabled(CppObjPtr);
            }
            set {
                // The flag is passed unchanged. DefaultBlockRenderingEnabled is not applied here.
                VIS_VSM_WIVSMSequence_setBlockRenderingEnabled(CppObjPtr, value);
            }
        }

        /// <summary>
        /// レンダリングブロックの長さ(msec)
        /// </summary>
        public uint BlockRenderingLengthMsec {
            get {
                // The native double is truncated toward zero by the uint cast, so 4000.9 reads
                // back as 4000.
                return (uint)VIS_VSM_WIVSMSequence_blockRenderingLengthMsec(CppObjPtr);
            }
            set {
                // The setter widens the uint to double, which is exact for every uint value.
                VIS_VSM_WIVSMSequence_setBlockRenderingLengthMsec(CppObjPtr, value);
            }
        }

        /// <summary>
        /// レンダリングブロックのパート長の閾値(msec)
        /// </summary>
        public uint BlockRenderingPartDurationThresholdMsec {
            get {
                // Truncated the same way as the block length. The 600000 default fits easily in
                // uint.
                return (uint)VIS_VSM_WIVSMSequence_blockRenderingPartDurationThresholdMsec(CppObjPtr);
            }
            set {
                VIS_VSM_WIVSMSequence_setBlockRenderingPartDurationThresholdMsec(CppObjPtr, value);
            }
        }

        /// <summary>
        /// chaseモードを取得する
        /// </summary>
        public bool ChaseMode {
            get {
                return VIS_VSM_WIVSMSequence_chaseMode(CppObjPtr);
            }
            set {
                VIS_VSM_WIVSMSequence_setChaseMode(CppObjPtr, value);
            }
        }

        /// <summary>
        /// chase時に現在再生位置がずれていても許容する位置を、現在再生位置に対する相対位置で指定する。
        /// </summary>
        public int ChaseTickPositionTolerance {
            get {
                // The tolerance is an int tick offset relative to the current playhead and is
                // passed through unchanged.
                return VIS_VSM_WIVSMSequence_chaseTickPositionTolerance(CppObjPtr);
            }
            set {
                VIS_VSM_WIVSMSequence_setChaseTickPositionTolerance(CppObjPtr, value);
            }
        }

        /// <summary>
        /// VSMを編集履歴に記録されない全体変更があった場合にtrueになる
        /// </summary>
        public bool IsModifiedOutsideOfEditHistory {
            // Reading returns the managed flag only. IsDirty combines it with the native dirty
            // state.
            get => isModifiedOutsideOfEditHistory;
            set {
                isModifiedOutsideOfEditHistory = value;
                // Only a true value reaches Transaction.SetDirty. Setting false clears the local
                // flag and notifies nothing.
                if(value) {
                    Transaction.SetDirty();
                }
            }
        }
        #endregion

        #region メソッド（VSM）
        /// <summary>
        /// 指定されたパスにシーケンスを保存する
        /// </summary>
        public bool Save(string filePath, bool prettify) {
            // A null path returns false before any native call.
            if(filePath == null) {
                return false;
            }
            bool result = VIS_VSM_WIVSMSequence_save(CppObjPtr, filePath, prettify);
            if(result) {
                // Only a successful save clears the out-of-history flag, so IsDirty then depends
                // only on the native dirty state.
                IsModifiedOutsideOfEditHistory = false;
            }
            return result;
        }

        /// <summary>
        /// 指定されたパスにSMFとして保存する
        /// </summary>
        public bool SaveSMF(string filePath, VSMEncoding encoding) {
            if(filePath == null) {
                return false;
            }
            // SMF export does not touch IsModifiedOutsideOfEditHistory, so it leaves IsDirty as it
            // was.
            return VIS_VSM_WIVSMSequence_saveSMF(CppObjPtr, filePath, encoding);
        }

        /// <summary>
        /// シーケンスを閉じる
        /// </summary>
        public bool Close() {
            // A non-owning wrapper reports success without calling native close and without
            // clearing the out-of-history flag.
            if(!isCreateUnmanagedObj) {
                return true;
            }
            bool result = VIS_VSM_WIVSMSequence_close(CppObjPtr);
            if(result) {
                // Zeroing the pointer and dropping ownership on success keeps the finalizer from
                // throwing and makes IsOpen false. Any later call then passes a zero pointer to
                // native code.
                CppObjPtr = IntPtr.Zero;
                isCreateUnmanagedObj = false;
            }
            // Runs whether or not the native close succeeded, so a failed close still clears the
            // out-of-history flag.
            IsModifiedOutsideOfEditHistory = false;
            return result;
        }

        public VSMAbsTick GetTickFromBar(int bar) {
            // The 64-bit native tick is wrapped directly. binarySearch and PasteTimeSig rely on
            // this conversion.
            return new VSMAbsTick(VIS_VSM_WIVSMSequence_tickFromBar(CppObjPtr, bar));
        }

        public VSMBeatTime GetBeatTimeFromTick(VSMAbsTick absPosTick) {
            // The absolute tick is narrowed to int for the call, the same as for the playhead
            // setter.
            VIS_VSM_WIVSMSequence_beatTimeFromTick(CppObjPtr, (int)absPosTick.Value, out VSMBeatTime beatTime);
            return beatTime;
        }

        public double GetTimeFromTick(VSMAbsTick beginAbsPosition, VSMAbsTick endAbsPosition) {
            // Both ends are narrowed to int. The result is the time elapsed from the first tick to
            // the second.
            return VIS_VSM_WIVSMSequence_timeFromTick(CppObjPtr, (int)beginAbsPosition.Value, (int)endAbsPosition.Value);
        }

        public VSMAbsTick GetTickFromTime(VSMAbsTick beginAbsPosition, double time) {
            // The native int is widened to long first, so the explicit VSMAbsTick conversion from
            // long is the one that applies.
            return (VSMAbsTick)(long)VIS_VSM_WIVSMSequence_tickFromTime(CppObjPtr, (int)beginAbsPosition.Value, time);
        }

        public double GetTimeFromQuarter(double beginQuarter, double endQuarter) {
            return VIS_VSM_WIVSMSequence_timeFromQuarter(CppObjPtr, beginQuarter, endQuarter);
        }

        public double GetQuarterFromTime(double beginQuarter, double time) {
            return VIS_VSM_WIVSMSequence_quarterFromTime(CppObjPtr, beginQuarter, time);
        }

        public double GetTimeFromSample(long sample, VSMSamplingRate samplingRate) {
            return VIS_VSM_WIVSMSequence_timeFromSample(CppObjPtr, sample, samplingRate);
        }

        public long GetSampleFromTime(double time, VSMSamplingRate samplingRate) {
            // Negative native sample counts are clamped to 0. For example, a native -12 returns 0
            // and 44100 returns 44100.
            return Math.Max(VIS_VSM_WIVSMSequence_sampleFromTime(CppObjPtr, time, samplingRate), 0L);
        }

        public bool SetLoopRange(VSMTickRange loopRange) {
            // loopRange is a by-value copy of the caller's struct, so passing it by ref cannot
            // alter the caller's variable.
            return VIS_VSM_WIVSMSequence_setLoopRange(CppObjPtr, ref loopRange);
        }

        public VSMSamplingRate GetSamplingRate() {
            return VIS_VSM_WIVSMSequence_samplingRate(CppObjPtr);
        }

        public bool SetSamplingRate(VSMSamplingRate samplingRate) {
            // Returns the native acceptance flag directly. A rejected rate leaves GetSamplingRate
            // unchanged on the native side.
            return VIS_VSM_WIVSMSequence_setSamplingRate(CppObjPtr, samplingRate);
        }

        public bool SetMainTuning(float mainTuning) {
            return VIS_VSM_WIVSMSequence_setMainTuning(CppObjPtr, mainTuning);
        }

        public void StartAsyncRendering() {
            // Asynchronous rendering is controlled entirely by native code. This wrapper keeps no
            // state about whether rendering is running.
            VIS_VSM_WIVSMSequence_startAsyncRendering(CppObjPtr);
        }

        public void StopAsyncRendering() {
            VIS_VSM_WIVSMSequence_stopAsyncRendering(CppObjPtr);
        }

        public bool CanAsyncRendering() {
            return VIS_VSM_WIVSMSequence_canAsyncRendering(CppObjPtr);
        }

        public ulong GetRendererConcurrency() {
            // Whatever Interop.ValidCountFromUIntPtr returns, Math.Max raises it to at least 1. A
            // native 0 therefore reads as 1.
            return Math.Max(Interop.ValidCountFromUIntPtr(VIS_VSM_WIVSMSequence_rendererConcurrency(CppObjPtr)), 1ul);
        }

        public ulong SetRendererConcurrency(ulong concurrency) {
            // In an unchecked context the cast to nuint keeps only the low 32 bits on a 32-bit
            // process. The native reply goes through the same at-least-1 clamp.
            return Math.Max(Interop.ValidCountFromUIntPtr(VIS_VSM_WIVSMSequence_setRendererConcurrency(CppObjPtr, (nuint)concurrency)), 1ul);
        }

        public ulong GetDefaultRendererConcurrency() {
            return Math.Max(Interop.ValidCountFromUIntPtr(VIS_VSM_WIVSMSequence_defaultRendererConcurrency(CppObjPtr)), 1ul);
        }

        public void SetActivePart(WIVSMMidiPart midiPart) {
            // A null part is sent as IntPtr.Zero instead of going through the part conversion.
            if(midiPart != null) {
                VIS_VSM_WIVSMSequence_setActivePart(CppObjPtr, (IntPtr)midiPart);
            }
            else {
                VIS_VSM_WIVSMSequence_setActivePart(CppObjPtr, IntPtr.Zero);
            }
        }

        public bool AddRendererObserver(WIVSMRendererObserver rendereObserver) {
            // The observer goes through the observer wrapper's explicit IntPtr conversion. Removal
            // needs the same observer so that the same pointer reaches native code.
            return VIS_VSM_WIVSMSequence_addRendererObserver(CppObjPtr, (IntPtr)rendereObserver);
        }

        public bool RemoveRendererObserver(WIVSMRendererObserver rendereObserver) {
            return VIS_VSM_WIVSMSequence_removeRendererObserver(CppObjPtr, (IntPtr)rendereObserver);
        }

        public bool InvokeRendererObserver() {
            return VIS_VSM_WIVSMSequence_invokeRendererObservers(CppObjPtr);
        }

        /// <summary>
        /// Marked obsolete with error set to true, so any source that calls it fails to compile.
        /// The body only runs from code compiled before that.
        /// </summary>
        [Obsolete("Use Async Rendering.", true)]
        public bool RenderMidiPart(WIVSMMidiPart midiPart) {
            if(midiPart == null) {
                return false;
            }
            return VIS_VSM_WIVSMSequence_renderMidiPart(CppObjPtr, (IntPtr)midiPart);
        }

        public ulong GetMaxUndoCount() {
            nuint val = VIS_VSM_WIVSMSequence_maxUndoCount(CppObjPtr);
            // Same width handling as the count properties.
            return UIntPtr.Size == 4 ? val.ToUInt32() : val.ToUInt64();
        }

        public void SetMaxUndoCount(ulong maxUndoCount) {
            // The ulong is cast to nuint. In an unchecked context, values above 32 bits lose their
            // high bits on a 32-bit process.
            VIS_VSM_WIVSMSequence_setMaxUndoCount(CppObjPtr, (nuint)maxUndoCount);
        }

        public bool Commit(bool updateHistory = true) {
            // updateHistory defaults to true, so the common call records the change in the undo
            // history.
            return VIS_VSM_WIVSMSequence_commit(CppObjPtr, updateHistory);
        }

        public bool Rollback() {
            return VIS_VSM_WIVSMSequence_rollback(CppObjPtr);
        }

        public bool CanUndo() {
            // CanUndo and CanRedo are separate native queries. Undo and Redo themselves return
            // nothing, so check first.
            return VIS_VSM_WIVSMSequence_canUndo(CppObjPtr);
        }

        public void Undo() {
            VIS_VSM_WIVSMSequence_undo(CppObjPtr);
        }

        public bool CanRedo() {
            return VIS_VSM_WIVSMSequence_canRedo(CppObjPtr);
        }

        public void Redo() {
            VIS_VSM_WIVSMSequence_redo(CppObjPtr);
        }

        public WIVSMTempo GetTempo(ulong index) {
            IntPtr pTempo = VIS_VSM_WIVSMSequence_tempo(CppObjPtr, (nuint)index);
            // Each call wraps the pointer in a new WIVSMTempo. Repeated calls for the same index
            // give distinct wrapper objects.
            return (pTempo != IntPtr.Zero) ? new WIVSMTempo(pTempo) : null;
        }

        public WIVSMTempo GetTempo(VSMAbsTick absPosTick, bool contain, bool forward) {
            // Narrows the tick to int and passes contain and forward through unchanged. The
            // direction and inclusion rules live on the native side.
            IntPtr pTempo = VIS_VSM_WIVSMSequence_tempoByTick(CppObjPtr, (int)absPosTick.Value, contain, forward);
            return (pTempo != IntPtr.Zero) ? new WIVSMTempo(pTempo) : null;
        }

        public bool HasTempo(WIVSMTempo tempo) {
            // A null tempo is answered locally with false.
            if(tempo == null) {
                return false;
            }
            return VIS_VSM_WIVSMSequence_hasTempo(CppObjPtr, (IntPtr)tempo);
        }

        public int GetMinTempoValue() {
            return VIS_VSM_WIVSMSequence_minTempoValue(CppObjPtr);
        }

        public int GetMaxTempoValue() {
            return VIS_VSM_WIVSMSequence_maxTempoValue(CppObjPtr);
        }

        public int GetDefaultTempoValue() {
            return VIS_VSM_WIVSMSequence_defaultTempoValue(CppObjPtr);
        }

        public WIVSMTempo InsertTempo(VSMRelTick insertPosition, int value) {
            // The relative insert position is narrowed to int. A zero native result becomes null.
            IntPtr pTempo = VIS_VSM_WIVSMSequence_insertTempo(CppObjPtr, (int)insertPosition.Value, value);
            return (pTempo != IntPtr.Zero) ? new WIVSMTempo(pTempo) : null;
        }

        public WIVSMTempo DuplicateTempo(VSMRelTick relPosTick, WIVSMTempo tempo) {
            // A null source returns null with no native call.
            if(tempo == null) {
                return null;
            }
            IntPtr pTempo = VIS_VSM_WIVSMSequence_duplicateTempo(CppObjPtr, (int)relPosTick.Value, (IntPtr)tempo);
            return (pTempo != IntPtr.Zero) ? new WIVSMTempo(pTempo) : null;
        }

        public bool RemoveTempo(WIVSMTempo tempo) {
            // The && short-circuits, so the native call never sees a null wrapper, and null simply
            // yields false.
            return tempo != null && VIS_VSM_WIVSMSequence_removeTempo(CppObjPtr, (IntPtr)tempo);
        }

        public bool MoveTempo(VSMRelTick relPosTick, WIVSMTempo tempo) {
            return tempo != null && VIS_VSM_WIVSMSequence_moveTempo(CppObjPtr, (int)relPosTick.Value, (IntPtr)tempo);
        }

        public WIVSMTimeSig GetTimeSig(ulong index) {
            IntPtr pTimeSig = VIS_VSM_WIVSMSequence_timeSig(CppObjPtr, (nuint)index);
            // Same pattern as GetTempo: a new wrapper on each call, or null for a zero pointer.
            return (pTimeSig != IntPtr.Zero) ? new WIVSMTimeSig(pTimeSig) : null;
        }

        public WIVSMTimeSig GetTimeSig(VSMAbsTick absPosTick, bool contain, bool forward) {
            IntPtr pTimeSig = VIS_VSM_WIVSMSequence_timeSigByTick(CppObjPtr, (int)absPosTick.Value, contain, forward);
            return (pTimeSig != IntPtr.Zero) ? new WIVSMTimeSig(pTimeSig) : null;
        }

        public bool HasTimeSig(WIVSMTimeSig timeSig) {
            return timeSig != null && VIS_VSM_WIVSMSequence_hasTimeSig(CppObjPtr, (IntPtr)timeSig);
        }

        public WIVSMTimeSig InsertTimeSig(int bar, VSMTimeSigEvent timeSigEvent) {
            // The event is a by-value copy passed by ref for marshalling, so the caller's struct
            // is not altered.
            IntPtr pTimeSig = VIS_VSM_WIVSMSequence_insertTimeSig(CppObjPtr, bar, ref timeSigEvent);
            return (pTimeSig != IntPtr.Zero) ? new WIVSMTimeSig(pTimeSig) : null;
        }

        public WIVSMTimeSig DuplicateTimeSig(int bar, WIVSMTimeSig timeSig) {
            if(timeSig == null) {
                return null;
            }
            // Time signatures are duplicated to a bar index rather than a tick offset.
            // PasteTimeSig computes that bar.
            IntPtr pTimeSig = VIS_VSM_WIVSMSequence_dupulicateTimeSig(CppObjPtr, bar, (IntPtr)timeSig);
            return (pTimeSig != IntPtr.Zero) ? new WIVSMTimeSig(pTimeSig) : null;
        }

        public bool RemoveTimeSig(WIVSMTimeSig timeSig) {
            if(timeSig == null) {
                return false;
            }
            return VIS_VSM_WIVSMSequence_removeTimeSig(CppObjPtr, (IntPtr)timeSig);
        }

        public bool MoveTimeSig(int bar, WIVSMTimeSig timeSig) {
            if(timeSig == null) {
                return false;
            }
            return VIS_VSM_WIVSMSequence_moveTimeSig(CppObjPtr, bar, (IntPtr)timeSig);
        }

        public WIVSMMasterVolume GetMasterVolume(ulong index) {
            IntPtr pVolume = VIS_VSM_WIVSMSequence_masterVolume(CppObjPtr, (nuint)index);
            // Master volumes use the same pattern: a new wrapper per call, or null for a zero
            // pointer.
            return (pVolume != IntPtr.Zero) ? new WIVSMMasterVolume(pVolume) : null;
        }

        public bool HasMasterVolume(WIVSMMasterVolume masterVolume) {
            if(masterVolume == null) {
                return false;
            }
            return VIS_VSM_WIVSMSequence_hasMasterVolume(CppObjPtr, (IntPtr)masterVolume);
        }

        public int GetMinVolumeValue() {
            return VIS_VSM_WIVSMSequence_minVolumeValue(CppObjPtr);
        }

        public int GetMaxVolumeValue() {
            return VIS_VSM_WIVSMSequence_maxVolumeValue(CppObjPtr);
        }

        public int GetDefaultVolumeValue() {
            return VIS_VSM_WIVSMSequence_defaultVolumeValue(CppObjPtr);
        }

        public WIVSMMasterVolume InsertMasterVolume(VSMRelTick insertPosition, int value) {
            // The relative tick is narrowed to int. PasteMasterVolume and InterpolatedMasterVolume
            // create events through this method and DuplicateMasterVolume.
            IntPtr pVolume = VIS_VSM_WIVSMSequence_insertMasterVolume(CppObjPtr, (int)insertPosition.Value, value);
            return (pVolume != IntPtr.Zero) ? new WIVSMMasterVolume(pVolume) : null;
        }

        public WIVSMMasterVolume DuplicateMasterVolume(VSMRelTick relPosTick, WIVSMMasterVolume masterVolume) {
            if(masterVolume == null) {
                return null;
            }
            IntPtr pVolume = VIS_VSM_WIVSMSequence_duplicateMasterVolume(CppObjPtr, (int)relPosTick.Value, (IntPtr)masterVolume);
            return (pVolume != IntPtr.Zero) ? new WIVSMMasterVolume(pVolume) : null;
        }

        public bool RemoveMasterVolume(WIVSMMasterVolume masterVolume) {
            if(masterVolume == null) {
                return false;
            }
            return VIS_VSM_WIVSMSequence_removeMasterVolume(CppObjPtr, (IntPtr)masterVolume);
        }

        public bool MoveMasterVolume(VSMRelTick relPosTick, WIVSMMasterVolume masterVolume) {
            if(masterVolume == null) {
                return false;
            }
            return VIS_VSM_WIVSMSequence_moveMasterVolume(CppObjPtr, (int)relPosTick.Value, (IntPtr)masterVolume);
        }

        public WIVSMTrack GetTrack(ulong index) {
            IntPtr pTrack = VIS_VSM_WIVSMSequence_track(CppObjPtr, (nuint)index);
            // A zero pointer means no track at that index, and the enumerators skip the null.
            if(pTrack == IntPtr.Zero) {
                return null;
            }
            // A base WIVSMTrack is built only to read Type. It is then replaced by the typed
            // wrapper around the same pointer.
            WIVSMTrack track = new WIVSMTrack(pTrack);
            switch(track.Type) {
                case VSMTrackType.Midi:
                // Midi and MidiAi both map to WIVSMMidiTrack, so MIDI-only filters also include AI
                // tracks.
                case VSMTrackType.MidiAi:
                    return new WIVSMMidiTrack(pTrack);
                case VSMTrackType.Audio:
                    return new WIVSMAudioTrack(pTrack);
                default:
                    // Any other track type returns null, so such tracks never appear in
                    // TracksEnumerator or the lists built from it.
                    return null;
            }
        }

        public bool HasTrack(WIVSMTrack track) {
            if(track == null) {
                return false;
            }
            // Returns false locally for null; otherwise native code decides membership by pointer.
            return VIS_VSM_WIVSMSequence_hasTrack(CppObjPtr, (IntPtr)track);
        }

        private WIVSMMidiTrack InsertMidiTrack(ulong index, string name) {
            // The three insert helpers are private and reached only through InsertTrackEx. Each
            // rejects a null name before calling native code.
            if(name == null) {
                return null;
            }
            IntPtr pTrack = VIS_VSM_WIVSMSequence_insertMidiTrack(CppObjPtr, (nuint)index, name);
            return (pTrack != IntPtr.Zero) ? new WIVSMMidiTrack(pTrack) : null;
        }

        private WIVSMAudioTrack InsertAudioTrack(ulong index, string name) {
            if(name == null) {
                return null;
            }
            IntPtr pTrack = VIS_VSM_WIVSMSequence_insertAudioTrack(CppObjPtr, (nuint)index, name);
            return (pTrack != IntPtr.Zero) ? new WIVSMAudioTrack(pTrack) : null;
        }

        /// <summary>
        /// An AI MIDI track is wrapped as WIVSMMidiTrack, the same type GetTrack uses for MidiAi.
        /// </summary>
        private WIVSMMidiTrack InsertMidiAiTrack(ulong index, string name) {
            if(name == null) {
                return null;
            }
            IntPtr pTrack = VIS_VSM_WIVSMSequence_insertMidiAiTrack(CppObjPtr, (nuint)index, name);
            return (pTrack != IntPtr.Zero) ? new WIVSMMidiTrack(pTrack) : null;
        }

        private WIVSMTrack DuplicateTrack(ulong index, WIVSMTrack track) {
            if(track == null) {
                return null;
            }
            IntPtr pTrack = VIS_VSM_WIVSMSequence_duplicateTrack(CppObjPtr, (nuint)index, (IntPtr)track);
            if(pTrack == IntPtr.Zero) {
                return null;
            }
            // The source track's type picks the wrapper. Anything other than Audio, including
            // MidiAi, becomes WIVSMMidiTrack.
            if(track.Type != VSMTrackType.Audio) {
                return new WIVSMMidiTrack(pTrack);
            }
            return new WIVSMAudioTrack(pTrack);
        }

        public bool RemoveTrack(WIVSMTrack track) {
            if(track == null) {
                return false;
            }
            // Removal is by pointer, so a separate wrapper instance around the same track works
            // too.
            return VIS_VSM_WIVSMSequence_removeTrack(CppObjPtr, (IntPtr)track);
        }

        public bool MoveTrack(ulong fromIndex, ulong toIndex) {
            // Both indices are cast to nuint. Range checking is left to the native side, which
            // reports it through the returned flag.
            return VIS_VSM_WIVSMSequence_moveTrack(CppObjPtr, (nuint)fromIndex, (nuint)toIndex);
        }

        public IntPtr GetLuaController() {
            // The lua controller pointer is returned raw. This class never wraps or releases it.
            return VIS_VSM_WIVSMSequence_luaController(CppObjPtr);
        }

        public void SetLuaController(IntPtr pLuaController) {
            VIS_VSM_WIVSMSequence_setLuaController(CppObjPtr, pLuaController);
        }

        public bool AddUpdateObserver(WIVSMUpdateObserver observer) {
            return VIS_VSM_WIVSMSequence_addUpdateObserver(CppObjPtr, (IntPtr)observer);
        }

        public void RemoveUpdateObserver(WIVSMUpdateObserver observer) {
            // Unlike AddUpdateObserver, removal reports nothing back.
            VIS_VSM_WIVSMSequence_removeUpdateObserver(CppObjPtr, (IntPtr)observer);
        }

        public VSMVprVersion VprVersion() {
            // A ref argument must be definitely assigned, so the version starts as default before
            // the native side fills it.
            VSMVprVersion version = default;
            VIS_VSM_WIVSMSequence_vprVersion(CppObjPtr, ref version);
            return version;
        }
        #endregion

        #region プロパティ（外部VSM）
        /// <summary>
        /// 状態変更があるかどうか.
        /// 1つでも変更有りならtrue、無ければfalse。
        /// </summary>
        public bool IsDirty {
            get { 
                // The || short-circuits, so the native dirty query is skipped while the
                // out-of-history flag is set.
                return IsModifiedOutsideOfEditHistory || VIS_VSM_WIVSMSequence_isDirty(CppObjPtr);
            }
        }

        public bool IsMaxNumberOfTracks {
            get {
                // Uses equality, so only an exact match counts as full. For example, max 16 with
                // 16 tracks is true and with 15 tracks is false.
                return MaxNumTrack == NumTrack;
            }
        }

        public System.Collections.Generic.List<WIVSMTempo> Tempos {
            get {
                // Materialises the lazy enumerator. Each call rebuilds the list with new wrappers.
                return TemposEnumerator.ToList();
            }
        }

        public IEnumerable<WIVSMTempo> TemposEnumerator {
            get {
                // NumTempos is re-read from native code on each iteration, so inserting or
                // removing tempos during enumeration moves the loop bound.
                for(ulong i = 0; i < NumTempos; i++) {
                    WIVSMTempo tempo = GetTempo(i);
                    // Indices whose native lookup returns zero are skipped instead of ending the
                    // loop.
                    if(tempo != null) {
                        yield return tempo;
                    }
                }
            }
        }

        public bool HasSelectedTempo {
            get {
                // Any stops at the first selected tempo, so this can end well before the last
                // index.
                return this.SelectedTemposEnumerator.Any();
            }
        }

        public List<WIVSMTempo> SelectedTempos {
            get {
                return SelectedTemposEnumerator.ToList();
            }
        }

        public IEnumerable<WIVSMTempo> SelectedTemposEnumerator {
            get {
                return this.TemposEnumerator.Where((tempo) => tempo.IsSelected);
            }
        }

        public ulong NumSelectedTempo {
            get {
                // Count walks every tempo, with one native lookup and one IsSelected read per
                // event.
                return (ulong)this.SelectedTemposEnumerator.Count();
            }
        }

        public WIVSMTempo HeadSelectedTempo {
            get {
                // Returns the selected tempo with the lowest index, or null when none is selected.
                return this.SelectedTemposEnumerator.FirstOrDefault();
            }
        }

        public List<WIVSMTimeSig> TimeSigs {
            get {
                return TimeSigsEnumerator.ToList();
            }
        }

        public IEnumerable<WIVSMTimeSig> TimeSigsEnumerator {
            get {
                // Works like the tempo enumerator: the count is re-read on every step and null
                // results are skipped.
                for(ulong i = 0; i < NumTimeSigs; i++) {
                    WIVSMTimeSig timeSig = GetTimeSig(i);
                    if(timeSig != null) {
                        yield return timeSig;
                    }
                }
            }
        }

        public bool HasSelectedTimeSig {
            get {
                // Uses the predicate form of Any directly, so it stops at the first selected time
                // signature.
                return TimeSigsEnumerator.Any((timesig) => timesig.IsSelected);
            }
        }

        public List<WIVSMTimeSig> SelectedTimeSigs {
            get {
                return SelectedTimeSigsEnumerator.ToList();
            }
        }

        public IEnumerable<WIVSMTimeSig> SelectedTimeSigsEnumerator {
            get {
                return TimeSigsEnumerator.Where((timesig) => timesig.IsSelected);
            }
        }

        public List<WIVSMMasterVolume> MasterVolumes {
            get {
                return MasterVolumesEnumerator.ToList();
            }
        }

        public IEnumerable<WIVSMMasterVolume> MasterVolumesEnumerator {
            get {
                // Same lazy index loop for master volumes, with the bound re-read from native code
                // on every step.
                for(ulong i = 0; i < NumMasterVolumes; i++) {
                    WIVSMMasterVolume volume = GetMasterVolume(i);
                    if(volume != null) {
                        yield return volume;
                    }
                }
            }
        }

        public bool HasSelectedMasterVolume {
            get {
                return this.SelectedMasterVolumesEnumerator.Any();
            }
        }

        public List<WIVSMMasterVolume> SelectedMasterVolumes {
            get {
                return SelectedMasterVolumesEnumerator.ToList();
            }
        }

        public IEnumerable<WIVSMMasterVolume> SelectedMasterVolumesEnumerator {
            get {
                return this.MasterVolumesEnumerator.Where((volume) => volume.IsSelected);
            }
        }

        public ulong NumSelectedMasterVolume {
            get {
                return (ulong)this.SelectedMasterVolumesEnumerator.Count();
            }
        }

        public bool IsEditableMasterVolume {
            get {
                // With no master volume events the lane counts as editable.
                if(NumMasterVolumes == 0u) {
                    return true;
                }
                else if(NumMasterVolumes == 1u) {
                    WIVSMMasterVolume volume = GetMasterVolume(0);
                    if(volume != null) {
                        // With exactly one event, the lane is editable only if that event sits at
                        // relative tick 0. One event at 480 gives false, and any two or more
                        // events give false.
                        if(volume.RelPosTick.Value == 0) {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        public WIVSMMasterVolume HeadSelectedMasterVolume {
            get {
                return this.SelectedMasterVolumesEnumerator.FirstOrDefault();
            }
        }

        public List<WIVSMTrack> Tracks {
            get {
                return TracksEnumerator.ToList();
            }
        }

        public IEnumerable<WIVSMTrack> TracksEnumerator {
            get {
                // Iterates all tracks by index. GetTrack returns null for unknown types, and those
                // tracks are skipped.
                for(ulong i = 0; i < NumTrack; i++) {
                    WIVSMTrack track = GetTrack(i);
                    if(track != null) {
                        yield return track;
                    }
                }
            }
        }

        public bool HasSelectedTrack {
            get {
                return SelectedTracksEnumerator.Any();
            }
        }

        public List<WIVSMTrack> SelectedTracks {
            get {
                return SelectedTracksEnumerator.ToList();
            }
        }

        public IEnumerable<WIVSMTrack> SelectedTracksEnumerator {
            get {
                return TracksEnumerator.Where((track) => track.IsSelected);
            }
        }

        public List<WIVSMMidiTrack> MidiTracks {
            get {
                return MidiTracksEnumerator.ToList();
            }
        }

        public IEnumerable<WIVSMMidiTrack> MidiTracksEnumerator {
            get {
                // OfType keeps only WIVSMMidiTrack wrappers. Because GetTrack wraps MidiAi tracks
                // in that type, AI tracks are included.
                return TracksEnumerator.OfType<WIVSMMidiTrack>();
            }
        }

        public bool HasSelectedMidiTrack {
            get {
                return MidiTracksEnumerator.Any((track) => track.IsSelected);
            }
        }

        public List<WIVSMMidiTrack> SelectedMidiTracks {
            get {
                return SelectedMidiTracksEnumerator.ToList();
            }
        }

        public IEnumerable<WIVSMMidiTrack> SelectedMidiTracksEnumerator {
            get {
                return MidiTracksEnumerator.Where((track) => track.IsSelected);
            }
        }

        public List<WIVSMMidiTrack> MidiRecordingEnabledTracks {
            get {
                // Builds the full MidiTracks list before filtering on IsEnabledMidiRecording, so
                // the result is an independent list.
                return this.MidiTracks.Where((track) => track.IsEnabledMidiRecording).ToList();
            }
        }

        public List<WIVSMAudioTrack> AudioTracks {
            get {
                return AudioTracksEnumerator.ToList();
            }
        }

        public IEnumerable<WIVSMAudioTrack> AudioTracksEnumerator {
            get {
                // Keeps only tracks that GetTrack wrapped as WIVSMAudioTrack.
                return TracksEnumerator.OfType<WIVSMAudioTrack>();
            }
        }

        public WIVSMTrack LastMidiTrack {
            get {
                // With no tracks there is nothing to scan, so null is returned before the loop.
                if(NumTrack == 0) {
                    return null;
                }
                // Scans from the last index downward and returns the first track whose type is not
                // Audio, which includes MidiAi tracks. NumTrack is cast to int for the loop.
                for(int i = (int)NumTrack - 1; i >= 0; --i) {
                    WIVSMTrack track = GetTrack((ulong)i);
                    if(track != null) {
                        if(track.Type != VSMTrackType.Audio) {
                            return track;
                        }
                    }
                }
                return null;
            }
        }

        public bool HasSelectedPart {
            get {
                return SelectedPartsEnumerator.Any();
            }
        }

        public List<WIVSMPart> SelectedParts {
            get {
                return SelectedPartsEnumerator.ToList();
            }
        }

        public IEnumerable<WIVSMPart> SelectedPartsEnumerator {
            get {
                // Flattens each track's selected parts in track order, so the first item comes
                // from the lowest-indexed track that has any.
                foreach(WIVSMTrack track in TracksEnumerator) {
                    foreach(WIVSMPart part in track.SelectedPartsEnumerator) {
                        yield return part;
                    }
                }
            }
        }

        public List<WIVSMMidiPart> MidiParts {
            get {
                return MidiPartsEnumerator.ToList();
            }
        }

        public IEnumerable<WIVSMMidiPart> MidiPartsEnumerator {
            get {
                // Only MIDI tracks, including AI ones, contribute parts here. Audio parts come
                // from AudioPartsEnumerator.
                foreach(WIVSMMidiTrack track in MidiTracksEnumerator) {
                    foreach(WIVSMMidiPart part in track.MidiPartsEnumerator) {
                        yield return part;
                    }
                }
            }
        }

        public List<WIVSMMidiPart> SelectedMidiParts {
            get {
                return SelectedMidiPartsEnumerator.ToList();
            }
        }

        public IEnumerable<WIVSMMidiPart> SelectedMidiPartsEnumerator {
            get {
                return MidiPartsEnumerator.Where((part) => part.IsSelected);
            }
        }

        public List<WIVSMAudioPart> AudioParts {
            get {
                return AudioPartsEnumerator.ToList();
            }
        }

        public IEnumerable<WIVSMAudioPart> AudioPartsEnumerator {
            get {
                // Mirrors MidiPartsEnumerator for audio tracks and their audio parts.
                foreach(WIVSMAudioTrack track in AudioTracksEnumerator) {
                    foreach(WIVSMAudioPart part in track.AudioPartsEnumerator) {
                        yield return part;
                    }
                }
            }
        }

        public List<WIVSMAudioPart> SelectedAudioParts {
            get {
                return SelectedAudioPartsEnumerator.ToList();
            }
        }

        public IEnumerable<WIVSMAudioPart> SelectedAudioPartsEnumerator {
            get {
                return AudioPartsEnumerator.Where((part) => part.IsSelected);
            }
        }

        public WIVSMPart FirstSelectedPart {
            get {
                // Returns the first selected part in enumeration order, by track index.
                // ForemostSelectedPart instead chooses by position.
                return SelectedPartsEnumerator.FirstOrDefault();
            }
        }

        public WIVSMMidiPart FirstSelectedMidiPart {
            get {
                return SelectedMidiPartsEnumerator.FirstOrDefault();
            }
        }

        public bool CanAddMidiTrack {
            get {
                // When App.Yvs differs from that YVS value there is no limit. Otherwise the MIDI
                // track count must be below MainViewModel.MaxNumMidiTrack; for example, a maximum
                // of 4 with 3 tracks allows one more.
                return (App.Yvs != YVS.E9413638C757) || (MainViewModel.MaxNumMidiTrack > NumMidiTrack);
            }
        }

        public bool CanAddAudioTrack {
            get {
                // Same rule for audio tracks, compared against MainViewModel.MaxNumAudioTrack.
                return (App.Yvs != YVS.E9413638C757) || (MainViewModel.MaxNumAudioTrack > NumAudioTrack);
            }
        }

        public WIVSMPart ForemostSelectedPart {
            get {
                IEnumerable<WIVSMPart> parts = SelectedPartsEnumerator;
                if(parts == null) { 
                    return null;
                }
                // GetForemostPart picks the earliest part and breaks ties by track order.
                return this.GetForemostPart(parts);
            }
        }

        public bool HasSelectedTrackVolume {
            get {
                // True as soon as any track reports a selected volume. Remaining tracks are not
                // visited.
                return TracksEnumerator.Any((track) => track.HasSelectedVolume);
            }
        }

        public List<WIVSMTrackVolume> SelectedTrackVolumes {
            get {
                return SelectedTrackVolumesEnumerator.ToList();
            }
        }

        public IEnumerable<WIVSMTrackVolume> SelectedTrackVolumesEnumerator {
            get {
                // Collects each track's selected volumes in track order, for use by
                // RemoveTrackVolumes.
                foreach(WIVSMTrack track in TracksEnumerator) {
                    foreach(WIVSMTrackVolume volume in track.SelectedVolumesEnumerator) {
                        yield return volume;
                    }
                }
            }
        }

        public bool HasSelectedPanpot {
            get {
                return TracksEnumerator.Any((track) => track.HasSelectedPanpot);
            }
        }

        public List<WIVSMPanpot> SelectedPanpots {
            get {
                return SelectedPanpotsEnumerator.ToList();
            }
        }

        public IEnumerable<WIVSMPanpot> SelectedPanpotsEnumerator {
            get {
                // Collects each track's selected panpots in track order, for use by RemovePanpots.
                foreach(WIVSMTrack track in TracksEnumerator) {
                    foreach(WIVSMPanpot panpot in track.SelectedPanpotsEnumerator) {
                        yield return panpot;
                    }
                }
            }
        }

        public HashSet<TakeContext> UsedTakes {
            get {
                // Each AI part yields a TakeContext from its voice bank and the take effect's
                // lane. A part that is not AI, lacks a VoiceBank, or has no take lane yields null.
                // OfType drops the nulls, and ToHashSet collapses duplicates using TakeContext's
                // own equality.
                return this.MidiParts?
                    .Select((part) => 
                        part.IsAi
                            && (part.VoiceBank() is Ralleria.VOCALOID.VDM.VoiceBank vb)
                            && (part.TakeEffect?.Lane) is int takeID
                                ? new TakeContext(vb, takeID)
                                : (TakeContext?)null).OfType<TakeContext>().ToHashSet() ?? new HashSet<TakeContext>();
            }
        }

        public bool IsVariousPartAudioEffects {
            get {
                // Differences are only looked for within one track. sortedIDs is reset for each
                // track, so tracks that differ from each other do not count.
                foreach(WIVSMTrack track in TracksEnumerator) {
                    List<string> sortedIDs = null;
                    foreach(WIVSMPart part in track.PartsEnumerator) {
                        // Parts without an effect manager, or whose ID list is null, are skipped
                        // and do not take part in the comparison.
                        if(part.EffectManager != null) {
                            List<string> ids = part.EffectManager.GetNonVirtualAudioEffectIDs();
                            if((sortedIDs != null) && (ids != null)) {
                                // Sorting makes the comparison ignore order. [b, a] and [a, b] are
                                // treated as equal, while [a] and [a, c] make the property true.
                                ids.Sort();
                                if(Enumerable.SequenceEqual(sortedIDs, ids) == false) {
                                    return true;
                                }
                            }
                            else if(ids != null) {
                                // The first part with an ID list sets the reference list that
                                // later parts in the same track are compared against.
                                ids.Sort();
                                sortedIDs = ids;
                            }
                        }
                    }
                }
                return false;
            }
        }


        public HashSet<string> S5AirEditedVoiceBankNames {
            get {
                HashSet<string> voiceBankNames = new();
                // Only parts whose voice bank type is Dnn count, and each voice bank name is
                // checked at most once. A name is skipped after its first hit.
                foreach(WIVSMMidiPart part in this.MidiPartsEnumerator) {
                    if((part.VoiceBankType() == Ralleria.VOCALOID.VDM.VDMVoiceBankType.Dnn) &&
                       (part.VoiceBank() is Ralleria.VOCALOID.VDM.VoiceBank vb) && !voiceBankNames.Contains(vb.Name)) {
                        // A voice-colour difference from the default style is enough to add the
                        // name. The per-point controller scan runs only when that check fails.
                        if(part.S5AirIsDifferentFromDefaultStyleByVoiceColor()) {
                            voiceBankNames.Add(vb.Name);
                        }
                        else {
                            int defaultValue = part.DefaultControllerValue(VSMControllerType.S5Air);
                            // Any S5Air control point whose value differs from the part's default
                            // controller value marks the voice bank as edited.
                            if(part.GetControlParametersEnumerator(VSMControllerType.S5Air).Any((x) => x.Value != defaultValue)) {
                                voiceBankNames.Add(vb.Name);
                            }
                        }
                    }
                }
                return voiceBankNames;
            }
        }

        public bool HasExtendedS5AirValue {
            get {
                foreach(WIVSMMidiPart part in this.MidiPartsEnumerator) {
                    // The null-conditional skips null parts as well as those whose voice bank type
                    // is not Dnn.
                    if(part?.VoiceBankType() == Ralleria.VOCALOID.VDM.VDMVoiceBankType.Dnn) {
                        var voiceColorS5Air = part.VoiceColorEffect;
                        // The voice-colour path counts only when the effect exists and is not
                        // bypassed, and the S5Air colour value is above 63. For example, 64 is
                        // true and 63 is not.
                        if((voiceColorS5Air != null) && (voiceColorS5Air.IsBypassed == false)
                            && (part.VoiceColorValue(VSMVoiceColor.S5Air) > 63)) {
                            return true;
                        }
                        else if(part.GetControlParametersEnumerator(VSMControllerType.S5Air).Any((x) => x.Value > 63)) {
                            return true;
                        }
                    }
                }
                return false;
            }
        }


        public HashSet<string> S5CharacterEditedVoiceBankNames {
            get {
                HashSet<string> voiceBankNames = new();
                foreach(WIVSMMidiPart part in this.MidiPartsEnumerator) {
                    if((part.VoiceBankType() == Ralleria.VOCALOID.VDM.VDMVoiceBankType.Dnn) &&
                        (part.VoiceBank() is Ralleria.VOCALOID.VDM.VoiceBank vb) && !voiceBankNames.Contains(vb.Name)) {
                        // Same structure as S5AirEditedVoiceBankNames, using the S5Character
                        // voice-colour check and the S5Character controller.
                        if(part.S5CharacterIsDifferentFromDefaultStyleByVoiceColor()) {
                            voiceBankNames.Add(vb.Name);
                        }
                        else {
                            int defaultValue = part.DefaultControllerValue(VSMControllerType.S5Character);
                            if(part.GetControlParametersEnumerator(VSMControllerType.S5Character).Any((x) => x.Value != defaultValue)) {
                                voiceBankNames.Add(vb.Name);
                            }
                        }
                    }
                }
                return voiceBankNames;
            }
        }

        public HashSet<string> S5ExpressionEditedVoiceBankNames {
            get {
                HashSet<string> voiceBankNames = new();
                foreach(WIVSMMidiPart part in this.MidiPartsEnumerator) {
                    if((part.VoiceBankType() == Ralleria.VOCALOID.VDM.VDMVoiceBankType.Dnn) &&
                       (part.VoiceBank() is Ralleria.VOCALOID.VDM.VoiceBank vb) && !voiceBankNames.Contains(vb.Name)) {
                        // Same structure again. In this one the controller scan compares the
                        // Expression controller against its default.
                        if(part.S5ExpressionIsDifferentFromDefaultStyleByVoiceColor()) {
                            voiceBankNames.Add(vb.Name);
                        }
                        else {
                            int defaultValue = part.DefaultControllerValue(VSMControllerType.Expression);
                            if(part.GetControlParametersEnumerator(VSMControllerType.Expression).Any((x) => x.Value != defaultValue)) {
                                voiceBankNames.Add(vb.Name);
                            }
                        }
                    }
                }
                return voiceBankNames;
            }
        }

        public EditedVowelTimingContext EditedVowelTimingContext {
            get {
                // Only the first AI part that has a first note is examined. Other AI parts are
                // ignored.
                var AiPart = this.MidiPartsEnumerator.FirstOrDefault((part) => part.IsAi && part.FirstNoteWithin is not null);
                var firstNote = AiPart?.FirstNoteWithin;
                // Returns null unless that part has a first note and a VoiceBank of the expected
                // type.
                if(firstNote is null || AiPart?.VoiceBank() is not Ralleria.VOCALOID.VDM.VoiceBank voiceBank) { return null; }
                // The search window runs from the first note's tick to that tick plus
                // Analytics.TickLengthSearchingNotesEditedVowelTiming.
                var searchedNoteRange = new VSMAbsTickRange(firstNote.AbsPosTick, firstNote.AbsPosTick + Ralleria.VOCALOID.Design.Analytics.TickLengthSearchingNotesEditedVowelTiming);
                // Keeps notes in the window whose LangID is 0. An empty selection returns null.
                if(AiPart?.Notes.Where((note) => searchedNoteRange.Contains(note.AbsPosTick) && (note.LangID == 0)).ToArray() is not WIVSMNote[] searchedNotes || searchedNotes.Length == 0) { return null; }
                var includedJapaneseNumber = 0;
                foreach(var note in searchedNotes) {
                    if(note.Phonemes.Split(" ") is string[] phonemes) {
                        var positions = note.GetPhonemePositions();
                        var origins = note.GetOriginalPhonemePositions();
                        // Notes are skipped unless both position lists have the same length and
                        // that length is one more than the phoneme count. For "k a" that means 2
                        // phonemes and 3 positions.
                        if(positions.Count != origins.Count || positions.Count != phonemes.Length + 1) { continue; }
                        for(var i = 0; i < phonemes.Length; i++) {
                            // Counts vowel phonemes whose current position differs from the
                            // original. The counter totals vowels across all searched notes, not
                            // notes.
                            if(note.IsVowel(phonemes[i]) && positions[i] != origins[i]) { includedJapaneseNumber++; }
                        }
                    }
                }
                var result = new EditedVowelTimingContext(voiceBank, searchedNotes.Length, includedJapaneseNumber);
                // The context is returned only when its ModifiedProportion is above 0. With no
                // moved vowels the result is null.
                return result.ModifiedProportion > 0.0 ? result : null;
            }
        }

        public VSMAbsTickRange AbsTickRange {
            get {
                // Folds every track's range into a default VSMAbsTickRange, so a sequence with no
                // tracks returns that default.
                return Tracks.Aggregate(new VSMAbsTickRange(), (range, track) => range.Union(track.AbsTickRange));
            }
        }
        #endregion

        #region メソッド（外部VSM）
        public WIVSMTrack InsertTrackEx(ulong index, VSMTrackType type, string name) {
            WIVSMTrack track = null;
            // Track types other than MidiAi, Midi and Audio leave track null, and the method
            // returns null.
            switch(type) {
                case VSMTrackType.MidiAi:
                    track = InsertMidiAiTrack(index, name);
                    break;
                case VSMTrackType.Midi:
                    track = InsertMidiTrack(index, name);
                    break;
                case VSMTrackType.Audio:
                    track = InsertAudioTrack(index, name);
                    break;
                default:
                    break;
            }
            if(track == null) {
                return null;
            }

            // Each new track is seeded with a default volume and a default panpot at relative tick
            // 0. If either insert fails, the method returns null at once.
            if(track.InsertVolume(VSMRelTick.Zero, WIVSMVolume.DefaultValue) == null) {
                return null;
            }
            if(track.InsertPanpot(VSMRelTick.Zero, WIVSMPanpot.DefaultValue) == null) {
                return null;
            }
            // Lane heights are set last, only after both seed events succeed.
            track.HeightVolumeLane = WIVSMTrack.DefaultHeightVolumeLane;
            track.HeightPanpotLane = WIVSMTrack.DefaultHeightPanpotLane;
            return track;
        }

        public int GetMostRecentBarFromTick(VSMAbsTick absPosTick) {
            // The bar of the beat time for that tick is the bar containing it.
            VSMBeatTime beatTime = this.GetBeatTimeFromTick(absPosTick);
            return beatTime.Bar;
        }

        public (int beginBar, int endBar) GetBarIndex(VSMAbsTick beginTick, VSMAbsTick endTick) {
            // Both ends search with contain set to true. The start asks for the preceding bar
            // (forward false) and the end asks for the following bar (forward true) when a tick
            // hits a boundary.
            int beginBar = this.binarySearch(beginTick, true, false);
            int endBar = this.binarySearch(endTick, true, true);
            return (beginBar, endBar);
        }

        /// <param name="tick">tick値</param>
        /// <param name="contain"> trueは一致するtick値を含む、falseは含まない</param>
        /// <param name="forward">trueは後ろの小節、falseは前の小節を返す</param>
        /// <returns>該当する小節のindex。値がない場合は-1</returns>
        private int binarySearch(VSMAbsTick tick, bool contain, bool forward) {
            // The search covers bars 0 through 32000 and converts each probed bar with
            // GetTickFromBar.
            int low = 0;
            int high = 32000;
            int result = -1;

            /*Ascending*/
            while(low <= high) {
                // This form computes the midpoint without adding low and high, so it cannot
                // overflow.
                int mid = low + (high - low) / 2;
                var midVal = GetTickFromBar(mid);

                if(midVal.Value < tick) {
                    // Stops when the bounds have collapsed. Example with bars of 1920 ticks each
                    // and tick 4000: low 2, high 3 gives mid 2 at 3840, which is below 4000 and
                    // equal to low, so the result is 2.
                    if(low == high || low == mid || mid == high) {
                        result = mid;
                        break;
                    } else {
                        // low moves to mid rather than mid+1, so the loop ends through these
                        // equality checks rather than through the while condition.
                        low = mid;
                    }
                } else if(tick < midVal.Value) {
                    if(low == high || low == mid || mid == high) {
                        if(mid != 0) {
                            // When a probed bar starts after the tick and the range has collapsed,
                            // the result steps one bar forward or back from mid, except at bar 0.
                            result = forward ? mid + 1 : mid - 1;
                        } else {
                            result = mid;
                        }
                        break;
                    } else {
                        high = mid;
                    }
                } else {
                    if(!contain) {
                        // An exact match with contain false leaves result at -1, so the caller
                        // gets -1.
                        break; //完全一致
                    } else {
                        if(mid != 0) {
                            // An exact match with contain true also steps away from mid. With
                            // 1920-tick bars and tick 3840, forward gives 3 and backward gives 1.
                            result = forward ? mid + 1 : mid - 1;
                        } else {
                            result = mid;
                        }
                        break;
                    }
                }
            }

            // A step past bar 32000, such as 32001, is reported as -1 just like no result.
            if((result > 32000 || result == -1)) {
                return -1;
            }

            return result;
        }

        public bool RemoveTempos(List<WIVSMTempo> tempos) {
            // A null list fails; an empty list succeeds without changing anything.
            if(tempos == null) {
                return false;
            }
            bool result = true;
            foreach(var tempo in tempos) {
                // Tempo events at relative tick 0 are reset to WIVSMTempo.DefaultValue instead of
                // being removed.
                if(tempo.RelPosTick == 0) {
                    // 初期値テンポは削除不可なため、初期値に設定する
                    tempo.Value = WIVSMTempo.DefaultValue;
                }
                else {
                    result = RemoveTempo(tempo);
                    // Stops at the first failed removal and returns false. Earlier resets and
                    // removals stay in place.
                    if(!result) {
                        break;
                    }
                }
            }
            return result;
        }

        public bool RemoveMasterVolumes(List<WIVSMMasterVolume> volumes) {
            if(volumes == null) {
                return false;
            }
            bool result = true;
            foreach(var volume in volumes) {
                // Handled the same way as tempos: a master volume at relative tick 0 is reset to
                // WIVSMVolume.DefaultValue instead of being removed.
                if(volume.RelPosTick == 0) {
                    // 先頭のマスターボリュームは削除不可なため、初期値に設定する
                    volume.Value = WIVSMVolume.DefaultValue;
                }
                else {
                    result = RemoveMasterVolume(volume);
                    if(!result) {
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 先頭のマスターボリュームを補正し、必要なら初期値を挿入する
        /// </summary>
        /// <returns>失敗したら false</returns>
        public bool InterpolatedMasterVolume() {
            // isDirty here only records whether a default event must be inserted at tick 0. It is
            // unrelated to the sequence's IsDirty.
            bool isDirty = false;
 
            if(NumMasterVolumes > 0) {
                WIVSMMasterVolume volume = GetMasterVolume(0);
                if(volume != null) {

                    // The first event starts after tick 0, so a default is inserted ahead of it.
                    // Events at 240 and 960 become 0, 240 and 960.
                    if(volume.RelPosTick.Value > 0) {
                        isDirty = true;
                    }
                    else if(volume.RelPosTick.Value < 0) {
                        // Finds the run of negative-position events from index 0. begin is the
                        // first event's position and end is the last consecutive negative one.
                        long begin = volume.RelPosTick.Value;
                        long end = begin;
                        for(ulong i = 1; i < NumMasterVolumes; ++i) {
                            WIVSMMasterVolume nextVolume = GetMasterVolume(i);
                            if(nextVolume == null) {
                                break;
                            }
                            long nextValue = nextVolume.RelPosTick.Value;
                            if(nextValue >= 0) {
                                break;
                            }
                            end = nextValue;
                        }

                        // Walks indices from the last down to the first, so removing an event does
                        // not shift the indices still to be visited.
                        for(ulong index = NumMasterVolumes; index > 0; --index) {
                            WIVSMMasterVolume curVolume = GetMasterVolume(index - 1);
                            if(curVolume != null) {
                                // Removes every event whose position lies in [begin, end]. For
                                // events at -480, -120, 0 and 960, the first two are removed and
                                // the event at 0 then leads.
                                if((begin <= curVolume.RelPosTick)
                                && (curVolume.RelPosTick <= end)) {
                                    // A failed removal stops the method with false before any
                                    // default is inserted.
                                    if(!RemoveMasterVolume(curVolume)) {
                                        return false;
                                    }
                                }
                            }
                        }

                        // After the negative run is removed, a default is inserted when no event
                        // is left or the new first event is not at 0. For example, -480 and 240
                        // become 0 and 240.
                        if(NumMasterVolumes != 0) {
                            WIVSMMasterVolume topVolume = GetMasterVolume(0);
                            if((topVolume != null)
                            && (topVolume.RelPosTick.Value != 0)) {
                                isDirty = true;
                            }
                        }
                        else {
                            isDirty = true;
                        }
                    }
                }
                else {
                    // A zero pointer for index 0 is treated like an empty lane, and a default is
                    // inserted.
                    isDirty = true;
                }
            }
            else {
                isDirty = true;
            }

            if(isDirty) {
                // The default comes from the native GetDefaultVolumeValue. A failed insert returns
                // false.
                if(InsertMasterVolume(VSMRelTick.Zero, GetDefaultVolumeValue()) == null) {
                    return false;
                }
            }
            return true;
        }

        public bool Contains(WIVSMTrack targetTrack) {
            if(targetTrack == null) {
                return false;
            }
            foreach(var track in TracksEnumerator) {
                // Matching uses WIVSMTrack.Equals on each enumerated track, a linear scan over
                // every track.
                if(targetTrack.Equals(track)) {
                    return true;
                }
            }
            return false;
        }

        public ulong? IndexOf(WIVSMTrack track) {
            if(track == null) {
                return null;
            }
            // Returns the first index whose track equals the argument, or null when none matches.
            // Each call does up to NumTrack native lookups.
            for(ulong index = 0; index < NumTrack; index++) {
                WIVSMTrack curTrack = GetTrack(index);
                if(curTrack != null) {
                    if(track.Equals(curTrack)) {
                        return index;
                    }
                }
            }
            return null;
        }

        public WIVSMPart GetForemostPart(IEnumerable<WIVSMPart> parts) {
            if(parts == null) {
                return null;
            }
            WIVSMPart foremostPart = null;
            foreach(WIVSMPart part in parts) {

                // The first part seen becomes the initial candidate.
                if(foremostPart == null) {
                    foremostPart = part;
                    continue;
                }
                // Parts are ranked by absolute start tick first, and an earlier tick always wins.
                if(part.AbsPosTick.Value < foremostPart.AbsPosTick.Value) {
                    foremostPart = part;
                }
                else if(part.AbsPosTick.Value == foremostPart.AbsPosTick.Value) {
                    WIVSMTrack partParentTrack = part.Parent;
                    if(partParentTrack != null) {
                        WIVSMTrack foremostParentTrack = foremostPart.Parent;
                        if(foremostParentTrack != null) {
                            ulong? partIndex = this.IndexOf(partParentTrack);
                            ulong? foremostIndex = this.IndexOf(foremostParentTrack);
                            // On equal ticks the part on the lower-indexed track wins. For
                            // example, two parts at tick 0 on tracks 2 and 1 resolve to the
                            // track-1 part. If either index is null, the comparison is false and
                            // the current candidate stays.
                            if(partIndex < foremostIndex && (partIndex != null && foremostIndex != null)) {
                                foremostPart = part;
                            }
                        }
                    }
                }
            }
            return foremostPart;
        }

        public void SetAllMidiTrackRecording(bool isEnabled) {
            // The MIDI track list is built once before the loop, and every track's recording flag
            // is set, including AI tracks.
            foreach(var track in MidiTracks) {
                track.IsEnabledMidiRecording = isEnabled;
            }
        }

        public void MatchMidiRecordingEnabledWithSelectedAllMidiTracks() {
            foreach(WIVSMMidiTrack midiTrack in MidiTracks) {
                // Writes only where the recording flag differs from the selection state, so tracks
                // that already match are not touched.
                if(midiTrack.IsEnabledMidiRecording != midiTrack.IsSelected) {
                    midiTrack.IsEnabledMidiRecording = midiTrack.IsSelected;
                }
            }
        }

        public bool RemoveParts(List<WIVSMPart> parts) {
            if(parts == null) {
                return false;
            }
            bool result = true;
            foreach(var part in parts) {
                // A part without a parent track stops the whole batch at once with false. Parts
                // removed before it stay removed.
                WIVSMTrack parentTrack = part.Parent;
                if(parentTrack == null) {
                    return false;
                }
                result = parentTrack.RemovePart(part);
                // Stops at the first failed removal. The return value reflects only the last
                // attempt.
                if(!result) {
                    break;
                }
            }
            return result;
        }

        public bool RemoveTrackVolumes(List<WIVSMTrackVolume> volumes) {
            if(volumes == null) {
                return false;
            }
            bool result = true;
            foreach(var volume in volumes) {
                // As with tempos, a track volume at relative tick 0 is reset to
                // WIVSMVolume.DefaultValue instead of being removed.
                if(volume.RelPosTick == 0) {
                    volume.Value = WIVSMVolume.DefaultValue;
                }
                else {
                    var track = volume.Parent;
                    // A volume with no parent track stops the batch with false.
                    if(track == null) {
                        return false;
                    }
                    result = track.RemoveVolume(volume);
                    if(!result) {
                        break;
                    }
                }
            }
            return result;
        }

        public bool RemovePanpots(List<WIVSMPanpot> panpots) {
            if(panpots == null) {
                return false;
            }
            bool result = true;
            foreach(var panpot in panpots) {
                // Panpots at relative tick 0 are reset to WIVSMPanpot.DefaultValue, the same value
                // InsertTrackEx seeds.
                if(panpot.RelPosTick == 0) {
                    panpot.Value = WIVSMPanpot.DefaultValue;
                }
                else {
                    var track = panpot.Parent;
                    if(track == null) {
                        return false;
                    }
                    result = track.RemovePanpot(panpot);
                    if(!result) {
                        break;
                    }
                }
            }
            return result;
        }

        public VSMAbsTick GetTickFromTime(double time) {
            // Measures from the sequence origin by passing VSMAbsTick.Zero as the start tick.
            return GetTickFromTime(VSMAbsTick.Zero, time);
        }

        public double GetTimeFromTick(VSMAbsTick tick) {
            return GetTimeFromTick(VSMAbsTick.Zero, tick);
        }

        public double GetQuarterFromTime(double time) {
            // Quarter overloads measure from quarter 0.0 in the same way.
            return GetQuarterFromTime(0.0, time);
        }

        public double GetTimeFromQuarter(double quarter) {
            return GetTimeFromQuarter(0.0, quarter);
        }

        public WIVSMTrack DuplicateTrack(ulong index, WIVSMTrack track, out string errorMessage) {
            // errorMessage is set only when the duplicate itself fails. Later failures return null
            // with the message still empty.
            errorMessage = string.Empty;
            WIVSMTrack dupTrack = DuplicateTrack(index, track);
            if(dupTrack == null) {
                errorMessage = Ralleria.VOCALOID.Properties.Resources.MsgBox_Add_Track_Error;
                return null;
            }

            // Makes sure the copy has a volume event at tick 0: one is added when the copy has
            // none or its first one is elsewhere.
            if(dupTrack.NumVolumes == 0) {
                if(dupTrack.InsertVolume(VSMRelTick.Zero, WIVSMVolume.DefaultValue) == null) {
                    return null;
                }
            }
            else {
                WIVSMTrackVolume volume = dupTrack.GetVolume(0);
                if(volume != null) {
                    if(volume.RelPosTick != 0) {
                        if(dupTrack.InsertVolume(VSMRelTick.Zero, WIVSMVolume.DefaultValue) == null) {
                            return null;
                        }
                    }
                }
            }

            // Applies the same tick-0 guarantee to panpots, with WIVSMPanpot.DefaultValue as the
            // inserted value.
            if(dupTrack.NumPanpots == 0) {
                if(dupTrack.InsertPanpot(VSMRelTick.Zero, WIVSMPanpot.DefaultValue) == null) {
                    return null;
                }
            }
            else {
                WIVSMPanpot panpot = dupTrack.GetPanpot(0);
                if(panpot != null) {
                    if(panpot.RelPosTick != 0) {
                        if(dupTrack.InsertPanpot(VSMRelTick.Zero, WIVSMPanpot.DefaultValue) == null) {
                            return null;
                        }
                    }
                }
            }

            return dupTrack;
        }

        public bool RemoveTimeSigEx(WIVSMTimeSig timeSig) {
            if(timeSig == null) {
                return false;
            }
            // The time signature at bar 0 is reset to DefaultTimeSigValue and counts as a success
            // rather than being removed.
            if(timeSig.PosBar == 0) {
                timeSig.Value = DefaultTimeSigValue;
                return true;
            }
            return RemoveTimeSig(timeSig);
        }

        public bool RemoveTimeSigsEx(IEnumerable<WIVSMTimeSig> timeSigs) {
            if(timeSigs == null) {
                return false;
            }
            bool result = true;
            // Copies the input into a list first, so removals cannot disturb a lazy source such as
            // SelectedTimeSigsEnumerator while it is being iterated.
            foreach(var timeSig in new List<WIVSMTimeSig>(timeSigs)) {
                result = RemoveTimeSigEx(timeSig);
                if(!result) {
                    break;
                }
            }
            return result;
        }

        public bool PasteTimeSig(WIVSMClipboard clipboard, VSMRelTick offset) {
            if(clipboard == null) {
                return false;
            }
            for(ulong i = 0; i < clipboard.NumTimeSig; i++) {
                WIVSMTimeSig timeSig = clipboard.GetTimeSig(i);
                if(timeSig != null) {
                    // The target bar is the bar containing the source bar's start tick plus the
                    // offset. With 1920-tick bars, an offset of 960 from a bar starting at 3840
                    // lands at 4800, inside that same bar.
                    int bar = this.GetMostRecentBarFromTick(this.GetTickFromBar(timeSig.PosBar) + offset);
                    WIVSMTimeSig newTimeSig = DuplicateTimeSig(bar, timeSig);
                    if(newTimeSig == null) {
                        return false;
                    }
                    // Each pasted copy is marked selected. A failed duplicate returns false, and
                    // copies already pasted remain.
                    newTimeSig.IsSelected = true;
                }
            }
            return true;
        }

        public bool PasteTempo(WIVSMClipboard clipboard, VSMRelTick offset) {
            if(clipboard == null) {
                return false;
            }
            // NumTempo is compared with <= 0, so an empty clipboard returns true before the loop.
            if(clipboard.NumTempo <= 0) {
                return true;
            }
            for(ulong i = 0; i < clipboard.NumTempo; i++) {
                WIVSMTempo tempo = clipboard.GetTempo(i);
                if(tempo != null) {
                    // The copy's relative tick is the clipboard event's position plus the offset.
                    // Each new tempo is selected, and the first failure returns false.
                    WIVSMTempo newTempo = DuplicateTempo(tempo.RelPosTick + offset, tempo);
                    if(newTempo == null) {
                        return false;
                    }
                    newTempo.IsSelected = true;
                }
            }
            return true;
        }

        public bool PasteMasterVolume(WIVSMClipboard clipboard, VSMRelTick offset) {
            if(clipboard == null) {
                return false;
            }
            for(ulong i = 0; i < clipboard.NumMasterVolume; i++) {
                WIVSMMasterVolume volume = clipboard.GetMasterVolume(i);
                if(volume != null) {
                    // Master volumes are pasted the same way, at their relative tick plus the
                    // offset.
                    WIVSMMasterVolume newVolume = DuplicateMasterVolume(volume.RelPosTick + offset, volume);
                    if(newVolume == null) {
                        return false;
                    }
                    newVolume.IsSelected = true;
                }
            }
            return true;
        }

        public bool GetTrackInsertIndex(bool isAddLast, out ulong index) {
            // A full sequence returns false with index 0, so callers must check the result before
            // using index.
            if(IsMaxNumberOfTracks) {
                index = 0;
                return false;
            }
            else if(isAddLast) {
                // Appending means inserting at the current track count, just past the last track.
                index = NumTrack;
                return true;
            }
            else {
                // Scans from the last track down and inserts right after the last selected one.
                // With 5 tracks and indices 1 and 3 selected, the result is 4.
                for(ulong i = NumTrack; i > 0; --i) {
                    WIVSMTrack track = GetTrack(i - 1u);
                    if(track != null) {
                        if(track.IsSelected) {
                            index = i;
                            return true;
                        }
                    }
                }
                // With nothing selected the insert position falls back to the end.
                index = NumTrack;
                return true;
            }
        }
        #endregion
    }

}
