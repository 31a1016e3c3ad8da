/*
 * Window that shows one LinePointsModel: it binds the model as DataContext and, after SetData,
 * fills the grid with the model's ScanData. The constructor only sets the DataContext, so grid
 * rows appear only after SetData is called.
 */
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using WiFiScanner.Classes.Database.entity.survey;

namespace WiFiScanner.SurveyTab.windows
{
    /// <summary>
    /// Interaction logic for WiFiSurveyMarkerDataWindow.xaml
    /// </summary>
    public partial class WiFiSurveyMarkerDataWindow : MetroWindow
    {

        private LinePointsModel LPM { get; set; } 
        
        public WiFiSurveyMarkerDataWindow(LinePointsModel lpm)
        {
            LPM = lpm;
            InitializeComponent();
            this.DataContext = LPM;

        }

        public void SetData(LinePointsModel lpm)
        {

            LPM = lpm;
            this.DataContext = LPM;
            WiFiMarkerScanDataGrid.ItemsSource = LPM.ScanData;

        }



    }
}
