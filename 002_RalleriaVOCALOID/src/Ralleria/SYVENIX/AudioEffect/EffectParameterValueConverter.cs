/*
 * Converts between a normalized parameter value and the text in an effect slider's box, for one
 * parameter index of one EffectBase. That EffectBase does the formatting and parsing. Convert
 * appends the parameter label; ConvertBack parses the text, falls back to 0 and clamps the result.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Ralleria.VOCALOID.AudioEffect;

namespace Ralleria.SYVENIX.AudioEffect
{
  [ValueConversion( typeof( double ), typeof( string ) )]
  public class EffectParameterValueConverter : IValueConverter
  {
    private readonly EffectBase effectUI = null;
    /// <summary>
    /// While true, Convert returns an empty string and ConvertBack returns null.
    /// </summary>
    public bool StopConvert { get; set; }
    private readonly int index = int.MinValue;

    public EffectParameterValueConverter( EffectBase effectUI, int index )
    {
      if ( effectUI == null )
        throw new ArgumentNullException( "effectUI", "引数がnull" );
      this.effectUI = effectUI;
      this.index = index;
    }

    public Object Convert( Object value,
                           Type targetType, Object parameter,
                           CultureInfo culture )
    {
      if ( this.StopConvert )
        return string.Empty;

      // value has to be a boxed double; the cast throws for any other type.
      float normalized = (float)(double)value;
      return this.effectUI.StringValueFrom( normalized, index ) + this.effectUI.GetParameterLabel( index );
    }

    public Object ConvertBack( Object value,
                               Type targetType, Object parameter,
                               CultureInfo culture )
    {
      if ( this.StopConvert )
        return null;

      string text = (string)value;

      // Blank text and text that FloatValueFrom cannot parse both give 0.
      if ( string.IsNullOrWhiteSpace( text ) )
        return 0.0f;

      float? normalized = this.effectUI.FloatValueFrom( text, index );
      if ( normalized.HasValue == false )
        return 0.0f;

      // Clamped to 0..1, so 1.3 becomes 1 and -0.2 becomes 0. The result is returned as a boxed
      // float.
      float ret = Math.Max( 0.0f, Math.Min( 1.0f, normalized.Value ) );
      return ret;
    }
  }
}
