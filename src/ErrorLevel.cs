/*
 * Message severity levels, with Error as zero, Info as two and Success as three.
 */
namespace WiFiScanner
{
  public enum ErrorLevel
  {
    Error,
    Warning,

    Info,

    Success
  }
}
