using System;
using System.ComponentModel;
using System.Globalization;

namespace Melrilix.ComponentModel
{
  /// <summary>
  /// Converts text written on one line, as in a XAML attribute, to a string whose "\n" escapes
  /// are line breaks.
  /// </summary>
  public class StringEndLineConverter : TypeConverter
  {
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
      return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
    }

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
      var text = value as string;
      return text != null ? text.Replace("\\n", "\n") : base.ConvertFrom(context, culture, value);
    }
  }
}
