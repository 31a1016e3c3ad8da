// Stand-in for MahApps.Metro.Controls.MetroTabControl, MetroAnimatedTabControl and MetroTabItem
// (MahApps.Metro is not served here): plain WPF tab controls.
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// Tab control of the main window.
    /// </summary>
    public class MetroTabControl : TabControl
    {
    }

    /// <summary>
    /// Tab control that in the original switches pages with an animation; here a plain tab control.
    /// </summary>
    public class MetroAnimatedTabControl : TabControl
    {
    }

    /// <summary>
    /// Tab page of a <see cref="MetroTabControl"/>.
    /// </summary>
    public class MetroTabItem : TabItem
    {
    }
}
