/*
 * Calibration marker built on MarkerBase; its Update and Delete overrides do nothing.
 */
using WiFiScanner.Classes.Database.entity.survey;
using static WiFiScanner.Classes.Database.entity.survey.MarkerBase;

namespace WiFiScanner.SurveyTab.Marker
{
    public class CalibrationMarker : MarkerBase
    {
        public CalibrationMarker() : base()
        {

        }

        public override void Update()
        {
           
        }

        public override void Delete()
        {
            
        }
    }
}
