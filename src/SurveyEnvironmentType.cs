/*
 * Survey environment kinds; ClosedEnvironment is the only one defined.
 */
namespace WiFiScanner
{
    public enum SurveyEnvironmentType
    {
        ClosedEnvironment
    }
}
