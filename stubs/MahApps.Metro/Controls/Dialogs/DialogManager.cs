// Stand-in for MahApps.Metro.Controls.Dialogs.DialogManager (MahApps.Metro is not served here):
// shows a small modal WPF window with the message (and a text box for input) and returns what the
// user chose.
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MahApps.Metro.Controls.Dialogs
{
    /// <summary>
    /// Modal message and input dialogs over a <see cref="MetroWindow"/>.
    /// </summary>
    public static class DialogManager
    {
        /// <summary>
        /// Shows a modal message box owned by <paramref name="window"/> and returns the button chosen.
        /// </summary>
        public static MessageDialogResult ShowModalMessageExternal(MetroWindow window, string title, string message,
            MessageDialogStyle style = MessageDialogStyle.Affirmative, MetroDialogSettings settings = null)
        {
            string unused;
            return Show(window, title, message, style, settings ?? new MetroDialogSettings(), false, out unused);
        }

        /// <summary>
        /// Asks the user for a line of text; gives null when the user cancels.
        /// </summary>
        public static Task<string> ShowInputAsync(MetroWindow window, string title, string message, MetroDialogSettings settings = null)
        {
            string input;
            // Unlike MahApps, whose ShowInputAsync shows the dialog inside the window and finishes
            // its task when the user closes it, this stub blocks on a modal ShowDialog. It then
            // returns a task that has already completed.
            MessageDialogResult result = Show(window, title, message, MessageDialogStyle.AffirmativeAndNegative,
                settings ?? new MetroDialogSettings(), true, out input);
            return Task.FromResult(result == MessageDialogResult.Affirmative ? input : null);
        }

        private static MessageDialogResult Show(MetroWindow owner, string title, string message, MessageDialogStyle style,
            MetroDialogSettings settings, bool withInput, out string input)
        {
            Dispatcher dispatcher = owner?.Dispatcher ?? Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                string text = null;
                MessageDialogResult r = dispatcher.Invoke(() => Show(owner, title, message, style, settings, withInput, out text));
                input = text;
                return r;
            }

            MessageDialogResult result = MessageDialogResult.Canceled;
            Window dialog = new Window
            {
                Title = title,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                MinWidth = 320,
                MaxWidth = 640,
                WindowStartupLocation = owner != null && owner.IsLoaded ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen
            };
            if (owner != null && owner.IsLoaded)
            {
                dialog.Owner = owner;
            }

            StackPanel panel = new StackPanel { Margin = new Thickness(16) };
            panel.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 12) });
            TextBox inputBox = new TextBox { Margin = new Thickness(0, 0, 0, 12) };
            if (withInput)
            {
                panel.Children.Add(inputBox);
            }

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            // Only the button texts from the settings are used. ColorScheme is ignored here,
            // whereas MahApps applies it to the dialog's colours.
            Button affirmative = new Button { Content = settings.AffirmativeButtonText, IsDefault = true, MinWidth = 80, Margin = new Thickness(4, 0, 0, 0) };
            affirmative.Click += (s, e) => { result = MessageDialogResult.Affirmative; dialog.Close(); };
            buttons.Children.Add(affirmative);
            if (style == MessageDialogStyle.AffirmativeAndNegative)
            {
                Button negative = new Button { Content = settings.NegativeButtonText, IsCancel = true, MinWidth = 80, Margin = new Thickness(4, 0, 0, 0) };
                negative.Click += (s, e) => { result = MessageDialogResult.Negative; dialog.Close(); };
                buttons.Children.Add(negative);
            }
            panel.Children.Add(buttons);
            dialog.Content = panel;
            dialog.Loaded += (s, e) => (withInput ? (UIElement)inputBox : affirmative).Focus();

            dialog.ShowDialog();
            input = inputBox.Text;
            return result;
        }
    }
}
