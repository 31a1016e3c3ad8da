/*
 * Holds the size and pacing settings for a speed test and picks one of several fixed profiles from
 * a stored preliminary speed. TestConfig is read-only once constructed. TestConfigSelector keeps
 * process-wide static state: the preliminary speed, which defaults to 2, and a done flag that
 * callers set and read. The selector maps that speed onto bands and returns the matching download
 * or upload profile, so the upload choice also depends on the download pre-speed.
 */
namespace SpeedTestNet
{
    /// <summary>
    /// Sizes are byte counts as SpeedTestSocket uses them: start_size is the first request,
    /// inc_size is added to each later request, and buff_size bounds each receive or send.
    /// concurrency sets how many connections UploadManager opens, and label text is compared to
    /// recognize a profile.
    /// </summary>
    public class TestConfig
    {
        public double start_size
        {
            get;
        }
        public double max_size
        {
            get;
        }
        public double inc_size
        {
            get;
        }
        public double buff_size
        {
            get;
        }
        public double min_test_time_ms
        {
            get;
        }
        public double concurrency
        {
            get;
        }
        public string label
        {
            get;
        }
        public TestConfig(double ssize, double msize, double incsize, double buffsize, double mintesttime, double conc, string lbl)
        {
            start_size = ssize;
            max_size = msize;
            inc_size = incsize;
            buff_size = buffsize;
            min_test_time_ms = mintesttime;
            concurrency = conc;
            label = lbl;
        }
    }
    public class TestConfigSelector
    {
        /// <summary>
        /// Static and shared by every caller; if SetPreConfigDowloadSpeed is never called, the
        /// value 2 falls in the slow band.
        /// </summary>
        private static double preCofigDownloadSpeed = 2;
        /// <summary>
        /// Only a flag for callers; the selection methods do not read it.
        /// </summary>
        private static bool hasDonePreconfig = false;

        /// <summary>
        /// Returned only by getPreConfig and never chosen by the speed-based selection.
        /// </summary>
        private static TestConfig preflightConfigDownload = new TestConfig(600000, 2000000, 125000, 4096, 10000, 2, "Preflight check");
        /// <summary>
        /// The download and upload profiles of the same band share one label, so comparing labels
        /// cannot tell the two directions apart.
        /// </summary>
        private static TestConfig verySlowConfigDownload = new TestConfig(100000, 500000, 10000, 1024, 20000, 1, "Very-Very-slow-line type detected: profile selected very-slowband");
        private static TestConfig verySlowConfigUpload = new TestConfig(25000, 40000, 1000, 512, 20000, 1, "Very-Very-slow-line type detected: profile selected very-slowband");
        private static TestConfig slowConfigDownload = new TestConfig(100000, 500000, 10000, 1024, 20000, 2, "Very-slow-line type detected: profile selected slowband");
        private static TestConfig slowConfigUpload = new TestConfig(50000, 80000, 1000, 1024, 20000, 2, "Very-slow-line type detected: profile selected slowband");
        private static TestConfig narrowConfigDownload = new TestConfig(1000000, 100000000, 750000, 4096, 20000, 2, "Buffering-lover line type detected: profile selected narrowband");
        private static TestConfig narrowConfigUpload = new TestConfig(1000000, 100000000, 550000, 4096, 20000, 2, "Buffering-lover line type detected: profile selected narrowband");
        private static TestConfig broadbandConfigDownload = new TestConfig(1000000, 100000000, 750000, 65536, 20000, 32, "Broadband line type detected: profile selected broadband");
        private static TestConfig broadbandConfigUpload = new TestConfig(1000000, 70000000, 250000, 65536, 20000, 8, "Broadband line type detected: profile selected broadband");
        private static TestConfig fiberConfigDownload = new TestConfig(5000000, 120000000, 950000, 65536, 20000, 32, "Fiber / Lan line type detected: profile selected fiber");
        private static TestConfig fiberConfigUpload = new TestConfig(1000000, 70000000, 250000, 65536, 20000, 12, "Fiber / Lan line type detected: profile selected fiber");

        public static bool isPreConfigDone()
        {
            return TestConfigSelector.hasDonePreconfig;
        }

        public static void setIsPreConfigDone(bool done)
        {
            TestConfigSelector.hasDonePreconfig = done;
        }

        public static double GetPreConfigDowloadSpeed()
        {
            return TestConfigSelector.preCofigDownloadSpeed;
        }

        public static void SetPreConfigDowloadSpeed(double speed)
        {
            TestConfigSelector.preCofigDownloadSpeed = speed;
        }

        /// <summary>
        /// Returns the download variant; UploadManager compares only its label, which the upload
        /// variant shares.
        /// </summary>
        public static TestConfig getVerySlowConfig()
        {
            return TestConfigSelector.verySlowConfigDownload;
        }

        public static TestConfig getSlowConfig()
        {
            return TestConfigSelector.slowConfigDownload;
        }



        public static TestConfig getPreConfig()
        {
            return TestConfigSelector.preflightConfigDownload;
        }
        public static TestConfig getBestConfigForSpeedForDownload()
        {
            return getBestConfigForSpeedForDownload(TestConfigSelector.preCofigDownloadSpeed);
        }

        /// <summary>
        /// Above 1.5 and below 4 selects slow, 4 to 30 inclusive selects narrow, above 30 and below
        /// 150 selects broadband, and 150 or more selects fiber. Anything else, including exactly
        /// 1.5, zero, negative values and NaN, falls through to very slow. So 30 selects narrow and
        /// 30.5 selects broadband.
        /// </summary>
        private static TestConfig getBestConfigForSpeedForDownload(double preSpeed)
        {
            if (preSpeed > 1.5 && preSpeed < 4)
            {
                return TestConfigSelector.slowConfigDownload;
            }
            else if (preSpeed >= 4 && preSpeed <= 30)
            {
                return TestConfigSelector.narrowConfigDownload;
            }
            else if (preSpeed > 30 && preSpeed < 150)
            {
                return TestConfigSelector.broadbandConfigDownload;
            }
            else if (preSpeed >= 150)
            {
                return TestConfigSelector.fiberConfigDownload;
            }
            return TestConfigSelector.verySlowConfigDownload;
        }

        public static TestConfig getBestConfigForSpeedForUpload()
        {
            // Uses the stored download pre-speed, because no separate upload pre-speed is kept.
            return getBestConfigForSpeedForUpload(TestConfigSelector.preCofigDownloadSpeed);
        }

        private static TestConfig getBestConfigForSpeedForUpload(double preSpeed)
        {

            // Same bands as download.
            if (preSpeed > 1.5 && preSpeed < 4)
            {
                return TestConfigSelector.slowConfigUpload;
            }
            else if (preSpeed >= 4 && preSpeed <= 30)
            {
                return TestConfigSelector.narrowConfigUpload;
            }
            else if (preSpeed > 30 && preSpeed < 150)
            {
                return TestConfigSelector.broadbandConfigUpload;
            }
            else if (preSpeed >= 150)
            {
                return TestConfigSelector.fiberConfigUpload;
            }

            // Fallback for 1.5 or less, negative values and NaN, matching the download mapping.
            return TestConfigSelector.verySlowConfigUpload;
        }
    }

}
