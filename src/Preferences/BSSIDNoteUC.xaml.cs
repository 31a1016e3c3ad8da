/*
 * BSSID Notes tab of the preferences: lists the notes saved for access points and deletes the
 * chosen one.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using log4net;
using WiFiScanner.Classes.Database.entity;

namespace WiFiScanner.Preferences
{
    /// <summary>
    /// Interaction logic for BSSIDNoteUC.xaml
    /// </summary>
    public partial class BSSIDNoteUC : UserControl
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(BSSIDNoteUC));

        /// <summary>
        /// Builds the tab; the list is filled each time the tab is shown.
        /// </summary>
        public BSSIDNoteUC()
        {
            InitializeComponent();
        }

        private void BSSIDNoteUC_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshList();
        }

        private void RefreshList()
        {
            try
            {
                BSSIDNotesList.ItemsSource = BSSIDNoteHelper.Instance.AllNotes();
            }
            catch (Exception ex)
            {
                logger.Error("Can't load the BSSID notes", ex);
            }
        }

        private void DeleteBSSIDNoteButton_Click(object sender, RoutedEventArgs e)
        {
            BSSIDNoteModel note = BSSIDNotesList.SelectedItem as BSSIDNoteModel;
            if (note == null)
            {
                return;
            }
            if (MessageBox.Show("Are you sure you want to delete the note of " + note.BSSID + "?", "Delete note", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
            {
                return;
            }
            try
            {
                BSSIDNoteHelper.Instance.Delete(note);
            }
            catch (Exception ex)
            {
                logger.Error("Can't delete the BSSID note", ex);
            }
            RefreshList();
        }
    }
}
