/*
 * Comparison choices: equal, greater than, less than, or contains.
 */
namespace WiFiScanner
{
  public enum Operators
  {
    Equal,

    GreaterThen,

    LessThen,

    Contains
  }
}
