namespace Ralleria.VOCALOID.VEM
{
    /// <summary>
    /// エフェクトのバイパスを表す仮想パラメーター。スタイル側では値 1 がバイパス。
    /// </summary>
    public static class WEffectBypass
    {
        public const string Name = "Bypass";
    }
}
