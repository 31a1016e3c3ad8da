/*
 * Whether a marker is still collecting, has data, or has none.
 */
namespace WiFiScanner
{
  public enum MarkerState
  {
   Collecting,
   HaveData, 
   NoData
  }
}
