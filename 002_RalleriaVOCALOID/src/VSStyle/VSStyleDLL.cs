namespace Ralleria.VOCALOID.VSStyle;

/// <summary>
/// スタイルライブラリのモジュール名。DllImport で使う。
/// </summary>
internal static class VSStyleDLL
{
    public const string DLLNAME = "vsstyle";
}
