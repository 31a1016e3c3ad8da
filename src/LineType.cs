/*
 * Kinds of line in a survey: survey path, boundary or calibration.
 */
namespace WiFiScanner
{
  public enum LineType
  {
    WiFiSurveyLine,
    BoundaryLine,
    Calibration
  }
}
