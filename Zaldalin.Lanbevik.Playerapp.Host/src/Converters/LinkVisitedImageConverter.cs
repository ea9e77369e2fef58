/*
 * Turns a bound image path into a BitmapImage, using it as a relative URI. When the value is null
 * or converts to an empty string, it falls back to a default icon packed in the host assembly. Any
 * non-null converter parameter, whatever its value, adds IgnoreImageCache so the image is reloaded
 * rather than served from the cache. ConvertBack returns null, so the conversion works one way
 * only.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Media.Imaging;

namespace Zaldalin.Lanbevik.Playerapp.Host.Converters
{
    public class LinkVisitedImageConverter : IValueConverter
    {
        #region Methods

        public object Convert(object value, Type targetType, object parameter,CultureInfo culture)
        {
            // System.Convert.ToString turns null into an empty string, so a null value takes the
            // fallback branch.
            if (!string.IsNullOrEmpty(System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)))
            {
                if (parameter != null)
                {
                    return new BitmapImage(new Uri(value.ToString(), UriKind.Relative))
                    {
                        CreateOptions = BitmapCreateOptions.IgnoreImageCache
                    };
                }
                else
                {
                    return new BitmapImage(new Uri(value.ToString(), UriKind.Relative));
                }
            }
            if (parameter != null)
            {
                return new BitmapImage(new Uri("/Zaldalin.Lanbevik.Playerapp.Host;component/Icons/RV_Default.png", UriKind.Relative))
                {
                    CreateOptions = BitmapCreateOptions.IgnoreImageCache
                };
            }
            return new BitmapImage(new Uri("/Zaldalin.Lanbevik.Playerapp.Host;component/Icons/RV_Default.png", UriKind.Relative));
        }

        public object ConvertBack(object value, Type targetType, object parameter,
        CultureInfo culture)
        {
            return null;
        }

        #endregion Methods
    }
}
