/*
 * Declares a cdecl native callback taking a client pointer and a frame position.
 */
using System;

using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VST 
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	[ComVisible(false)]
	public delegate void FuncSetGuideSoundFrameCallback(IntPtr client, long framePosition);
}
