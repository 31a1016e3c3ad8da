/*
 * Edit dialog for a Wi-Fi router marker. On load it copies the marker's fields into the text boxes
 * and, for a stored marker, shows its image. Save writes the boxes back into the same object,
 * while Cancel sets Marker to null, so the caller reads the outcome from Marker after the window
 * closes. Id -1 marks a new marker, which also gets its marker type and project id, with image
 * bytes read from the chosen path. For an existing marker the image file is read again only when
 * the path has changed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using WiFiScanner.Classes;
using WiFiScanner.Classes.Database.entity.survey;
using WiFiScanner.SurveyTab;

namespace WiFiScanner.SurveyTab.Marker
{
    /// <summary>
    /// Interaction logic for WiFiRouterMarkerWindow.xaml
    /// </summary>
    public partial class WiFiRouterMarkerWindow : MahApps.Metro.Controls.MetroWindow
    {
        public WifiMarkerModel Marker { get; set; }

        public BitmapImage currentWifiImage { get; set; }

        /// <summary>
        /// Image path as loaded. On save it is compared with the path box to decide whether to read
        /// the file again.
        /// </summary>
        public string currentMarkerImage; 

        public WiFiRouterMarkerWindow(WifiMarkerModel marker)
        {
            InitializeComponent();
           
            Marker = marker;
           
            Loaded += WiFiRouterMarkerWindow_Loaded;
        }

        private void WiFiRouterMarkerWindow_Loaded(object sender, RoutedEventArgs e)
        {
            WifiName.Text = Marker.Name;
            wifiSN.Text = Marker.Sn;
            wifiIP.Text = Marker.Ip;
            wifiBarCode.Text = Marker.Barcode;
            wifiFolorPlan.Text = Marker.Image;
            wifiNote.Text = Marker.Note;
            WifiMac.Text = Marker.Mac;

            currentMarkerImage = Marker.Image;
         
            // Only stored markers have image bytes to show. A new marker (Id -1) opens without a
            // picture.
            if (Marker.Id != -1)
            {
                currentWifiImage = byteArrayToImage(Marker.ImageByte);
                WifiImage.Source = currentWifiImage;

            }
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {

            if (Marker.Id == -1)
            {
                // A name is required. An empty box shows the warning and keeps the window open,
                // with nothing copied into Marker.
                if (WifiName.Text.Length == 0)
                {
                    WifiName.Focus();
                    this.NameWarning.Visibility = Visibility.Visible;
                    return;
                }

                this.NameWarning.Visibility = Visibility.Hidden;

                Marker.Name = WifiName.Text;
                Marker.Sn = wifiSN.Text;
                Marker.Ip = wifiIP.Text;
                Marker.Barcode = wifiBarCode.Text;
                Marker.Image = wifiFolorPlan.Text;
                Marker.Note = wifiNote.Text;
                Marker.Mac = WifiMac.Text;
                Marker.MarkerType = MarkerType.WiFi;
                Marker.ProjectID = SurveyTabViewModel.Instance.Project.Id;

                // An empty path leaves ImageByte as it was.
                if (!string.IsNullOrEmpty(wifiFolorPlan.Text))
                {
                    Marker.ImageByte = imgToByteArray(wifiFolorPlan.Text);
                }


            }
            else
            {

                if (WifiName.Text.Length == 0)
                {
                    this.NameWarning.Visibility = Visibility.Visible;
                    return;
                }

                this.NameWarning.Visibility = Visibility.Hidden;

                // If the path box is cleared, the old bytes are kept, because the empty check
                // below skips the read.
                if (!currentMarkerImage.Equals(wifiFolorPlan.Text))
                {
                    if (!string.IsNullOrEmpty(wifiFolorPlan.Text))
                    {
                        Marker.ImageByte = imgToByteArray(wifiFolorPlan.Text);
                    }
                }

                Marker.Name = WifiName.Text;
                Marker.Sn = wifiSN.Text;
                Marker.Ip = wifiIP.Text;
                Marker.Barcode = wifiBarCode.Text;
                Marker.Image = wifiFolorPlan.Text;
                Marker.Note = wifiNote.Text;
                Marker.Mac = WifiMac.Text;
            }

            this.Close();
        }

        private void Floor_Plan_Click(object sender, RoutedEventArgs e)
        {
            // If the picker returns nothing, the current path stays and its image is previewed
            // again.
            string filepath = WFSUtils.GetFloorImageFilePath();
            if (!string.IsNullOrEmpty(filepath))
            {
                wifiFolorPlan.Text = filepath;
            }

            if (!string.IsNullOrEmpty(wifiFolorPlan.Text))
            {
                var floorImage = imgToByteArray(wifiFolorPlan.Text);

                currentWifiImage = byteArrayToImage(floorImage);
                WifiImage.Source = currentWifiImage;

            }



        }

        private void Cancle_Click(object sender, RoutedEventArgs e)
        {
            // Null tells whoever reads Marker after Close that the edit was cancelled.
            Marker = null;
            Close();

        }

        private void wifiFolorPlan_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Reads the whole file into memory. File.ReadAllBytes throws if the path does not exist.
        /// </summary>
        public byte[] imgToByteArray(string ImageText)
        {

            byte[] image = System.IO.File.ReadAllBytes(ImageText);
            return image;
        }

        /// <summary>
        /// Null bytes give a null image. Otherwise the bytes are decoded through a MemoryStream set
        /// as the bitmap's StreamSource.
        /// </summary>
        public BitmapImage byteArrayToImage(byte[] imageBytes)
        {
            if (imageBytes == null)
            {
                return null;
            }

            System.IO.Stream stream = new System.IO.MemoryStream(imageBytes);
            BitmapImage result = new BitmapImage();
            result.BeginInit();
            result.StreamSource = stream;
            result.EndInit();
            return result;
        }
    }
}
