/*
 * Holds the members shared by audio parts: the WAV file path, the count of audio effects, and two
 * members marked obsolete as errors. Every getter asks the vmm library again, using the pointer
 * held by the base class, so nothing is cached here.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM;

public class AudioPartBase : PartBase
{
	//コンストラクタ
	
	internal AudioPartBase(IntPtr pPart) : base(pPart)
	{
	}
	
	public AudioPartBase(AudioPartBase part) : base(part)
	{
	}
	
	[DllImport("vmm", EntryPoint = "VIS_VMM_AudioPartBase_wavFilePath", CallingConvention = CallingConvention.Cdecl)]
	[DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
	private static extern IntPtr VIS_VMM_AudioPartBase_wavFilePath(IntPtr part);
	/// <summary>
	/// The native result is read as a UTF-16 string, and a null read becomes an empty string, so
	/// callers never get null.
	/// </summary>
	public string WavFilePath => Marshal.PtrToStringUni(VIS_VMM_AudioPartBase_wavFilePath(CppObjPtr)) ?? string.Empty;

	[DllImport("vmm", EntryPoint = "VIS_VMM_AudioPartBase_begin", CallingConvention = CallingConvention.Cdecl)]
	[DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
	private static extern int VIS_VMM_AudioPartBase_begin(IntPtr part);
	/// <summary>
	/// Because the error flag is set, any use of Begin or End fails to compile.
	/// </summary>
	[Obsolete("本メソッドは廃止予定のため, 使用しない事.", true)]
	public int Begin => VIS_VMM_AudioPartBase_begin(CppObjPtr);

	[DllImport("vmm", EntryPoint = "VIS_VMM_AudioPartBase_end", CallingConvention = CallingConvention.Cdecl)]
	[DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
	private static extern int VIS_VMM_AudioPartBase_end(IntPtr part);
	[Obsolete("本メソッドは廃止予定のため, 使用しない事.", true)]
	public int End => VIS_VMM_AudioPartBase_end(CppObjPtr);

	[DllImport("vmm", EntryPoint = "VIS_VMM_AudioPartBase_numAudioEffects", CallingConvention = CallingConvention.Cdecl)]
	[DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
	[return: MarshalAs( UnmanagedType.U1 )]
	private static extern bool VIS_VMM_AudioPartBase_numAudioEffects(
		IntPtr part,
		out UIntPtr numAudioEffects);
	public ulong NumAudioEffects
	{
		get
		{
			bool result = VIS_VMM_AudioPartBase_numAudioEffects(
				CppObjPtr,
				out UIntPtr numAudioEffects);
			// A false native result gives 0, the same as a part with no effects. On a 32-bit
			// process UIntPtr is 4 bytes and is read with ToUInt32; otherwise it is read with
			// ToUInt64. Both are widened to ulong.
			return result
				? (UIntPtr.Size == sizeof(uint))
					? numAudioEffects.ToUInt32()
					: numAudioEffects.ToUInt64()
				: 0;
		}
	}
}
