// Stand-in for FFImageLoading.Svg.Forms: an SVG image is a plain image, and the converter turns a
// URL or file name into an image source.
using System;
using System.Globalization;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : CachedImage
    {
    }

    public class SvgImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string;
            if (string.IsNullOrEmpty(text))
                return null;
            return Uri.TryCreate(text, UriKind.Absolute, out var uri) && !uri.IsFile ? ImageSource.FromUri(uri) : ImageSource.FromFile(text);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
