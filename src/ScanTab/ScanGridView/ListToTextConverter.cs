/*
 * Shows a list (e.g. a network's amendments) in a grid cell as "a, b, c".
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace WiFiScanner.ScanTab.ScanGridView
{
    /// <summary>
    /// Joins a list's items with ", " for display.
    /// </summary>
    public class ListToTextConverter : IValueConverter
    {
        /// <summary>
        /// The items joined by ", "; a non-list value as its text.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string || !(value is IEnumerable))
            {
                return value?.ToString() ?? "";
            }
            return string.Join(", ", ((IEnumerable)value).Cast<object>());
        }

        /// <summary>
        /// Not used: the column is read-only.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
