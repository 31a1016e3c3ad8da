/*
 * Edits the note attached to one access point's BSSID. The constructor shows the BSSID and its
 * current note. Saving compares the edited text with the note on the passed WirelessAPInfo. On a
 * change it creates a note record or updates the existing one through the BSSIDNoteHelper
 * singleton. The new note is then written back onto that same WirelessAPInfo object, and the
 * window closes.
 */
using log4net;
using System;
using System.Windows;
using WiFiScanner.Classes.Database.entity;

namespace WiFiScanner.UIComponents
{
    /// <summary>
    /// Interaction logic for SaveBSSIDNoteWindow.xaml
    /// </summary>
    public partial class SaveBSSIDNoteWindow : MahApps.Metro.Controls.MetroWindow
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(SaveBSSIDNoteWindow));
        public WirelessAPInfo BSSIDToEdit { get; set; }
        public SaveBSSIDNoteWindow(WirelessAPInfo ap)
        {
            this.BSSIDToEdit = ap;
            InitializeComponent();
            this.BSSIDValueLabel.Content = ap.BSSID;
            this.BSSIDNoteValueLabel.Text = ap.BSSIDNote;
        }

        private void CancelNoteSaveButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void SaveNoteButton_Click(object sender, RoutedEventArgs e)
        {
            // A null or empty text box becomes "". Example: if BSSIDNote is null and the box is
            // empty, "".Equals(null) is false, so a record with an empty note is still saved.
            string oldNote = "";
            if (!string.IsNullOrEmpty(BSSIDNoteValueLabel.Text))
            {
                oldNote = BSSIDNoteValueLabel.Text;
            }
            // Unchanged text returns without closing the window.
            if (oldNote.Equals(BSSIDToEdit.BSSIDNote))
            {
                //Nothing to do notes are not changed.
                logger.Debug("Note is same as old so nothing to do...");
                return;
            }
            BSSIDNoteModel noteModel = BSSIDNoteHelper.Instance.GetNoteModel(BSSIDToEdit.BSSID);
            if (noteModel == null)
            {
                // A new record stores the BSSID upper-cased and is saved with true. The
                // existing-record branch below edits the note in place and saves with false.
                noteModel = new BSSIDNoteModel
                {
                    BSSID = BSSIDToEdit.BSSID.ToUpper(),
                    Note = BSSIDNoteValueLabel.Text
                };
                BSSIDNoteHelper.Instance.Save(noteModel, true);
            }
            else
            {
                noteModel.Note = BSSIDNoteValueLabel.Text;
                BSSIDNoteHelper.Instance.Save(noteModel, false);
            }
            //Also update in global model
            BSSIDToEdit.BSSIDNote = noteModel.Note;
            this.Close();
        }
    }
}
