/*
 * Formats a count for display beside a tree item, e.g. 3 becomes "(3)", while null, zero or
 * negative values show an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;
namespace Zaldalin.Lanbevik.Playerapp.Host.Helpers
{
    public class TreeItemCountConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                // Convert.ToInt32 throws on non-numeric text or values outside int range.
                int itemCount = System.Convert.ToInt32(value, System.Globalization.CultureInfo.InvariantCulture);
                if (itemCount > 0)
                {
                    return string.Format(System.Globalization.CultureInfo.InvariantCulture, @"({0})", itemCount);
                }
                return string.Empty;
            }
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns the display text unchanged rather than parsing it back.
            return value;
        }

        #endregion
    }
}
