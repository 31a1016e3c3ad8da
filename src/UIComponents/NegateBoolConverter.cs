using System;
using System.Windows.Data;

namespace WiFiScanner.UIComponents
{
    public class NegateBoolConverter : IValueConverter
    {
        /// <summary>
        /// A null value returns true, so an unset source is treated as false. Any non-bool value
        /// throws InvalidCastException.
        /// </summary>
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // Set your default return value to false or true if you prefer in case of a null value
            if (value == null) return true;
            var booleanValue = (bool)value;
            return !booleanValue;
        }
        public object ConvertBack(object value, Type targetType,
              object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings can use this converter.
            throw new NotSupportedException();
        }
    }
}
