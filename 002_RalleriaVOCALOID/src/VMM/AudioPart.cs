/*
 * Wraps a native audio part from the vmm library and reaches its parent clip and its audio effects
 * through P/Invoke calls that take the pointer held by the base class. Each lookup turns a zero
 * pointer from the library into null instead of building a wrapper. The copy constructor gives a
 * second wrapper over the same native part.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM;

public class AudioPart : AudioPartBase
{
	//コンストラクタ
	
	internal AudioPart(IntPtr pPart) : base(pPart)
	{
	}
	
	public AudioPart(AudioPart part) : base(part)
	{
	}
	
	[DllImport("vmm", EntryPoint = "VIS_VMM_AudioPart_parent", CallingConvention = CallingConvention.Cdecl)]
	[DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
	private static extern IntPtr VIS_VMM_AudioPart_parent(IntPtr part);
	public Clip? Parent
	{
		get
		{
			IntPtr ret = VIS_VMM_AudioPart_parent(CppObjPtr);
			return (ret == IntPtr.Zero) ? null : new Clip(ret);
		}
	}

	[DllImport("vmm", EntryPoint = "VIS_VMM_AudioPart_audioEffect", CallingConvention = CallingConvention.Cdecl)]
	[DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
	private static extern IntPtr VIS_VMM_AudioPart_audioEffect(
		IntPtr part,
		UIntPtr index);
	/// <summary>
	/// The ulong index goes across as a native-sized unsigned integer, and a zero pointer back
	/// gives null.
	/// </summary>
	public AudioEffect? GetAudioEffect(ulong index)
	{
		IntPtr ret = VIS_VMM_AudioPart_audioEffect(CppObjPtr, (UIntPtr)index);
		return (ret == IntPtr.Zero) ? null : new AudioEffect(ret);
	}

	[DllImport("vmm", EntryPoint = "VIS_VMM_AudioPart_hasAudioEffect", CallingConvention = CallingConvention.Cdecl)]
	[DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
	[return: MarshalAs( UnmanagedType.U1 )]
	private static extern bool VIS_VMM_AudioPart_hasAudioEffect(
		IntPtr part,
		IntPtr audioEffect);
	public bool HasAudioEffect(AudioEffect audioEffect)
	{
		return VIS_VMM_AudioPart_hasAudioEffect(
			CppObjPtr,
			(IntPtr)audioEffect);
	}
}
