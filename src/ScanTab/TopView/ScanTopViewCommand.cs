/*
 * Commands the scan tab's top view sends to start, stop, pause and resume scanning and to toggle
 * filtering.
 */
namespace WiFiScanner.ScanTab.TopView
{
    public enum ScanTopViewCommand
    {
        StartScan_Command,

        StopScan_Command,

        PauseScan_Command,

        ResumeScan_Command,

        ApplyFilter_Command,

        DisableFilter_Command,

        ShowTree_Filter,

        HideTree_Filter
    };

}
