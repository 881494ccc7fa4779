/*
 * Wraps a native vibrato from the vmm library and adds navigation to its parent note and to its
 * parameters, which are looked up by parameter type and index. Each result passes through a zero
 * check, so a missing object comes back as null rather than as a wrapper.
 */
namespace Ralleria.VOCALOID.VMM;

using System;
using System.Runtime.InteropServices;

public class Vibrato : VibratoBase
{
	//-------------------------------------------------------------------------
	// コンストラクタ
	//-------------------------------------------------------------------------
	internal Vibrato( IntPtr pVibrato ) : base( pVibrato )
	{
	}

	public Vibrato( Vibrato vibrato ) : base( vibrato )
	{
	}

	//-------------------------------------------------------------------------
	// DLLのエントリポイント
	//-------------------------------------------------------------------------
	[DllImport( "vmm", EntryPoint = "VIS_VMM_Vibrato_parent", CallingConvention = CallingConvention.Cdecl )]
	[DefaultDllImportSearchPaths( DllImportSearchPath.UserDirectories )]
	private static extern IntPtr VIS_VMM_Vibrato_parent( IntPtr vibrato );

	[DllImport( "vmm", EntryPoint = "VIS_VMM_Vibrato_parameter", CallingConvention = CallingConvention.Cdecl )]
	[DefaultDllImportSearchPaths( DllImportSearchPath.UserDirectories )]
	private static extern IntPtr VIS_VMM_Vibrato_parameter( IntPtr vibrato, VMMVibratoParameterType type, UIntPtr index );

	[DllImport( "vmm", EntryPoint = "VIS_VMM_Vibrato_hasParameter", CallingConvention = CallingConvention.Cdecl )]
	[DefaultDllImportSearchPaths( DllImportSearchPath.UserDirectories )]
	[return: MarshalAs( UnmanagedType.U1 )]
	private static extern bool VIS_VMM_Vibrato_hasParameter( IntPtr vibrato, VMMVibratoParameterType type, IntPtr parameter );
	
	//-------------------------------------------------------------------------
	// SDKラッパ メソッド・プロパティ
	//-------------------------------------------------------------------------
	public Note? Parent
	{
		get
		{
			IntPtr ret = VIS_VMM_Vibrato_parent( CppObjPtr );
			return ret != IntPtr.Zero ? new Note( ret ) : null;
		}
	}

	public VibratoParameter? GetVibratoParameter( VMMVibratoParameterType type, ulong index )
	{
		IntPtr ret = VIS_VMM_Vibrato_parameter( CppObjPtr, type, ( UIntPtr ) index );
		// The index is given together with the type, which matches GetNumParameters, since that
		// method counts per type. A zero pointer back gives null, which also avoids the
		// ArgumentException that VibratoParameterBase throws for zero.
		return ret != IntPtr.Zero ? new VibratoParameter( ret ) : null;
	}

	public bool HasVibratoParameter( VMMVibratoParameterType type, VibratoParameter parameter )
	{
		// A null parameter casts to IntPtr.Zero through VibratoParameterBase's operator, so the
		// library receives a zero pointer and the call does not throw.
		return VIS_VMM_Vibrato_hasParameter( CppObjPtr, type, ( IntPtr ) parameter );
	}
}
