/*
 * Splits a raw buffer of 802.11 information elements into number/length/data records and turns
 * each record into a tree of IEElement nodes for display, while filling summary fields of a
 * TypeNSettings object. Parse drives the work: BuildInformationElements cuts the buffer, then a
 * switch on each element number hands the payload to one of the Parse helpers here, to IEUtils, to
 * IEExtensionTagParsing or to a vendor class chosen by OUI. Helpers that take settings share the
 * single instance Parse created, except nested RSN profiles, so values such as the primary
 * channel, SSID, WPS flag and amendment letters build up across elements, and later elements can
 * read or overwrite what earlier ones set. Bad lengths are mostly shown as an "Error" child node
 * rather than thrown, and the riskier calls are wrapped in try/catch and logged. At the end every
 * element node is moved under one "Tagged Parameters" root node.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using WiFiScanner;
using WiFiScanner.Classes.wlan;

namespace ManagedWifi
{
    /// <summary>
    /// Keeps no per-call state in fields; each parse works only on the byte arrays, nodes and
    /// settings object passed in.
    /// </summary>
    public static class IeParser
    {
        /// <summary>
        /// Shared logger; exceptions from the wrapped element parsers are written here instead of
        /// propagating, so one bad element doesn't stop the rest of the buffer from being parsed.
        /// </summary>
        private static readonly log4net.ILog _logger =
            log4net.LogManager.GetLogger(typeof(IeParser));

        private static readonly WFSManager wfsm = WFSManager.sharedManager();

        /// <summary>
        /// Parses the information elements.
        /// </summary>
        /// <param name="ies">The raw information elements.</param>
        /// <param name="apDetails">The access point details.</param>
        public static TypeNSettings Parse(byte[] ies, WirelessAPInfo apDetails = null)
        {
            // A null or empty buffer returns null, which is the same result as a buffer holding
            // none of the element kinds that clear TagsParsingCompleted, so callers can't tell
            // these cases apart from the return value alone.
            if (ies == null || ies.Length == 0)
            {
                return null;
            }

            // The buffer is cut into records once, before any interpretation; a truncated last
            // element still shows up here with whatever bytes were available.
            var informationElements = BuildInformationElements(ies);
            var settings = new TypeNSettings();
            // Starts true and is cleared by country (7), HT capabilities (45), RSN (48), HT
            // operation (61), vendor-specific (221, only when its parser returns) and extension
            // (255) elements; the final return gives back settings only if at least one of these
            // was seen. E.g. a buffer with only SSID, rates and DS parameter set returns null even
            // though settings was filled.
            var TagsParsingCompleted = true;

            foreach (var informationElement in informationElements)
            {
                // One display node per element: ID is the decimal tag number, Length reads like "3
                // Bytes" and IEName comes from IEUtils by number. It is added to ParsedElements
                // before its children are filled; the list holds the reference, so later changes
                // still show.
                IEElement childElm = new IEElement();
                childElm.ID = informationElement.ItsNumber.ToString() ?? "";
                childElm.IEData = informationElement.ItsData;
                childElm.Length = informationElement.ItsLength.ToString() + " Bytes";
                childElm.IEName = IEUtils.GetIEName(informationElement.ItsNumber);
                settings.ParsedElements.Add(childElm);

                // Children are ordered Number, Length, then whatever the tag parser adds, then
                // Data, which is built here but only appended after the switch.
                IEElement SubIEELm = new IEElement();
                SubIEELm.IEName = "Number";
                SubIEELm.IEDetails = informationElement.ItsNumber.ToString() ?? "";
                childElm.ChildElements.Add(SubIEELm);


                IEElement dataElement = new IEElement();

                dataElement.IEName = "Data";
                // Hex dump of the payload without separators, e.g. bytes 01 82 give "0x0182"; an
                // empty payload gives just "0x".
                dataElement.IEDetails = "0x" + BitConverter.ToString(informationElement.ItsData).Replace("-", "");

                IEElement topIEElm = new IEElement();
                topIEElm.IEName = "Length";
                topIEElm.IEDetails = childElm.Length;
                childElm.ChildElements.Add(topIEElm);

                //not implemented
                childElm.IEDetails = "Parsing not yet implemented";

                // Moving on to the specific parts
                switch (informationElement.ItsNumber)
                {
                    // Cases that set IEDetails to "" replace the "Parsing not yet implemented"
                    // default. Cases that don't, and tag numbers with no case at all, keep that
                    // default unless their helper writes a summary, e.g. 3, 6, 10 and 127 on short
                    // or empty input.
                    case 0x00:
                        childElm.IEDetails = "";
                        // Writes settings.SSID through IEUtils; nested Multiple BSSID profiles
                        // reuse the same helper and then restore the value set here.
                        IEUtils.PopulateSSID(childElm, informationElement.ItsData, settings);
                        break;
                    case 0x01:
                        childElm.IEDetails = "";
                        // Besides the child nodes, sets settings.minRate from the first rate byte
                        // and settings.SupportedRates from the entries marked with B.
                        ParseSuppRates(childElm, informationElement.ItsData, settings);

                        break;
                    case 0x02:
                        //Frequency-Hopping(FH) Parameter Set 
                        childElm.IEDetails = "";
                        ParseFHParameter(childElm, informationElement.ItsData);
                        break;
                    case 0x03:
                        //DS Parameter Set
                        ParseDSParameterSet(childElm, informationElement.ItsData, settings);
                        break;
                    case 0x04:
                        //CF Parameter Set 
                        childElm.IEDetails = "";
                        ParseCFInformationData(childElm, informationElement.ItsData);
                        break;
                    case 0x05:
                        //Traffic Indication Map (TIM)
                        childElm.IEDetails = "";
                        ParseTrafficIndicationData(childElm, informationElement.ItsData);
                        break;
                    case 0x06:
                        //IBSS Parameter Set 
                        ParseIBSSInformationData(childElm, informationElement.ItsData);
                        break;
                    case 0x07:
                        //Country
                        ParseCountyInformationData(childElm, informationElement.ItsData);
                        // Read straight from the payload, separate from
                        // ParseCountyInformationData's 6-byte minimum, so a 2 to 5 byte element
                        // still sets CountryCode while its node shows only an Error child. The
                        // first two bytes are decoded as ASCII, e.g. 0x55 0x53 gives "US".
                        if (informationElement.ItsData.Length >= 2)
                        {
                            settings.CountryCode = System.Text.Encoding.ASCII.GetString(informationElement.ItsData, 0, 2);
                        }
                        // Amendment letters are recorded per element kind: "d" here, "h" for 32,
                        // "r" for 54, "k" for 70, "s" for 113, "e" for 191 and from QBSS and some
                        // vendor elements, "i" from RSN when a group cipher is present. Each
                        // occurrence calls Add again.
                        settings.Amendments.Add("d");
                        TagsParsingCompleted = false;
                        break;
                    case 0x08:
                        //Hopping Pattern Parameters
                        childElm.IEDetails = "";
                        ParseHoppingParameterData(childElm, informationElement.ItsData);
                        break;
                    case 0x09:
                        //Hopping Pattern Table
                        childElm.IEDetails = "";
                        ParseHoppingTableData(childElm, informationElement.ItsData);
                        break;
                    case 0x0A:
                        //Request
                        ParseTagRequestData(childElm, informationElement.ItsData);
                        break;
                    case 0x0B:
                        //QBSS Load Element (QLE):
                        childElm.IEDetails = "";
                        // Fills ConnectedClients and ChannelUtilization and adds amendment "e"
                        // when the payload is 4 or 5 bytes long.
                        ParseQBSSLoadData(childElm, informationElement.ItsData, settings);
                        break;
                    case 0x20:
                        //Local Power Constraint
                        settings.Amendments.Add("h");
                        ParsePowerConstraintData(childElm, informationElement.ItsData, settings);
                        break;
                    case 0x23:
                        //TPC Report
                        ParseTPCReportData(childElm, informationElement.ItsData, settings);
                        break;
                    case 0x2A:
                        //ERP Information
                        childElm.IEDetails = "";
                        ParseERPInformationData(childElm, informationElement.ItsData, settings);
                        break;
                    case 45:
                        //HT Capabilities
                        childElm.IEDetails = "";
                        // Needs exactly 26 bytes; any other length gets only the hex summary and
                        // an Error child.
                        ParseHTCapabilitiesData(childElm, informationElement.ItsData, settings);
                        TagsParsingCompleted = false;
                        break;
                    // Sent to the same one-byte ERP parser as tag 0x2A, so both numbers give
                    // identical child layouts.
                    case 0x2F:
                        //ERP Information
                        childElm.IEDetails = "";
                        ParseERPInformationData(childElm, informationElement.ItsData, settings);
                        break;
                    case 0x30:
                        //RSN Information Element (RSN IE)
                        childElm.IEDetails = "";
                        // Also sets settings.GCE and, through IEUtils, the pairwise ciphers and
                        // AKMs from the bytes after the group cipher.
                        ParseRSNInformationElementData(childElm, informationElement.ItsData, settings);
                        TagsParsingCompleted = false;
                        break;
                    case 0x32:
                        //Extended Supported Rates
                        childElm.IEDetails = "";
                        ParseExtendedSupportedRates(childElm, informationElement.ItsData, settings);
                        break;
                    case 0x33:
                        //AP Channel Report
                        childElm.IEDetails = "";
                        ParseAPChannelReport(childElm, informationElement.ItsData, settings);
                        break;
                    case 0x36: //54
                        //Mobility Domain
                        childElm.IEDetails = "";
                        settings.Amendments.Add("r");
                        // The "r" amendment is recorded before parsing, so it is kept even if the
                        // helper throws and the exception is logged.
                        try
                        {
                            ParseMobilityDomainData(childElm, informationElement.ItsData, settings);
                        }
                        catch (Exception ex1)
                        {
                            _logger.Error(ex1);
                        }

                        break;
                    case 0x3C:
                        //Extended Channel Switch
                        ParseExtendedChannelSwitchData(childElm, informationElement.ItsData, settings);
                        break;
                    case 61:
                        //HT Operations
                        childElm.IEDetails = "";
                        // Element order matters for the primary channel: this helper only fills
                        // PrimaryChannel while it is still 0, whereas tag 3 always overwrites it,
                        // whether it comes before or after.
                        ParseHTInformationData(childElm, informationElement.ItsData, settings);
                        TagsParsingCompleted = false;
                        break;
                    case 0x46:
                        //Radio Management Capabilities
                        settings.Amendments.Add("k");
                        break;
                    case 0x47:
                        //Multiple BSSID
                        try
                        {
                            // Multiple BSSID walks nested subelements by raw indexing; an index
                            // past the end on truncated data throws and is caught here, so later
                            // elements still parse.
                            ParseMultipleBSSIDData(childElm, informationElement.ItsData, settings);
                        }
                        catch (Exception ex2)
                        {
                            _logger.Error(ex2);
                        }

                        break;
                    case 0x55:
                        // Not wrapped; ParseMultipleBSSIDIndex checks for 3 bytes itself and reads
                        // only indexes 0 to 2.
                        ParseMultipleBSSIDIndex(childElm, informationElement.ItsData, settings);
                        break;
                    case 0x71:
                        //Fine Timing Measurment
                        settings.Amendments.Add("s");
                        break;
                    case 127:
                        ParseExtendedCapabilities(childElm, informationElement.ItsData, settings);
                        break;
                    case 0x85:
                        //Cisco CCX1 CKIP + Device Name
                        childElm.IEDetails = "";
                        IECISCOVendorElm.PopulateCISCO_CCX1Element(childElm, informationElement.ItsData, settings);
                        break;
                    case 0x96:
                        childElm.IEDetails = "";
                        // Tag 150 goes through the same OUI-based vendor parser as tag 221, so its
                        // first three bytes are treated as an OUI; unlike 221 it doesn't clear
                        // TagsParsingCompleted.
                        ParseVendorOUIData(childElm, informationElement.ItsData, settings);
                        break;
                    case 0xBF:
                        settings.Amendments.Add("e");
                        ParseVHTCapabilityData(childElm, informationElement.ItsData, settings);
                        break;
                    case 0xC0:
                        //VHT Operation
                        ParseVHTOperationData(childElm, informationElement.ItsData, settings);
                        break;
                    case 0xC9:
                        PraseRNRData(childElm, informationElement.ItsData, settings); 
                        break;
                    case 0xDD:
                        // TagsParsingCompleted is cleared only after the vendor parser returns, so
                        // a vendor element that throws doesn't by itself cause settings to be
                        // returned.
                        try
                        {
                            childElm.IEDetails = "";

                            ParseVendorOUIData(childElm, informationElement.ItsData, settings);
                            TagsParsingCompleted = false;
                        }
                        catch (Exception ex3)
                        {
                            _logger.Error(ex3);
                        }

                        break;
                    case 0xFF: //255
                    {
                        //Extension Tags
                        try
                        {
                            // The first payload byte is the extension ID. An empty payload makes
                            // this index throw; the outer catch logs it and the flag below is
                            // still cleared.
                            var extID = informationElement.ItsData[0];
                            var extTagNumber = new IEElement {IEName = "Ext Tag Number", IEDetails = extID.ToString() ?? ""};
                            childElm.ChildElements.Add(extTagNumber);

                            // Six extension IDs get a dedicated parser; any other ID keeps the
                            // "Parsing not yet implemented" summary with just the Ext Tag Number
                            // child.
                            switch (extID)
                            {
                            case 0x23:
                                try
                                {
                                    // isHEOpPresent is set on HE Capabilities before its parser
                                    // runs, so it stays true even if parsing throws.
                                    settings.isHEOpPresent = true;
                                    childElm.IEDetails = "HE Capabilities";
                                    // IEName is rewritten to "Ext Tag: " plus the summary,
                                    // replacing the name IEUtils gave for tag 255; every case
                                    // below follows the same pattern.
                                    childElm.IEName = "Ext Tag: " + childElm.IEDetails;
                                    extTagNumber.IEDetails = "HE Capabilities (35)";
                                    IEExtensionTagParsing.ParseExtTagHECapabilities(childElm, informationElement.ItsData, settings, apDetails);
                                }
                                catch (Exception ex5)
                                {
                                    _logger.Error(ex5);
                                }

                                break;
                            case 0x24:
                                try
                                {
                                    childElm.IEDetails = "HE Operation";
                                    extTagNumber.IEDetails = "HE Operation (36)";
                                    childElm.IEName = "Ext Tag: " + childElm.IEDetails;
                                    // Unlike HE Capabilities, this case sets no presence flag and
                                    // passes no apDetails.
                                    IEExtensionTagParsing.ParseExtTagHEOperation(childElm, informationElement.ItsData, settings);
                                }
                                catch (Exception ex5)
                                {
                                    _logger.Error(ex5);
                                }

                                break;
                            case 0x37:
                                try
                                {
                                    childElm.IEDetails = "Multiple BSSID Configuration";
                                    extTagNumber.IEDetails = "Multiple BSSID Configuration (55)";
                                    childElm.IEName = "Ext Tag: " + childElm.IEDetails;
                                    IEExtensionTagParsing.ParseExtTagMultiBSSID(childElm, informationElement.ItsData, settings);
                                }
                                catch (Exception ex2)
                                {
                                    _logger.Error(ex2);
                                }

                                break;
                            case 0x3B:
                                try
                                {
                                    childElm.IEDetails = "HE 6GHz Band Capabilities";
                                    extTagNumber.IEDetails = childElm.IEDetails + " (59)";
                                    childElm.IEName = "Ext Tag: " + childElm.IEDetails;
                                    IEExtensionTagParsing.ParseExtTag6GHzBandCapabilityInfo(childElm, informationElement.ItsData, settings);
                                }
                                catch (Exception ex7)
                                {
                                    _logger.Error(ex7);
                                }

                                break;
                            case 0x6C:
                                try
                                {
                                    // EHT Capabilities and EHT Operation both set isEHTOpPresent,
                                    // so either one alone marks EHT as present.
                                    settings.isEHTOpPresent = true;
                                    childElm.IEDetails = "EHT Capabilities (802.11be D3.0)";
                                    extTagNumber.IEDetails = childElm.IEDetails + " (108)";
                                    childElm.IEName = "Ext Tag: " + childElm.IEDetails;
                                    IEExtensionTagParsing.ParseExtTagEHTCapabilities(childElm, informationElement.ItsData, settings, apDetails);
                                }
                                catch (Exception ex8)
                                {
                                    _logger.Error(ex8);
                                }

                                break;
                            case 0x6A:
                                try
                                {
                                    settings.isEHTOpPresent = true;
                                    childElm.IEDetails = "EHT Operation (802.11be D3.0)";
                                    extTagNumber.IEDetails = childElm.IEDetails + " (106)";
                                    childElm.IEName = "Ext Tag: " + childElm.IEDetails;
                                    IEExtensionTagParsing.ParseExtTagEHTOperations(childElm, informationElement.ItsData, settings, apDetails);
                                }
                                catch (Exception ex9)
                                {
                                    _logger.Error(ex9);
                                }

                                break;
                            }
                        }
                        catch (Exception ex10)
                        {
                            _logger.Error(ex10);
                        }

                        TagsParsingCompleted = false;
                        break;
                    }
                }

                // Appended after the switch, so the raw Data node is always the last child, below
                // whatever the tag parser added.
                childElm.ChildElements.Add(dataElement);
            }

            //show all ie for every network for now
            {
                // Count is read before ParsedElements is replaced, so 12 parsed elements give "12
                // Parameters"; Length is the whole input buffer, including every two-byte header.
                var parsedElements = new IEElement();
                parsedElements.ID = "-999";
                parsedElements.Length = ies.Length.ToString() + " Bytes";
                parsedElements.IEName = "Tagged Parameters";
                parsedElements.IEDetails = settings.ParsedElements.Count.ToString() + " Parameters";

                List<IEElement> parentElemnts = new List<IEElement>();
                parentElemnts.Add(parsedElements);

                // The collected element nodes become the root's children, and ParsedElements is
                // replaced by a one-item list holding only the root, so consumers see a single
                // top-level node.
                parsedElements.ChildElements =
                    new ObservableCollection<IEElement>(settings.ParsedElements as IEnumerable<IEElement>);
                settings.ParsedElements = parentElemnts;
            }

            return TagsParsingCompleted ? null : settings;
        }


        /// <summary>
        /// Builds the information elements.
        /// </summary>
        /// <param name="ies">The ies.</param>
        /// <returns></returns>
        public static IEnumerable<InformationElement> BuildInformationElements(byte[] ies)
        {
            // Walks the buffer as back-to-back [number][length][payload] records, e.g. 00 03 61 62
            // 63 01 01 82 gives element 0 with three bytes at offset 0 and element 1 with one byte
            // at offset 5, and the loop stops at offset 8. Truncation never throws out of here; it
            // logs and returns the records built so far.
            var informationElements = new List<InformationElement>();

            int addedLenght;
            // Each step adds the payload length plus the two header bytes; addedLenght is always
            // assigned in the body before the increment first runs.
            for (var index = 0; index < ies.Length; index += addedLenght + 2)
            {
                // A single leftover byte can't hold both number and length, so parsing stops there
                // without adding a record.
                if (index + 1 >= ies.Length)
                {
                    _logger.Error("Incomplete IE header at offset " + index + ", no more parsing.");
                    break;
                }

                var info = new InformationElement();

                info.ItsNumber = ies[index];
                info.ItsLength = ies[index + 1];
                // Sized from the declared length, 0 to 255; a zero length gives an empty array,
                // and the next record starts two bytes further on.
                info.ItsData = new byte[info.ItsLength];

                int currentLength = info.ItsLength;
                try
                {
                    // Array.Copy throws when fewer than ItsLength bytes follow the header, which
                    // sends a truncated last element to the recovery path below.
                    Array.Copy(ies, index + 2, info.ItsData, 0, info.ItsLength);
                }
                catch (Exception ex)
                {
                    _logger.Error("Looks like incomplete IE data is received.." + ex.Message);

                    // in this case we just copy the remaining data in response to this particular IE
                    // and exit the loop, we expect NOT to have anymore IEs after this corrupt IE string

                    var rem = ies.Length - index;
                    // Recovery trace: buffer 00 05 61 62 at offset 0 gives rem 4, a four-byte
                    // array whose first two bytes are 61 62, and currentLength 4, so the next
                    // index is 0+4+2=6, past the end, and the loop ends. ItsLength keeps the
                    // declared 5.
                    _logger.Error("Remaining length is: " + rem + " whereas expected was: " + info.ItsLength);
                    info.ItsData = new byte[rem]; //lets copy remaining ies for later usage
                    currentLength = rem;
                    // try to read what we have, continue after this (theoretically the last IE)
                    try
                    {
                        Array.Copy(ies, index + 2, info.ItsData, 0, rem - 2);
                    }
                    catch
                    {
                        _logger.Error("second attempt failed, no more parsing and loop will be terminated...");
                        // If even the shorter copy fails, the partial record is dropped rather
                        // than added.
                        break;
                    }
                }

                informationElements.Add(info);
                // This is the declared length normally and the remaining-byte count after
                // recovery, and in that case the next index lands past the end of the buffer.
                addedLenght = currentLength;
            }

            return informationElements;
        }

        /// <summary>
        /// Each payload byte becomes one "Supported Rate:" child formatted by
        /// IEUtils.GetSupportedRateDisplayValue, and the parent summary joins them with ", " and
        /// adds " Mbit/sec". An empty payload only adds an Error child and leaves settings
        /// untouched.
        /// </summary>
        public static void ParseSuppRates(IEElement parentElm, byte[] data, TypeNSettings settings)
        {
            var dataLen = data.Length;
            if (dataLen < 1)
            {
                IEElement child = new IEElement();
                child.IEName = "Error";
                child.IEDetails = "Tag length is too short, must be greater than 0.";
                parentElm.ChildElements.Add(child);
            }
            else
            {
                int index = 0;
                var rates = new List<string>();

                foreach (var t in data)
                {
                    int receivedByte = t;
                    IEElement child = new IEElement();
                    child.IEName = "Supported Rate:";
                    child.IEDetails = IEUtils.GetSupportedRateDisplayValue(receivedByte);
                    // Only the first byte sets minRate, with any "(B)" marker removed and the text
                    // trimmed; the byte order in the element decides which rate that is.
                    if (index == 0)
                    {
                        string rt = child.IEDetails;
                        rt = rt.Replace("(B)", "");
                        settings.minRate = rt.Trim();
                    }

                    rates.Add(child.IEDetails);
                    parentElm.ChildElements.Add(child);
                    index++;
                }

                parentElm.IEDetails = string.Join(", ", rates) + " Mbit/sec";
                // Keeps only display strings containing the letter B, joined with ", "; if none
                // qualify it becomes an empty string.
                settings.SupportedRates = string.Join(", ", rates.FindAll(item => item.Contains("B")));
            }
        }

        /// <summary>
        /// Needs at least 5 bytes: a signed 16-bit dwell time from bytes 0-1, read by BitConverter
        /// in the host's byte order, then hop set, pattern and index as single bytes 2, 3 and 4.
        /// Extra bytes are ignored and no summary is written, so the caller's empty IEDetails
        /// stays.
        /// </summary>
        public static void ParseFHParameter(IEElement parentElm, byte[] data)
        {
            var dataLen = data.Length;
            if (dataLen < 5)
            {
                IEElement child = new IEElement();
                child.IEName = "Error";
                child.IEDetails = @"Tag length is too short, must be >= 5.";
                parentElm.ChildElements.Add(child);
            }
            else
            {
                IEElement child = new IEElement();
                child.IEName = "Dwell Time";
                child.IEDetails = BitConverter.ToInt16(data, 0).ToString() ?? "";
                parentElm.ChildElements.Add(child);

                child = new IEElement();
                child.IEName = "Hop Set";
                int tmp = data[2];
                child.IEDetails = tmp.ToString() ?? "";
                parentElm.ChildElements.Add(child);

                child = new IEElement();
                child.IEName = "Hop Pattern";
                tmp = data[3];
                child.IEDetails = tmp.ToString() ?? "";
                parentElm.ChildElements.Add(child);

                child = new IEElement();
                child.IEName = "Hop Index";
                tmp = data[4];
                child.IEDetails = tmp.ToString() ?? "";
                parentElm.ChildElements.Add(child);
            }
        }


        /// <summary>
        /// Only byte 0 is read, and longer payloads are accepted with their extra bytes ignored.
        /// The channel goes into settings.PrimaryChannel unconditionally; ParseHTInformationData
        /// fills it only while it is still 0.
        /// </summary>
        public static void ParseDSParameterSet(IEElement parentElm, byte[] data, TypeNSettings settings)
        {
            var dataLen = data.Length;
            if (dataLen < 1)
            {
                IEElement child = new IEElement();
                child.IEName = "Error";
                child.IEDetails = @"Tag length " + data.Length + " is wrong, must be 1.";
                parentElm.ChildElements.Add(child);
            }
            else
            {
                var child = new IEElement();
                child.IEName = "Channel Number";
                var tmp = data[0];
                child.IEDetails = tmp.ToString() ?? "";
                settings.PrimaryChannel = tmp;
                parentElm.ChildElements.Add(child);
                parentElm.IEDetails = child.IEName + ": " + child.IEDetails;
            }
        }

        /// <summary>
        /// Requires exactly 6 bytes: count (0), period (1), max duration (2-3) and duration
        /// remaining (4-5), the last two as signed 16-bit values in host byte order. The summary
        /// joins "Name: value" pairs with " | ".
        /// </summary>
        public static void ParseCFInformationData(IEElement parentElm, byte[] data)
        {
            var dataLen = data.Length;
            if (dataLen != 6)
            {
                IEElement child = new IEElement();
                child.IEName = "Error";
                child.IEDetails = @"Tag length " + data.Length + " is wrong, must be = 6.";
                parentElm.ChildElements.Add(child);
            }
            else
            {
                IEElement child = new IEElement();
                child.IEName = "CFP Count";
                var tmp = data[0];
                child.IEDetails = tmp.ToString() ?? "";
                parentElm.ChildElements.Add(child);
                parentElm.IEDetails = child.IEName + ": " + child.IEDetails;

                child = new IEElement();
                child.IEName = "CFP Period";
                tmp = data[1];
                child.IEDetails = tmp.ToString() ?? "";
                parentElm.ChildElements.Add(child);
                parentElm.IEDetails += " | " + child.IEName + ": " + child.IEDetails;


                child = new IEElement();
                child.IEName = "CFP Max Duration";
                child.IEDetails = BitConverter.ToInt16(data, 2).ToString() ?? "";
                parentElm.ChildElements.Add(child);
                parentElm.IEDetails += " | " + child.IEName + ": " + child.IEDetails;


                child = new IEElement();
                child.IEName = "CFP Dur Remaining";
                child.IEDetails = BitConverter.ToInt16(data, 4).ToString() ?? "";
                parentElm.ChildElements.Add(child);
                parentElm.IEDetails += " | " + child.IEName + ": " + child.IEDetails;
            }
        }

        /// <summary>
        /// Requires at least 4 bytes: DTIM count, DTIM period, a bitmap control byte at offset 2
        /// and bitmap bytes from offset 3 on. The summary shows only the two DTIM values.
        /// </summary>
        public static void ParseTrafficIndicationData(IEElement parentElm, byte[] data)
        {
            var dataLen = data.Length;
            if (dataLen < 4)
            {
                IEElement child = new IEElement();
                child.IEName = "Error";
                child.IEDetails = @"Tag length " + data.Length + " is too short, must be >= 4";
                parentElm.ChildElements.Add(child);
            }
            else
            {
                IEElement child = new IEElement();
                child.IEName = "DTIM Count";
                var tmp = data[0];
                child.IEDetails = tmp.ToString() ?? "";
                parentElm.ChildElements.Add(child);
                parentElm.IEDetails = child.IEName + ": " + child.IEDetails;
                child = new IEElement();
                child.IEName = "DTIM Period";
                tmp = data[1];
                child.IEDetails = tmp.ToString() ?? "";
                parentElm.ChildElements.Add(child);
                parentElm.IEDetails += " | " + child.IEName + ": " + child.IEDetails;

                IEElement bm = new IEElement();
                bm.IEName = "Bitmap Control";
                // The control byte gets its own node showing the raw byte in hex, and its bit
                // fields are hung beneath it rather than on the element node.
                bm.IEDetails = string.Format("0x{0:X2}", data[2]);
                parentElm.ChildElements.Add(bm);
                child = new IEElement(); //bm->multicast
                child.IEName = "Multicast";
                // Bit 0 of byte 2 is reported through IEUtils.GetBitValue; the child's name is
                // then replaced by IEUtils' text rendering of that bit position, so the readable
                // label lives in IEDetails.
                child.IEDetails = child.IEName + ": " + IEUtils.GetBitValue(data[2], 0);
                child.IEName = IEUtils.ConvertByteToTextFormat(new[] {data[2]}, 0, 0);
                bm.ChildElements.Add(child);

                var so = "0" + Convert.ToString(data[3], 2).Substring(1);
                child = new IEElement(); //bm->bitMapOffset
                child.IEName = "Bitmap Offset";
                child.IEDetails = child.IEName + ": " + BitConverter.ToString(data, 3, 1);
                child.IEName = IEUtils.ConvertByteToTextFormat(new[] {data[3]}, 1, 6);
                bm.ChildElements.Add(child);

                so = "";
                // Hex of every byte from offset 3 to the end, e.g. 00 01 FF gives "0x0001FF"; a
                // 4-byte element gives a single byte here.
                for (var index = 3; index < data.Length; index++)
                {
                    so += $"{data[index]:X2}";
                }

                child = new IEElement(); //bm->vitualBitmap
                child.IEName = "Partial Virtual Bitmap";
                child.IEDetails = "0x" + so;
                parentElm.ChildElements.Add(child);
            }
        }

        /// <summary>
        /// Exactly one byte is accepted. Bits 0, 1 and 2 each become a Set/Not set child under an
        /// "ERP Information" node that shows the byte in hex; the element summary shows only the
        /// Barker preamble bit.
        /// </summary>
        public static void ParseERPInformationData(IEElement parentElm, byte[] data, TypeNSettings settings)
        {
            var dataLen = data.Length;
            if (dataLen != 1)
            {
                IEElement child = new IEElement();
                child.IEName = "Error";
                child.IEDetails = @"Tag length " + data.Length + " is wrong, must be 1.";
                parentElm.ChildElements.Add(child);
            }
            else
            {
                var e = new IEElement();
                e.IEName = "ERP Information";
                e.IEDetails = string.Format("0x{0:X2}", data[0]);
                parentElm.ChildElements.Add(e);


                var child = new IEElement(); //e->non-erp
                child.IEName = "Non ERP Present";
                var h = IEUtils.GetBitValue(data[0], 0) ? "Set" : "Not set";
                child.IEDetails = h;
                child.IEDetails = child.IEName + ": " + child.IEDetails;
                // The name is swapped for IEUtils' bit-position rendering while the "Name: value"
                // text moves into IEDetails; every bit child in this parser and in the TIM parser
                // is built the same way.
                child.IEName = IEUtils.ConvertByteToTextFormat(data, 0, 0);
                e.ChildElements.Add(child);

                child = new IEElement(); // e->use-protection
                child.IEName = "Use Protection";
                h = IEUtils.GetBitValue(data[0], 1) ? "Set" : "Not set";
                child.IEDetails = h;
                child.IEDetails = child.IEName + ": " + child.IEDetails;
                child.IEName = IEUtils.ConvertByteToTextFormat(data, 1, 0);
                e.ChildElements.Add(child);

                child = new IEElement(); //e->barker-preamble
                child.IEName = "Barker Preamble Mode";
                child.IEDetails = IEUtils.GetBitValue(data[0], 2) ? "Set" : "Not set";
                child.IEDetails = child.IEName + ": " + child.IEDetails;
                parentElm.IEDetails = child.IEDetails;
                child.IEName = IEUtils.ConvertByteToTextFormat(data, 2, 0);
                e.ChildElements.Add(child);

                var binVal = "000" + Convert.ToString(data[0], 2).PadLeft(8, '0').Substring(3);
                child = new IEElement(); // e->reserved
                child.IEName = "Reserved";
                child.IEDetails = child.IEName + ": " + string.Format("0x{0:X2}", Convert.ToByte(binVal));
                child.IEName = IEUtils.ConvertByteToTextFormat(data, 3, 4);

                e.ChildElements.Add(child);
            }
        }

        /// <summary>
        /// Exactly one byte; the value is shown without a unit, and the summary is the child's
        /// ToString text. settings is not written.
        /// </summary>
        public static void ParsePowerConstraintData(IEElement parentElm, byte[] data, TypeNSettings settings)
        {
            var dataLen = data.Length;
            if (dataLen != 1)
            {
                IEElement child1 = new IEElement();
                child1.IEName = "Error";
                child1.IEDetails = "Tag length " + data.Length + " is wrong, must be 1.";
                parentElm.ChildElements.Add(child1);
            }
            else
            {
                parentElm.IEDetails = "";
                var child = new IEElement();
                child.IEName = "Local Power Constraint";
                var tmp = data[0];
                child.IEDetails = tmp.ToString() ?? "";
                parentElm.ChildElements.Add(child);
                parentElm.IEDetails = child.ToString();
            }
        }

        /// <summary>
        /// Exactly two bytes: transmit power (byte 0, stored raw in settings.TPC and shown with a
        /// dBm suffix) and link margin (byte 1). Byte 0 is read as unsigned, so 0x14 shows as
        /// "20dBm".
        /// </summary>
        public static void ParseTPCReportData(IEElement parentElm, byte[] data, TypeNSettings settings)
        {
            var dataLen = data.Length;
            if (dataLen != 2)
            {
                IEElement child1 = new IEElement();
                child1.IEName = "Error";
                child1.IEDetails = "Tag length " + data.Length + " is wrong, must be 2.";
                parentElm.ChildElements.Add(child1);
            }
            else
            {
                parentElm.IEDetails = "";
                var child = new IEElement();
                child.IEName = "Transmit Power";
                int tmp = data[0];
                child.IEDetails = tmp + "dBm";
                settings.TPC = data[0];
                parentElm.ChildElements.Add(child);
                parentElm.IEDetails = child.ToString();

                child = new IEElement();
                child.IEName = "Link Margin";
                tmp = data[1];
                child.IEDetails = tmp.ToString() ?? "";
                parentElm.ChildElements.Add(child);
                parentElm.IEDetails += " | " + child.ToString();
            }
        }

        /// <summary>
        /// Exactly two bytes, read as one signed 16-bit ATIM window in host byte order; the summary
        /// repeats it as "ATIM Window: n".
        /// </summary>
        public static void ParseIBSSInformationData(IEElement parentElm, byte[] data)
        {
            var dataLen = data.Length;
            if (dataLen != 2)
            {
                IEElement child = new IEElement();
                child.IEName = "Error";
                child.IEDetails = @"Tag length " + data.Length + " is wrong, must be = 2.";
                parentElm.ChildElements.Add(child);
            }
            else
            {
                IEElement child = new IEElement();
                child.IEName = "ATIM Window";
                child.IEDetails = BitConverter.ToInt16(data, 0).ToString() ?? "";
                parentElm.ChildElements.Add(child);
                parentElm.IEDetails = child.IEName + ": " + child.IEDetails;
            }
        }

        /// <summary>
        /// The 6-byte minimum is checked before anything is read, then only the first three bytes
        /// are shown: the two-character code as ASCII and an environment byte described by
        /// IEUtils.GetCountryEnvInfo. Bytes after offset 2 get no nodes.
        /// </summary>
        public static void ParseCountyInformationData(IEElement parentElm, byte[] data)
        {
            var dataLen = data.Length;
            if (dataLen < 6)
            {
                IEElement child = new IEElement();
                child.IEName = "Error";
                child.IEDetails = "Tag length " + data.Length + " too short, must be >= 6.";
                parentElm.ChildElements.Add(child);
            }
            else
            {
                IEElement child = new IEElement();
                child.IEName = "Country Code";
                child.IEDetails = Encoding.ASCII.GetString(data, 0, 2);
                parentElm.ChildElements.Add(child);
                parentElm.IEDetails = child.IEName + ": " + child.IEDetails;

                child = new IEElement();
                child.IEName = "Environment";
                child.IEDetails = IEUtils.GetCountryEnvInfo(data[2]);
                parentElm.ChildElements.Add(child);
                parentElm.IEDetails += " | " + child.IEName + ": " + child.IEDetails;
            }
        }


        /// <summary>
        /// At least 2 bytes: prime radix and number of channels, each one byte; any extra bytes are
        /// ignored.
        /// </summary>
        public static void ParseHoppingParameterData(IEElement parentElm, byte[] data)
        {
            var dataLen = data.Length;
            if (dataLen < 2)
            {
                IEElement child = new IEElement();
                child.IEName = "Error";
                child.IEDetails = "Tag length " + data.Length + " too short, must be >= 2.";
                parentElm.ChildElements.Add(child);
            }
            else
            {
                IEElement child = new IEElement();
                child.IEName = "Prime Radix";
                var tmp = data[0];
                child.IEDetails = tmp.ToString() ?? "";
                parentElm.ChildElements.Add(child);
                parentElm.IEDetails = child.IEName + ": " + child.IEDetails;

                child = new IEElement();
                child.IEName = "Number of Channels";
                tmp = data[1];
                child.IEDetails = tmp.ToString() ?? "";
                parentElm.ChildElements.Add(child);
                parentElm.IEDetails += " | " + child.IEName + ": " + child.IEDetails;
            }
        }

        /// <summary>
        /// At least 4 bytes of fixed fields (flag, number of sets, modulus, offset); anything after
        /// offset 3 is read as the random table, two bytes at a time.
        /// </summary>
        public static void ParseHoppingTableData(IEElement parentElm, byte[] data)
        {
            var dataLen = data.Length;
            if (dataLen < 4)
            {
                IEElement child = new IEElement();
                child.IEName = "Error";
                child.IEDetails = "Tag length " + data.Length + " too short, must must be >= 4.";
                parentElm.ChildElements.Add(child);
            }
            else
            {
                IEElement child = new IEElement();
                child.IEName = "Flag";
                var tmp = data[0];
                child.IEDetails = tmp.ToString() ?? "";
                child.HelpInfo = "Indicates that a Random Table is present when the value is 1";
                parentElm.ChildElements.Add(child);
                parentElm.IEDetails = child.IEName + ": " + child.IEDetails;

                child = new IEElement();
                child.IEName = "Number of Sets";
                tmp = data[1];
                child.IEDetails = tmp.ToString() ?? "";
                child.HelpInfo = "Indicates the total number of sets within the hopping patterns";
                parentElm.ChildElements.Add(child);
                parentElm.IEDetails += " | " + child.IEName + ": " + child.IEDetails;

                child = new IEElement();
                child.IEName = "Modulus";
                tmp = data[2];
                child.IEDetails = tmp.ToString() ?? "";
                child.HelpInfo =
                    "Indicate the values to be used in the equations to create a hopping sequence from the Random Table information";
                parentElm.ChildElements.Add(child);
                parentElm.IEDetails += " | " + child.IEName + ": " + child.IEDetails;

                child = new IEElement();
                child.IEName = "Offset";
                tmp = data[3];
                child.IEDetails = tmp.ToString() ?? "";
                child.HelpInfo =
                    "Indicate the values to be used in the equations to create a hopping sequence from the Random Table information";
                parentElm.ChildElements.Add(child);
                parentElm.IEDetails += " | " + child.IEName + ": " + child.IEDetails;

                List<string> radomTableElements = new List<string>();
                // Each step reads a signed 16-bit value from index and index+1, e.g. trailing
                // bytes 05 00 give 5 on a little-endian host; the collected values also go into
                // the summary when there are any.
                for (var index = 4; index < data.Length; index += 2)
                {
                    child = new IEElement();
                    child.IEName = "Random Table";
                    child.IEDetails = BitConverter.ToInt16(data, index).ToString() ?? "";
                    radomTableElements.Add(child.IEDetails);
                    child.HelpInfo =
                        "It is a vector of single octet values that indicate the random sequence to be followed during a hopping sequence";
                    parentElm.ChildElements.Add(child);
                }

                if (radomTableElements.Count > 0)
                {
                    parentElm.IEDetails += " | Random Table: " + string.Join(", ", radomTableElements);
                }
            }
        }

        /// <summary>
        /// Every byte is a requested element number. There is no length check, so an empty payload
        /// adds no children and the caller's default summary stays. The summary joins numbers with
        /// "," and no space, e.g. 0, 1 and 50 give "Requested Element ID: 0,1,50".
        /// </summary>
        public static void ParseTagRequestData(IEElement parentElm, byte[] data)
        {
            List<string> rTagValues = new List<string>();
            for (var index = 0; index < data.Length; index++)
            {
                IEElement child = new IEElement();
                {
                    child.IEName = "Requested Element ID";
                    var tmp = data[index];
                    child.IEDetails = tmp.ToString() ?? "";
                    parentElm.ChildElements.Add(child);
                    rTagValues.Add(child.IEDetails);
                }
            }

            if (rTagValues.Count > 0)
            {
                parentElm.IEDetails = "Requested Element ID: " + string.Join(",", rTagValues);
            }
        }

        /// <summary>
        /// The length picks the layout: 4 bytes are labelled Cisco version 1 and 5 bytes the
        /// 802.11e form. Station count (bytes 0-1) goes into ConnectedClients as text; utilization
        /// (byte 2) goes into ChannelUtilization only for the 5-byte form, and otherwise that field
        /// is set to an empty string.
        /// </summary>
        public static void ParseQBSSLoadData(IEElement parentElm, byte[] data, TypeNSettings settings)
        {
            var dataLen = data.Length;
            if (dataLen < 4 || dataLen > 5)
            {
                IEElement child = new IEElement();
                child.IEName = "Error";
                child.IEDetails = "Tag length " + data.Length + " is wrong, must be 4 or 5";
                parentElm.ChildElements.Add(child);
            }
            else
            {
                IEElement child = new IEElement();
                child.IEName = "QBSS Version";
                if (dataLen == 4)
                {
                    parentElm.IEDetails = "Cisco QBSS Version 1 - non CCA";
                    child.IEDetails = "1";
                }
                else if (dataLen == 5)
                {
                    parentElm.IEDetails = "802.11e CCA Version";
                    child.IEDetails = "2";
                }

                parentElm.ChildElements.Add(child);

                child = new IEElement();
                child.IEName = "Station Count";
                child.IEDetails = BitConverter.ToInt16(data, 0).ToString() ?? "";
                parentElm.ChildElements.Add(child);
                parentElm.IEDetails += " | " + child.IEName + ": " + child.IEDetails;
                settings.ConnectedClients = child.IEDetails;
                child = new IEElement();
                child.IEName = "Channel Utilization";
                int value = data[2];
                if (dataLen == 5)
                {
                    // Scales 0-255 to a percentage rounded up, e.g. 128 gives ceil(50.196) = 51%,
                    // 0 gives 0% and 255 gives 100%.
                    int perentage = (int)Math.Ceiling((value / 255D) * 100);
                    child.IEDetails = value + " (" + perentage + "%)";
                    settings.ChannelUtilization = perentage + "";
                }
                else
                {
                    child.IEDetails = value.ToString() ?? "";
                    settings.ChannelUtilization = "";
                }

                parentElm.ChildElements.Add(child);
                parentElm.IEDetails += " | " + child.IEName + ": " + child.IEDetails;

                child = new IEElement();
                child.IEName = "Available Admission Capacity";
                value = data[3];
                if (dataLen == 5)
                {
                    // In the 5-byte form the capacity spans bytes 3-4 and the display multiplies
                    // it by 32, e.g. 100 shows "100 (3200 us/s)"; the 4-byte form shows byte 3
                    // alone.
                    value = BitConverter.ToInt16(data, 3);
                    child.IEDetails = value + " (" + value * 32 + " us/s)";
                }
                else
                {
                    child.IEDetails = value.ToString() ?? "";
                }

                parentElm.ChildElements.Add(child);
                parentElm.IEDetails += " | " + child.IEName + ": " + child.IEDetails;


                // Amendment "e" is added for either accepted length but not on the error path.
                settings.Amendments.Add("e");
            }
        }

        /// <summary>
        /// Expects exactly 26 bytes, split as capability info 0-1, A-MPDU parameters 2, MCS set
        /// 3-18, extended capabilities 19-20, TxBF 21-24 and ASEL 25 (2+1+16+2+4+1 = 26).
        /// vendorSpecific only changes node names and help text, so vendor elements can reuse this
        /// layout.
        /// </summary>
        public static void ParseHTCapabilitiesData(IEElement parentElm, byte[] data, TypeNSettings settings,
            bool vendorSpecific = false)
        {
            // The summary comes from parentElm.IEData, not data, so it shows whatever raw bytes
            // the caller stored on the node; Parse stores the same payload there before calling.
            parentElm.IEDetails =
                BitConverter.ToString(parentElm.IEData)
                    .Replace("-", " "); //converts the data into the same format as vendor oui
            var dataLen = data.Length;
            if (dataLen != 0x1A)
            {
                IEElement child = new IEElement();
                child.IEName = "Error";
                child.IEDetails = "HT Capabilities IE length " + data.Length + " is wrong, must be 26";
                parentElm.ChildElements.Add(child);
            }
            else
            {
                var capInfo = new IEElement();
                capInfo.IEDetails = "";
                if (vendorSpecific)
                {
                    capInfo.IEName = "HT Capabilities Info (VS)";
                    capInfo.HelpInfo = "Vendor Specific HT Capabilities information";
                }
                else
                {
                    capInfo.IEName = "HT Capabilities Info";
                    capInfo.HelpInfo = "HT Capabilities information";
                }

                parentElm.ChildElements.Add(capInfo);


                // Capability info is passed as a fresh two-byte array, so IEUtils sees offsets 0
                // and 1 whatever their position in data.
                var array = new[] {data[0], data[1]};
                IEUtils.AddHTCapabilitiesInfoFields(capInfo, array, settings);
                capInfo.IEDetails = @"0x" + WFSUtils.ReverseBytesAndGetString(array);

                var aMpduParamsInfo = new IEElement();
                aMpduParamsInfo.IEDetails = "";
                if (vendorSpecific)
                {
                    aMpduParamsInfo.IEName = "A-MPDU Parameters (VS)";
                }
                else
                {
                    aMpduParamsInfo.IEName = "A-MPDU Parameters";
                }

                parentElm.ChildElements.Add(aMpduParamsInfo);
                // A-MPDU parameters is a single byte passed directly; its hex value replaces the
                // summary only after the sub-fields are added.
                IEUtils.PopulateAMPDUParams(aMpduParamsInfo, data[2]);
                aMpduParamsInfo.IEDetails = @"0x" + BitConverter.ToString(new byte[] {data[2]}, 0);

                var rxSupMCS = new IEElement();
                rxSupMCS.IEDetails = "MCS Set";
                if (vendorSpecific)
                {
                    rxSupMCS.IEName = "Rx Supported Modulation and Coding Scheme Set (VS)";
                }
                else
                {
                    rxSupMCS.IEName = "Rx Supported Modulation and Coding Scheme Set";
                }

                parentElm.ChildElements.Add(rxSupMCS);
                // Skip/Take slice the fixed offsets; since the length was checked as 26 above,
                // each slice has its full size.
                var mcsArray = data.Skip(3).Take(16).ToArray<byte>();
                IEUtils.PopulateMCSIndexData(rxSupMCS, mcsArray, settings);

                var htExtCaps = new IEElement();
                htExtCaps.IEDetails = "";
                htExtCaps.IEName = "HT Extended Capabilities";
                if (vendorSpecific)
                {
                    htExtCaps.IEName = "Vendor Specific " + htExtCaps.IEName;
                }

                IEUtils.PopulateHTExtendedCapabilities(htExtCaps, data.Skip(19).Take(2).ToArray<byte>());
                parentElm.ChildElements.Add(htExtCaps);

                var htTxBF = new IEElement();
                htTxBF.IEDetails = "";
                htTxBF.IEName = "Transmit Beam Forming (TxBF) Capabilities";
                if (vendorSpecific)
                {
                    htTxBF.IEName = "Vendor Specific " + htTxBF.IEName;
                }

                IEUtils.PopulateHTTxBF(htTxBF, data.Skip(21).Take(4).ToArray<byte>());
                parentElm.ChildElements.Add(htTxBF);

                var htASEL = new IEElement();
                htASEL.IEDetails = "";
                htASEL.IEName = "Antenna Selection (ASEL) Capabilities";
                if (vendorSpecific)
                {
                    htASEL.IEName = "Vendor Specific " + htASEL.IEName;
                }

                IEUtils.PopulateHTASELData(htASEL, data.Skip(25).Take(1).ToArray<byte>());
                parentElm.ChildElements.Add(htASEL);
            }
        }

        /// <summary>
        /// Reads a 2-byte version, then, if 4 more bytes exist, a group cipher OUI and type;
        /// anything from offset 6 on goes to IEUtils.PopulatePCEAndAKMData when at least 2 bytes
        /// remain. E.g. a 20-byte payload passes bytes 6-19 (14 bytes) on.
        /// </summary>
        public static void ParseRSNInformationElementData(IEElement parentElm, byte[] data, TypeNSettings settings)
        {
            var dataLen = data.Length;
            if (dataLen < 2)
            {
                IEElement child = new IEElement();
                child.IEName = "Error";
                child.IEDetails =
                    "Tag length " + data.Length + " is wrong, must be >=2";
                parentElm.ChildElements.Add(child);
            }
            else
            {
                int index = 0;
                IEElement child = new IEElement();
                child.IEName = "RSN Version";
                child.IEDetails = BitConverter.ToInt16(data, 0).ToString() ?? "";
                parentElm.ChildElements.Add(child);
                index = 2;

                // Amendment "i" and settings.GCE are set only when the group cipher is present, so
                // a 2 to 5 byte element shows just the version.
                if (data.Length >= index + 4)
                {
                    settings.Amendments.Add("i");
                    IEElement gce = new IEElement();
                    gce.IEName = "Group Cipher Suit";
                    parentElm.ChildElements.Add(gce);

                    child = new IEElement();
                    child.IEName = "Group Cipher Suit OUI";
                    child.IEDetails = string.Format("{0:X2}:{1:X2}:{2:X2}", data[index], data[index + 1],
                        data[index + 2]);
                    // OUI 00:0F:AC gets a standard label; any other OUI is shown bare, and its
                    // type byte still goes through GetGCESuitTypeValue.
                    if (child.IEDetails.Equals("00:0F:AC"))
                    {
                        child.IEDetails += " (IEEE 802.11)";
                    }

                    gce.IEDetails += " " + child.IEDetails;
                    parentElm.IEDetails = gce.IEDetails;
                    gce.ChildElements.Add(child);

                    child = new IEElement();
                    child.IEName = "Group Cipher Suite type";
                    child.IEDetails = IEUtils.GetGCESuitTypeValue(data[(index + 3)]);
                    settings.GCE = child.IEDetails;
                    gce.IEDetails += " | " + child.IEDetails;
                    gce.ChildElements.Add(child);
                    index += 4;

                    if (data.Length >= index + 2)
                    {
                        // Failures while decoding the pairwise ciphers and AKMs are logged and
                        // swallowed, so the version and group cipher nodes already added are kept.
                        try
                        {
                            var count = data.Length - index;
                            var temp = new byte[count];
                            Array.Copy(data, index, temp, 0, count);
                            IEUtils.PopulatePCEAndAKMData(parentElm, temp, settings);
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(ex.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// No length check and no Error node: an empty payload adds nothing, one byte adds
        /// Operating Class, and two or more bytes add a single Channel List child holding only byte
        /// 1. The summary joins the children's ToString text with ", ".
        /// </summary>
        public static void ParseAPChannelReport(IEElement parentElm, byte[] data, TypeNSettings settings)
        {
            var dataLen = data.Length;
            IEElement child;
            int tmp;
            if (dataLen > 0)
            {
                child = new IEElement();
                child.IEName = "Operating Class";
                tmp = data[0];
                child.IEDetails = tmp.ToString() ?? "";
                parentElm.ChildElements.Add(child);
                parentElm.IEDetails = child.ToString();
            }

            if (dataLen > 1)
            {
                child = new IEElement();
                child.IEName = "Channel List";
                tmp = data[1];
                child.IEDetails = tmp.ToString() ?? "";
                parentElm.ChildElements.Add(child);
                parentElm.IEDetails += ", " + child.ToString();
            }
        }

        /// <summary>
        /// Same per-byte formatting as ParseSuppRates but writes no settings fields, so minRate and
        /// SupportedRates come only from tag 1.
        /// </summary>
        public static void ParseExtendedSupportedRates(IEElement parentElm, byte[] data, TypeNSettings settings)
        {
            var dataLen = data.Length;
            if (dataLen < 1)
            {
                IEElement child = new IEElement();
                child.IEName = "Error";
                child.IEDetails = "Tag length " + data.Length + " is wrong, must be > 0";
                parentElm.ChildElements.Add(child);
            }
            else
            {
                var rates = new List<string>();
                for (var index = 0; index < data.Length; index++)
                {
                    IEElement child = new IEElement();
                    child.IEName = "Extended Supported Rate:";
                    child.IEDetails = IEUtils.GetSupportedRateDisplayValue(data[index]);
                    parentElm.ChildElements.Add(child);
                    rates.Add(child.IEDetails);
                }

                parentElm.IEDetails = string.Join(", ", rates) + " Mbit/sec";
            }
        }

        /// <summary>
        /// Requires at least 22 bytes; only the primary channel at byte 0 is read here, and the
        /// rest of the decoding is done by IEUtils.PopulateHTInfoSubsets.
        /// </summary>
        public static void ParseHTInformationData(IEElement parentElm, byte[] data, TypeNSettings settings,bool vendorSpecific = false)
        {
            parentElm.IEDetails =
                BitConverter.ToString(parentElm.IEData)
                    .Replace("-", " "); //converts the data into the same format as vendor oui
            var dataLen = data.Length;
            if (dataLen < 22)
            {
                IEElement child = new IEElement();
                child.IEName = "Error";
                child.IEDetails = "HT Information IE content length " + data.Length + " wrong, must be at least 22 bytes";
                parentElm.ChildElements.Add(child);
            }
            else //HT Operation element length is fixed to 22
            {
                int offset = 0;
                var child = new IEElement();
                child.IEName = "Primary Channel";
                // Example: a DS Parameter Set with channel 36 parsed earlier leaves PrimaryChannel
                // at 36 even if this byte says 40; with no DS element, this byte supplies the
                // channel.
                int tmp = data[offset];
                child.IEDetails = tmp.ToString() ?? "";

                // use the HT Operation primary channel if none is already parsed 
                if (settings.PrimaryChannel==0)
                    settings.PrimaryChannel = (uint)tmp;
                parentElm.ChildElements.Add(child);
                parentElm.IEDetails = child.IEName + ": " + child.IEDetails;
                // Set before the subset parsing, so it stays true if that parsing throws and is
                // logged.
                settings.isHTOpPresent = true;

                try
                {
                    IEUtils.PopulateHTInfoSubsets(parentElm, data, settings, vendorSpecific);
                }
                catch (Exception ex)
                {
                    _logger.Error($"Failed to populate HTInfo Subsets: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// An empty payload returns without adding anything; otherwise all decoding is in
        /// IEUtils.PopulateExtendedCapabilities. Nested Multiple BSSID profiles call this too, with
        /// the same settings object.
        /// </summary>
        public static void ParseExtendedCapabilities(IEElement parentElm, byte[] data, TypeNSettings settings)
        {
            var dataLen = data.Length;
            if (dataLen == 0)
            {
                return;
            }

            IEUtils.PopulateExtendedCapabilities(parentElm, data, settings);
        }


        /// <summary>
        /// Bytes 0, 1 and 2 become BSSID Index, DTIM Period and DTIM Count, and extra bytes are
        /// ignored. The parent is renamed in both outcomes; its summary starts as a fixed label and
        /// becomes the BSSID Index child's text on success. Nested profile parsing calls this too
        /// and then clears the summary.
        /// </summary>
        public static void ParseMultipleBSSIDIndex(IEElement parentElm, byte[] data, TypeNSettings settings)
        {
            parentElm.IEDetails = "Multiple BSSID Index (85)";

            if (data.Length < 3)
            {
                IEElement error = new IEElement();
                error.IEName = "Error";
                error.IEDetails = "Tag length " + data.Length + " is wrong, must be >= 3";
                parentElm.ChildElements.Add(error);
                parentElm.IEName = "Tag: Multiple BSSID Index";
                return;
            }

            var child = new IEElement("BSSID Index", $"{data[0]}");
            var child1 = new IEElement("DTIM Period", $"{data[1]}");
            var child2 = new IEElement("DTIM Count", $"{data[2]}");
            parentElm.ChildElements.Add(child);
            parentElm.ChildElements.Add(child1);
            parentElm.ChildElements.Add(child2);
            parentElm.IEName = "Tag: Multiple BSSID Index";
            parentElm.IEDetails = child.ToString();
        }

        /// <summary>
        /// Byte 0 is the Max BSSID Indicator; from byte 1 on, the payload is a run of subelements,
        /// each [id][length][data]. Id 0 (nontransmitted profile) is opened and its own packed
        /// elements are parsed; 221 and any other id are shown as hex.
        /// </summary>
        public static void ParseMultipleBSSIDData(IEElement parentElm, byte[] data, TypeNSettings settings)
        {
            parentElm.IEDetails = "";
            var dataLen = data.Length;
            if (dataLen < 1)
            {
                IEElement child = new IEElement();
                child.IEName = "Error";
                child.IEDetails = "Multiple BSSID Tag length is wrong, must be at least 1";
                parentElm.ChildElements.Add(child);
            }
            else
            {
                var index = 0;
                // Shown as its decimal value, and it also becomes the element summary through
                // ToString.
                var child = new IEElement("Max BSSID Indicator", $"{data[index]}");
                parentElm.ChildElements.Add(child);
                parentElm.IEDetails = child.ToString();


                index++;
                // Maps subelement ids to labels, with "Unknown" passed as the fallback label for
                // ids not listed.
                var mulBSSdictionary = new Dictionary<int, string>
                {
                    {0, "Nontransmitted BSSID Profile"},
                    {221, "Vendor Specific"}
                };

                int tagFieldValue;
                int tagFieldLength;
                // index moves past id and length inside the body and past the data in the loop
                // step. Trace: payload 03 00 04 00 02 61 62 reads id 0 at 1, length 4 at 2, data
                // at 3-6, then steps to 7 and stops.
                for (; index < data.Length; index += tagFieldLength)
                {
                    tagFieldValue = data[index];
                    index++;
                    // When the id is the last byte, reading the length indexes past the end and
                    // throws; Parse catches and logs this for tag 71.
                    tagFieldLength = data[index];
                    index++;

                    var bssIDdata = IEUtils.GetValueFromDictionary(tagFieldValue, mulBSSdictionary, "Unknown");
                    // A zero length ends the whole walk with no node added for it, so any
                    // subelements after it are not shown.
                    if (tagFieldLength == 0)
                    {
                        _logger.Debug($"Subtag length is 0, looks like an data issue, data is- {data}");
                        break;
                    }

                    child = new IEElement(bssIDdata, "");
                    parentElm.ChildElements.Add(child);
                    string tagIdInfo = bssIDdata + " (" + tagFieldValue + ")";
                    IEElement subchild = new IEElement("Subelement ID", tagIdInfo);
                    child.IEDetails = "ID: " + subchild.IEDetails;
                    child.ChildElements.Add(subchild);

                    subchild = new IEElement("Subelement Length", $"{tagFieldLength}");
                    child.IEDetails += " | Length: " + subchild.IEDetails;
                    child.ChildElements.Add(subchild);

                    //for tag field value 0 continue further parsing as its a nested element most likely
                    //https://en.wikipedia.org/wiki/IEEE_802.11
                    if (data.Length < index + tagFieldLength)
                    {
                        // we are getting corrupt data
                        break;
                    }

                    // Only subelement 0 is decoded further; the others show their payload as
                    // dash-separated hex, e.g. "DD-01-02".
                    switch (tagFieldValue)
                    {
                        case 0x0000:
                            //Default parameters (RSNE, mobility domain, diagnostic events, and so on.
                            subchild = new IEElement("Nontransmitted Profile", BitConverter.ToString(data, index, tagFieldLength));
                            child.ChildElements.Add(subchild);
                            // The profile bytes are copied out so nested offsets start at 0;
                            // inside them ssdindex walks the same [id][length][data] layout,
                            // stepping by each nested length after the two header increments.
                            var hostMSBSSid = new byte[tagFieldLength];
                            //copy the IEs in buffer starting index till the subelement length count
                            Array.Copy(data, index, hostMSBSSid, 0, tagFieldLength);

                            int ssdindex;
                            int ssdFieldLength;

                            //this can be a series of multiple IEs packed in a tag, refer ExtendedCapabilities parsing 
                            for (ssdindex = 0; ssdindex < tagFieldLength; ssdindex += ssdFieldLength)
                            {
                                // Trace with profile 00 02 61 62: id 0 at 0, length 2 at 1, buffer
                                // 61 62 from 2, then ssdindex steps to 4, equals tagFieldLength,
                                // and the loop ends. A nested length running past the profile
                                // makes Array.Copy throw, which Parse catches.
                                var ssdFieldValue = hostMSBSSid[ssdindex];
                                ssdindex++;
                                ssdFieldLength = hostMSBSSid[ssdindex];
                                ssdindex++;
                                int tmpIndex = 0;
                                var bssIDbuffer = new byte[ssdFieldLength];
                                Array.Copy(hostMSBSSid, ssdindex, bssIDbuffer, 0, ssdFieldLength);


                                // Each nested element gets a node named by its decimal number,
                                // with Tag number and Tag length children; the Tag number text is
                                // filled in per case, and the 0x55 and default cases leave it
                                // empty.
                                var ssdchild = new IEElement("Tag: " + ssdFieldValue,"");
                                var ssdsubchild = new IEElement("Tag number", "");
                                var ssdsubchild1 = new IEElement("Tag length", $"{ssdFieldLength}");
                                ssdchild.ChildElements.Add(ssdsubchild);
                                ssdchild.ChildElements.Add(ssdsubchild1);
                                child.ChildElements.Add(ssdchild);

                                switch (ssdFieldValue)
                                {
                                    case 0x00:
                                        ssdsubchild.IEDetails = "SSID parameter set (0)";
                                        var ssid = settings.SSID; //MBSSID should not overwrite primary SSID, so take backup
                                        IEUtils.PopulateSSID(ssdchild, bssIDbuffer, settings);
                                        ssdchild.IEName = "Tag: SSID parameter set";
                                        // The summary shows the profile's SSID as read by
                                        // PopulateSSID, before the saved value is put back.
                                        ssdchild.IEDetails = " " + settings.SSID;
                                        settings.SSID = ssid;
                                        break;
                                    case 0x30: //48
                                        ssdsubchild.IEDetails = "RSN Information (48)";
                                        // The profile's own settings are kept apart, so its ciphers and AKMs
                                        // don't replace the transmitting network's.
                                        ParseRSNInformationElementData(ssdchild, bssIDbuffer, new TypeNSettings());
                                        ssdchild.IEName = "Tag: RSN Information";
                                        ssdchild.IEDetails = ""; //parsed IEs are mentioned with group name
                                        break;
                                    case 0x53: //83
                                        ssdsubchild.IEDetails = "Non Transmitted BSSID Capability (" + ssdFieldValue + ")";
                                        ssdchild.IEName = "Tag: Non Transmitted BSSID Capability";
                                        string nonTransBSSIDInfo = BitConverter.ToString(bssIDbuffer).Replace("-", "");
                                        var capInfo = new IEElement("Capabilities Information", "0x" + nonTransBSSIDInfo);
                                        IEUtils.Populate_CapabilitiesInfo_FixedSet("", capInfo, bssIDbuffer, nonTransBSSIDInfo);
                                        ssdchild.ChildElements.Add(capInfo);
                                        break;
                                    case 0x55: //85
                                        // Gets the shared settings, but ParseMultipleBSSIDIndex
                                        // writes only to the node.
                                        ParseMultipleBSSIDIndex(ssdchild, bssIDbuffer, settings);
                                        ssdchild.IEName = "Tag: Multiple BSSID Index";
                                        ssdchild.IEDetails = "";
                                        break;
                                    case 0x7f:
                                        ssdsubchild.IEDetails = "Extended Capabilities (127)";
                                        // Passes the shared settings object, not a fresh one as
                                        // the RSN case does.
                                        ParseExtendedCapabilities(ssdchild, bssIDbuffer, settings);
                                        ssdchild.IEName = "Tag: Extended Capabilities (" + bssIDbuffer.Length + ")";
                                        ssdchild.IEDetails = "";
                                        break;
                                    case 0xff:
                                        ssdsubchild.IEDetails = "Non-Inheritance (" + ssdFieldValue + ")";
                                        // Layout as read here: byte 0 is the extension number,
                                        // byte 1 the length of an element ID list followed by
                                        // those IDs, then an optional length and list of extension
                                        // IDs. E.g. bytes 38 02 30 DD 01 6C give IDs 0x30 and 0xDD
                                        // and one extension ID 0x6C.
                                        ssdchild.IEName = "Ext Tag: Non-Inheritance";

                                        IEElement exchild1 = new IEElement("Ext Tag Number:", "Non-Inheritance (" + bssIDbuffer[tmpIndex] + ")");
                                        ssdchild.ChildElements.Add(exchild1);
                                        tmpIndex++;

                                        IEElement exchild2 = new IEElement("Element ID List", "");
                                        ssdchild.ChildElements.Add(exchild2);
                                        int len = bssIDbuffer[tmpIndex];

                                        IEElement exchild21 = new IEElement("Length", len.ToString() ?? "");
                                        exchild2.ChildElements.Add(exchild21);
                                        _logger.Debug("elemnt id list length is: " + len);
                                        tmpIndex++;
                                        for (int t = 0; t < len; t++)
                                        {
                                            var tmp = bssIDbuffer[tmpIndex];
                                            var exchild212 = new IEElement("Element ID", tmp.ToString() ?? "");
                                            exchild2.ChildElements.Add(exchild212);
                                            tmpIndex++;
                                        }
                                        IEElement exchild11 = new IEElement("Element ID Extension List", "");
                                        IEElement exchild22 = new IEElement("Length", "0");
                                        ssdchild.ChildElements.Add(exchild11);
                                        exchild11.ChildElements.Add(exchild22);
                                        // The extension list is optional: when the ID list uses up
                                        // the whole buffer, its Length child keeps the preset "0".
                                        if (bssIDbuffer.Length > tmpIndex)
                                        {
                                            int len1 = bssIDbuffer[tmpIndex];
                                            exchild22.IEDetails = len1.ToString() ?? "";
                                            tmpIndex++;

                                            for (int t = 0; t < len1; t++)
                                            {
                                                var tmp = bssIDbuffer[tmpIndex];
                                                IEElement exchild111 = new IEElement("Element ID Extension", tmp.ToString() ?? "");
                                                exchild11.ChildElements.Add(exchild111);
                                                tmpIndex++;
                                            }
                                        }

                                        break;
                                    default:
                                        _logger.Debug("Parsing not done for Tag: " + ssdFieldValue);
                                        break;
                                }
                            }
                            break;

                        case 0xdd: //vendor specific
                            subchild = new IEElement("Vendor Specific", BitConverter.ToString(data, index, tagFieldLength));
                            child.ChildElements.Add(subchild);
                            break;
                        default:
                            subchild = new IEElement("Data", BitConverter.ToString(data, index, tagFieldLength));
                            child.ChildElements.Add(subchild);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Bytes 0-2 are the OUI and byte 3, when present, the vendor's type; the OUI picks a
        /// vendor parser, which gets the payload from byte 3 on. With exactly 3 bytes only the OUI
        /// node is added. Tags 150 and 221 both come here.
        /// </summary>
        public static void ParseVendorOUIData(IEElement parentElm, byte[] data, TypeNSettings settings)
        {
            var dataLen = data.Length;

            if (dataLen < 3)
            {
                IEElement child = new IEElement();
                child.IEName = "Error";
                child.IEDetails = "Tag length " + data.Length + " is wrong, must be >= 3";
                parentElm.ChildElements.Add(child);
            }
            else
            {
                int index = 0;
                IEElement child = new IEElement();
                child.IEName = "OUI";
                child.IEDetails = string.Format("{0:X2}:{1:X2}:{2:X2}", data[index], data[index + 1], data[index + 2]);
                string OUICode = child.IEDetails;
                // The same three bytes as an integer for the switch below, e.g. 00 50 F2 gives
                // "0050F2" and then 0x0050F2 = 20722.
                int OUI = Convert.ToInt32(string.Format("{0:X2}{1:X2}{2:X2}", data[index], data[index + 1], data[index + 2]),16);

                string venName = null;
                try
                {
                    // The lookup key adds ":00" to the three-byte OUI, e.g. "00:50:F2:00"; a null
                    // or empty name, or an exception, falls back to showing the OUI as the
                    // summary.
                    venName = OUIManager.GetSharedOUIManager().GetVendorName(child.IEDetails + ":00");

                }
                catch (Exception ex)
                {

                    _logger.Error("unable to get VendorOUI name (" + child.IEDetails + ") - " + ex.Message);
                }

                if (!string.IsNullOrEmpty(venName))
                {
                    child.IEDetails = child.IEDetails + " | " + venName;
                    parentElm.IEDetails = venName;
                }
                else
                {
                    parentElm.IEDetails = child.IEDetails;
                }

                parentElm.ChildElements.Add(child);

                if (dataLen < 4)
                {
                    return;
                }

                index = 3;
                child = new IEElement();
                child.IEName = "Vendor Specific OUI Type";

                int docsisParameterType = data[index];

                // Type 2 adds amendment "e" only for OUIs other than 00:50:F2.
                if (!OUICode.Equals("00:50:F2"))
                {
                    if (docsisParameterType == 2)
                    {
                        settings.Amendments.Add("e");
                    }
                }

                child.IEDetails = docsisParameterType + "";
                parentElm.ChildElements.Add(child);

                // WPS flips on each type-4 element: empty or "No" becomes "Yes", anything else
                // becomes "No", so a second type-4 element in the same buffer sets it back to
                // "No". Any other type only sets an empty WPS to "No".
                if (docsisParameterType == 4)
                {
                    if (string.IsNullOrEmpty(settings.WPS) || "No".Equals(settings.WPS))
                    {
                        settings.WPS = "Yes";
                    }
                    else
                    {
                        settings.WPS = "No";
                    }
                }
                else if (string.IsNullOrEmpty(settings.WPS))
                {
                    settings.WPS = "No";
                }

                // tmp starts at the type byte, so vendor parsers see the type at offset 0; e.g. a
                // 7-byte payload gives them 4 bytes.
                var tmp = new byte[data.Length - index];
                Array.Copy(data, index, tmp, 0, data.Length - index);

                //this tag contains the Atheors capaility info
                if (docsisParameterType == 1 && string.IsNullOrEmpty(settings.DeviceName) && data.Length > index + 2)
                {
                    // Reached for type 1 with an empty DeviceName and at least 3 bytes from the
                    // type on; if the next byte is 3, the byte after it becomes the device name as
                    // its decimal value.
                    int tagType = data[index + 1];
                    if (tagType == 3) //Name of the device
                    {
                        settings.DeviceName = data[index + 2] + "";
                    }
                }

                // int.Parse of OUI.ToString() yields OUI itself; OUIs without a case get only the
                // OUI and type nodes.
                switch (int.Parse(OUI.ToString()))
                {
                    case 0x00037F: //Atheros
                        IEAtherosVendorElm.PopulateVendorData(parentElm, tmp, settings);
                        break;
                    case 0x000B86: //Aruba
                        IEArubaVendorElm.PopulateArubaVendorElm(parentElm, tmp, settings, docsisParameterType);
                        break;
                    case 0x000C42: //Routerboard
                        IERouterboardVendorElm.PopulateRouterboardVendorElm(parentElm, tmp, settings,
                            docsisParameterType);
                        break;
                    case 0x0050F2: //WPA / WME
                        IEUtils.PopulateVendorOUI_WPAWME(parentElm, tmp, settings);
                        break;
                    case 0x00904C: //pre 802.11n
                        IEPre11VendorElm.PopulatePre11VendorElm(parentElm, tmp, settings, docsisParameterType);
                        break;
                    case 0x004096: //Cisco
                        // The Cisco parser is the only one also given index, which is 3 here.
                        IECISCOVendorElm.PopulateCISCOElement(parentElm, tmp, index, settings);
                        break;
                    case 0x005043: //Marvell
                        IEMarvellVendorElm.PopulateMarvellVendorElm(parentElm, tmp, settings, docsisParameterType);
                        break;
                    case 0x00A0F8: //Extreme
                        IEExtremeVndorElm.PopulateExtremeVendorElm(parentElm, tmp, settings, docsisParameterType);
                        break;
                    case 0x5C5B35: //Mist
                        IEMistVendorELm.PopulateMistVendorElm(parentElm, tmp, settings, docsisParameterType);
                        break;
                    case 0x001977: //Aerohive
                        // Aerohive failures are logged here; exceptions from the other vendor
                        // parsers propagate to Parse.
                        try
                        {
                            IEAerohiveVendorElm.PopulateAerohiveVendorElm(parentElm, tmp, settings, docsisParameterType);
                        }
                        catch (Exception ex)
                        {
                            _logger.Error("OUI_AEROHIVE:", ex);
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Needs at least 3 bytes: a signed 16-bit domain identifier from bytes 0-1 in host byte
        /// order and the FT capability byte at offset 2. Bit 0 of that byte sets MobilityDomain to
        /// "OTD" when set and "OTA" when clear; bit 1 is the resource request flag. E.g. 0x01 gives
        /// OTD/No and 0x02 gives OTA/Yes.
        /// </summary>
        public static void ParseMobilityDomainData(IEElement parentElm, byte[] data, TypeNSettings settings)
        {
            var dataLen = data.Length;
            if (dataLen >= 3)
            {
                int index = 0;

                var e = new IEElement("Mobility Domain Identifier", BitConverter.ToInt16(data, index).ToString() ?? "");
                parentElm.ChildElements.Add(e);
                index += 2;

                var tmpData1 = data[index];
                byte[] tmpData = new byte[1];
                tmpData[0] = tmpData1;

                e = new IEElement("FT Capability and Policy", BitConverter.ToString(tmpData));
                parentElm.ChildElements.Add(e);

                var subchild = new IEElement("Fast BSS Transition over DS", "");
                subchild.IEName = IEUtils.ConvertByteToTextFormat(tmpData, 0, 0);

                subchild.IEDetails = "Fast BSS Transition over DS: Over-the-DS Fast BSS Transition";
                settings.MobilityDomain = "OTD";
                int tmpnum1 = tmpData1 & 0x1;
                if (tmpnum1 == 0)
                {
                    settings.MobilityDomain = "OTA";
                    subchild.IEDetails = "Fast BSS Transition over DS: Over-the-Air Fast BSS Transition";
                }
                e.ChildElements.Add(subchild);

                subchild = new IEElement("Resource Request Protocol Capability", "");
                subchild.IEName = IEUtils.ConvertByteToTextFormat(tmpData, 1, 0);
                subchild.IEDetails = "Resource Request Protocol Capability: No";
                tmpnum1 = tmpData1 & 0x2;
                if (tmpnum1 == 0x2)
                {
                    subchild.IEDetails = "Resource Request Protocol Capability: Yes";
                }

                e.ChildElements.Add(subchild);
            }
            else
            {
                IEElement child = new IEElement();
                child.IEName = "Error";
                child.IEDetails = "Mobility Domain IE tag content length " + data.Length + " must be at least 3 bytes";
                parentElm.ChildElements.Add(child);
            }
        }

        /// <summary>
        /// Reads one byte per entry of IEUtils.ExtChannelSwitchAnnouncement, in list order,
        /// starting at offset 0. The first byte is shown through that entry's ValuesMapping and the
        /// rest as hex; the summary lists every byte read as two hex digits separated by spaces,
        /// trimmed at the end.
        /// </summary>
        public static void ParseExtendedChannelSwitchData(IEElement parentElm, byte[] data, TypeNSettings settings)
        {
            parentElm.IEDetails = "";
            var dataLen = data.Length;
            if (dataLen < 4)
            {
                IEElement child = new IEElement();
                child.IEName = "Error";
                child.IEDetails = "Tag length " + data.Length + " is wrong, must be = 4";
                parentElm.ChildElements.Add(child);
            }
            else
            {
                IEElement child1 = new IEElement();
                child1.IEName = "Extended Channel Switch Announcement";
                parentElm.ChildElements.Add(child1);


                int maxSize = 255;
                int offSet = 0;
                foreach (var cnfSwANo in IEUtils.ExtChannelSwitchAnnouncement)
                {
                    byte recByte = data[offSet];
                    int tmpChannelSpace = recByte & maxSize;
                    var child = new IEElement();

                    child.IEName = cnfSwANo.Name;
                    string data1 = tmpChannelSpace.ToString("X2");
                    parentElm.IEDetails += data1 + " ";
                    if (offSet == 0)
                    {
                        // ValuesMapping is indexed by the first byte's value; the later bytes are
                        // shown only in hex.
                        child.IEDetails = cnfSwANo.ValuesMapping[tmpChannelSpace];
                    }
                    else
                    {
                        child.IEDetails = "0x" + data1;
                    }

                    child.IEDetails = child.IEName + ": " + child.IEDetails;
                    // The bit text for each byte starts at bit offset offSet*8, e.g. 8 for the
                    // second byte.
                    child.IEName = IEUtils.ConvertByteToTextFormat(data, offSet * 8, 0x7);
                    child1.ChildElements.Add(child);
                    offSet++;
                }

                parentElm.IEDetails = parentElm.IEDetails.Trim();
            }
        }

        /// <summary>
        /// At least 12 bytes pass the check; the summary is cleared and all decoding is done by
        /// IEUtils.PopulateVHTCapabilties.
        /// </summary>
        public static void ParseVHTCapabilityData(IEElement parentElm, byte[] data, TypeNSettings settings)
        {
            var dataLen = data.Length;
            if (dataLen < 12)
            {
                IEElement child = new IEElement();
                child.IEName = "Error";
                child.IEDetails = "VHT Capabilities IE length " + data.Length + " is wrong, must be = 12";
                parentElm.ChildElements.Add(child);
            }
            else
            {
                parentElm.IEDetails = "";
                IEUtils.PopulateVHTCapabilties(parentElm, data, settings);
            }
        }

        /// <summary>
        /// Any non-empty payload goes to IEUtils.PopulateRNRInfo with the summary cleared; only an
        /// empty one gets an Error child.
        /// </summary>
        public static void PraseRNRData(IEElement parentElm, byte[] data, TypeNSettings settings)
        {
            var dataLen = data.Length;
            if (dataLen <= 0)
            {
                IEElement child = new IEElement();
                child.IEName = "Error";
                child.IEDetails = "Invalid IE data length as: " + data.Length;
                parentElm.ChildElements.Add(child);
            }
            else
            {
                parentElm.IEDetails = "";
                IEUtils.PopulateRNRInfo(parentElm, data, settings);
            }
        }

        /// <summary>
        /// Exactly 5 bytes are accepted; the summary is cleared and decoding is done by
        /// IEUtils.PopulateVHTOperationsInfo.
        /// </summary>
        public static void ParseVHTOperationData(IEElement parentElm, byte[] data, TypeNSettings settings)
        {
            var dataLen = data.Length;
            if (dataLen != 5)
            {
                IEElement child = new IEElement();
                child.IEName = "Error";
                child.IEDetails = "VHT Operations IE length " + data.Length + " is wrong, must be = 5";
                parentElm.ChildElements.Add(child);
            }
            else
            {
                parentElm.IEDetails = "";
                IEUtils.PopulateVHTOperationsInfo(parentElm, data, settings);
            }
        }

        /// <summary>
        /// One record cut from the buffer. Number and length each come from a single byte, so both
        /// are 0-255 even though they are ushort; ItsData normally holds ItsLength bytes, but after
        /// truncation recovery its size can differ from ItsLength.
        /// </summary>
        public struct InformationElement
        {
            public ushort ItsNumber { get; set; }
            public ushort ItsLength { get; set; }
            public byte[] ItsData { get; set; }
        }

        /// <summary>
        /// Extends TypeNSettings with holders for VHT capability flags, maximum rates and the
        /// operating channel width.
        /// </summary>
        public class TypeACSettings : TypeNSettings
        {
            public VHTCapabilities Capabilities { get; set; }
            public VHTOperations Operations { get; set; }

            public class VHTCapabilities
            {
                public bool ShortGi80MHz;
                public bool ShortGi160MHz;

                public bool Supports160Mhz;
                public bool Supports80Plus80Mhz;

                public ushort MaxRecieveRate;
                public ushort MaxTransmitRate;
            }

            public class VHTOperations
            {
                /// <summary>
                /// Byte-backed, so a raw channel-width octet can be cast to it directly; the
                /// defined values run from 0 to 4.
                /// </summary>
                public enum VHTChannelWidth : byte
                {
                    TwentyOrForty = 0x00,
                    Eighty = 0x01,
                    OneSixty = 0x02,
                    EightyPlusEighty = 0x03,
                    ThreeTwenty = 0x04
                }

                public VHTChannelWidth ChannelWidth;
            }
        }
    }
}
