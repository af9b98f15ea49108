/*
 * Only a bool true picks the FrameStepsBackgroundColor resource; null and any other value give
 * Transparent. That resource must exist in the application's resources and be a Color, or the
 * lookup or the cast throws. The conversion works one way only.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TalviTix.Converters
{
    /// <summary>
    /// A selected item gets the grey background, any other none.
    /// </summary>
    public class BoolToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool selected && selected ? (Color)Application.Current.Resources["FrameStepsBackgroundColor"] : Color.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
