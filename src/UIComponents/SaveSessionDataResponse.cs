/*
 * Answers to the save-session prompt: save, don't save, or cancel.
 */
namespace WiFiScanner.UIComponents
{
    public enum SaveSessionDataResponse
    {
        SaveSessionData,
        DontSaveSessionData,
        Cancel
    };
}
