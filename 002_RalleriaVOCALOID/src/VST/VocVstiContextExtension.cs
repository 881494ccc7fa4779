/*
 * Extension methods that call back into native code through function pointers stored on a
 * VocVstiContext. Each method returns at once, with IntPtr.Zero or 0 where it has a result, when
 * its pointer is zero. Otherwise it wraps the pointer in a matching delegate type and invokes it
 * with context.Client as the first argument, followed by any values of its own. The three tempo
 * methods share a handle: CreateTempoReader returns it, and ReadTempo and CloseTempoReader take it
 * back.
 */
namespace Ralleria.VOCALOID.VST;

public static class VocVstiContextExtension
{
    public static void RequestSampleRate(this VocVstiContext context)
    {
        if (context.RequestSampleRateCallback == IntPtr.Zero)
            return;

        // GetDelegateForFunctionPointer does not check the pointer against the delegate type, so
        // each Func delegate's signature and calling convention must match the native function.
        var callback = (FuncRequestSampleRateCallback)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(context.RequestSampleRateCallback, typeof(FuncRequestSampleRateCallback));
        callback?.Invoke(context.Client);
    }

    public static void RequestCurrentPosition(this VocVstiContext context)
    {
        if (context.RequestCurrentPositionCallback == IntPtr.Zero)
            return;

        var callback = (FuncRequestCurrentPositionCallback)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(context.RequestCurrentPositionCallback, typeof(FuncRequestCurrentPositionCallback));
        callback?.Invoke(context.Client);
    }

    public static void SetDirty(this VocVstiContext context)
    {
        if (context.SetDirtyCallback == IntPtr.Zero)
            return;

        var callback = (FuncSetDirtyCallback)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(context.SetDirtyCallback, typeof(FuncSetDirtyCallback));
        callback?.Invoke(context.Client);
    }

    /// <summary>
    /// The position is a 64-bit sample count passed through unchanged.
    /// </summary>
    public static void SetGuideSoundSamplePosition(this VocVstiContext context, long samplePosition)
    {
        if (context.SetGuideSoundSamplePositionCallback == IntPtr.Zero)
            return;

        var callback = (FuncSetGuideSoundSamplePositionCallback)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(context.SetGuideSoundSamplePositionCallback, typeof(FuncSetGuideSoundSamplePositionCallback));
        callback?.Invoke(context.Client, samplePosition);
    }

    public static void RequestStartPlayback(this VocVstiContext context)
    {
        if (context.RequestStartPlaybackCallback == IntPtr.Zero)
            return;

        var callback = (FuncRequestStartPlaybackCallback)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(context.RequestStartPlaybackCallback, typeof(FuncRequestStartPlaybackCallback));
        callback?.Invoke(context.Client);
    }

    public static void RequestStopPlayback(this VocVstiContext context)
    {
        if (context.RequestStopPlaybackCallback == IntPtr.Zero)
            return;

        var callback = (FuncRequestStopPlaybackCallback)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(context.RequestStopPlaybackCallback, typeof(FuncRequestStopPlaybackCallback));
        callback?.Invoke(context.Client);
    }

    /// <summary>
    /// Unlike SetGuideSoundSamplePosition, which takes a sample count, this takes a time as a
    /// double and passes it on as given.
    /// </summary>
    public static void RequestSetPlaybackPosition(this VocVstiContext context, double timePosition)
    {
        if (context.RequestSetPlaybackPositionCallback == IntPtr.Zero)
            return;

        var callback = (FuncRequestSetPlaybackPositionCallback)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(context.RequestSetPlaybackPositionCallback, typeof(FuncRequestSetPlaybackPositionCallback));
        callback?.Invoke(context.Client, timePosition);
    }

    public static void RequestEnableLoop(this VocVstiContext context, bool enable)
    {
        if (context.RequestEnableLoopCallback == IntPtr.Zero)
            return;

        var callback = (FuncRequestEnableLoopCallback)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(context.RequestEnableLoopCallback, typeof(FuncRequestEnableLoopCallback));
        // The bool is sent as a byte, 1 for true and 0 for false, so the native side receives a
        // one-byte flag.
        callback?.Invoke(context.Client, (Byte)(enable ? 1 : 0));
    }

    /// <summary>
    /// Both positions go to the callback as given, begin first, with no check of their order.
    /// </summary>
    public static void RequestSetLoopRange(this VocVstiContext context, double beginTimePosition, double endTimePosition)
    {
        if (context.RequestSetLoopRangeCallback == IntPtr.Zero)
            return;

        var callback = (FuncRequestSetLoopRangeCallback)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(context.RequestSetLoopRangeCallback, typeof(FuncRequestSetLoopRangeCallback));
        callback?.Invoke(context.Client, beginTimePosition, endTimePosition);
    }

    public static void RequestTimelineEvents(this VocVstiContext context)
    {
        if (context.RequestTimelineEventsCallback == IntPtr.Zero)
            return;

        var callback = (FuncRequestTimelineEventsCallback)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(context.RequestTimelineEventsCallback, typeof(FuncRequestTimelineEventsCallback));
        callback?.Invoke(context.Client);
    }

    /// <summary>
    /// IntPtr.Zero means no reader. The ?? supplies it only for a missing delegate, so a zero
    /// returned by the callback also comes back as Zero.
    /// </summary>
    public static IntPtr CreateTempoReader(this VocVstiContext context)
    {
        if (context.CreateTempoReaderCallback == IntPtr.Zero)
            return IntPtr.Zero;

        var callback = (FuncCreateTempoReaderCallback)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(context.CreateTempoReaderCallback, typeof(FuncCreateTempoReaderCallback));
        return callback?.Invoke(context.Client) ?? IntPtr.Zero;
    }

    /// <summary>
    /// Returns the callback's uint result unchanged, or 0 when no callback is set, so a missing
    /// callback and a zero result look the same. The buffer and its size are passed through, and
    /// the caller provides and owns the buffer.
    /// </summary>
    public static uint ReadTempo(this VocVstiContext context, IntPtr handle, IntPtr buffer, uint bufSize)
    {
        if (context.ReadTempoCallback == IntPtr.Zero)
            return 0;

        var callback = (FuncReadTempoCallback)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(context.ReadTempoCallback, typeof(FuncReadTempoCallback));
        return callback?.Invoke(context.Client, handle, buffer, bufSize) ?? 0;
    }

    /// <summary>
    /// Passes the handle from CreateTempoReader back to the native side; with no callback set,
    /// nothing is released.
    /// </summary>
    public static void CloseTempoReader(this VocVstiContext context, IntPtr handle)
    {
        if (context.CloseTempoReaderCallback == IntPtr.Zero)
            return;

        var callback = (FuncCloseTempoReaderCallback)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(context.CloseTempoReaderCallback, typeof(FuncCloseTempoReaderCallback));
        callback?.Invoke(context.Client, handle);
    }
}
