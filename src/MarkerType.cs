/*
 * Kinds of survey marker: Wi-Fi, line points, speed test and calibration.
 */
namespace WiFiScanner
{
  public enum MarkerType
  {
    WiFi,
    WiFiLinePoint,
    BoundaryLinePoint,
    SpeedTest,
    Calibration
  }
}
