// Stand-in for MahApps.Metro.Controls.MetroWindow (MahApps.Metro is not served here): a plain
// Window whose template (Themes/Generic.xaml) shows the title, the right-hand window commands
// above the content and the flyouts over it.
using System.Windows;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// Window with a command area at the top right and a layer of flyouts over its content.
    /// </summary>
    public class MetroWindow : Window
    {
        /// <summary>Identifies the <see cref="RightWindowCommands"/> property.</summary>
        public static readonly DependencyProperty RightWindowCommandsProperty =
            DependencyProperty.Register(nameof(RightWindowCommands), typeof(WindowCommands), typeof(MetroWindow));

        /// <summary>Identifies the <see cref="Flyouts"/> property.</summary>
        public static readonly DependencyProperty FlyoutsProperty =
            DependencyProperty.Register(nameof(Flyouts), typeof(FlyoutsControl), typeof(MetroWindow));

        static MetroWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MetroWindow), new FrameworkPropertyMetadata(typeof(MetroWindow)));
        }

        /// <summary>
        /// Commands shown at the right of the title bar.
        /// </summary>
        public WindowCommands RightWindowCommands
        {
            get { return (WindowCommands)GetValue(RightWindowCommandsProperty); }
            set { SetValue(RightWindowCommandsProperty, value); }
        }

        /// <summary>
        /// Flyouts laid over the window content.
        /// </summary>
        public FlyoutsControl Flyouts
        {
            get { return (FlyoutsControl)GetValue(FlyoutsProperty); }
            set { SetValue(FlyoutsProperty, value); }
        }
    }
}
