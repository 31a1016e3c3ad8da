/*
 * Decodes the body bytes of several wireless information elements into trees of IEElement nodes:
 * extended capabilities, VHT capabilities and operation, reduced neighbor report, WPA and WMM
 * vendor elements, and the 16-bit capability fixed field. Each Populate method takes a parent node
 * and the element's bytes, appends child nodes, and builds a one-line summary in the parent's
 * IEDetails. Bit-level fields are decoded by walking an ordered list of config objects and
 * advancing a bit cursor by each config's BitLength, so each list's order must match the bit
 * layout. Some methods also record findings on the shared TypeNSettings object, such as flags,
 * amendment letters, channel width and centre segments. The WME helpers return the next unread
 * offset so the vendor parser can chain them.
 */
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using WiFiScanner.Classes.Enums;
using static WiFiScanner.Classes.wlan.IEConstants;

namespace WiFiScanner.Classes.wlan
{
    public partial class IEUtils
    {
        /// <summary>
        /// Decodes one byte per config list for octets 1–7 (or 1–8), then octets 8 and 9 as one
        /// 16-bit field, then octet 10. data must hold at least one byte, because data[0] is read
        /// before any length check. For example, 5 bytes give five octet nodes, 8 bytes give eight,
        /// and 9 bytes give seven single-octet nodes plus the combined 8 &amp; 9 node.
        /// </summary>
        public static void PopulateExtendedCapabilities(IEElement parentElm, byte[] data, TypeNSettings settings)
        {
            var i = 0;
            var octetCount = 1;
            // Position in this list is the octet index, so the loop below pairs data[i] with
            // configs[i].
            var configs = new List<List<IEConfigObject>>()
            {
                ExtendedCapability_Byte1,
                ExtendedCapability_Byte2,
                ExtendedCapability_Byte3,
                ExtendedCapability_Byte4,
                ExtendedCapability_Byte5,
                ExtendedCapability_Byte6,
                ExtendedCapability_Byte7
            };

            // With 9 or more bytes, octet 8 is decoded together with octet 9 below, so its
            // single-byte config is left out to avoid showing it twice.
            if (data.Length < 9)
            {
                //Add Byte 8 Only if byte 9 is not
                configs.Add(ExtendedCapability_Byte8);
            }

            var octet_Stringify = new List<string>();

            foreach (var configList in configs)
            {
                // Each octet is wrapped in its own one-byte array so the shared config decoder
                // sees bit 0 as that octet's least significant bit.
                var singleByteData = new byte[] { data[i] };
                var octet = new IEElement();
                octet.IEName = "Extended Capabilities Octet " + octetCount.ToString();
                octet.IEDetails = string.Format("0x{0:X2}", singleByteData[0]);
                parentElm.ChildElements.Add(octet);
                // These strings are joined into the parent summary after the loop, for example
                // "Octet 1: 0x04 | Octet 2: 0x00".
                octet_Stringify.Add("Octet " + octetCount.ToString() + ": " + octet.IEDetails);
                PopulateELUsingConfigList(singleByteData, configList, octet);

                // i == 2 is the third octet; when its bit 3 is set, the letter "v" is added to the
                // settings' amendment list.
                if (i == 2 && GetBitValue(singleByteData[0], 3))
                {
                    settings.Amendments.Add("v");
                }

                i++;
                octetCount++;
                // Stops when the data runs out before the config list does, so short elements
                // yield fewer octet nodes without reading past the end.
                if (i == data.Length)
                {
                    break;
                }
            }

            parentElm.IEDetails = String.Join(" | ", octet_Stringify);

            // Fewer than 9 bytes means the loop above consumed everything; with 9 or more it ran
            // all 7 configs, leaving i at 7 and pointing at octet 8.
            if (data.Length < 9)
            {
                return;
            }

            //Octet 8 & 9 value
            var octet_ByteWiseElm = new IEElement();
            octet_ByteWiseElm.IEName = "Extended Capabilities Octet 8 & 9";
            // Printed in stored order, octet 8 first: data[7] = 0x01 and data[8] = 0x40 give
            // "0x0140".
            octet_ByteWiseElm.IEDetails = string.Format("0x{0:X2}{1:X2}", data[i], data[i + 1]);
            parentElm.IEDetails = parentElm.IEDetails + " | Octet: " + octet_ByteWiseElm.IEDetails;

            byte[] octet89_Data = new byte[] { data[i], data[i + 1]};
            parentElm.ChildElements.Add(octet_ByteWiseElm);

            var octetCounter = 0;
            // BitArray numbers bits from the least significant bit of the first byte, so bits 0–7
            // come from octet 8 and bits 8–15 from octet 9.
            var bits = new System.Collections.BitArray(octet89_Data);

            foreach (var octetConfig in ExtendedCapability_Byte89)
            {
                var bitLength = octetConfig.BitLength;
                var value = -1;
                string binary = null;

                try
                {
                    // Only 1-bit and 2-bit fields are decoded; for any other width, value keeps
                    // its starting -1.
                    if (bitLength == 1)
                    {
                        value = bits[octetCounter] ? 1 : 0;
                    } 
                    else if( bitLength == 2)
                    {
                        // The higher-numbered bit is written first, so bits[c] = 1 and bits[c+1] =
                        // 0 give "01", which is 1.
                        binary = (bits[octetCounter + 1] ? "1" : "0") + (bits[octetCounter] ? "1" : "0");
                    }
                }
                catch (Exception ex)
                {
                    // A bit index past the 16 available is caught here and logged at debug level
                    // only.
                    _logger.Debug(ex.Message ?? "");
                }

                if (!string.IsNullOrEmpty(binary))
                {
                    value = Convert.ToInt32(binary, 2);
                }

                string valueName = null;

                // The config's value table turns the numeric field into text; without a match the
                // value is shown as hex, for example 2 becomes "0x02".
                if (octetConfig.ValuesMapping.ContainsKey(value))
                {
                    valueName = octetConfig.ValuesMapping[value];
                }
                
                if (valueName == null)
                {
                    valueName = string.Format("0x{0:X2}", Convert.ToByte(value));
                }

                var ieElm = new IEElement();
                // The label comes from the field's start bit and its width minus one, the same
                // convention used for the other bit-range labels in this class.
                ieElm.IEName = ConvertByteToTextFormat(octet89_Data, octetCounter, bitLength - 1);
                ieElm.IEDetails = $"{octetConfig.Name}: {valueName}";
                octet_ByteWiseElm.ChildElements.Add(ieElm);
                //update counter

                octetCounter += bitLength;
            }

            // Octet 10 exists only when the element has at least 10 bytes.
            if (data.Length < 10)
                return;

            // Moves past octets 8 and 9, so i now indexes octet 10 (data[9]).
            i += 2;

            //Octet 10 value
            var octet10_ByteWiseElm = new IEElement();
            octet10_ByteWiseElm.IEName = "Extended Capabilities Octet 10";
            octet10_ByteWiseElm.IEDetails = string.Format("0x{0:X2}", data[i]);
            parentElm.IEDetails = parentElm.IEDetails + " | Octet: " + octet10_ByteWiseElm.IEDetails;

            byte[] octet10_Data = new byte[] { data[i]};
            parentElm.ChildElements.Add(octet10_ByteWiseElm);
            // Octet 10 is a single byte, so it reuses the generic one-byte decoder and its own
            // config list.
            PopulateELUsingConfigList(octet10_Data, ExtendedCapability_Byte10, octet10_ByteWiseElm);
        }

        /// <summary>
        /// Splits the body into three fixed regions: capability info at bytes 0–3, the Rx MCS map
        /// at bytes 4–5 and the Tx MCS map at bytes 8–9. Bytes 6–7 and from 10 onward are not read.
        /// With fewer than 10 bytes, Array.Copy throws.
        /// </summary>
        public static void PopulateVHTCapabilties(IEElement parentElm, byte[] data, TypeNSettings settings)
        {
            var vhtCapbility = new IEElement();
            vhtCapbility.IEName = "VHT Capabilities Info";
            var vhtCapbility_Data = new byte[4];
            // The four capability bytes are copied so the BitArray below covers exactly 32 bits,
            // with bit 0 at the low bit of byte 0.
            System.Array.Copy(data, 0, vhtCapbility_Data, 0, 4);
            vhtCapbility.IEDetails = "0x" + WFSUtils.ReverseBytesAndGetString(vhtCapbility_Data);
            parentElm.ChildElements.Add(vhtCapbility);

            var bitPosition = 0;
            var BitArray_vhtCapbility_Data = new BitArray(vhtCapbility_Data);
            // Each config consumes BitLength bits starting at bitPosition; the order of
            // VHTFirstFourBytesMappings defines the field layout.
            foreach (var config in VHTFirstFourBytesMappings)
            {
                var ieElm = GetIEElementFromIEConfig(BitArray_vhtCapbility_Data, config, bitPosition, vhtCapbility_Data);
                vhtCapbility.ChildElements.Add(ieElm);
                bitPosition += config.BitLength;
            }


            //Rx MCS Map
            vhtCapbility_Data = new byte[2];
            // Reuses the same variable for the next region; the bit cursor is reset below so Rx
            // fields start at bit 0 of byte 4.
            System.Array.Copy(data, 4, vhtCapbility_Data, 0, 2);

            var rxVHTmcsMap = new IEElement();
            rxVHTmcsMap.IEName = "VHT Supported MCS Set";
            parentElm.ChildElements.Add(rxVHTmcsMap);

            var rx_Node = new IEElement() { IEName = "Rx MCS Map" };
            rxVHTmcsMap.ChildElements.Add(rx_Node);

            BitArray_vhtCapbility_Data = new BitArray(vhtCapbility_Data);
            bitPosition = 0;
            foreach (var config in VHT_MCS_SET_RX)
            {
                var ieElm = GetIEElementFromIEConfig(BitArray_vhtCapbility_Data, config, bitPosition, vhtCapbility_Data);
                rx_Node.ChildElements.Add(ieElm);
                bitPosition += config.BitLength;
            }

            // Shown high byte first: bytes 0xFA, 0xFF give "0xFFFA".
            rx_Node.IEDetails = string.Format("0x{0:X2}{1:X2}", vhtCapbility_Data[1], vhtCapbility_Data[0]);


            //Tx MCS Map
            vhtCapbility_Data = new byte[2];
            // The Tx map starts at byte 8, skipping the two bytes that follow the Rx map.
            System.Array.Copy(data, 8, vhtCapbility_Data, 0, 2);
            var tx_Node = new IEElement() { IEName = "Tx MCS Map" };
            rxVHTmcsMap.ChildElements.Add(tx_Node);

            BitArray_vhtCapbility_Data = new BitArray(vhtCapbility_Data);
            bitPosition = 0;
            foreach (var config in VHT_MCS_SET_TX)
            {
                var ieElm = GetIEElementFromIEConfig(BitArray_vhtCapbility_Data, config, bitPosition, vhtCapbility_Data);
                tx_Node.ChildElements.Add(ieElm);
                bitPosition += config.BitLength;
            }

            tx_Node.IEDetails = string.Format("0x{0:X2}{1:X2}", vhtCapbility_Data[1], vhtCapbility_Data[0]);
        }

        /// <summary>
        /// Parses one TBTT information field header, the operating class and channel bytes, then
        /// every following TBTT information field of the length the header gives. Fixed positions
        /// are header at 0–1, operating class at 2, channel at 3, and fields from 4. The element is
        /// marked as detected in settings before any parsing, so the flag is set even if later
        /// reads fail.
        /// </summary>
        public static void PopulateRNRInfo(IEElement parentElm, byte[] data, TypeNSettings settings)
        {
            var node = new IEElement() { IEName = "Neighbor AP Information", IEDetails = "" };
            parentElm.ChildElements.Add(node);
            settings.isRNRDetected = true;

            //tbtt information field header
            var currentPosition = 0;

            var tbttInfoHeaderElm = new IEElement() { IEName = "TBTT Information Field Header" };
            
            // Skip and Take return fewer bytes instead of throwing when data is short, but the [1]
            // index on the next line still needs two bytes.
            var tbttInfofieldHeader_Bytes = data.Skip(currentPosition).Take(2).ToArray();
            tbttInfoHeaderElm.IEDetails = string.Format("0x{0:X2}{1:X2}", tbttInfofieldHeader_Bytes[1], tbttInfofieldHeader_Bytes[0]);
            node.ChildElements.Add(tbttInfoHeaderElm);
            // The header's sub-fields become child nodes; the decoder is expected to put the TBTT
            // information length last, which the code below relies on.
            PopulateELUsingConfigList(tbttInfofieldHeader_Bytes, TagRNR_TBTTInfoFieldMappings, tbttInfoHeaderElm);

            var tbttInfoLength = 0;

            if (tbttInfoHeaderElm.ChildElements.Count > 0)
            {
                try
                {
                    // Takes the length from the last decoded child. If its Value can't be
                    // converted, the error is logged and the length stays 0, which skips every
                    // TBTT field.
                    var infoLengthElement = tbttInfoHeaderElm.ChildElements.Last();
                    var lengthVal = infoLengthElement.Value;
                    tbttInfoLength = Convert.ToInt32(lengthVal);
                }
                catch (Exception ex) 
                {
                    _logger.Error("TBTT length can't be determined: ", ex);
                }
            }
            
            // The header is two bytes, so the operating class byte sits at position 2.
            currentPosition += 2;

            //operating class
            var operatingClassElm = new IEElement() { IEName = "Operating Class" };
            operatingClassElm.IEDetails = data.Skip(currentPosition).Take(1).ToArray()[0].ToString() ?? "";
            node.ChildElements.Add(operatingClassElm);
            // Starts the parent summary with the operating class; the channel, BSSIDs and short
            // SSIDs are appended later, separated by ", ".
            parentElm.IEDetails = operatingClassElm.ToString();
            currentPosition += 1;

            //channel number
            var channelNumberElm = new IEElement() { IEName = "Channel Number" };
            channelNumberElm.IEDetails = data.Skip(currentPosition).Take(1).ToArray()[0].ToString() ?? "";
            node.ChildElements.Add(channelNumberElm);
            parentElm.IEDetails += ", " + channelNumberElm.ToString();

            //Has Offset Flag
            var infoFieldFlags = new List<string>();

            // Any non-zero length implies the 1-byte TBTT offset, which the loop reads first in
            // every field.
            if (tbttInfoLength > 0)
                infoFieldFlags.Add("offset");

            // The field length decides which optional sub-fields follow the offset byte. For
            // example, 13 means BSSID, short SSID, BSS parameters and 20 MHz PSD (1 + 6 + 4 + 1 +
            // 1 = 13). Lengths not listed here decode only the offset byte.
            switch (tbttInfoLength)
            {
                case 2:
                    infoFieldFlags.Add("bssparameter");
                    break;

                case 5:
                    infoFieldFlags.Add("shortssid");
                    break;

                case 6:
                    infoFieldFlags.Add("shortssid");
                    infoFieldFlags.Add("bssparameter");
                    break;

                case 7:
                    infoFieldFlags.Add("bssid");
                    break;

                case 8:
                    infoFieldFlags.Add("bssid");
                    infoFieldFlags.Add("bssparameter");
                    break;

                case 9:
                    infoFieldFlags.Add("bssid");
                    infoFieldFlags.Add("bssparameter");
                    infoFieldFlags.Add("20mhz");
                    break;

                case 11:
                    infoFieldFlags.Add("bssid");
                    infoFieldFlags.Add("shortssid");
                    break;

                case 12:
                    infoFieldFlags.Add("bssid");
                    infoFieldFlags.Add("shortssid");
                    infoFieldFlags.Add("bssparameter");
                    break;

                case 13:
                    infoFieldFlags.Add("bssid");
                    infoFieldFlags.Add("shortssid");
                    infoFieldFlags.Add("bssparameter");
                    infoFieldFlags.Add("20mhz");
                    break;

                case 16:
                    infoFieldFlags.Add("bssid");
                    infoFieldFlags.Add("shortssid");
                    infoFieldFlags.Add("bssparameter");
                    infoFieldFlags.Add("20mhz");
                    infoFieldFlags.Add("mldparam");
                    break;
            }

            // Steps past the channel byte to position 4, where the first TBTT information field
            // starts.
            currentPosition += 1;
            var tbtt_counter = 0;

            //TBTD Info 
            while (tbttInfoLength > 0 && currentPosition <= data.Length)
            {
                // Stops when the remaining bytes can't hold a whole field. With 30 bytes and
                // length 13, fields start at 4 and 17, and the third, at 30, is rejected.
                if (currentPosition + tbttInfoLength > data.Length)
                    break;

                try
                {
                    // Up to 13 bytes are taken for sub-field parsing, which is enough for every
                    // sub-field decoded below.
                    tbttInfofieldHeader_Bytes = data.Skip(currentPosition).Take(13).ToArray();
                    var tbttInfoStartElm = new IEElement() { IEName =  "TBTT " + tbtt_counter.ToString(), IEDetails = "" };
                    node.ChildElements.Add(tbttInfoStartElm);

                    int PositionInfofieldHeader = 0;

                    //Offset Presence Field
                    var offsetSubElm = tbttInfofieldHeader_Bytes.Take(1).ToArray();
                    PositionInfofieldHeader += 1;

                    var tbttInfofieldHeaderOffsetElm = new IEElement() { IEName = "Neighbor AP TBTT Offset" };
                    // X1 prints at least one hex digit, so 0x05 shows as "0x5".
                    tbttInfofieldHeaderOffsetElm.IEDetails = string.Format("0x{0:X1}", offsetSubElm[0]);
                    tbttInfoStartElm.ChildElements.Add(tbttInfofieldHeaderOffsetElm);

                    //BSSID
                    if (infoFieldFlags.Contains("bssid"))
                    {
                        // Sub-fields are read in a fixed order (BSSID, short SSID, BSS parameters,
                        // 20 MHz PSD), with PositionInfofieldHeader advancing by each one's size.
                        offsetSubElm = tbttInfofieldHeader_Bytes.Skip(PositionInfofieldHeader).Take(6).ToArray();

                        var bssIdElm = new IEElement() { IEName = "BSSID" };
                        // BitConverter gives dash-separated hex such as "AA-BB-CC-DD-EE-FF"; the
                        // dashes become colons to form the usual BSSID notation.
                        bssIdElm.IEDetails = BitConverter.ToString(offsetSubElm).Replace("-", ":");
                        tbttInfoStartElm.ChildElements.Add(bssIdElm);
                        // Each field's BSSID is appended to the parent summary, so an element with
                        // several neighbors lists them all on one line.
                        parentElm.IEDetails = parentElm.IEDetails + ", " + bssIdElm.ToString();
                        PositionInfofieldHeader += 6;
                    }

                    //Short SSID
                    if (infoFieldFlags.Contains("shortssid"))
                    {
                        offsetSubElm = tbttInfofieldHeader_Bytes.Skip(PositionInfofieldHeader).Take(4).ToArray();
                        var shortSsidElm = new IEElement() { IEName = "Short SSID" };
                        shortSsidElm.IEDetails = "0x" + WFSUtils.ReverseBytesAndGetString(offsetSubElm);
                        tbttInfoStartElm.ChildElements.Add(shortSsidElm);
                        parentElm.IEDetails = parentElm.IEDetails + ", " + shortSsidElm.ToString();
                        PositionInfofieldHeader += 4;
                    }

                    //BSS Parameter
                    if (infoFieldFlags.Contains("bssparameter"))
                    {
                        offsetSubElm = tbttInfofieldHeader_Bytes.Skip(PositionInfofieldHeader).Take(1).ToArray();
                        var bssParameterElm = new IEElement() { IEName = "BSS Parameters" };
                        bssParameterElm.IEDetails = "0x" + WFSUtils.ReverseBytesAndGetString(offsetSubElm);
                        // The BSS parameter byte is decoded bit by bit with its own config list
                        // and shown under this node.
                        PopulateELUsingConfigList(offsetSubElm, TagRNR_TBTTBSSParametersMappings, bssParameterElm);
                        tbttInfoStartElm.ChildElements.Add(bssParameterElm);
                        PositionInfofieldHeader += 1;
                    }

                    if (infoFieldFlags.Contains("20mhz"))
                    {
                        offsetSubElm = tbttInfofieldHeader_Bytes.Skip(PositionInfofieldHeader).Take(1).ToArray();
                        var mhz20Elm = new IEElement() { IEName = "20 MHz PSD" };
                        // The PSD byte is shown as an unsigned decimal number, with no scaling
                        // applied.
                        mhz20Elm.IEDetails = offsetSubElm[0].ToString() ?? "";
                        tbttInfoStartElm.ChildElements.Add(mhz20Elm);
                        PositionInfofieldHeader += 1;
                    }
                }
                catch (Exception ex)
                {
                    // A failure inside one field is logged, and the loop still advances by the
                    // full field length to try the next one.
                    _logger.Error(ex);
                }
                //update counter
                currentPosition += tbttInfoLength;

                tbtt_counter++;
            }

        }

        /// <summary>
        /// Reads the channel width and two centre-segment bytes from 0–2 and the basic MCS map from
        /// 3–4; at least 5 bytes are needed or Array.Copy throws. The three leading bytes are also
        /// stored raw in settings.
        /// </summary>
        public static void PopulateVHTOperationsInfo(IEElement parentElm, byte[] data, TypeNSettings settings)
        {
            var vhtOperationsInfo = new IEElement() { IEName = "VHT Operation Info"};
            var vhtCap_Bytes = new byte[3];
            System.Array.Copy(data, 0, vhtCap_Bytes, 0, 3);
            parentElm.ChildElements.Add(vhtOperationsInfo);

            //Channel Width
            var byteVal = vhtCap_Bytes[0];
            // Width byte values missing from VHT_CHANNEL_MAPPING are shown as "Unknown", but the
            // raw byte is still stored in settings.
            var channelWidth = new IEElement("Channel Width", GetValueFromDictionary(byteVal, VHT_CHANNEL_MAPPING, "Unknown"));
            settings.VHTWidthIndex = byteVal;
            vhtOperationsInfo.ChildElements.Add(channelWidth);
            // Appended to any existing parent details without a separator; the later segments add
            // " | " before themselves.
            parentElm.IEDetails += channelWidth.ToString();

            //Channel Center Segment 0
            byteVal = vhtCap_Bytes[1];
            settings.ChannelCenterSegment0 = byteVal;
            var ccs0 = new IEElement("Channel Center Segment 0", byteVal.ToString() ?? "");
            vhtOperationsInfo.ChildElements.Add(ccs0);
            parentElm.IEDetails = parentElm.IEDetails + " | " + ccs0.ToString();

            //Channel Center Segment 1
            byteVal = vhtCap_Bytes[2];
            settings.ChannelCenterSegment1 = byteVal;
            var ccs1 = new IEElement("Channel Center Segment 1", byteVal.ToString() ?? "");
            vhtOperationsInfo.ChildElements.Add(ccs1);
            parentElm.IEDetails = parentElm.IEDetails + " | " + ccs1.ToString();

            //VHT MCS
            vhtOperationsInfo = new IEElement() { IEName = "Basic MCS Map" };
            parentElm.ChildElements.Add(vhtOperationsInfo);
            vhtCap_Bytes = new byte[2];
            // Skips the three channel bytes; the MCS map is a 16-bit field decoded LSB-first
            // through the BitArray.
            System.Array.Copy(data, 3, vhtCap_Bytes, 0, 2);

            var mcsPosition = 0;
            var vhtMCS = new BitArray(vhtCap_Bytes);

            foreach (var config in VHT_OPERATIONS_BASIC_MCS_SET)
            {
                var ieElm = GetIEElementFromIEConfig(vhtMCS, config, mcsPosition, vhtCap_Bytes);
                vhtOperationsInfo.ChildElements.Add(ieElm);
                mcsPosition += config.BitLength;
            }

            // Shown high byte first, matching the MCS maps in the VHT capabilities parser.
            vhtOperationsInfo.IEDetails = string.Format("0x{0:X2}{1:X2}", vhtCap_Bytes[1], vhtCap_Bytes[0]);
        }

        /// <summary>
        /// Dispatches on the vendor-specific type byte at data[0]. The WPA branch reads version,
        /// multicast suite, unicast suites and AKM suites in sequence. The WMM/WME branch reads
        /// subtype and version and then the subtype's body. WPS and unknown types add nothing
        /// beyond the type node.
        /// </summary>
        public static void PopulateVendorOUI_WPAWME(IEElement parentElm, byte[] data, TypeNSettings settings)
        {
            var position = 0;

            var type = (int)data[0];
            var typeElm = new IEElement();
            typeElm.IEName = "Type";
            // Convert.ToString with base 16 gives lowercase without padding, so PadLeft makes type
            // 1 read "(0x01)".
            typeElm.IEDetails = GetValueFromDictionary(type, WFAIETypeValues, "Unknown") + " (0x" + Convert.ToString(type, 16).PadLeft(2, '0') + ")";
            parentElm.ChildElements.Add(typeElm);
            parentElm.IEDetails = parentElm.IEDetails + " | " + typeElm.IEDetails;
            position++;




            switch (type)
            {

                //WPA OUI
                case int _ when type == (int)WFAIEType.WPA:
                    {
                        //version
                        var versionElm = new IEElement();
                        versionElm.IEName = "WPA Version";
                        // Two bytes read with BitConverter, which uses the machine's byte order.
                        versionElm.IEDetails = BitConverter.ToInt16(data,position).ToString() ?? "";

                        parentElm.ChildElements.Add(versionElm);
                        position += 2;

                        //Multicast suite
                        var multicastSuiteElm = new IEElement();
                        multicastSuiteElm.IEName = "Multicast Cipher Suite";
                        // The three OUI bytes are formatted as colon-separated hex, for example
                        // "12:34:56".
                        var valid_hex_bssid = string.Format("{0:X2}:{1:X2}:{2:X2}", data[position], data[position + 1], data[position + 2]);

                        // The same three bytes read as one big-endian number, so 0x12, 0x34, 0x56
                        // become 0x123456 (1193046). This number is compared with 20722 below.
                        var suiteCombinedHexVal = Convert.ToInt32($"{data[position]:X2}{data[position + 1]:X2}{data[position + 2]:X2}", 16);
                        // ":00" is appended to the three-octet text before the vendor lookup.
                        var vendor_bssid = OUIManager.GetSharedOUIManager().GetVendorName(valid_hex_bssid + ":00");
                        multicastSuiteElm.IEDetails = valid_hex_bssid + " (" + vendor_bssid + ")";
                        parentElm.ChildElements.Add(multicastSuiteElm);
                        position += 3;

                        //OUI
                        IEElement OUI_SubNode = new IEElement();
                        OUI_SubNode.IEName = "Multicast Cipher Suite OUI";
                        OUI_SubNode.IEDetails = valid_hex_bssid + " (" + vendor_bssid + ")";
                        multicastSuiteElm.ChildElements.Add(OUI_SubNode);

                        //Cipher Suite Node
                        IEElement cipherSuiteType = new IEElement();
                        cipherSuiteType.IEName = "Multicast Cipher Suite type";
                        cipherSuiteType.IEDetails = "";
                        multicastSuiteElm.ChildElements.Add(cipherSuiteType);

                        int suiteType = data[position];

                        // The cipher name comes from WPACipherValues only when the OUI number
                        // equals 20722 and the type byte is in the table; otherwise the type byte
                        // is shown as lowercase hex without "0x".
                        if (20722 == suiteCombinedHexVal && WPACipherValues.ContainsKey(suiteType))
                        {
                            cipherSuiteType.IEDetails = WPACipherValues[suiteType];
                        }
                        else
                        {
                            cipherSuiteType.IEDetails = Convert.ToString(suiteType, 16);
                        }

                        multicastSuiteElm.IEDetails = multicastSuiteElm.IEDetails + " | " + cipherSuiteType.IEDetails;
                        parentElm.IEDetails = parentElm.IEDetails + " | " + cipherSuiteType.IEDetails;
                        position++;

                        // Each helper returns the offset just past what it consumed, so the AKM
                        // parse starts where the unicast parse ended.
                        position = PopulateUnicastCipherSuiteData(parentElm, data, settings, position);

                        position = PopulateAKMData(parentElm, data, settings, position);
                    }

                    break;

                //WMM_WME oui
                case int _ when type == (int)WFAIEType.WMM_WME:
                    {



                        var wmeSubNodeElm = new IEElement();
                        // The WME subtype byte follows the type byte, and its value picks the body
                        // layout in the switch below.
                        var wmeSubType = (int)data[position];
                        wmeSubNodeElm.IEName = "WME Subtype";
                        wmeSubNodeElm.IEDetails = GetValueFromDictionary(wmeSubType, WMETypeValues, "Unknown") + " (" + wmeSubType.ToString() + ")";
                        parentElm.ChildElements.Add(wmeSubNodeElm);
                        parentElm.IEDetails = parentElm.IEDetails + " | " + wmeSubNodeElm.IEDetails;
                        position++;

                        // The version byte is shown but doesn't affect how the body is parsed.
                        var wmeVersionSubElm = new IEElement("WME Version", data[position].ToString() ?? "");
                        parentElm.ChildElements.Add(wmeVersionSubElm);
                        position++;

                        switch (wmeSubType)
                        {

                            //info element
                            case var _ when wmeSubType == (int)WMEType.Information_Element:
                                {
                                    // The information element body is the QoS info byte plus an
                                    // optional reserved byte.
                                    position = Populate_VS_WME_QOSInfo(parentElm, data, position);

                                    // The reserved byte is shown only if present, but position
                                    // still advances, so the returned offset may exceed
                                    // data.Length.
                                    if (data.Length > position)
                                    {
                                        var reservedElm = new IEElement() { IEName = "Reserved" };
                                        reservedElm.IEDetails = "0x" + Convert.ToString(data[position], 16).PadLeft(2, '0');
                                        parentElm.ChildElements.Add(reservedElm);
                                    }
                                    position++;
                                }

                                break;

                            //Parameter Element
                            case var _ when wmeSubType == (int)WMEType.Parameter_Element:
                                {
                                    // The parameter element body is QoS info, a reserved byte,
                                    // then four 4-byte AC parameter records.
                                    position = Populate_VS_WME_QOSInfo(parentElm, data, position);

                                    var reservedElm = new IEElement() { IEName = "Reserved" };
                                    // This read has no length check, so a truncated element throws
                                    // here before the AC records are parsed.
                                    reservedElm.IEDetails = "0x" + Convert.ToString(data[position], 16).PadLeft(2, '0');
                                    parentElm.ChildElements.Add(reservedElm);
                                    position++;
                                    // WMM is marked as enabled only after the AC records return;
                                    // an exception before this line leaves the flag unchanged.
                                    position =  PopulateQOS_ACParamerSets(parentElm, data, position, settings);
                                    settings.isWMMEnabled = true;

                                }
                                break;

                            //TSPEC
                            case var _ when wmeSubType == (int)WMEType.TSPEC_Element:
                                {
                                    // The TSPEC helper adds a placeholder node and consumes no
                                    // bytes.
                                    position = Populate_VS_WME_TSPECInfo(parentElm, data, position);
                                }
                                break;
                        }
                    }
                    break;

                case var _ when type == (int)WFAIEType.WPAWPS:
                    {
                        // WPS elements get a placeholder node; the method returns right after
                        // adding it.
                        var WFAElm = new IEElement("WiFi Protected Setup", "Parsing not implemented");
                        parentElm.ChildElements.Add(WFAElm);
                    }

                    return;
            }
        }

        /// <summary>
        /// Shows the QoS info byte at offset as raw hex and returns offset + 1, for example 3
        /// becomes 4.
        /// </summary>
        public static int Populate_VS_WME_QOSInfo(IEElement parentElm, byte[] data, int offset)
        {
            var qosElm = new IEElement() { IEName = "WME QoS Info"};
            qosElm.IEDetails = "Parsing not implemented (" + string.Format("0x{0:X2}", data[offset])+")";
            parentElm.ChildElements.Add(qosElm);
            offset++;
            return offset;
        }

        /// <summary>
        /// Decodes four AC parameter records of four bytes each: an ACI/AIFSN byte, an ECW byte and
        /// a 2-byte TXOP limit. It returns the offset after the last byte read, so a full parse
        /// moves offset forward by 16. On a short buffer the exception is logged, records already
        /// added stay in the tree, and the offset reached so far is returned.
        /// </summary>
        public static int PopulateQOS_ACParamerSets(IEElement parentElm, byte[] data, int offset, TypeNSettings settings)
        {
            try
            {
                // The loop index is the record's position (0–3), not the ACI value inside the
                // byte.
                for (int ACI_index = 0; ACI_index < 4; ACI_index++)
                {
                    byte singleData = data[offset];
                    var ACI_Node = new IEElement("Ac Parameters ACI " + ACI_index.ToString(), "");
                    var ACI_AIFSN_Node = new IEElement("ACI / AIFSN Field", string.Format("0x{0:X2}", singleData));
                    ACI_Node.ChildElements.Add(ACI_AIFSN_Node);

                    // The ACI/AIFSN byte is decoded bit by bit; its decoded children are then
                    // summarised on the record's own details line.
                    PopulateELUsingConfigList(new byte[] { singleData }, ACIAIFSNValueMappings, ACI_AIFSN_Node);
                    var stackDetails = new List<string>();

                    foreach (var _node in ACI_AIFSN_Node.ChildElements)
                    {
                        // Uses the child's short name when set, otherwise its full name, followed
                        // by its value.
                        stackDetails.Add((string.IsNullOrEmpty(_node.ShortDisplayName) ? _node.IEName : _node.ShortDisplayName) + " " + _node.Value);
                    }
                    ACI_Node.IEDetails = string.Join(" | ", stackDetails);
                    parentElm.ChildElements.Add(ACI_Node);
                    offset++;


                    singleData = data[offset];
                    var ECWNode = new IEElement("ECW", string.Format("0x{0:X2}", singleData));
                    // One byte holds both exponents. For example, 0xA4 gives ECW Min 4 and ECW Max
                    // 10.
                    var ECW_Min = singleData & 0b_0000_1111;         // Lower 4 bits
                    var ECW_Max = (singleData & 0b_1111_0000) >> 4;  // Upper 4 bits
                    // The contention window is 2^ECW − 1, so ECW 4 gives 15 and ECW 10 gives 1023.
                    var CW_Min = (1 << ECW_Min) - 1;
                    var CW_Max = (1 << ECW_Max) - 1;

                    ACI_Node.ChildElements.Add(ECWNode);
                    // Labels cover bits 4–7 for the maximum and bits 0–3 for the minimum, passing
                    // start bit and width minus one.
                    var CWMaxNodeMaxValNode = new IEElement(ConvertByteToTextFormat(new byte[] { singleData }, 4, 3), "ECW Max: " + ECW_Max.ToString());
                    ECWNode.ChildElements.Add(CWMaxNodeMaxValNode);
                    var CWMinNode = new IEElement(ConvertByteToTextFormat(new byte[] { singleData }, 0, 3), "ECW Min: " + ECW_Min.ToString());
                    ECWNode.ChildElements.Add(CWMinNode);
                    var CWMinValNode = new IEElement("CW Min", CW_Min.ToString() ?? "");
                    var CWMaxValNode = new IEElement("CW Max", CW_Max.ToString() ?? "");
                    ECWNode.ChildElements.Add(CWMaxValNode);
                    ECWNode.ChildElements.Add(CWMinValNode);

                    // The suggestion flag is set when record 2 has ECW 3/4 or record 3 has ECW
                    // 2/3, for example ECW byte 0x43 in record 2. Other records and values don't
                    // clear it.
                    if (ACI_index == 2 && ECW_Min == 3 && ECW_Max == 4)
                    {
                        settings.isACIWMMChangesSuggested = true;
                    }
                    else if (ACI_index == 3 && ECW_Min == 2 && ECW_Max == 3)
                    {
                        settings.isACIWMMChangesSuggested = true;
                    }

                    ACI_Node.IEDetails = ACI_Node.IEDetails + " | ECW min/max (" + ECW_Min.ToString() + "/" + ECW_Max.ToString() + ") | CW min/max (" + CW_Min.ToString() + "/" + CW_Max.ToString() + ")";

                    offset += 1;


                    //Extract TxOp
                    var txopValue = BitConverter.ToInt16(data, offset);
                    // The TXOP value is the two bytes after the ECW byte, read in machine byte
                    // order as a signed 16-bit number.
                    var TxOpNode = new IEElement("TXOP Limit", txopValue.ToString());
                    ACI_Node.IEDetails = ACI_Node.IEDetails + " | TXOP " + txopValue.ToString();
                    ACI_Node.ChildElements.Add(TxOpNode);
                    offset += 2;

                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }

            return offset;
        }
        /// <summary>
        /// Adds a placeholder node and returns offset unchanged, so the caller's position doesn't
        /// move past the TSPEC body.
        /// </summary>
        public static int Populate_VS_WME_TSPECInfo(IEElement parentElm, byte[] data, int offset)
        {
            var qosElm = new IEElement() { IEName = "WME TSPEC Element", IEDetails = "Parsing not implemented" };
            parentElm.ChildElements.Add(qosElm);
            return offset;
        }

        /// <summary>
        /// Returns the index of the highest set bit by counting right shifts until n reaches 0: n =
        /// 12 (1100) shifts four times, giving 3. It returns -1 for 0 or any negative n.
        /// </summary>
        static int msbPos(long n)
        {
            var msb = -1;

            while (n > 0)
            {
                n >>= 1;
                msb+=1;
            }

            return msb;
        }

        /// <summary>
        /// Adds up the leading set bits that x and y share, clearing each shared top bit from both
        /// and stopping at the first differing top bit or a zero. For x = 12 (1100) and y = 15
        /// (1111), the result is 8, then 12; then x = 0 ends the loop. For x = 5 and y = 3 the top
        /// bits differ at once, so the result is 0.
        /// </summary>
        static long andOperator(long x, long y)
        {
            long result = 0;

            while (x > 0 && y > 0)
            {
                //Finding MSB positions of
                //both x and y
                var msbPositionOfX = msbPos(x);
                var msbPositionOfY = msbPos(y);

                // If MSBs are different then
                // break the loop
                if (msbPositionOfX != msbPositionOfY)
                {
                    break;
                }

                //If MSBs are same
                // calculating power(2, msb(x))
                long z = (long)1 << msbPositionOfX;

                // z is the shared top bit; subtracting it from both exposes their next highest
                // bits for the next pass.
                result += z;
                x -= z;
                y -= z;
            }

            return result;
        }

        /// <summary>
        /// Decodes the 2-byte capability field at the start of data into one child node per mask,
        /// and builds a summary from selected entries plus the field's hex value. The config list
        /// must have an entry for each mask, matched by position.
        /// </summary>
        public static void Populate_CapabilitiesInfo_FixedSet(string ssid, IEElement parentElm, byte[] data, string hexData)
        {
            // The two capability bytes read as one number in machine byte order; each mask below
            // is tested against it.
            var capab = System.BitConverter.ToUInt16(data, 0);
     
            // Each entry is the bit mask for the config at the same index; the counts of masks and
            // configs must match or the index lookup throws.
            var bytesChecked = new List<int>() { 1, 2, 524, 16, 32, 64, 128, 256, 1024, 2048, 4096, 8192, 16384, 32768 };

            //check if device type is AP or STA
            var isDeviceTypeAP = GetBitValue(data[0], 0) ? 1 : 0;
            // Bit 0 of the first byte picks which value table the entry at index 2 uses. It is set
            // on the config before the loop reads it, so AP and station frames show different
            // texts for the same bits.
            var currentConfig = FixedParamCapabilityConfig_SecondByte;
            var cfPollableConfig = currentConfig[2];

            if (isDeviceTypeAP == 1)
            {
                cfPollableConfig.ValuesMapping = Fixed_AP_CF_Pollable;
            }
            else
            {
                cfPollableConfig.ValuesMapping = Fixed_STA_CF_Pollable;
            }

            var capabCounter = 0;
            var bitCounter = 0;

            foreach (var val in bytesChecked)
            {
                var currentCapabConfig = currentConfig[capabCounter];

                //Capabs ANDed logic operator
                var bytesCheckedVal = capab & val;
                // For most entries, 1 means every bit in the mask is set and 0 means anything
                // else.
                var val2 = (bytesCheckedVal == val) ? 1 : 0;
                var value = ExtractBitValues(capab, currentCapabConfig.BitLength, bitCounter);

                //get value mapping
                var valueMapping = "NA";

                // Entry 2 is looked up by the masked value itself, so its table is keyed by every
                // combination of that mask's bits, not by 0 or 1. Values missing from a table show
                // as "NA".
                if (capabCounter == 2)
                {
                    if (currentCapabConfig.ValuesMapping.ContainsKey(bytesCheckedVal))
                    {
                        valueMapping = currentCapabConfig.ValuesMapping[bytesCheckedVal];
                    }
                }
                else
                {
                    if (currentCapabConfig.ValuesMapping.ContainsKey(val2))
                    {
                        valueMapping = currentCapabConfig.ValuesMapping[val2];
                    }
                }


                var childNode = new IEElement();
                // The label comes from the current bit cursor and the config's width minus one, so
                // the cursor must follow the layout exactly.
                childNode.IEName = ConvertByteToTextFormat(data, bitCounter, currentCapabConfig.BitLength - 1);
                childNode.IEDetails = currentCapabConfig.Name + ": " + valueMapping;
                childNode.Value = valueMapping;
                childNode.ShortDisplayName = string.IsNullOrEmpty(currentCapabConfig.ShortName) ? currentCapabConfig.Name : currentCapabConfig.ShortName;
                parentElm.ChildElements.Add(childNode);

                // The summary starts with entry 0's text, and only entries 3, 4 and 8 are appended
                // to it.
                if (capabCounter == 0)
                {
                    parentElm.IEDetails = valueMapping;
                }
                else if ( capabCounter == 3 ||
                    capabCounter == 4 ||
                    capabCounter == 8)
                {
                    parentElm.IEDetails = parentElm.IEDetails + " | " + childNode.IEDetails;
                }

                capabCounter++;

                //update bit counter by current bit length of config
                bitCounter = bitCounter + currentCapabConfig.BitLength;

                //skip the reserved bits since they are set to 0
                if (capabCounter == 8)
                {
                    // After the eighth entry, one extra bit position is skipped so the cursor
                    // lines up with the following configs.
                    bitCounter = bitCounter + 1;
                }
            }

            // Reversal works on a new array, so the caller's bytes are unchanged. Bytes 0x11, 0x04
            // are shown as "(0x0411)".
            data = data.Reverse().ToArray();
            parentElm.IEDetails = parentElm.IEDetails + " (0x" + BitConverter.ToString(data).Replace("-", "") + ")";
        }
    }
}
