// Stand-in for the settings and result types of MahApps.Metro.Controls.Dialogs (MahApps.Metro is
// not served here).
namespace MahApps.Metro.Controls.Dialogs
{
    /// <summary>
    /// Buttons a message dialog offers.
    /// </summary>
    public enum MessageDialogStyle
    {
        Affirmative,
        AffirmativeAndNegative
    }

    /// <summary>
    /// Button the user chose; Canceled when the dialog was closed without a choice.
    /// </summary>
    public enum MessageDialogResult
    {
        Canceled,
        Negative,
        Affirmative
    }

    /// <summary>
    /// Colours of a dialog.
    /// </summary>
    public enum MetroDialogColorScheme
    {
        Theme,
        Accented,
        Inverted
    }

    /// <summary>
    /// Button texts and colours of a dialog.
    /// </summary>
    public class MetroDialogSettings
    {
        /// <summary>Text of the affirmative button.</summary>
        public string AffirmativeButtonText { get; set; } = "OK";

        /// <summary>Text of the negative button.</summary>
        public string NegativeButtonText { get; set; } = "Cancel";

        /// <summary>Colour scheme of the dialog.</summary>
        public MetroDialogColorScheme ColorScheme { get; set; } = MetroDialogColorScheme.Theme;
    }
}
