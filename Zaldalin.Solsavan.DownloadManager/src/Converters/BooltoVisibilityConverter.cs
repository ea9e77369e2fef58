/*
 * Value converter that turns a bool-like binding value into Visibility: true gives Visible and
 * false gives Collapsed, and the parameter "Inverse" swaps the two. A null value, or any other
 * non-null parameter, gives Collapsed.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Zaldalin.Solsavan.DownloadManager.Converters
{
    public class BooltoVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                if (parameter == null)
                {
                    // Convert.ToBoolean accepts bools, numbers (non-zero is true) and the strings
                    // "True"/"False"; other strings such as "yes" throw FormatException.
                    return System.Convert.ToBoolean(value, CultureInfo.InvariantCulture) == true ? Visibility.Visible : Visibility.Collapsed;
                }
                else if (parameter.ToString() == "Inverse")
                {
                    return System.Convert.ToBoolean(value, CultureInfo.InvariantCulture) == true ? Visibility.Collapsed : Visibility.Visible;
                }
            }
            return Visibility.Collapsed;
        }

        /// <summary>
        /// Hands the target value back unchanged, with no conversion from Visibility back to bool.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
