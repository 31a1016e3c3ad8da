/*
 * Message severity levels, with Error as zero and Info as two.
 */
namespace WiFiScanner
{
  public enum ErrorLevel
  {
    Error,
    Warning,

    Info
  }
}
