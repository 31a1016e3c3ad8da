/*
 * Runs one TCP speed-test connection against a server that uses a short line-based text protocol:
 * a greeting, then repeated DOWNLOAD or UPLOAD requests of growing size, then QUIT. Each test
 * method connects, moves data in rounds while a 200 ms timer watches the clock, and records one
 * bits-per-second sample per round. Progress, completion and failure are reported through events,
 * which a manager subscribes to before running the method, often on a pool thread through the
 * callback wrappers. When a run completes, the early samples and the last two are dropped and the
 * rest are averaged into megabits per second. The socket and timer are torn down on every exit
 * path, including cancellation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Timers;
using log4net;
using NSpeedTest.Models;

namespace SpeedTestNet
{
    /// <summary>
    /// Both test methods use the same socket, flags and sample list, so samples from one run stay
    /// in the list for any later run on the same instance.
    /// </summary>
    public class SpeedTestSocket
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(SpeedTestSocket));
        /// <summary>
        /// Host name or address text; Connect resolves it through DNS on every call, so a name is
        /// accepted as well as a literal address.
        /// </summary>
        private String serverIP;
        private int serverPort;
        private Socket senderSock;

        private DateTime startTime;
        /// <summary>
        /// Set only by CancelSpeedTest; unlike isDoneTest, it makes the test methods return without
        /// averaging or raising the finish event.
        /// </summary>
        private bool isCancelled = false;
        /// <summary>
        /// Shared stop flag: set by the timer once the limit passes, by StopSpeedTest,
        /// CancelSpeedTest and terminateSocket, and when a test completes. The test loops read it
        /// between rounds and after each receive or send.
        /// </summary>
        private bool isDoneTest = false;

        //time test
        private System.Timers.Timer tenSecondsTimer;
        /// <summary>
        /// Both test methods set this to 10 before starting the timer; the round loop also ends on
        /// its own once elapsed time reaches 2 seconds past it.
        /// </summary>
        double testTimeOutInSeconds = 0;
        private TestConfig config;
        /// <summary>
        /// Set only by the constructor that takes a Server; the host-and-port constructor leaves it
        /// null.
        /// </summary>
        private Server serverToUse;

        /// <summary>
        /// Its meaning depends on the moment: during a test it is the gap in seconds since the
        /// previous progress event, and after a completed test it is the whole test duration.
        /// </summary>
        public double timeTaken
        {
            get;
            set;
        }
        /// <summary>
        /// Trimmed average of the per-round samples in megabits per second, set only when a test
        /// completes without cancellation.
        /// </summary>
        public double speedUsingSamples
        {
            get;
            set;
        }
        public string identifer
        {
            get;
            set;
        }
        
        /// <summary>
        /// Raised once per test, after connecting and starting the timer and before the first
        /// request is sent.
        /// </summary>
        public delegate void SpeedTestStarted(SpeedTestSocket worker);
        
        public event SpeedTestStarted SpeedTestStartedEvent = delegate { };
        //A delegate tpe for hooking up change notifications.
        public delegate void DidProcessedData(SpeedTestSocket worker, long downloadedDataLength);
        public delegate void DidFinishProcessingData(SpeedTestSocket worker, long downloadedDataLength);
        public delegate void DidFailedToProcessData(SpeedTestSocket worker, String error);
        /// <summary>
        /// Each event starts with an empty handler, so raising it needs no null check even when
        /// nothing is subscribed.
        /// </summary>
        public event DidProcessedData DidProcessedDataEvent = delegate { };
        public event DidFinishProcessingData DidFinishProcessingDataEvent = delegate { };
        public event DidFailedToProcessData DidFailedToProcessDataEvent = delegate { };




        // thread safety constructs
        List<double> speedSamples = new List<double>();
        /// <summary>
        /// Signalled at the end of every terminateSocket call, whether teardown succeeded or not;
        /// it is never reset here.
        /// </summary>
        ManualResetEvent _doneEvent = new ManualResetEvent(false);


        /// <summary>
        /// Uses the given host and port directly and keeps no Server object.
        /// </summary>
        public SpeedTestSocket(String host, int port, TestConfig cg)
        {
            serverIP = host;
            serverPort = port;
            config = cg;
        }
        public SpeedTestSocket(Server server, TestConfig cg)
        {
            serverToUse = server;
            serverIP = server.ipAddress();
            serverPort = server.Port();
            config = cg;
        }

        private void Log(String strToLog)
        {
            logger.Debug("SpeedTestSocket: " + strToLog);
        }

        /// <summary>
        /// Matches the thread pool's callback shape of one object argument; the context is only
        /// logged, and the download test runs synchronously on the calling thread.
        /// </summary>
        public void ThreadPoolCallBackForDownload(Object threadContext)
        {
            Log("ThreadPoolCallBackForDownload called..." + threadContext);
            StartDownloadTest();
        }

        /// <summary>
        /// Upload counterpart of the download callback; runs StarUploadTest synchronously on the
        /// calling thread.
        /// </summary>
        public void ThreadPoolCallBackForUpload(Object threadContext)
        {
            Log("ThreadPoolCallBackForUpload called..." + threadContext);
            StarUploadTest();
        }

        //-----------------------------------------------------------------------
        private void Connect()
        {
            // Opens a fresh TCP socket and sends "HI\n". The server is accepted only if its first
            // reply chunk, read into a 6-byte buffer, begins with "hello" in any letter case. Any
            // failure, whether DNS, connect or greeting, propagates to the caller, where the test
            // methods turn it into DidFailedToProcessDataEvent.
            try
            {
                // Create new socket using TCP/IP protocols
                SocketPermission remoteHostPerm = new SocketPermission(NetworkAccess.Connect, TransportType.Tcp, "", SocketPermission.AllPorts);
                remoteHostPerm.Demand();

                // resolving DNS on every connect
                IPAddress[] hostAdd = Dns.GetHostAddresses(serverIP);
                // Only the first resolved address is tried; the socket's address family is taken
                // from it, so an IPv4 or an IPv6 result both work.
                IPAddress targetToConnect = hostAdd[0];

                IPEndPoint remoteEndPoint = new IPEndPoint(targetToConnect, serverPort);
                senderSock = new Socket(targetToConnect.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                // Leaves Nagle's algorithm on, so small command writes may be coalesced before
                // they are sent.
                senderSock.NoDelay = false;
                // Connect to Remote EndPoint
                senderSock.Connect(remoteEndPoint);
                Log("Connect - Socket connected to " + senderSock.RemoteEndPoint.ToString());

                String strToSend = "HI\n";
                Byte[] bytesSent = new Byte[1024];
                // The 1024-byte array is replaced by the encoded greeting, so only its 3 bytes are
                // sent.
                bytesSent = Encoding.ASCII.GetBytes(strToSend);
                senderSock.Send(bytesSent);

                // A single Receive of at most 6 bytes; a reply that arrives split across reads, or
                // with fewer than five letters in the first read, fails the check.
                Byte[] bytesReceived = new Byte[6];
                int bytesRec = senderSock.Receive(bytesReceived);
                String resp = Encoding.ASCII.GetString(bytesReceived, 0, bytesRec);

                

                if (resp!=null && resp.ToLower().StartsWith("hello"))
                {
                    Log("Connect - done handshake and all is good..");
                }
                else
                {
                    throw new Exception("Handshake failed with server...");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        
        //---------------------------Timer and calcuation ---------------------------
        private void setupOneSecondTimer()
        {
            // timer implementaiton
            tenSecondsTimer = new System.Timers.Timer();
            // Hook up the Elapsed event for the timer. 
            tenSecondsTimer.Elapsed += oneSecondLapsedEvent;
            
            //every pt 2 seconds
            tenSecondsTimer.Interval = 200;

            // With a 200 ms interval, the limit check runs at most about 0.2 s after the limit
            // passes; the timer is stopped and disposed only in terminateSocket.
            tenSecondsTimer.Enabled = true;
        }

        /// <summary>
        /// Runs on a timer thread and only sets the flag. The send and receive loops read that flag
        /// between calls, so a Receive that is already blocked keeps waiting for data.
        /// </summary>
        private void oneSecondLapsedEvent(Object source, ElapsedEventArgs e)
        {
            double totalTimeInSeconds = (DateTime.Now - startTime).TotalSeconds;
            if (totalTimeInSeconds > testTimeOutInSeconds)
            {
                isDoneTest = true;
            }
        }

        /// <summary>
        /// Closing the socket from this thread can make a blocked Receive or Send in the running
        /// test throw, and in that case the test raises the failure event rather than returning
        /// quietly.
        /// </summary>
        public void CancelSpeedTest()
        {
            isCancelled = true;
            isDoneTest = true;
            terminateSocket();
        }

        /// <summary>
        /// Unlike cancel, a test stopped between calls still averages its samples and raises the
        /// finish event; a call already blocked on the socket can throw when the socket closes.
        /// </summary>
        public void StopSpeedTest()
        {
            isDoneTest = true;
            terminateSocket();
        }

        /// <summary>
        /// Downloads in rounds: each round asks for currentSize bytes, reads them in chunks of at
        /// most buff_size and records one sample. The first round asks for start_size and each
        /// later round adds inc_size, so the broadband profile asks for 1,000,000 bytes, then
        /// 1,750,000, then 2,500,000.
        /// </summary>
        public void StartDownloadTest()
        {
            try
            {
                Connect();
                Log("StartDownloadTest - starting download test, selected profile is " + config.label);
                if (isCancelled == false)
                {
                    int incSize = 0;
                    double currentSize = config.start_size;
                    long buffServersize = (long)config.buff_size; // 4096 / 1024 / 512
                    double speed;
                    double weightTime = -1;
                    long totalDownLoaded = 0;
                    startTime = System.DateTime.Now;
                    DateTime start = startTime;
                    var uiTimer = startTime;
                    testTimeOutInSeconds = 10;
                    setupOneSecondTimer();
                    SpeedTestStartedEvent(this);
                    do
                    {

                        currentSize += incSize;
                        // Data buffer for outgoing data.
                        String DLOAD_CMD = "DOWNLOAD " + currentSize + "\n";
                        int bytesSent = senderSock.Send(Encoding.ASCII.GetBytes(DLOAD_CMD));
                        // ASCII encoding gives one byte per character, so a short send shows up as
                        // a count mismatch and fails the whole test.
                        if (bytesSent != DLOAD_CMD.Length)
                        {
                            Log("StartDownloadTest - send receive size mismatch....sent=" + DLOAD_CMD.Length + " and received=" + bytesSent);
                            throw new Exception("send receive size mismatch....sent = " + DLOAD_CMD.Length + " and received = " + bytesSent);
                        }
                        // Checked after the request is sent, so a stop here leaves that request's
                        // data unread when QUIT goes out.
                        if (isCancelled == true || isDoneTest == true)
                        {
                            break;
                        }

                        start = DateTime.Now;
                        long receiveTill = 0;
                        // Reads until this round's requested byte count has arrived; buff_size
                        // only bounds each Receive, which may return fewer bytes.
                        while (receiveTill < currentSize)
                        {
                            
                            Byte[] bytes = new Byte[buffServersize];
                            int bytesRec = senderSock.Receive(bytes);
                            // A zero-byte receive means the server closed the connection; it
                            // becomes a failure so the loop cannot spin.
                            if (bytesRec <= 0)
                            {
                                Log("StartDownloadTest -  receive size is 0...." + "received=" + bytesRec);
                                throw new Exception(" receive size is 0...." + "received=" + bytesRec);
                            }
                            totalDownLoaded += bytesRec;
                            receiveTill += bytesRec;
                            var now = System.DateTime.Now;
                            var secondSinceLast = (now - uiTimer).TotalSeconds;
                            // The threshold is 0.1 ms, so nearly every chunk raises a progress
                            // event, and timeTaken becomes the gap since the previous one.
                            if ((now - uiTimer).TotalMilliseconds > 0.1)
                            {
                                uiTimer = now;
                                timeTaken = secondSinceLast;
                                // Carries the running byte total across all rounds, not this
                                // round's count.
                                this.DidProcessedDataEvent(this, totalDownLoaded);
                            }
                            if (isCancelled == true || isDoneTest == true)
                            {
                                break;
                            }
                        }
                        // A round cut short by the stop flag still produces a sample from the
                        // bytes it received.
                        var forthisSet = (DateTime.Now - start).TotalSeconds;

                        // Bits per second for this round: 1,000,000 bytes received in 0.5 s gives
                        // 8,000,000 / 0.5 = 16,000,000.
                        speed = receiveTill * 8 / forthisSet;
                        speedSamples.Add(speed);
                        weightTime = (DateTime.Now - startTime).TotalSeconds;
                        incSize = (int)this.config.inc_size;
                    } while (isCancelled==false && isDoneTest==false && weightTime < testTimeOutInSeconds + 2);
                    if (isCancelled == true)
                    {
                        // Cancelled runs skip averaging and the finish event; the finally block
                        // still runs the teardown.
                        return;
                    }
                    isDoneTest = true;
                    timeTaken = weightTime;
                    Log("StartDownloadTest -Total time taken for speed test is - " + weightTime + " seconds");
                    Log("StartDownloadTest -Total Speed Samples are - " + speedSamples.Count);
                    int last = 0;
                    int start_from = 0;
                    // With more than 10 samples, the first quarter and the last two are dropped:
                    // for 20 samples, indices 5 through 17 are averaged, which is 13 samples. With
                    // 10 or fewer samples, all of them are averaged.
                    if (speedSamples.Count > 10)
                    {
                        start_from = speedSamples.Count / 4;
                        last = 2;
                    }
                    Log("StartDownloadTest -Sampling will start from - " + start_from + " and will end at " + (speedSamples.Count - last) + " and total samples were = " + speedSamples.Count);
                    double sspeed1 = 0;
                    int i = 0;
                    for (int j = start_from; j < (speedSamples.Count - last); j++)
                    {
                        i = i + 1;
                        sspeed1 = sspeed1 + speedSamples[j];
                    }
                    sspeed1 = sspeed1 / i;
                    // Converts bits per second to megabits per second, so 16,000,000 becomes 16.
                    speedUsingSamples = (sspeed1 / (1000 * 1000));
                    Log("StartDownloadTest - final speed is "+sspeed1);
                    this.DidFinishProcessingDataEvent(this, totalDownLoaded);
                }
            }
            catch (Exception ex)
            {
                // Every exception from connect, send or receive ends up here, so callers see a
                // failure through DidFailedToProcessDataEvent rather than as a thrown exception.
                logger.Error("StartDownloadTest - exception occured during download speedtest.. ", ex);
                this.DidFailedToProcessDataEvent(this, ex.Message);
            }
            finally
            {
                // Also runs after the early return on cancellation, so the socket and timer are
                // released on every path.
                terminateSocket();
                Log("******************************************************");
            }
        }

        // now to the upload part
        public void StarUploadTest()
        {
            // Follows the same round structure as the download test, but after each UPLOAD command
            // the client writes random bytes itself. Each sample measures how fast Send accepts
            // those bytes.
            try
            {
                Connect();

                Log("StarUploadTest - starting upload test, selected profile is " + config.label);
                if (isCancelled == false)
                {
                    int incSize = 0;
                    double currentSize = config.start_size;
                    long buffServersize = (long)config.buff_size; // 4096 / 1024 / 512
                    double speed;
                    double weightTime = -1;
                    long totalDownLoaded = 0;
                    startTime = DateTime.Now;
                    DateTime start = startTime;
                    var uiTimer = startTime;

                    testTimeOutInSeconds = 10;
                    setupOneSecondTimer();
                    // A stalled write gives up after 500 ms instead of blocking indefinitely.
                    senderSock.SendTimeout = 500;
                    SpeedTestStartedEvent(this);
                    do
                    {
                        currentSize += incSize;
                        String UPLOAD_CMD = "UPLOAD " + currentSize + "\n";
                        int bytesSent = senderSock.Send(Encoding.ASCII.GetBytes(UPLOAD_CMD));
                        if (bytesSent != UPLOAD_CMD.Length)
                        {
                            Log("StarUploadTest - send receive size mismatch....sent=" + UPLOAD_CMD.Length + " and received=" + bytesSent);
                            throw new Exception("send receive size mismatch....sent = " + UPLOAD_CMD.Length + " and received = " + bytesSent);
                        }
                        if (isCancelled == true || isDoneTest == true)
                        {
                            break;
                        }
                        start = DateTime.Now;
                        // The command's own bytes count toward the requested size: for currentSize
                        // 1,000,000 the command "UPLOAD 1000000\n" is 15 bytes, which leaves
                        // 999,985 payload bytes.
                        long sendTillSize = (long)currentSize - bytesSent;
                        // One random buffer of buff_size bytes is reused for every full chunk in
                        // the round.
                        Byte[] bytes = new Byte[buffServersize];
                        Random random = new System.Random();
                        random.NextBytes(bytes);
                        var now = DateTime.Now;
                        long dataUplaoded = 0;
                        while (sendTillSize > 0)
                        {
                            // The last short chunk gets a fresh array of exactly the remaining
                            // length, so the round sends no extra bytes.
                            if (sendTillSize < buffServersize)
                            {
                                bytes = new Byte[sendTillSize];
                                Random random2 = new System.Random();
                                random2.NextBytes(bytes);
                            }
                            SocketError errorCode;
                            int bytesSentForCurrenBuffer = senderSock.Send(bytes, 0, bytes.Length, SocketFlags.None,
                                out errorCode);
                            // errorCode is not inspected; only a non-positive count ends the test.
                            if (bytesSentForCurrenBuffer <= 0)
                            {
                                Log("StarUploadTest -  receive size is 0...." + "received=" + bytesSentForCurrenBuffer);
                                throw new Exception(" receive size is 0...." + "received=" + bytesSentForCurrenBuffer);
                            }
                            // Despite its name, this total counts uploaded bytes, and it is the
                            // value carried by the progress and finish events.
                            totalDownLoaded += bytesSentForCurrenBuffer;
                            sendTillSize -= bytesSentForCurrenBuffer;
                            dataUplaoded += bytesSentForCurrenBuffer;

                            var now2 = DateTime.Now;
                            var gap = now2 - uiTimer;
                            if (gap.TotalMilliseconds > 0.1)
                            {
                                uiTimer = now2;

                                timeTaken = gap.TotalSeconds;
                                this.DidProcessedDataEvent(this, totalDownLoaded);
                            }
                            if (isCancelled == true || isDoneTest == true)
                            {
                                break;
                            }
                        }
                        var forthisSet = (DateTime.Now - start).TotalSeconds;

                        // The sample counts payload bytes only, not the command, and uses the same
                        // bits-per-second formula as the download test.
                        speed = dataUplaoded * 8 / forthisSet;
                        speedSamples.Add(speed);
                        weightTime = (DateTime.Now - startTime).TotalSeconds;

                        incSize = (int)this.config.inc_size;
                    } while (isCancelled == false && isDoneTest == false && weightTime < testTimeOutInSeconds + 2);
                    if (isCancelled == true)
                    {
                        return;
                    }
                    isDoneTest = true;
                    timeTaken = weightTime;
                    Log("StarUploadTest - Total time taken for speed test is - " + weightTime + " seconds");
                    Log("StarUploadTest - Total Speed Samples are - " + speedSamples.Count);
                    int last = 0;
                    int start_from = 0;
                    if (speedSamples.Count > 10)
                    {
                        start_from = speedSamples.Count / 4;
                        last = 2;
                    }
                    Log("StarUploadTest - Sampling will start from - " + start_from + " and will end at " + (speedSamples.Count - last) + " and total samples were = " + speedSamples.Count);
                    double sspeed1 = 0;
                    int i = 0;
                    for (int j = start_from; j < (speedSamples.Count - last); j++)
                    {
                        i = i + 1;
                        sspeed1 = sspeed1 + speedSamples[j];
                    }
                    sspeed1 = sspeed1 / i;
                    speedUsingSamples = (sspeed1 / (1000 * 1000));
                    Log("StarUploadTest - final speed is "+sspeed1);
                    this.DidFinishProcessingDataEvent(this, totalDownLoaded);
                }
                
            }
            catch (Exception ex)
            {
                logger.Error("StarUploadTest - exception occured during upload speedtest.. ", ex);
                this.DidFailedToProcessDataEvent(this, ex.Message);
            }
            finally
            {
                terminateSocket();
                Log("******************************************************");
            }
        }

        /// <summary>
        /// Called from StopSpeedTest, CancelSpeedTest and each test's finally block. It sets the
        /// stop flag, stops and disposes the timer, sends QUIT if the socket still reports
        /// connected, then closes the socket. Errors are logged and swallowed so teardown cannot
        /// throw out of a finally block, and _doneEvent is set regardless.
        /// </summary>
        private void terminateSocket()
        {
            try
            {
                isDoneTest = true;
                if (tenSecondsTimer != null)
                {
                    tenSecondsTimer.Stop();
                    tenSecondsTimer.Enabled = false;
                    tenSecondsTimer.Dispose();
                }
                if (senderSock != null)
                {
                    try
                    {
                        if (senderSock.Connected)
                        {
                            String QUIT_CMD = "QUIT\n";
                            senderSock.Send(Encoding.ASCII.GetBytes(QUIT_CMD));
                        }
                    }
                    finally
                    {
                        // Close and Dispose run even if sending QUIT throws.
                        senderSock.Close();
                        senderSock.Dispose();
                    }
                }

            }
            catch (Exception ex)
            {
                logger.Error("unable to terminate socket...", ex);
            }
            _doneEvent.Set();
        }
    }
}
