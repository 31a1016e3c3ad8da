/*
 * Current survey project mode; None is zero and so the default value.
 */
namespace WiFiScanner
{
    public enum SurveyProjectMode
    {
        None,
        WiFiSurvey,
        Boundary,
        WiFiMarker,
        SpeedTest,
        Calibration,
        DeleteMarkers,
        HeatMap
    }
}
