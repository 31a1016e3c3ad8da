// Stand-in for MahApps.Metro.Controls.ProgressRing (MahApps.Metro is not served here): a busy
// indicator shown while IsActive (template in Themes/Generic.xaml).
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// Busy indicator, visible only while <see cref="IsActive"/>.
    /// </summary>
    public class ProgressRing : Control
    {
        /// <summary>Identifies the <see cref="IsActive"/> property.</summary>
        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register(nameof(IsActive), typeof(bool), typeof(ProgressRing), new PropertyMetadata(true));

        static ProgressRing()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ProgressRing), new FrameworkPropertyMetadata(typeof(ProgressRing)));
        }

        /// <summary>
        /// Whether the indicator runs and shows.
        /// </summary>
        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }
    }
}
