/*
 * Binding converter for album images: a null value becomes the path of a grey default thumbnail
 * packaged with this control assembly, and any other value passes through unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Zaldalin.Solsavan.HorizontalListBoxControl.Converters
{
    public class AlbumImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return "/Zaldalin.Solsavan.HorizontalListBoxControl;component/Images/default_album_thumbnail_grey.png";
            }
            else
            {
                return value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back is not supported, so a two-way binding that writes through this
            // converter throws.
            throw new NotSupportedException();
        }
    }
}
