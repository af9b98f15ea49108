using System;
using System.Globalization;
using Xamarin.Forms;

namespace TalviTix.Converters
{
    /// <summary>
    /// True when the value is the text of ConverterParameter, in any letter case.
    /// </summary>
    public class StringComparerConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Equals(value?.ToString(), parameter?.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
