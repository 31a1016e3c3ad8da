/*
 * Empty view model deriving from ViewModelBase, with only a parameterless constructor and no
 * state.
 */
using WiFiScanner.Classes;
using WiFiScanner.Classes.Base;
using WiFiScanner.Classes.Database;
using WiFiScanner.Classes.SSH;
using WiFiScanner.Classes.Utils;

namespace WiFiScanner.Preferences
{
    public class SpeedTestPerfsViewModel : ViewModelBase
    {
        public SpeedTestPerfsViewModel()
        {
        }
    }
}
