/*
 * Wraps a native MIDI part from the vmm library and gives access to what it holds: its parent
 * clip, audio and MIDI effects by index, notes by index, and MIDI controllers by controller type.
 * Each getter sends the pointer held by the base class to a native function and turns a zero
 * result into null, so a wrapper is only built over a nonzero native object. The Has methods pass
 * the other wrapper's pointer through its IntPtr cast and return the library's one-byte answer as
 * a bool.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM;

public class MidiPart : MidiPartBase
{
	//コンストラクタ
	
	internal MidiPart(IntPtr pPart) : base(pPart)
	{
	}
	
	/// <summary>
	/// Copies the wrapper, not the native part, so both objects point at the same MIDI part.
	/// </summary>
	public MidiPart(MidiPart part) : base(part)
	{
	}

	[DllImport("vmm", EntryPoint = "VIS_VMM_MidiPart_parent", CallingConvention = CallingConvention.Cdecl)]
	[DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
	private static extern IntPtr VIS_VMM_MidiPart_parent(IntPtr part);
	public Clip? Parent
	{
		get
		{
			IntPtr ret = VIS_VMM_MidiPart_parent(CppObjPtr);
			return (ret == IntPtr.Zero) ? null : new Clip(ret);
		}
	}

	[DllImport("vmm", EntryPoint = "VIS_VMM_MidiPart_audioEffect", CallingConvention = CallingConvention.Cdecl)]
	[DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
	private static extern IntPtr VIS_VMM_MidiPart_audioEffect(
		IntPtr part,
		UIntPtr index);
	/// <summary>
	/// Lookup is by position: the ulong index goes across as a native-sized unsigned integer, and a
	/// zero pointer back gives null.
	/// </summary>
	public AudioEffect? GetAudioEffect(ulong index)
	{
		IntPtr ret = VIS_VMM_MidiPart_audioEffect(CppObjPtr, (UIntPtr)index);
		return (ret == IntPtr.Zero) ? null : new AudioEffect(ret);
	}

	/// <summary>
	/// The native function returns a single byte, so the return is marshalled as U1; without this
	/// the default four-byte Win32 BOOL would be read.
	/// </summary>
	[DllImport("vmm", EntryPoint = "VIS_VMM_MidiPart_hasAudioEffect", CallingConvention = CallingConvention.Cdecl)]
	[DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
	[return: MarshalAs( UnmanagedType.U1 )]
	private static extern bool VIS_VMM_MidiPart_hasAudioEffect(
		IntPtr part,
		IntPtr audioEffect);
	public bool HasAudioEffect(AudioEffect audioEffect)
	{
		return VIS_VMM_MidiPart_hasAudioEffect(
			CppObjPtr,
			(IntPtr)audioEffect);
	}

	[DllImport("vmm", EntryPoint = "VIS_VMM_MidiPart_midiEffect", CallingConvention = CallingConvention.Cdecl)]
	[DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
	private static extern IntPtr VIS_VMM_MidiPart_midiEffect(
		IntPtr part,
		UIntPtr index);
	/// <summary>
	/// MIDI effects go through a separate native call from audio effects and come back as
	/// MidiEffect wrappers.
	/// </summary>
	public MidiEffect? GetMidiEffect(ulong index)
	{
		IntPtr ret = VIS_VMM_MidiPart_midiEffect(CppObjPtr, (UIntPtr)index);
		return (ret == IntPtr.Zero) ? null : new MidiEffect(ret);
	}

	[DllImport("vmm", EntryPoint = "VIS_VMM_MidiPart_hasMidiEffect", CallingConvention = CallingConvention.Cdecl)]
	[DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
	[return: MarshalAs( UnmanagedType.U1 )]
	private static extern bool VIS_VMM_MidiPart_hasMidiEffect(
		IntPtr part,
		IntPtr midiEffect);
	public bool HasMidiEffect(MidiEffect midiEffect)
	{
		return VIS_VMM_MidiPart_hasMidiEffect(
			CppObjPtr,
			(IntPtr)midiEffect);
	}

	[DllImport("vmm", EntryPoint = "VIS_VMM_MidiPart_note", CallingConvention = CallingConvention.Cdecl)]
	[DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
	private static extern IntPtr VIS_VMM_MidiPart_note(
		IntPtr part,
		UIntPtr index);
	public Note? GetNote(ulong index)
	{
		IntPtr ret = VIS_VMM_MidiPart_note(CppObjPtr, (UIntPtr)index);
		return (ret == IntPtr.Zero) ? null : new Note(ret);
	}

	[DllImport("vmm", EntryPoint = "VIS_VMM_MidiPart_hasNote", CallingConvention = CallingConvention.Cdecl)]
	[DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
	[return: MarshalAs( UnmanagedType.U1 )]
	private static extern bool VIS_VMM_MidiPart_hasNote(
		IntPtr part,
		IntPtr note);
	public bool HasNote(Note note)
	{
		return VIS_VMM_MidiPart_hasNote(
			CppObjPtr,
			(IntPtr)note);
	}

	[DllImport("vmm", EntryPoint = "VIS_VMM_MidiPart_midiController", CallingConvention = CallingConvention.Cdecl)]
	[DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
	private static extern IntPtr VIS_VMM_MidiPart_midiController(
		IntPtr part,
		VMMMidiControllerType type);
	/// <summary>
	/// Unlike the indexed getters, a controller is looked up by a VMMMidiControllerType value,
	/// which is passed to the native function as the enum itself.
	/// </summary>
	public MidiController? GetMidiController(VMMMidiControllerType type)
	{
		IntPtr ret = VIS_VMM_MidiPart_midiController(CppObjPtr, type);
		return (ret == IntPtr.Zero) ? null : new MidiController(ret);
	}

	[DllImport("vmm", EntryPoint = "VIS_VMM_MidiPart_hasMidiController", CallingConvention = CallingConvention.Cdecl)]
	[DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
	[return: MarshalAs( UnmanagedType.U1 )]
	private static extern bool VIS_VMM_MidiPart_hasMidiController(
		IntPtr part,
		IntPtr midiController);
	public bool HasMidiController(MidiController midiController)
	{
		return VIS_VMM_MidiPart_hasMidiController(
			CppObjPtr,
			(IntPtr)midiController);
	}
}
