/*
 * Base wrapper for a native vibrato from the vmm library. It keeps the C++ object's address and
 * reads mutability, vibrato type, duration and per-type parameter counts through P/Invoke. The
 * pointer is fixed at construction, where a zero address or a null source is refused, and each
 * member queries the library again. Callers can pair GetNumParameters with
 * Vibrato.GetVibratoParameter, which takes the same parameter type.
 */
namespace Ralleria.VOCALOID.VMM;

using VSM;
using System;
using System.Runtime.InteropServices;

public class VibratoBase
{
	//-------------------------------------------------------------------------
	// 参照返しを行う場合にも型変換してくれるよう演算子オーバーロード
	//-------------------------------------------------------------------------
	public static explicit operator IntPtr( VibratoBase? obj )
	{
		// A null wrapper yields IntPtr.Zero rather than throwing.
		return obj?.CppObjPtr ?? IntPtr.Zero;
	}

	//-------------------------------------------------------------------------
	// C++のオブジェクトのポインタ
	//-------------------------------------------------------------------------
	protected IntPtr CppObjPtr { get; set; } = IntPtr.Zero;

	//-------------------------------------------------------------------------
	// コンストラクタ
	//-------------------------------------------------------------------------
	internal VibratoBase( IntPtr pVibrato )
	{
		if ( pVibrato == IntPtr.Zero )
		{
			// Throwing here means a wrapper made by this constructor never holds zero, which is
			// why VibratoParameter.Parent tests for zero before calling it.
			throw new ArgumentException( "アンマネージオブジェクトではない" );
		}
		CppObjPtr = pVibrato;
	}

	protected VibratoBase( VibratoBase vibrato )
	{
		if ( vibrato == null )
		{
			throw new ArgumentNullException( nameof( vibrato ), @"オブジェクトがnull" );
		}
		// Both wrappers then share one native vibrato.
		CppObjPtr = vibrato.CppObjPtr;
	}

	//-------------------------------------------------------------------------
	// DLLのエントリポイント
	//-------------------------------------------------------------------------
	[DllImport( "vmm", EntryPoint = "VIS_VMM_VibratoBase_isMutable", CallingConvention = CallingConvention.Cdecl )]
	[DefaultDllImportSearchPaths( DllImportSearchPath.UserDirectories )]
	[return: MarshalAs( UnmanagedType.U1 )]
	private static extern bool VIS_VMM_VibratoBase_isMutable( IntPtr vibrato );

	[DllImport( "vmm", EntryPoint = "VIS_VMM_VibratoBase_type", CallingConvention = CallingConvention.Cdecl )]
	[DefaultDllImportSearchPaths( DllImportSearchPath.UserDirectories )]
	private static extern VMMVibratoType VIS_VMM_VibratoBase_type( IntPtr vibrato );

	[DllImport( "vmm", EntryPoint = "VIS_VMM_VibratoBase_duration", CallingConvention = CallingConvention.Cdecl )]
	[DefaultDllImportSearchPaths( DllImportSearchPath.UserDirectories )]
	private static extern int VIS_VMM_VibratoBase_duration( IntPtr vibrato );

	[DllImport( "vmm", EntryPoint = "VIS_VMM_VibratoBase_numParameters", CallingConvention = CallingConvention.Cdecl )]
	[DefaultDllImportSearchPaths( DllImportSearchPath.UserDirectories )]
	[return: MarshalAs( UnmanagedType.U1 )]
	private static extern bool VIS_VMM_VibratoBase_numParameters( IntPtr vibrato, VMMVibratoParameterType type, out UIntPtr numParameters );

	//-------------------------------------------------------------------------
	// SDKラッパ メソッド・プロパティ
	//-------------------------------------------------------------------------
	public bool IsMutable => VIS_VMM_VibratoBase_isMutable( CppObjPtr );
	public VMMVibratoType Type => VIS_VMM_VibratoBase_type( CppObjPtr );
	public VSMRelTick DurationTick => ( VSMRelTick ) VIS_VMM_VibratoBase_duration( CppObjPtr );

	public ulong GetNumParameters( VMMVibratoParameterType type )
	{
		if ( VIS_VMM_VibratoBase_numParameters( CppObjPtr, type, out UIntPtr numParameters ) )
		{
			// A false native result returns 0, so a failure looks the same as a type with no
			// parameters. On a 64-bit process UIntPtr.Size is 8 and the count is read with
			// ToUInt64. On a 32-bit process the size is 4, so ToUInt32 is used and the value is
			// widened to ulong.
			return ( ulong ) ( UIntPtr.Size == sizeof( uint ) ? numParameters.ToUInt32() : numParameters.ToUInt64() );
		}
		return 0;
	}
}
