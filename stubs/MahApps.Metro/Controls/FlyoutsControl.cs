// Stand-in for MahApps.Metro.Controls.FlyoutsControl (MahApps.Metro is not served here): holds
// the window's flyouts, stacked over each other.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// Container of <see cref="Flyout"/> items, laid over the window content.
    /// </summary>
    public class FlyoutsControl : ItemsControl
    {
        static FlyoutsControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FlyoutsControl), new FrameworkPropertyMetadata(typeof(FlyoutsControl)));
        }

        /// <summary>
        /// A flyout is its own container.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is Flyout;
        }

        /// <summary>
        /// Wraps other items in a flyout.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new Flyout();
        }
    }
}
