// Stand-in for MahApps.Metro.Controls.WindowCommands (MahApps.Metro is not served here): the
// items shown in a row in the window's title bar.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// Horizontal row of controls placed in a <see cref="MetroWindow"/> title bar.
    /// </summary>
    public class WindowCommands : ItemsControl
    {
        static WindowCommands()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WindowCommands), new FrameworkPropertyMetadata(typeof(WindowCommands)));
        }
    }
}
