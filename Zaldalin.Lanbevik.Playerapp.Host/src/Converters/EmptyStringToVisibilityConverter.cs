using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
namespace Zaldalin.Lanbevik.Playerapp.Host.Converters
{
    /// <summary>
    /// Convert string to visibility for textblock with empty(Or not) text
    /// </summary>
    public class EmptyStringToVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members
        // Without a parameter an empty string is collapsed; with "Inverse"
        // an empty string is visible.
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Null becomes an empty string, so null counts as empty. Other values are judged by
            // their invariant-culture text.
            var str =
                System.Convert.ToString(value,
                                        CultureInfo.InvariantCulture);
            if (parameter == null)
            {
                return string.IsNullOrEmpty(str)
                           ? Visibility.Collapsed
                           : Visibility.Visible;
            }
            // The parameter is matched case-sensitively, so "inverse" does not select this branch.
            if (parameter.ToString() == "Inverse")
            {
                return
                    string.IsNullOrEmpty(str)
                        ? Visibility.Visible
                        : Visibility.Collapsed;
            }
            return Visibility.Collapsed;
        }

        // Converting back is not supported, so just return null.
        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
