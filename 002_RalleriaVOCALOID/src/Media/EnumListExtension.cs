/*
 * A XAML markup extension that returns every value of the enum type given to its constructor, for
 * use as a list source.
 */
using System;
using System.Windows.Markup;

namespace Ralleria.VOCALOID.Media
{
    public class EnumListExtension : MarkupExtension
    {
        readonly Type enumType;

        public EnumListExtension(Type type)
        {
            enumType = type;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (!enumType.IsEnum)
            {
                // A type that is not an enum gives null instead of throwing.
                return null;
            }

            return enumType.GetEnumValues();
        }
    }
}
