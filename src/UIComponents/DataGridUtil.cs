/*
 * Defines an attached string property registered as "Name" that any dependency object can carry,
 * read and written through the static GetName and SetName accessors, with an empty string as
 * default.
 */
using System.Windows;

namespace WiFiScanner.UIComponents
{
    public class DataGridUtil
    {
        public static string GetName(DependencyObject obj)
        {
            return (string)obj.GetValue(NameProperty);
        }
        public static void SetName(DependencyObject obj, string value)
        {
            obj.SetValue(NameProperty, value);
        }

        public static readonly DependencyProperty NameProperty =
            DependencyProperty.RegisterAttached("Name", typeof(string), typeof(DataGridUtil),
            new UIPropertyMetadata(""));

    }

}
