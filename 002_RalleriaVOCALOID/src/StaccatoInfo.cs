/*
 * Maps a staccato strength to three amplitude values (start, whole and end) and to a velocity,
 * alongside a fixed Duration constant.
 */
namespace Ralleria.VOCALOID
{
    public static class StaccatoInfo
    {
        public const int Duration = 120;

        public static float GetAmplitudeStart(Type type)
        {
            // Each strength keeps start above whole above end, e.g. Weak gives 0.3, 0.2, 0.1 and
            // Strong gives 0.75, 0.6, 0.5.
            switch (type)
            {
                case Type.Weak:
                    return 0.3f;
                case Type.Medium:
                    return 0.5f;
                case Type.Strong:
                    return 0.75f;
                // Values outside the enum, such as a cast integer, fall back to the Medium values
                // in all four methods.
                default:
                    return 0.5f;
            }
        }

        public static float GetAmplitudeWhole(Type type)
        {
            switch (type)
            {
                case Type.Weak:
                    return 0.2f;
                case Type.Medium:
                    return 0.4f;
                case Type.Strong:
                    return 0.6f;
                default:
                    return 0.4f;
            }
        }

        public static float GetAmplitudeEnd(Type type)
        {
            switch (type)
            {
                case Type.Weak:
                    return 0.1f;
                case Type.Medium:
                    return 0.3f;
                case Type.Strong:
                    return 0.5f;
                default:
                    return 0.3f;
            }
        }

        /// <summary>
        /// Velocity rises with strength: 84, 104 and 127.
        /// </summary>
        public static int GetVelocity(Type type)
        {
            switch (type)
            {
                case Type.Weak:
                    return 84;
                case Type.Medium:
                    return 104;
                case Type.Strong:
                    return 127;
                default:
                    return 104;
            }
        }

        public enum Type
        {
            Weak,
            Medium,
            Strong
        }
    }
}
