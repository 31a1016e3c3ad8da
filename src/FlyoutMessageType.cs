/*
 * Kinds of message the main window's flyout shows; MainWindowViewModel.ShowFlyout maps each to the
 * ErrorLevel that MainWindow.ToggleFlyout colours.
 */
namespace WiFiScanner
{
    /// <summary>
    /// Kind of a flyout message.
    /// </summary>
    public enum FlyoutMessageType
    {
        Error,
        Warning,
        Info,
        Success
    }
}
