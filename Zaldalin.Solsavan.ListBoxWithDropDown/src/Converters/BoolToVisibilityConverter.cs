/*
 * Turns a bound value into Visibility: true gives Visible and false gives Collapsed, the parameter
 * "Inverse" swaps the two, and a null value or any other parameter gives Collapsed.
 */
namespace Zaldalin.Solsavan.ListBoxWithDropDown.Converters
{
    using System;
    using System.Windows;
    using System.Windows.Data;
    using System.Globalization;

    public class BoolToVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                // Strings such as "True" convert as well, read with the invariant culture.
                if (parameter == null)
                    return System.Convert.ToBoolean(value, CultureInfo.InvariantCulture) ? Visibility.Visible : Visibility.Collapsed;
                else if (parameter.ToString() == "Inverse")
                {
                    return System.Convert.ToBoolean(value, CultureInfo.InvariantCulture) ? Visibility.Collapsed : Visibility.Visible;
                }
            }            
            return Visibility.Collapsed;
        }

        /// <summary>
        /// One-way only: converting back always yields null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
