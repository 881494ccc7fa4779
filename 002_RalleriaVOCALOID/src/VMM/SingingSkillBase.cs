/*
 * Base wrapper for a native singing skill from the vmm library. It stores the C++ object's address
 * and reads the skill's mutability, duration, and pre- and post-weights through P/Invoke. The
 * pointer is set in a constructor, which rejects a zero address or a null source, and every
 * property passes it straight to the library on each read. The explicit cast to IntPtr lets other
 * code hand this object to native calls.
 */
namespace Ralleria.VOCALOID.VMM;

using VSM;
using System;
using System.Runtime.InteropServices;

public class SingingSkillBase
{
	//-------------------------------------------------------------------------
	// 参照返しを行う場合にも型変換してくれるよう演算子オーバーロード
	//-------------------------------------------------------------------------
	public static explicit operator IntPtr( SingingSkillBase? obj )
	{
		// A null wrapper casts to IntPtr.Zero instead of throwing, so the native call receives a
		// zero pointer.
		return obj?.CppObjPtr ?? IntPtr.Zero;
	}

	//-------------------------------------------------------------------------
	// C++のオブジェクトのポインタ
	//-------------------------------------------------------------------------
	protected IntPtr CppObjPtr { get; set; } = IntPtr.Zero;

	//-------------------------------------------------------------------------
	// コンストラクタ
	//-------------------------------------------------------------------------
	internal SingingSkillBase( IntPtr pSingingSkill )
	{
		// A zero address is refused with ArgumentException, so an instance made by this
		// constructor never holds zero.
		if ( pSingingSkill == IntPtr.Zero )
		{
			throw new ArgumentException( "アンマネージオブジェクトではない" );
		}
		CppObjPtr = pSingingSkill;
	}

	protected SingingSkillBase( SingingSkillBase singingSkill )
	{
		if ( singingSkill == null )
		{
			throw new ArgumentNullException( nameof( singingSkill ), @"オブジェクトがnull" );
		}
		// The copy shares the source's native object and no native copy is made, so changes
		// through either wrapper reach the same skill.
		CppObjPtr = singingSkill.CppObjPtr;
	}

	//-------------------------------------------------------------------------
	// DLLのエントリポイント
	//-------------------------------------------------------------------------
	[DllImport( "vmm", EntryPoint = "VIS_VMM_SingingSkillBase_isMutable", CallingConvention = CallingConvention.Cdecl )]
	[DefaultDllImportSearchPaths( DllImportSearchPath.UserDirectories )]
	[return: MarshalAs( UnmanagedType.U1 )]
	private static extern bool VIS_VMM_SingingSkillBase_isMutable( IntPtr singingSkill );

	[DllImport( "vmm", EntryPoint = "VIS_VMM_SingingSkillBase_duration", CallingConvention = CallingConvention.Cdecl )]
	[DefaultDllImportSearchPaths( DllImportSearchPath.UserDirectories )]
	private static extern int VIS_VMM_SingingSkillBase_duration( IntPtr singingSkill );

	[DllImport( "vmm", EntryPoint = "VIS_VMM_SingingSkillBase_preWeight", CallingConvention = CallingConvention.Cdecl )]
	[DefaultDllImportSearchPaths( DllImportSearchPath.UserDirectories )]
	private static extern int VIS_VMM_SingingSkillBase_preWeight( IntPtr singingSkill );

	[DllImport( "vmm", EntryPoint = "VIS_VMM_SingingSkillBase_postWeight", CallingConvention = CallingConvention.Cdecl )]
	[DefaultDllImportSearchPaths( DllImportSearchPath.UserDirectories )]
	private static extern int VIS_VMM_SingingSkillBase_postWeight( IntPtr singingSkill );
	
	//-------------------------------------------------------------------------
	// SDKラッパ メソッド・プロパティ
	//-------------------------------------------------------------------------
	public bool IsMutable => VIS_VMM_SingingSkillBase_isMutable( CppObjPtr );
	/// <summary>
	/// The raw int duration from the library is converted to VSMRelTick by an explicit cast.
	/// </summary>
	public VSMRelTick DurationTick => ( VSMRelTick ) VIS_VMM_SingingSkillBase_duration( CppObjPtr );
	public int PreWeight => VIS_VMM_SingingSkillBase_preWeight( CppObjPtr );
	public int PostWeight => VIS_VMM_SingingSkillBase_postWeight( CppObjPtr );
}
