/*
 * Converts the application's culture enum to its localized display name and back again, as a WPF
 * binding converter. Convert gives an empty string for null, non-enum or unmatched input.
 * ConvertBack falls back to Japanese for any input that equals neither resource string.
 */
using System;
using System.Windows.Data;
using Ralleria.VOCALOID.Properties;

namespace Ralleria.VOCALOID;

/// <summary>
/// Converter: カルチャーの列挙型→文字列.
/// </summary>
public class CultureKindEnumToStringConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        var retvalue = string.Empty;

        try
        {
            // The nullable cast yields null for any value that is not a CultureKindEnum, so no
            // case matches and the empty string is returned.
            switch (value as App.CultureKindEnum?)
            {
                case App.CultureKindEnum.Japanese:
                    retvalue = Resources.PreferencesDlg_Advanced_CultureKind_Japanese;
                    break;
                case App.CultureKindEnum.USEnglish:
                    retvalue = Resources.PreferencesDlg_Advanced_CultureKind_USEnglish;
                    break;
            }
        }
        catch (InvalidCastException)
        {
        }

        return retvalue;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        var retvalue = App.CultureKindEnum.Japanese;

        try
        {
            // Each comparison uses the resource strings for the current UI culture, so only text
            // produced by Convert under that same culture maps back.
            switch (value as string)
            {
                case string str when str == Resources.PreferencesDlg_Advanced_CultureKind_Japanese:
                    retvalue = App.CultureKindEnum.Japanese;
                    break;
                case string str when str == Resources.PreferencesDlg_Advanced_CultureKind_USEnglish:
                    retvalue = App.CultureKindEnum.USEnglish;
                    break;
            }
        }
        catch (InvalidCastException)
        {
        }

        return retvalue;
    }
}
