/*
 * Turns captured Wi-Fi packets into WirelessAPInfo records. The packets come either from a capture
 * file read through PcapngUtils or from a dictionary of packets that were already received. Each
 * packet passes through reader_OnReadPacketEvent into processPacketInternal. That method walks the
 * radiotap header for signal, noise and channel frequency, then reads the BSSID, timestamp, beacon
 * interval, capability bytes and information elements from the 802.11 frame. Results collect per
 * BSSID in a batch dictionary that is handed to FoundNetworksFromPCAPEvent and the main window
 * once at least two seconds have passed since the previous report, and is then emptied. A separate
 * list keeps every distinct BSSID, and its count is sent through
 * FinishedLoadingNetworksFromPCAPEvent when input ends.
 */
using log4net;
using PcapngUtils;
using PcapngUtils.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace WiFiScanner.pcap
{
    /// <summary>
    /// An instance carries counters, timers and batches across calls, and nothing here resets the
    /// counters, so one instance matches one import.
    /// </summary>
    public class PcapImporter
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(PcapImporter));

        public delegate void FinishedLoadingNetworksFromPCAP(int totalLoadedNetworks);
        /// <summary>
        /// Starts with an empty delegate, so raising it needs no null check even when nothing
        /// subscribes.
        /// </summary>
        public event FinishedLoadingNetworksFromPCAP FinishedLoadingNetworksFromPCAPEvent = delegate { };

        /// <summary>
        /// Raised for each batch on whichever thread is parsing: a thread-pool thread for file
        /// imports, the caller's thread for ParseSSHDumpPackets.
        /// </summary>
        public delegate void FoundNetworksFromPCAP(List<WirelessAPInfo> loadedNetworks);
        public event FoundNetworksFromPCAP FoundNetworksFromPCAPEvent = delegate { };

        /// <summary>
        /// Holds only the current batch, keyed by BSSID text such as "00:11:22:AA:BB:CC", with the
        /// newest entry since the last timed report. It is emptied after each such report.
        /// </summary>
        private Dictionary<string, WirelessAPInfo> LoadedAPsMapping = new Dictionary<string, WirelessAPInfo>();
        /// <summary>
        /// Every distinct BSSID of the import; it is not emptied on timed reports, so its Count is
        /// the total sent with FinishedLoadingNetworksFromPCAPEvent.
        /// </summary>
        private List<string> uniqueBSSIDs = new List<string>();

        /// <summary>
        /// Keeps every packet received, valid or not, only for the total logged at the end; nothing
        /// here clears it.
        /// </summary>
        private List<IPacket> allLoadedPackets = new List<IPacket>();

        /// <summary>
        /// Counts every packet that enters processPacketInternal, before any check.
        /// </summary>
        private int packetNumber = 0;
        /// <summary>
        /// Counts short, unparseable or timestamp-less frames, frames whose storage or reporting
        /// threw, and one more for a read exception in StartPcapImport.
        /// </summary>
        private int failedToProcessPacketsCount = 0;
        /// <summary>
        /// Counts frames whose frame-control byte is neither beacon nor probe response.
        /// </summary>
        private int invalidFramesCount = 0;

        private DateTime startTime = DateTime.Now;
        /// <summary>
        /// Moves forward at each timed report and measures the two-second batch interval.
        /// </summary>
        private DateTime parseStartTime = DateTime.Now;

        private string pacaFilePath;

        /// <summary>
        /// Only read here; while it is true the end-of-input report goes out even when the batch is
        /// empty.
        /// </summary>
        public bool IsReportingFirstTime { get; set; } = true;

        /// <summary>
        /// Byte length of the radiotap field behind each present-flag bit. Field offsets are the
        /// running sum of the lengths of set bits, taken in this dictionary's enumeration order;
        /// only bit 0 gets alignment handling below.
        /// </summary>
        private static Dictionary<int, int> PresentFlagWordBitLengthMapping = new Dictionary<int, int>
        {
            { 0, 8},
            { 1, 1},
            { 2, 1},
            { 3, 4},
            { 4, 2},
            { 5, 1},
            { 6, 1},
            { 7, 2},
            { 8, 2},
            { 9, 2},
            { 10, 1},
            { 11, 1},
            { 12, 1},
            { 13, 1},
            { 14, 2},
            { 15, 2},
            { 16, 1},
            { 17, 2},
            { 18, 1},
            { 19, 3},
            { 20, 8},  //8 bits
            { 21, 12},
            { 22, 12},
            { 23, 12},
            { 24, 12},
            { 25, 0},
            { 26, 1},
            { 27, 4},
            { 28, 4},
            { 29, 0},
            { 30, 0},
            { 31, 0},   //extension bit
        };
        
        /// <summary>
        /// Appears only in the timed-report log text; the reports themselves are triggered by
        /// elapsed time, not by a packet count.
        /// </summary>
        private int NumberPacketsToParseBeforeReporting = 100;

        public string FileName { get; set; }

        /// <summary>
        /// Stores the path for StartPcapImport and takes FileName from its last segment, e.g.
        /// "caps/a.pcapng" gives "a.pcapng".
        /// </summary>
        public PcapImporter(string pcapPath)
        {
            pacaFilePath = pcapPath;
            logger.Info("");
            logger.Info("***************************************************");
            logger.Info("Importing file from path: " + pacaFilePath);
            logger.Info("***************************************************");
            logger.Info("");
            FileName = System.IO.Path.GetFileName(pcapPath);
        }

        /// <summary>
        /// Leaves the file path and FileName null; ParseSSHDumpPackets needs neither, while
        /// StartPcapImport would hand the null path to IReaderFactory.
        /// </summary>
        public PcapImporter()
        {
            startTime = DateTime.Now;
        }

        /// <summary>
        /// Empties only the two BSSID collections; the counters and allLoadedPackets keep their
        /// values.
        /// </summary>
        public void CleanUp()
        {
            try
            {
                uniqueBSSIDs.Clear();
                LoadedAPsMapping.Clear();
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
            
        }

        /// <summary>
        /// Returns at once. The work runs on a thread-pool continuation after a 100 ms delay, and
        /// the async lambda contains no await, so it runs to its end in one go there. The returned
        /// task is dropped, so callers learn of completion only through
        /// FinishedLoadingNetworksFromPCAPEvent, which fires on both the open-failure exit and the
        /// normal exit.
        /// </summary>
        public void StartPcapImport()
        {
            Task.Delay(100).ContinueWith(async (t) =>
            {
                // Resets both timers here so the elapsed time excludes the 100 ms delay and the
                // first batch interval starts with the read.
                startTime = DateTime.Now;
                parseStartTime = startTime;
                // A default token never signals cancellation, so the read stops only at end of
                // file or at the first exception.
                CancellationToken cancellationToken = new CancellationToken();
                logger.Info("Starting to read packets from pcap...");

                // The reader raises an event for each packet it reads, and that handler does the
                // parsing. A read exception ends the whole read: it is counted as one failed
                // packet, and the networks found before it are still reported below.
                // A file that is not a capture ends the import at once with no networks, so the
                // caller leaves the scanning state and reports the error.
                IReader pcapReader = null;
                try
                {
                    pcapReader = IReaderFactory.GetReader(pacaFilePath);
                }
                catch (Exception ex)
                {
                    logger.Error("Unable to open pcap file: " + pacaFilePath, ex);
                    FinishedLoadingNetworksFromPCAPEvent(0);
                    return;
                }
                using (IReader reader = pcapReader)
                {
                    // Must be attached before ReadPackets, since packets arrive only through this
                    // event during the read.
                    reader.OnReadPacketEvent += new CommonDelegates.ReadPacketEventDelegate(reader_OnReadPacketEvent);

                    try
                    {
                        reader.ReadPackets(cancellationToken);
                    }
                    catch (Exception ex)
                    {
                        logger.Error("Unable to parse Packet, this will be ignored...", ex);
                        ++failedToProcessPacketsCount;
                    }
                    
                    // Removing with a new delegate instance works because delegates compare equal
                    // by target and method.
                    reader.OnReadPacketEvent -= new CommonDelegates.ReadPacketEventDelegate(reader_OnReadPacketEvent);
                }
               

                logger.Info("Total loaded packets are: " + allLoadedPackets.Count.ToString());
                logger.Info("Finished processing all packets...");

                // Reports the leftover batch. Unlike ParseSSHDumpPackets, this path does not call
                // CleanUp, so LoadedAPsMapping keeps these entries afterwards.
                if (IsReportingFirstTime || LoadedAPsMapping.Count > 0)
                {
                    try
                    {
                        logger.Debug("networks may have not been reported so far, reporting for the first time or remaining networks...");
                        // ToList copies the values, so the list handed out is separate from the
                        // dictionary.
                        ReportNetworks(LoadedAPsMapping.Values.ToList());
                    }
                    catch (Exception e)
                    {
                        logger.Error(e);
                    }
 
                }


                logger.Info("******************************** (" + (DateTime.Now - startTime).ToString() + ")");
                // Valid packets are all packets minus failed and invalid ones, e.g. 1000 read, 30
                // failed and 200 invalid gives 770.
                logger.Info("Loaded " + uniqueBSSIDs.Count.ToString() + " unique networks out of " + (packetNumber - (failedToProcessPacketsCount + invalidFramesCount)).ToString() + " valid packets. ");
                logger.Info("Total failed to process packets are: " + failedToProcessPacketsCount.ToString());
                logger.Info("Total invalid frames in the pcap are: " + invalidFramesCount.ToString());
                logger.Info("********************************");

                FinishedLoadingNetworksFromPCAPEvent(uniqueBSSIDs.Count);
                return;
            });

        }

        /// <summary>
        /// Runs synchronously on the caller's thread. Each packet goes through the same path as a
        /// file read, with a null context, in the dictionary's enumeration order. It then reports
        /// the leftover batch, fires the finished event and calls CleanUp. The count is taken
        /// before CleanUp empties the collections, but the counters carry over into a later call.
        /// </summary>
        public void ParseSSHDumpPackets(Dictionary<string, Classes.pcap.WFSPcapPacket> packets)
        {
            foreach (var packet in packets.Values)
            {
                reader_OnReadPacketEvent(null, packet);
            }
            
            if (IsReportingFirstTime || LoadedAPsMapping.Count > 0)
            {
                // Copies the values so the reported list is separate from the dictionary that
                // CleanUp empties afterwards.
                List<WirelessAPInfo> remainingAPs = new List<WirelessAPInfo>(LoadedAPsMapping.Values);
                try
                {
                    ReportNetworks(remainingAPs);
                }
                catch (Exception e)
                {
                    logger.Error("ParseSSHDumpPackets: " + e);
                }

            }

            logger.Info("Loaded " + uniqueBSSIDs.Count.ToString() + " unique networks out of " + packetNumber.ToString() + " packets as received via SSH. ");
            logger.Info("Total failed to process packets are: " + failedToProcessPacketsCount.ToString());
            logger.Info("Total invalid frames in the pcap are: " + invalidFramesCount.ToString());

            FinishedLoadingNetworksFromPCAPEvent(uniqueBSSIDs.Count);
            CleanUp();
        }

        /// <summary>
        /// Hands a batch of networks to FoundNetworksFromPCAPEvent, then to the main window on the
        /// UI thread.
        /// </summary>
        private void ReportNetworks(List<WirelessAPInfo> aps)
        {
            FoundNetworksFromPCAPEvent(aps);
            ShowNetworksInMainWindow(aps);
        }

        /// <summary>
        /// Dispatcher.Invoke blocks the parsing thread until the UI thread has handled the batch;
        /// on the UI thread itself it runs directly. An exception inside, such as the main window
        /// not being a MainWindow, comes back through Invoke to the caller's catch.
        /// </summary>
        private static void ShowNetworksInMainWindow(List<WirelessAPInfo> aps)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                (Application.Current.MainWindow as MainWindow).ProcessDiscoveredAPs(aps);
            });
        }

        private void reader_OnReadPacketEvent(object context, IPacket packet)
        {
            // Every packet is kept before parsing, so allLoadedPackets also counts the ones
            // rejected below.
            allLoadedPackets.Add(packet);
            processPacketInternal(context, packet);
        }

        /// <summary>
        /// Parses one packet and stores a beacon or probe response in the batch. Exceptions that no
        /// inner catch handles, such as indexing past a short radiotap header, reach the outer
        /// catch and are logged without changing any counter.
        /// </summary>
        private void processPacketInternal(object context, IPacket packet)
        {
            try
            {
                // Checks the count before the increment, so the log lines appear at 0, 1000, 2000
                // and so on.
                if (packetNumber % 1000 == 0)
                {
                    logger.Debug("So far loaded packets are: " + packetNumber.ToString());
                }
                packetNumber++;
                byte[] packetData = packet.Data;
                // are we valid ?
                if (packet.Data.Length <= 48)
                {
                    ++failedToProcessPacketsCount;
                    return;
                }

                // The radiotap length field at bytes 2–3; e.g. bytes 0x12 0x00 give 18, so the
                // 802.11 frame control byte is at index 18.
                int rtapHeaderLength = System.BitConverter.ToInt16(packetData, 2);
                int realStart = rtapHeaderLength;

                // read the first byte after the radiotap header
                byte radioTapFlags = packet.Data[realStart];
                string flags = System.BitConverter.ToString(packetData, realStart, 1);
                // test the protocol version, should be zero
                int version = (radioTapFlags >> 3) & 0x03;

                // Checked case by case, the test below passes 0x50 through the override, and 0x80
                // to 0x87, whose version is 0 and type 8. For example, 0x88 gives version 1 and
                // 0x58 gives version 3, so both count as invalid.
                int type = (radioTapFlags >> 4) & 0x0F;
                if (flags.Equals("50"))
                {
                    version = 0;
                    type = 5;
                }
                else if (flags.Equals("80"))
                {
                    version = 0;
                    type = 8;
                }

                if ((version != 0) || (type != 8 && type != 5))  
                {
                    ++invalidFramesCount;
                    return;
                }

                //now just parse this packet from the rtap field
                packetData = new byte[rtapHeaderLength];
                Array.Copy(packet.Data, 0, packetData, 0, rtapHeaderLength);
                // Index 4 is the first present word, after the version, pad and two length bytes.
                int start = 4;
                bool extension = true; // Use this to track presence of extension words
                List<int> numberOfBytesToTargetSignal = new List<int>();
                List<int> numberOfBytesToTargetNoise = new List<int>();

                Dictionary<string, int> presentFlagWords = new Dictionary<string, int>();

                int noiseAtIndex = -1;
                List<int> significantBytesList = new List<int>();
                bool printLog = false;
                bool isSSHPacket = false;
                // Makes one pass per present word; bit 31 of a word sets extension and asks for
                // another pass. Each pass records the byte total of that word's fields, plus a key
                // of word number and signal offset mapped to the noise offset.
                while (extension)
                {
                    // Copy the present flags word into a byte array
                    byte[] wordFlags = new byte[4];
                    Array.Copy(packet.Data, start, wordFlags, 0, 4);

                    if (printLog)
                    {
                        logger.Info("===============\npresenterFlags Data:" + BitConverter.ToString(wordFlags));
                    }

                    // Pull the top bit off of each word
                    // to find out if there are more flag words
                    extension = false;
                    start += 4;
                    int lengthSum = 0;
                    int signalAtIndex = -1;
                    int noiseAtWordIndex = -1;

                    // Example with bits 0, 1, 3 and 5 set: lengthSum is 9 at key 3, so
                    // noiseAtIndex is 9; it is 13 at key 5, so signalAtIndex is 13; the word total
                    // is 14.
                    foreach (var kvp in PresentFlagWordBitLengthMapping)
                    {
                        var key = kvp.Key;
                        var length = kvp.Value;
                        // Find out which are available
                        int whichByte = key / 8;  // extract the byte, e.g. byte 1 contains bits 8..15, byte 2 contains bits 16..23
                       
                        byte thisByte = wordFlags[whichByte];
                        var bitIndex = key % 8;
                        var isSet = WFSUtils.IsBitSet(thisByte, bitIndex);

                        if (printLog)
                        {
                            logger.Debug("isSet:" + isSet + " Key: " + key + " and length: " + length + " and thisByte: " + whichByte + " and bitIndex: " + bitIndex + " lengthSum: " + lengthSum);
                        }

                        // Recorded only in the first word, and whether bit 3 is set or not; below,
                        // this offset is where the channel frequency is read.
                        if ((key == 3) && (noiseAtIndex == -1))
                        {
                            noiseAtIndex = lengthSum;
                        }
                        else if ((key == 5) || (key == 12))
                        {
                            if (isSet)
                            {
                                if (printLog)
                                {
                                    logger.Debug("Signal isSet for key (" + key + "): " + isSet + " and position: " + lengthSum);
                                }
                                signalAtIndex = lengthSum;
                            }
                        }
                        else if ((key == 6) || (key == 13))
                        {
                            if (isSet)
                            {
                                noiseAtWordIndex = lengthSum;
                            }
                        }
                        else if ((key == 31) && (isSet))
                        {
                            extension = true;
                        }
                        
                        if (isSet)
                        {
                            lengthSum += length;
                        }
                    }

                    significantBytesList.Add(lengthSum);
                    // A word without signal bits gets -1 after the underscore and a word without
                    // noise bits gets the value -1, e.g. "0_13" → -1.
                    presentFlagWords[presentFlagWords.Count.ToString()+"_"+signalAtIndex.ToString()] = noiseAtWordIndex;
                    if (printLog)
                    {
                        logger.Info("isExtentionPresent: " + extension + "\n==============");
                    }
                }

                // The timestamp, the first field when present, is aligned to 8 bytes from the
                // header start, so after an even number of present words 4 bytes of padding come
                // first.
                if (WFSUtils.IsBitSet(packetData[4], 0))
                {
                    // With two present words start is 12 and rounds up to 16; with one word it is
                    // already 8 and stays 8.
                    start = (start + 7) / 8 * 8;
                }

                int flagIndex = 0, offset = 0;
                int presentFlagWordCount = presentFlagWords.Count;
                
                // The field area after the present words, so the offsets gathered above index into
                // it from 0.
                int remainingPacketLength = rtapHeaderLength - start;
                byte[] remainingPacketData = new byte[remainingPacketLength];
                Array.Copy(packet.Data, start, remainingPacketData, 0, remainingPacketLength);

                List<int> allLoadedSignals = new List<int>();
                foreach (var kvp in presentFlagWords)
                {
                    string keyString = kvp.Key;
                    // The signal offset is taken from the text after '_', e.g. key "1_13" gives
                    // 13.
                    string indexString = keyString.Substring(keyString.IndexOf('_') + 1);
                    int signalIndex = Convert.ToInt32(indexString);
                    int noiseIndex = kvp.Value;

                    if (printLog)
                    {
                        logger.Debug("Looking for Signal at index:" + signalIndex + "  and NoiseAtIdx: " + noiseIndex + " StartIndex: " + offset);
                    }
                    if (signalIndex != -1)
                    {
                        int currSiganlIndex = offset + signalIndex;
                        byte signalByteVal = remainingPacketData[currSiganlIndex];
                        // The hex round trip reads the byte as a signed value: 0xC4 becomes "C4"
                        // and then -60, while 0x2D gives 45.
                        int signalValue = Convert.ToSByte(String.Format("{0:X}", signalByteVal), 16);
                        // Negative readings are RSSI candidates, positive ones are kept as a
                        // fallback, and zero is dropped.
                        if (signalValue < 0)
                        {
                            numberOfBytesToTargetSignal.Add(signalValue);
                            if (printLog)
                            {
                                logger.Debug("signal at index " + offset + " - (" + currSiganlIndex + ") is:" + signalValue + " for hex: " + String.Format("{0:X}", signalByteVal));
                            }
                        }
                        else
                        {
                            if (printLog)
                            {
                                logger.Debug("signal at index " + offset + " - (" + currSiganlIndex + ") is:" + signalValue + " positive for hex: " + String.Format("{0:X}", signalByteVal) + " which is invalid so skipping...");
                            }
                            if (signalValue > 0)
                            {
                                allLoadedSignals.Add(signalValue);
                            }
                        }
                    }
                    else
                    {
                        logger.Error("signal index can't be null...");
                    }

                    if (noiseIndex != -1)   //Noise index
                    {
                        int currNoiseIndex = offset + noiseIndex;
                        byte noiseByteVal = remainingPacketData[currNoiseIndex];
                        int noiseValue = Convert.ToSByte(String.Format("{0:X}", noiseByteVal), 16);
                        if (printLog)
                        {
                            logger.Debug("noise at index " + offset + " - (" + currNoiseIndex + ") is:" + noiseValue);
                        }

                        // Noise values are kept whatever their sign.
                        numberOfBytesToTargetNoise.Add(noiseValue);
                    }

                    var lengthOfThisFlag = significantBytesList[flagIndex];
                    if (printLog)
                    {
                        logger.Debug("PresentFlag=" + flagIndex + " length is:" + lengthOfThisFlag + "  and start of Legth is: " + offset);
                    }
                    offset += lengthOfThisFlag;
                    // The next word's fields are looked for after this word's byte total plus one
                    // byte, e.g. a first word totalling 14 puts the second word's base at 15.
                    offset += 1;
                    flagIndex++;
                }

                int rssi = -100;    //signal
                int noise = -100;

                try
                {
                    if (printLog)
                    {
                        logger.Debug("all signals are: " + string.Join(",", numberOfBytesToTargetSignal));
                    }
                    
                    // With several readings the first one is dropped and the largest of the rest
                    // wins, e.g. [-40, -55, -60] gives -55. A single reading is used as it is.
                    if (numberOfBytesToTargetSignal.Count > 0)
                    {
                        //need to take first number for raw packets caputred on channels!?
                        int firstSignal = -1;
                        if (numberOfBytesToTargetSignal.Count > 1)
                        {
                            firstSignal = numberOfBytesToTargetSignal.First();
                            numberOfBytesToTargetSignal.RemoveAt(0);
                        }
                        
                        numberOfBytesToTargetSignal.Sort();
                        rssi = numberOfBytesToTargetSignal.Last();
                    }

                    // Only positive readings found: the first is negated, e.g. 45 gives -45. A
                    // real reading of exactly -100 also takes this path.
                    if ((rssi == -100) && (allLoadedSignals.Count > 0)) //No negative BA_ANT Signals found
                    {
                        rssi = (-1) * allLoadedSignals.First();
                    }
                }
                catch (Exception)
                {
                    logger.Error("can't determine signal");
                }

                try
                {
                    // The largest noise value wins; with none, noise stays -100.
                    numberOfBytesToTargetNoise.Sort();
                    if (numberOfBytesToTargetNoise.Count > 0)
                    {
                        noise = numberOfBytesToTargetNoise.Last();
                    }
                }
                catch (Exception)
                {
                    logger.Error("can't determine noise");
                }
                int channelFrequencyHeader = noiseAtIndex;
                // Read at the offset recorded at bit 3 of the first word, e.g. bytes 9–10 in the
                // example above.
                int rawChannelFreq = BitConverter.ToInt16(remainingPacketData, channelFrequencyHeader);

                //now create packet header from rtap
                packetData = new byte[packet.Data.Length - rtapHeaderLength];
                Array.Copy(packet.Data, rtapHeaderLength, packetData, 0, packetData.Length);

                // and get started

                offset = 0;  //reset to zero
                // do we have a valid packet?
                if (packetData.Length == 0)
                {
                    ++failedToProcessPacketsCount;
                    return;
                }

                if (printLog)
                {
                    logger.Debug("RSSI: " + rssi + " and Noise: " + noise);
                }

                if (version == 0) // type = 0 for management, subtype = 8 for beacons
                {
                    if (type == 8 || type == 5) //probe requests can be ignored!
                    {
                        // Skips frame control, duration and the first address, so the six bytes
                        // read next are at frame offset 10.
                        offset += 2;
                        offset += 2;
                        offset += 6;

                        // figure out where the BSSID is
                        string bssid;
                        try
                        {
                            bssid = BitConverter.ToString(packetData, offset, 6);
                            offset += 6;
                            bssid = bssid.Replace("-", ":");
                        }
                        catch (Exception)
                        {
                            ++failedToProcessPacketsCount;
                            return;
                        }

                        
                        // Brings offset to 24, past the third address and sequence control. The
                        // reads below use the fixed indexes 24 and 36 instead.
                        offset += 6;
                        offset += 2; // sequence number isn't interesting

                        //also parse channel
                        var wirelessAP = new WirelessAPInfo();
                        wirelessAP.BSSID = bssid;
                        // RSSI is kept as text; "-100" stands for no reading, and the merge below
                        // compares against that text.
                        wirelessAP.RSSI = rssi.ToString() ?? String.Empty;
                        wirelessAP.Noise = (noise.ToString() ?? String.Empty);
                        wirelessAP.Channel = WIFiScanner.WirelessInfo.ConvertFrequencyToChannel(rawChannelFreq).ToString()?? string.Empty;
                        wirelessAP.ChannelBand = WIFiScanner.WirelessInfo.ConvertFreqencyToBand(rawChannelFreq);
                        wirelessAP.IsLoadedFromFile = true;

                        // now timestamp and beacon data
                        byte[] beaconData = new byte[12];
                        // 36 bytes is the 24-byte header plus 12 fixed bytes: 8 of timestamp, 2 of
                        // interval and 2 of capability.
                        if (packetData.Length < 36)
                        {
                            ++failedToProcessPacketsCount;
                            return;
                        }
                        Array.Copy(packetData, 24, beaconData, 0, 12);
                        try
                        {
                            ulong uTs = BitConverter.ToUInt64(beaconData, 0);
                            double timeStampInMilliSeconds = uTs;
                            // A value too large for TimeSpan is only logged and leaves TimeStamp
                            // unset, which the null check below turns into a failed packet. The
                            // format gives text such as "3d 04:05:06".
                            if (timeStampInMilliSeconds >= TimeSpan.MaxValue.TotalMilliseconds)
                            {
                                logger.Debug("Timestamp is way beyond the limit...");
                            }
                            else {
                                wirelessAP.TimeStamp = (WFSUtils.getTimespanFromUlong(uTs)).ToString("d'd 'hh':'mm':'ss");
                            }
                        }
                        catch (Exception ex)
                        {
                            logger.Error("Failed to get Time stamp: " + ex);
                        }

                        if (wirelessAP.TimeStamp == null)
                        {
                            ++failedToProcessPacketsCount;
                            return;
                        }

                        int beacon = (int)(BitConverter.ToUInt16(beaconData, 8));
                        // Multiplies the interval by 1.024, so 100 gives 102.4.
                        wirelessAP.BeaconInterval = ((double)beacon) * 1.024;
                        // Capability bytes in frame order as hex, e.g. 0x31 0x04 gives "3104".
                        wirelessAP.CapabilityHex = BitConverter.ToString(beaconData, 10, 2).Replace("-", "");

                        if (printLog)
                        {
                            logger.Debug(packetNumber.ToString() + ": BeaconInterval: " + wirelessAP.BeaconInterval + ", channelFrequency: " + rawChannelFreq + ", signal: " + rssi.ToString() + ", noise: " + noise.ToString() + ", bssid: " + bssid + ", channel: " + wirelessAP.Channel + ", capahex: "+wirelessAP.CapabilityHex);
                        }

                        // Leaves out the last 4 bytes of the frame. A frame of 36 to 39 bytes
                        // gives a negative size here, and the outer catch logs the exception
                        // without counting it.
                        byte[] ieData = new byte[packetData.Length - (36 + 4)];
                        Array.Copy(packetData, 36, ieData, 0, ieData.Length);
                        wirelessAP.rawIEData = ieData;
                        // Space-separated hex text, e.g. "00 04 01 02 03 04".
                        wirelessAP.ieData = BitConverter.ToString(ieData).Replace("-", " ");
                        wirelessAP.Authentication = "";
                        wirelessAP.Encryption = "";
                        wirelessAP.NetworkType = "";
                        wirelessAP.IBSS = "";
                        try
                        {
                            // The packet's capture seconds turned into milliseconds.
                            wirelessAP.TimeInMillis = ((long)packet.Seconds * 1000);
                        }
                        catch (Exception)
                        {
                            logger.Error("Unable to set LastSeen (Seconds from packet) so defaulting to current date time....");
                            wirelessAP.TimeInMillis = WFSUtils.CurrentTimeMillis();
                        }

                        try
                        {
                            // A repeat BSSID in the same batch replaces the stored entry but keeps
                            // the older RSSI when the new frame had no reading.
                            if (LoadedAPsMapping.ContainsKey(wirelessAP.BSSID))
                            {
                                var existingAP = LoadedAPsMapping[wirelessAP.BSSID];
                                if (wirelessAP.RSSI == ((-100).ToString() ?? string.Empty))
                                {
                                    wirelessAP.RSSI = existingAP.RSSI;
                                }
                                LoadedAPsMapping[wirelessAP.BSSID] = wirelessAP;
                            }
                            else
                            {
                                LoadedAPsMapping.Add(wirelessAP.BSSID, wirelessAP);
                                // The guard is needed because after a timed report a known BSSID
                                // goes through this branch again.
                                if (uniqueBSSIDs.IndexOf(wirelessAP.BSSID) < 0)
                                {
                                    uniqueBSSIDs.Add(wirelessAP.BSSID);
                                }
                            }
                            // Checked only after a frame is stored, so a quiet stretch delays the
                            // report until the next accepted frame. Clearing after the report
                            // means each batch holds only BSSIDs seen since the previous one.
                            if (WFSUtils.ToUnixTimestamp(DateTime.Now) - WFSUtils.ToUnixTimestamp(parseStartTime) >= 2)
                            {
                                parseStartTime = DateTime.Now;
                                logger.Info(NumberPacketsToParseBeforeReporting+"Packets processed, reporting: "+ LoadedAPsMapping.Count+" networks...");
                                ReportNetworks(LoadedAPsMapping.Values.ToList());
                                LoadedAPsMapping.Clear();
                            }
                        }
                        catch (Exception ex)
                        {
                            logger.Error("Unable to parse IEData, packet will be ignored: " + ex.Message);
                            ++failedToProcessPacketsCount;
                        }
                    }
                }
                else
                {
                    logger.Error("Ignoring this frame as it is not IEEE 802.11 Beacon frame...");
                    ++failedToProcessPacketsCount;
                    return;
                }

            }
            catch (Exception ex)
            {
                logger.Error("Error in packet parsing: " + ex.Message);
            }
        }
    }
}
