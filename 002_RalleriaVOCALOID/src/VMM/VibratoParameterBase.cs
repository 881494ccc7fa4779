/*
 * Base wrapper for one native vibrato parameter from the vmm library. It stores the C++ object's
 * address and reads whether the parameter is mutable, its parameter type, its position and its
 * value. The address is checked once at construction and then passed unchanged to each native
 * read, with no caching, so every property calls the library again. Vibrato.HasVibratoParameter
 * sends instances back to the library through the explicit IntPtr cast.
 */
namespace Ralleria.VOCALOID.VMM;

using VSM;
using System;
using System.Runtime.InteropServices;

public class VibratoParameterBase
{
	//-------------------------------------------------------------------------
	// 参照返しを行う場合にも型変換してくれるよう演算子オーバーロード
	//-------------------------------------------------------------------------
	public static explicit operator IntPtr( VibratoParameterBase? obj )
	{
		// A null parameter becomes IntPtr.Zero, which is what Vibrato.HasVibratoParameter sends
		// when it is given null.
		return obj?.CppObjPtr ?? IntPtr.Zero;
	}

	//-------------------------------------------------------------------------
	// C++のオブジェクトのポインタ
	//-------------------------------------------------------------------------
	protected IntPtr CppObjPtr { get; set; } = IntPtr.Zero;

	//-------------------------------------------------------------------------
	// コンストラクタ
	//-------------------------------------------------------------------------
	internal VibratoParameterBase( IntPtr pVibratoParameter )
	{
		if ( pVibratoParameter == IntPtr.Zero )
		{
			// Zero is refused so that no wrapper made by this constructor holds a zero pointer;
			// Vibrato.GetVibratoParameter checks for zero before calling it.
			throw new ArgumentException( "アンマネージオブジェクトではない" );
		}
		CppObjPtr = pVibratoParameter;
	}

	protected VibratoParameterBase( VibratoParameterBase vibratoParameter )
	{
		if ( vibratoParameter == null )
		{
			throw new ArgumentNullException( nameof( vibratoParameter ), @"オブジェクトがnull" );
		}
		// The new wrapper shares the source's native parameter.
		CppObjPtr = vibratoParameter.CppObjPtr;
	}

	//-------------------------------------------------------------------------
	// DLLのエントリポイント
	//-------------------------------------------------------------------------
	[DllImport( "vmm", EntryPoint = "VIS_VMM_VibratoParameterBase_isMutable", CallingConvention = CallingConvention.Cdecl )]
	[DefaultDllImportSearchPaths( DllImportSearchPath.UserDirectories )]
	[return: MarshalAs( UnmanagedType.U1 )]
	private static extern bool VIS_VMM_VibratoParameterBase_isMutable( IntPtr vibratoParameter );

	[DllImport( "vmm", EntryPoint = "VIS_VMM_VibratoParameterBase_type", CallingConvention = CallingConvention.Cdecl )]
	[DefaultDllImportSearchPaths( DllImportSearchPath.UserDirectories )]
	private static extern VMMVibratoParameterType VIS_VMM_VibratoParameterBase_type( IntPtr vibratoParameter );

	[DllImport( "vmm", EntryPoint = "VIS_VMM_VibratoParameterBase_pos", CallingConvention = CallingConvention.Cdecl )]
	[DefaultDllImportSearchPaths( DllImportSearchPath.UserDirectories )]
	private static extern int VIS_VMM_VibratoParameterBase_pos( IntPtr vibratoParameter );

	[DllImport( "vmm", EntryPoint = "VIS_VMM_VibratoParameterBase_value", CallingConvention = CallingConvention.Cdecl )]
	[DefaultDllImportSearchPaths( DllImportSearchPath.UserDirectories )]
	private static extern int VIS_VMM_VibratoParameterBase_value( IntPtr vibratoParameter );
	
	//-------------------------------------------------------------------------
	// SDKラッパ メソッド・プロパティ
	//-------------------------------------------------------------------------
	public bool IsMutable => VIS_VMM_VibratoParameterBase_isMutable( CppObjPtr );
	public VMMVibratoParameterType Type => VIS_VMM_VibratoParameterBase_type( CppObjPtr );
	/// <summary>
	/// The position comes from the library as an int and is cast to VSMRelTick, while Value stays a
	/// plain int with no conversion.
	/// </summary>
	public VSMRelTick RelPosTick => ( VSMRelTick ) VIS_VMM_VibratoParameterBase_pos( CppObjPtr );
	public int Value => VIS_VMM_VibratoParameterBase_value( CppObjPtr );
}
