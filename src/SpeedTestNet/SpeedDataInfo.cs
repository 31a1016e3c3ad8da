namespace SpeedTestNet
{
    /// <summary>
    /// Running totals of one test worker (socket), kept by DownloadUploadManager per worker.
    /// </summary>
    public class SpeedDataInfo
    {
        /// <summary>True once the worker reported a failure.</summary>
        public bool isFailed;

        /// <summary>Bytes moved by the worker so far.</summary>
        public long totalData;

        /// <summary>
        /// Seconds the worker's last report covers. A double, so a zero does not make the speed
        /// division throw.
        /// </summary>
        public double totalExecutionTime;

        /// <summary>The worker's own speed in Mbps at its last report.</summary>
        public double speed;

        /// <summary>The worker's final speed in Mbps from its trimmed samples.</summary>
        public double sampledSpeed;

        /// <summary>Host of the server the worker talks to.</summary>
        public string serverURL;
    }
}
