/*
 * Native callback signature, called with cdecl, asking a client to prepare sampleCount samples
 * starting at sampleIndex.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VAE
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void FuncEngineRenderPrepareAudio(IntPtr client, long sampleIndex, uint sampleCount);
}
