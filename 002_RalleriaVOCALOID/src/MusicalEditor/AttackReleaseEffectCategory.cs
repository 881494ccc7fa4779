namespace Ralleria.VOCALOID.MusicalEditor
{
    // アタックリリースエフェクトカテゴリー
    public enum AttackReleaseEffectCategory
    {
        /// <summary>
        /// The numbers 0 to 3 are explicit, so reordering the members does not change them.
        /// </summary>
        Pitch = 0,
        Dynamic = 1,
        Tone = 2,
        Ornamentation = 3
    }
}
