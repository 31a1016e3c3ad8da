using System;
using System.Windows;
using System.Windows.Controls;
using log4net;

namespace WiFiScanner.SurveyTab.Windows
{
    /// <summary>
    /// Interaction logic for CalibrationUC.xaml
    /// </summary>
    public partial class CalibrationUC : UserControl
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(CalibrationUC));

        private int length;
        public CalibrationUC()
        {
            InitializeComponent();
        }
        public int MeasuredLength
        {
            get { return length; }
            set
            {
                length = value;
                MeasuredLengthLabel.Content = length + "px = ";
            }
        }

        public void SetupExistingMeasurement()
        //properly set up of existing calibration measurement and display in readonly label
        //to edit the existing calibration, be sure and calibrate again to overwrite existing calibration
        {                                                                     
            if (SurveyTabViewModel.Instance.Project != null && SurveyTabViewModel.Instance.Project.Calibration > 0) //if we already have a calibration, display it
            {
                ExistingCalibrationDetailsLabel.Content = "Existing calibration: " + SurveyTabViewModel.Instance.Project.Calibration + " pixels per feet.";  //show existing measurement
            }
            else
            {
                ExistingCalibrationDetailsLabel.Content = "Existing calibration: not set";
            }
            logger.Debug("my calibration is: " + ExistingCalibrationDetailsLabel.Content);

            // Clears the entry, so a new calibration needs a fresh length each time the panel is
            // set up.
            CalibrationTB.Text = "";
        }

        private void DoneButton_Click(object sender, RoutedEventArgs e)
        {
            // Clears any red error border left by the previous attempt.
            CalibrationTB.BorderBrush = System.Windows.Media.Brushes.Gray;

            double calibrationLength = 0;
            try //tests user input
            {
                calibrationLength = Convert.ToDouble(CalibrationTB.Text);
            }
            catch (Exception ex)
            {
                CalibrationTB.BorderBrush = System.Windows.Media.Brushes.Red;
                logger.Error(ex.Message);
                return;
            }

            // Rejects zero and negative entries so the division below can't give infinity or a
            // negative calibration.
            if (calibrationLength <= 0)
            {
                CalibrationTB.BorderBrush = System.Windows.Media.Brushes.Red;
                return;
            }

            // Index 1 is the "meters" item in the XAML, so the item order there must match this
            // check. Index 0 keeps the entry as feet.
            if (LengthTypeComboBox.SelectedIndex == 1) //convert from meters to feet for calibration
            {
                calibrationLength *= 3.281; //convert meters to feet
            }

            // Pixels per foot, since the entry was converted to feet above. Example: 500 px over
            // 20 ft gives 25; MeasuredLength is never checked here, so 0 px stores 0, which
            // SetupExistingMeasurement then shows as "not set".
            double pixelsPerFeet = MeasuredLength / calibrationLength;
            logger.Debug("Pixels per feet are: " + pixelsPerFeet + " for the length: " + MeasuredLength);
            // Stored rounded to two decimals, and this is the value the existing-calibration label
            // then shows.
            SurveyTabViewModel.Instance.Project.Calibration = Math.Round(pixelsPerFeet, 2);
            SurveyTabViewModel.Instance.Project.Update();

            //reset calibration tools and user input textbox
            SetupExistingMeasurement();

            MainWindowViewModel.Instance.ShowFlyout("Project calibration updated.", 2, 3);

        }
    }
}
