/*
 * Three WPF value converters that also act as markup extensions, so XAML can use them inline;
 * ProvideValue returns the instance itself. Each maps its input to one of two configurable
 * outputs: a boolean to a Visibility, or null versus non-null to a bool or to a Visibility.
 * ConvertBack in each returns true only when the incoming value equals the configured true output
 * or null output.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace MITEMEX.Windows.Data
{
    public class BoolToVisibilityConverter : System.Windows.Markup.MarkupExtension, IValueConverter
    {
        public BoolToVisibilityConverter()
        {
            TrueValue = Visibility.Visible;
            FalseValue = Visibility.Collapsed;
        }

        public Visibility TrueValue { get; set; }
        public Visibility FalseValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // System.Convert.ToBoolean turns null into false and parses strings such as "True"; a
            // value it cannot convert throws.
            return System.Convert.ToBoolean(value, LocalizationHelper.GetCurrentCulture()) ? this.TrueValue : this.FalseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only an exact match with TrueValue yields true, so with the defaults Hidden maps
            // back to false, the same as Collapsed.
            return TrueValue.Equals(value);
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }

    public class NullToBooleanConverter : System.Windows.Markup.MarkupExtension, IValueConverter
    {
        public NullToBooleanConverter()
        {
            NullValue = false;
            NotNullValue = true;
        }

        public bool NullValue { get; set; }
        public bool NotNullValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value == null ? this.NullValue : this.NotNullValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // With the defaults, a false value maps back to true and a true value maps back to
            // false.
            return NullValue.Equals(value);
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }

    public class NullVisibilityConverter : System.Windows.Markup.MarkupExtension, IValueConverter
    {
        public NullVisibilityConverter()
        {
            NullValue = Visibility.Collapsed;
            NotNullValue = Visibility.Visible;
        }

        public Visibility NullValue { get; set; }
        public Visibility NotNullValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value == null ? this.NullValue : this.NotNullValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return NullValue.Equals(value);
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
