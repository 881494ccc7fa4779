/*
 * Static guard helpers that turn a failed type test into an exception carrying the caller's
 * message.
 */
using System;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// 便利な処理を実装したクラス
    /// </summary>
    public class Convenient
    {
        public static T CastWithNullCheck<T>(object obj, string msg)
            where T : class
        {
            // A null obj also gives null here, so null and wrong-typed input both throw
            // InvalidCastException.
            T cast = obj as T;
            if (cast == null)
            {
                throw new InvalidCastException(msg);
            }

            return cast;
        }

        public static void TypeCheck<T>(object obj, string msg)
        {
            if (!(obj is T))
            {
                throw new InvalidOperationException(msg);
            }
        }

        public static void EnumTypeCheck(Type type, string msg)
        {
            // A null type passes silently; only a non-null, non-enum type throws.
            if (type == null)
            {
                return;
            }
            if (!type.IsEnum)
            {
                throw new InvalidOperationException(msg);
            }
        }
    }
}
