/*
 * Converts a numeric binding value into a width 15 units smaller than it.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace WiFiScanner.ScanTab.SpeedTestView
{
    public class SpeedTestGridWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var width = System.Convert.ToDouble(value) - 15;
            return width;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
