using System;
using System.Globalization;
using Xamarin.Forms;

namespace TalviTix.Converters
{
    /// <summary>
    /// Visible when the value is there (not null, not an empty string); ConverterParameter=True
    /// inverts it.
    /// </summary>
    public class VoidToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var hasValue = value != null && !(value is string text && text.Length == 0);
            var invert = string.Equals(parameter?.ToString(), "True", StringComparison.OrdinalIgnoreCase);
            return hasValue != invert;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
