// Stand-in for MahApps.Metro.Controls.DropDownButton (MahApps.Metro is not served here): a button
// showing Content that opens a drop-down list of its Items (template in Themes/Generic.xaml).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// Button that drops down its items; clicking an item closes the drop-down.
    /// </summary>
    public class DropDownButton : ItemsControl
    {
        /// <summary>Identifies the <see cref="Content"/> property.</summary>
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register(nameof(Content), typeof(object), typeof(DropDownButton));

        /// <summary>Identifies the <see cref="IsExpanded"/> property.</summary>
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register(nameof(IsExpanded), typeof(bool), typeof(DropDownButton),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        static DropDownButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DropDownButton), new FrameworkPropertyMetadata(typeof(DropDownButton)));
        }

        /// <summary>
        /// Closes the drop-down once an item has taken a click.
        /// </summary>
        public DropDownButton()
        {
            AddHandler(MenuItem.ClickEvent, new RoutedEventHandler((s, e) => IsExpanded = false), true);
            AddHandler(MouseUpEvent, new MouseButtonEventHandler(OnItemMouseUp), true);
        }

        /// <summary>
        /// What the button shows.
        /// </summary>
        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        /// <summary>
        /// Whether the drop-down list is open.
        /// </summary>
        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        private void OnItemMouseUp(object sender, MouseButtonEventArgs e)
        {
            // A plain item (not a menu item, which reports Click) closes the list on mouse up.
            DependencyObject source = e.OriginalSource as DependencyObject;
            for (DependencyObject d = source; d != null; d = LogicalTreeHelper.GetParent(d) ?? (d is Visual v ? VisualTreeHelper.GetParent(v) : null))
            {
                if (d is MenuItem || d is System.Windows.Controls.Primitives.ToggleButton)
                {
                    return;
                }
                if (ItemContainerGenerator.IndexFromContainer(d) >= 0 || Items.Contains(d))
                {
                    IsExpanded = false;
                    return;
                }
            }
        }
    }
}
