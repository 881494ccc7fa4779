using System;
using System.Reflection;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// 列挙子に付けた属性 (表示名、短縮名、分子、分母) を読み出す拡張メソッドと、その属性です。
    /// </summary>
    public static class EnumExtension
    {
        /// <summary>列挙子の表示名</summary>
        [AttributeUsage(AttributeTargets.Field)]
        public sealed class ItemNameAttribute : Attribute
        {
            public ItemNameAttribute(string name) => Name = name;

            public string Name { get; }
        }

        /// <summary>列挙子の短縮名</summary>
        [AttributeUsage(AttributeTargets.Field)]
        public sealed class ItemShortNameAttribute : Attribute
        {
            public ItemShortNameAttribute(string name) => Name = name;

            public string Name { get; }
        }

        /// <summary>列挙子が表す分数の分子</summary>
        [AttributeUsage(AttributeTargets.Field)]
        public sealed class NumerAttribute : Attribute
        {
            public NumerAttribute(double value) => Value = value;

            public double Value { get; }
        }

        /// <summary>列挙子が表す分数の分母</summary>
        [AttributeUsage(AttributeTargets.Field)]
        public sealed class DenomAttribute : Attribute
        {
            public DenomAttribute(double value) => Value = value;

            public double Value { get; }
        }

        /// <summary>
        /// 列挙子の表示名を得ます。ItemName 属性の無い列挙子はその名前を返します。
        /// </summary>
        public static string GetItemName(this Enum value)
            => GetAttribute<ItemNameAttribute>(value)?.Name ?? value.ToString();

        /// <summary>
        /// 列挙子の分母を得ます。Denom 属性の無い列挙子は 1 (整数) として扱います。
        /// </summary>
        public static double GetDenom(this Enum value)
            => GetAttribute<DenomAttribute>(value)?.Value ?? 1.0;

        /// <summary>
        /// Looks up the field named by ToString(). When no single named field matches, such as a
        /// bare number or "A, B", GetField returns null and so does this.
        /// </summary>
        private static T GetAttribute<T>(Enum value) where T : Attribute
            => value.GetType().GetField(value.ToString())?.GetCustomAttribute<T>();
    }
}
