namespace Ralleria.VOCALOID.MusicalEditor
{
    // アタックリリースエフェクトカテゴリー
    public enum AttackReleaseEffectCategory
    {
        /// <summary>
        /// The numbers 0 to 3 are explicit, so reordering the members does not change them. NONE
        /// (-1) marks a category keyword that matches none of them.
        /// </summary>
        NONE = -1,
        Pitch = 0,
        Dynamic = 1,
        Tone = 2,
        Ornamentation = 3
    }
}
