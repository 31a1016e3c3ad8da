/*
 * Active or passive survey; Active, not None, is the zero default.
 */
namespace WiFiScanner
{
    public enum SurveyType
    {
        Active,

        Passive,

        None

    }
}
