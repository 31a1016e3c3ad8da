/*
 * Polls the signal of the connected Wi-Fi network, publishes it as dBm, beeps while it is under a
 * threshold, and reports connection changes after a delay. The constructor subscribes to
 * connection notifications from the first interface that is not NotReady. StartTracking creates a
 * 400 ms timer. Each FetchRSSI tick runs netsh through getConnectedNetworkSignal, converts the
 * percentage, raises ReceivedNewRSSIOfConnectedNetworkEvent and stores lastRSSIValue for the
 * background PlayBeep thread. The timer thread and the beep thread share isStopping and
 * lastRSSIValue. performCleanup sets isStopping, stops the timer and aborts the beep thread, after
 * which StartTracking can begin again.
 */
using log4net;
using System;
using System.Timers;
using System.Threading;
using System.Windows.Threading;
using System.Threading.Tasks;


namespace WiFiScanner.Classes.wlan
{
    class ConnectedWiFiNetworkTracker
    {

        private static readonly ILog logger = LogManager.GetLogger(typeof(ConnectedWiFiNetworkTracker));

        /// <summary>
        /// Lazily created instance returned by Instance; the public constructor can still create
        /// separate instances.
        /// </summary>
        private static ConnectedWiFiNetworkTracker shared = null;
        private System.Timers.Timer timer = null;
        /// <summary>
        /// Cleared by StartTracking and set by performCleanup; both the timer tick and the beep
        /// loop read it to know when to quit.
        /// </summary>
        private bool isStopping = false;
        /// <summary>
        /// Created on the first tick after tracking starts and reset to null by performCleanup, so
        /// the next session starts a fresh thread.
        /// </summary>
        private Thread beepThread = null;
        /// <summary>
        /// First interface that accepted the notification subscription; it stays null if every
        /// interface is NotReady or every subscription throws.
        /// </summary>
        private WlanClient.WlanInterface interfaceInUse;
        /// <summary>
        /// Non-null while a delayed change event is pending; further notifications are dropped
        /// until the continuation clears it.
        /// </summary>
        private Task networkChangedAlertTask = null;

        public delegate void ReceivedNewRSSIOfConnectedNetwork(int rssi);
        /// <summary>
        /// Initialized with an empty handler so Invoke works when nobody has subscribed.
        /// </summary>
        public event ReceivedNewRSSIOfConnectedNetwork ReceivedNewRSSIOfConnectedNetworkEvent = (a) => { };

        public delegate void ConnectedNetworkChanged();
        public event ConnectedNetworkChanged ConnectedNetworkChangedEvent = () => { };

        /// <summary>
        /// dBm value from the latest tick, read by PlayBeep on another thread; it stays -1 until
        /// the first tick stores a value.
        /// </summary>
        private int lastRSSIValue = -1;
        /// <summary>
        /// Milliseconds slept between checks while TrackBSSID is on; with the 125 ms beep, one
        /// cycle takes about 350 ms.
        /// </summary>
        private int BeepInterval = 225;

        /// <summary>
        /// Created during field initialization, before the constructor body enumerates its
        /// interfaces.
        /// </summary>
        WlanClient WirelessClients = new WlanClient();

        public static ConnectedWiFiNetworkTracker Instance
        {
            get
            {
                if (shared == null)
                {
                    shared = new ConnectedWiFiNetworkTracker();
                }
                return shared;
            }
        }

        /// <summary>
        /// Subscribes to the first usable interface and then breaks; if subscribing throws, the
        /// error is logged and the loop tries the next interface.
        /// </summary>
        public ConnectedWiFiNetworkTracker()
        {
            foreach (WlanClient.WlanInterface aInterface in WirelessClients.Interfaces)
            {
                if (aInterface.InterfaceState != Wlan.WlanInterfaceState.NotReady)
                {
                    try
                    {
                        logger.Debug("Name of interface is: " + aInterface.InterfaceName);
                        aInterface.WlanConnectionNotification += new WlanClient.WlanInterface.WlanConnectionNotificationEventHandler(WlanIface_WlanConnectionNotification);
                        interfaceInUse = aInterface;
                        break;
                    }
                    catch (Exception e)
                    {
                        logger.Error(e + "");
                    }
                }
            }
        }

        /// <summary>
        /// Each call replaces the timer field without stopping an earlier timer, but an earlier
        /// timer ends after its next tick because FetchRSSI restarts only the timer held in the
        /// field.
        /// </summary>
        public void StartTracking()
        {
            isStopping = false;

            timer = new System.Timers.Timer(400);
            timer.Elapsed += FetchRSSI;
            // FetchRSSI stops the timer on every tick and restarts it after its work, so ticks
            // never overlap and the 400 ms counts from the end of the previous tick.
            timer.AutoReset = true;
            timer.Enabled = true;
        }

        /// <summary>
        /// isStopping is set first so an in-flight tick and the beep loop exit; nulling the timer
        /// also keeps an in-flight tick from restarting it.
        /// </summary>
        public void performCleanup()
        {
            isStopping = true;

            try
            {
                if (timer != null)
                {
                    timer.Stop();
                }
            }
            catch (Exception e) { logger.Error("Can't stop scan timer - " + e); }
            timer = null;

            try
            {
                if (beepThread != null)
                {
                    beepThread.Abort();
                }
            } catch (Exception e) { logger.Error("Can't abort beep thread - " + e); }
            beepThread = null;
        }

        private void FetchRSSI(object sender, ElapsedEventArgs e)
        {
            System.Timers.Timer tickTimer = (System.Timers.Timer)sender;
            // Stops the timer before the slow netsh call so another Elapsed cannot start while
            // this one is running.
            tickTimer.Stop();

            DateTime startTime = DateTime.Now;

            int signalQuality = getConnectedNetworkSignal();
            // The -100 returned when netsh prints nothing goes through the same conversion as a
            // real percentage.
            int dBmValue = WFSUtils.SignalTypeQualityTodBm(signalQuality);

            // Raised on the timer's worker thread and before the isStopping check, so a subscriber
            // may get one more value after cleanup has begun.
            ReceivedNewRSSIOfConnectedNetworkEvent.Invoke(dBmValue);

            if (isStopping)
            {
                // Returning here skips the restart at the end, which ends polling.
                return;
            }

            // Published for PlayBeep, which compares it against the survey view model's minimum.
            lastRSSIValue = dBmValue;

            if (isStopping)
            {
                return;
            }

            // Check if execution thread is started
            if (beepThread == null)
            {
                // Start the thread to play the beeps in the background.
                beepThread = new Thread(new ThreadStart(PlayBeep));
                beepThread.IsBackground = true; // Setting background true kills the thread once the main application is killed.
                beepThread.Start();
            }

            // Restarts the timer that raised this tick only while it is still the tracker's timer:
            // performCleanup nulls the field and StartTracking replaces it.
            if (tickTimer == timer)
            {
                tickTimer.Start();
            }
        }

        /// <summary>
        /// Loops until isStopping is set. Each pass beeps at 800 Hz for 125 ms when the last value
        /// is below MinimumRSSIForTracking and TrackBSSID is on. It then sleeps 225 ms when
        /// tracking or 1000 ms when not. If an exception ends the loop, beepThread stays non-null,
        /// so no new thread starts until performCleanup resets it.
        /// </summary>
        private void PlayBeep()
        {
            try
            {
                while (!isStopping)
                {
                    // Check if the connected signal is less than minimum and the checkbox for BSSID is enabled, then play the beep.
                    if (lastRSSIValue < WiFiScanner.SurveyTab.SurveyTabViewModel.Instance.MinimumRSSIForTracking 
                        && WiFiScanner.SurveyTab.SurveyTabViewModel.Instance.TrackBSSID)
                    {
                        // Play the beep
                        Console.Beep(800, 125);
                    }

                    // Check if Track target BSSID is checked and do a wait for specified interval.
                    if (!WiFiScanner.SurveyTab.SurveyTabViewModel.Instance.TrackBSSID)
                    {
                        Thread.Sleep(1000);
                    }
                    else
                    {
                        Thread.Sleep(BeepInterval);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
            }
        }

        /// <summary>
        /// Runs netsh, keeps only lines containing "Signal", then takes the first line and strips
        /// the label, colon, spaces and percent sign. For example, "    Signal   : 87%" gives "87"
        /// and returns 87. Text that does not reduce to an integer makes Convert.ToInt32 throw.
        /// </summary>
        public int getConnectedNetworkSignal()
        {
            string output = WFSUtils.executeCommand("netsh wlan show interfaces | findstr \"Signal\" ");

            if (!String.IsNullOrEmpty(output))
            {

                // Splitting on CR and LF with empty entries removed leaves the first non-empty
                // line at index 0.
                output = output.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)[0];
                output = output.Replace("Signal", "");
                output = output.Replace(":", "").Trim();
                output = output.Replace("%", "");

                // Only the first matching line is used when several interfaces report a signal.
                return Convert.ToInt32(output);
            }
            else
            {
                // -100 is returned in place of a percentage when the command prints nothing.
                return -100;
            }
        }

        /// <summary>
        /// Acts only on notifications from the automatic configuration manager source and ignores
        /// the connection data argument.
        /// </summary>
        private void WlanIface_WlanConnectionNotification(Wlan.WlanNotificationData notifyData, Wlan.WlanConnectionNotificationData connNotifyData)
        {
            // Check if the notification is from ACM...Automatic configuration manager.
            if (notifyData.notificationSource == Wlan.WlanNotificationSource.ACM)
            {
                logger.Debug("WlanConnectionNotification:  Network level changes, reasonCode: " + notifyData.dataSize);

                // Process network change notification only once as ReasonCode can appear over multiple events.
                if (networkChangedAlertTask == null)
                {
                    // The outer task finishes as soon as it has scheduled the delay; the field
                    // stays set until the continuation runs, which is what holds back later
                    // notifications.
                    networkChangedAlertTask = new Task(() =>
                    {
                        Task.Delay(1500)
                        .ContinueWith(t =>
                        {
                            // Trigger the network change event
                            ConnectedNetworkChangedEvent.Invoke();
                            logger.Debug("WlanConnectionNotification:  Triggered network change event...");
                            // Clearing the field re-arms the debounce for the next notification.
                            networkChangedAlertTask = null;
                        });
                    });
                    networkChangedAlertTask.Start();
                }
            }
        }
    }
}
