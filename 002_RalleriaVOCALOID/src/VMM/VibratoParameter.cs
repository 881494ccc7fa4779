/*
 * Wraps a native vibrato parameter and adds a way back to its parent vibrato; the other members
 * come from VibratoParameterBase.
 */
namespace Ralleria.VOCALOID.VMM;

using System;
using System.Runtime.InteropServices;

public class VibratoParameter : VibratoParameterBase
{
	//-------------------------------------------------------------------------
	// コンストラクタ
	//-------------------------------------------------------------------------
	internal VibratoParameter( IntPtr pVibratoParameter ) : base( pVibratoParameter )
	{
	}

	/// <summary>
	/// Shares the source's native pointer rather than copying the parameter.
	/// </summary>
	public VibratoParameter( VibratoParameter vibratoParameter ) : base( vibratoParameter )
	{
	}
	
	//-------------------------------------------------------------------------
	// DLLのエントリポイント
	//-------------------------------------------------------------------------
	[DllImport( "vmm", EntryPoint = "VIS_VMM_VibratoParameter_parent", CallingConvention = CallingConvention.Cdecl )]
	[DefaultDllImportSearchPaths( DllImportSearchPath.UserDirectories )]
	private static extern IntPtr VIS_VMM_VibratoParameter_parent( IntPtr vibratoParameter );
	
	//-------------------------------------------------------------------------
	// SDKラッパ メソッド・プロパティ
	//-------------------------------------------------------------------------
	public Vibrato? Parent
	{
		get
		{
			IntPtr ret = VIS_VMM_VibratoParameter_parent( CppObjPtr );
			// Zero means there is no parent and gives null. The check comes first because the
			// Vibrato constructor, through VibratoBase, throws ArgumentException on a zero
			// pointer.
			return ret != IntPtr.Zero ? new Vibrato( ret ) : null;
		}
	}
}
