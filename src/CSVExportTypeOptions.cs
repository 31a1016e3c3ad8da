/*
 * Chooses which rows a CSV export covers: all, displayed or selected.
 */
namespace WiFiScanner
{
    public enum CSVExportTypeOptions
    {
        All,
        Displayed,
        Selected
    }
}
