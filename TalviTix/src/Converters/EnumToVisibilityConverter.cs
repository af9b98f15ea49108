/*
 * Compares the enum value's name with the parameter's text, ignoring case, and returns that bool;
 * null gives false. Example: TicketStatus.Ready with parameter ready gives true. The conversion
 * works one way only.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TalviTix.Converters
{
    /// <summary>
    /// Visible when the enum value is the one ConverterParameter names.
    /// </summary>
    public class EnumToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && string.Equals(value.ToString(), parameter?.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
