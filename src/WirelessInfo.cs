/*
 * Turns an access point's raw information-element bytes into display fields on a WirelessAPInfo,
 * and converts scan frequencies into channel numbers and bands. PopulateDetailsFromIEData passes
 * the bytes to IeParser. From the parsed TypeNSettings it derives width, channel, security, radio
 * modes, Wi-Fi generations and a maximum rate. When the MCS table lookup yields nothing, it falls
 * back to populateMaxDataRate and getBaseValueForDataRate. PopulateDetailsFromWlanNetworkObject
 * separately fills authentication, cipher and network type from the available-network list by
 * matching SSID. The frequency helpers take MHz (ConvertFrequencyToChannel, ConvertFreqencyToBand)
 * or kHz (ConvertToChannel, GetChannelBand), and ConvertToChannel reuses the MHz helper above 5.9
 * GHz.
 */
namespace WIFiScanner
{
	using System;
	using System.Windows;
	using System.Collections.Generic;
	using System.Linq;
	using System.Collections;
	using System.Runtime.InteropServices;
	using System.Management;
	using NSpeedTest;

	using WiFiScanner;
	using WiFiScanner.Properties;
	using WiFiScanner.Classes.Database;

	using log4net;

	
	using static WiFiScanner.Wlan;
	using ManagedWifi;
	using WiFiScanner.Classes.wlan;
	using WiFiScanner.Classes.Database.entity;


	internal class WirelessInfo
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(WirelessInfo));

		/// <summary>
		/// Shared manager instance obtained once when the class is first used; every caller sees
		/// the same object.
		/// </summary>
		public static WFSManager wfsm = WFSManager.sharedManager();

		/// <summary>
		/// Fills ap in place. The SSID is settled before the null check, so even an unparsable
		/// frame leaves a name. Every later step reads ieParsedData, so a failed parse returns with
		/// only the SSID, an empty Amendments list and an empty Security string set.
		/// </summary>
		public static void PopulateDetailsFromIEData(WirelessAPInfo ap, byte[] ieRawBytes)
		{
			TypeNSettings ieParsedData = null;
			ieParsedData = IeParser.Parse(ieRawBytes, ap);

			ap.Amendments = new List<string>();
			ap.Security = "";
            

            // An SSID the scan already supplied is kept. Only an empty one is replaced, by the
            // beacon's SSID or, if that is also empty or parsing failed, by the [Hidden] marker.
            if (string.IsNullOrEmpty(ap.SSID))
            {
                if (ieParsedData == null || string.IsNullOrEmpty(ieParsedData.SSID))
                {
                    ap.SSID = "[Hidden]";
                }
                else
                {
                    ap.SSID = ieParsedData.SSID;
                }
            }

			if (ieParsedData == null)
			{
				_logger.Error("IE Parsing failed for network: " + ap.BSSID + ", " + ap.SSID);
				return;
			}
			// Drops repeated amendment names and sorts the rest, e.g. {n, e, n} becomes {e, n}.
			ieParsedData.Amendments = ieParsedData.Amendments.Distinct().ToList();
			ieParsedData.Amendments.Sort();
			// Builds a Fixed Parameters node from the timestamp and capability hex. Any exception
			// here, such as capability hex that cannot be turned into bytes, only skips this node,
			// and the rest of the method still runs.
			try
			{
				var fixedParam = new IEElement() { IEName = "Fixed Parameters", IEDetails = "", ID = "-1999" };

				var tsChild = new IEElement() { IEName = "Timestamp", IEDetails = ap.TimeStamp };
				fixedParam.ChildElements.Add(tsChild);

				var capChild = new IEElement() { IEName = "Capabilities Information", IEDetails = "0x" + ap.CapabilityHex };
				fixedParam.ChildElements.Add(capChild);

				IEUtils.Populate_CapabilitiesInfo_FixedSet(ap.SSID, capChild, IEUtils.StringToByteArray(ap.CapabilityHex), ap.CapabilityHex);

				// Inserted at the front, but the next statement reorders the whole list by ID, so
				// its final place follows that sort.
				ieParsedData.ParsedElements.Insert(0, fixedParam);
			}
			catch
			{
				_logger.Error("Looks like no capability information found so FixedParameter set won't be created...");
			}

			ap.IElements = ieParsedData.ParsedElements.OrderBy(item => item.ID).ToList();

			// Forces at least one stream so the stream multiplication in the max-rate step and the
			// per-stream loop in populateMaxDataRate never work from zero streams.
			if (ieParsedData.Streams <= 0)
			{
				ieParsedData.Streams = 1;
			}

			if (!string.IsNullOrEmpty(ieParsedData.SupportedRates))
			{
				// Removes every " (B) " marker, surrounding spaces included, from the rate text.
				ap.BasicRates = ieParsedData.SupportedRates.Replace(" (B) ", "");
				var brls = new List<string>();
			}
			else
			{
				ap.BasicRates = "";
			}

			// Width precedence is as follows. A 6 GHz element gives the width directly. Otherwise
			// a VHT width index of 1 to 3 gives 80 or 160. Otherwise the HT secondary channel
			// offset gives 40, above for 1 or below for 3. Anything else is 20 MHz with no offset.
			if(ieParsedData.is6GHzPresent)
            {
                ap.ChannelWidth = ieParsedData.ChannelWidth + "";
                ap.ChannelOffset = "0";
            }
            else if (ieParsedData.VHTWidthIndex != -1 && ieParsedData.VHTWidthIndex != 0)
			{
                if ((ieParsedData.VHTWidthIndex == 2) || (ieParsedData.VHTWidthIndex == 3))
                {
                    ap.ChannelWidth = "160" + "";
                }
                else if ((ieParsedData.ChannelCenterSegment0 != 0) && (ieParsedData.ChannelCenterSegment1 != 0) && (ieParsedData.VHTWidthIndex == 1))
                {
                    ap.ChannelWidth = "160" + "";
                }
                else if ((ieParsedData.VHTWidthIndex == 1))
                {
                    ap.ChannelWidth = "80" + "";
                }
            }
			else if (ieParsedData.SecondaryChannelOffset == 1)
			{
				ap.ChannelOffset = "1"; //above
				ap.ChannelWidth = 40 + "";
			}
			else if (ieParsedData.SecondaryChannelOffset == 3)
			{
				ap.ChannelOffset = "-1"; //below
				ap.ChannelWidth = 40 + "";
			}
			else
			{
				ap.ChannelWidth = 20 + "";
				ap.ChannelOffset = "0";
			}
			ap.ChannelSegmentZero = ieParsedData.ChannelCenterSegment0;
			ap.ChannelSegmentOne = ieParsedData.ChannelCenterSegment1;
			// The primary channel wins. A zero primary falls back to center segment 0, and if both
			// are zero, Channel and OriginalChannel keep their earlier values.
			if (ieParsedData.PrimaryChannel != 0)
			{
				ap.Channel = ieParsedData.PrimaryChannel + "";
				ap.OriginalChannel = (int)ieParsedData.PrimaryChannel; 
			}
			else if (ap.ChannelSegmentZero != 0)
			{
				ap.Channel = ieParsedData.ChannelCenterSegment0 + "";
				ap.OriginalChannel = ieParsedData.ChannelCenterSegment0;
			}


			if (ieParsedData.Streams != 0)
			{
				ap.NumberOfStreams = ieParsedData.Streams + "";
			}


			ap.TPC = ieParsedData.TPC;

			if (ieParsedData.ShortGi20MHz)
			{
				ap.SGI20 = "Yes";
			}
			else
			{
				ap.SGI20 = "No";
			}
			if (ieParsedData.ShortGi40MHz)
			{
				ap.SGI40 = "Yes";
			}
			else
			{
				ap.SGI40 = "No";
			}

			ap.isRNRDetected = ieParsedData.isRNRDetected;
			ap.CountryCode = ieParsedData.CountryCode;
			ap.WPS = ieParsedData.WPS;
			ap.GCE = ieParsedData.GCE;
			ap.PCE = ieParsedData.PCE;
			ap.DeviceName = ieParsedData.DeviceName;
			ap.APName = ieParsedData.DeviceName;
			ap.Amendments = ieParsedData.Amendments;
			// Security text is built from the first pairwise cipher and first AKM the parser
			// found.
			ap.Security = IEUtils.SecurityString(ieParsedData.FirstPCE, ieParsedData.FirstAKM);
			ap.AKM = ieParsedData.FirstAKM;

			ap.BSSIDNote = BSSIDNoteHelper.Instance.GetNote(ap.BSSID);


			// With an SAE AKM present, "/WPA3" is appended to the security text and an AKM of
			// "PSK" becomes "PSK/SAE".
			if (ieParsedData.isSAEAKMPresent)
			{
				ap.Security = ap.Security + "/WPA3";
				ap.AKM = ap.AKM.Replace("PSK", "PSK/SAE"); //we can put SAE too but not to avoid confusion of user we are using above normal format!!
			}

			ap.IsSTBCEnabled = ieParsedData.isSTBCDetected;

			ap.isACIWMMChangesSuggested = ieParsedData.isACIWMMChangesSuggested;
			ap.isWMMEnabled = ieParsedData.isWMMEnabled;
			ap.MinDataRate = ieParsedData.minRate;


			// A value Convert cannot turn into an int is logged, and ConnectedClients keeps its
			// earlier value.
			try
			{
				ap.ConnectedClients = Convert.ToInt32(ieParsedData.ConnectedClients);
			}
			catch(Exception ex)
			{
				_logger.Error("WirelessInfo:: getting Exception at the time of GetDetailsOfNetwork ", ex);
			}

			ap.ChannelUtilization = ieParsedData.ChannelUtilization;

			// Caps the utilization text, e.g. "130" becomes "100"; non-numeric text is kept
			// unchanged and the error ignored.
			try
			{
				if(Convert.ToInt32(ap.ChannelUtilization) > 100)
                {
					ap.ChannelUtilization = "100";
				}
			}
			catch(Exception ex)
			{

			}
				
			ap.ProtectionMode = ieParsedData.ProtectionMode;
			ap.R80211r = ieParsedData.MobilityDomain;


			ap.MFP = ieParsedData.MFP;

			// mdrate stays -1 when the minimum rate is null or not a whole number. Because -1 is
			// below 54, a 5 GHz network then still gets mode "a", and because it is not above 11,
			// a 2.4 GHz network keeps "b".
			int mdrate = -1;
			try
			{
				// Example: "1 (B)" loses "(B)", trims to "1" and parses to 1, while "5.5" fails to
				// parse and leaves -1.
				string minRate = ap.MinDataRate;
				if(minRate!=null) { 
					minRate = minRate.Replace("(B)", "");
					minRate = minRate.Trim();
					mdrate= Convert.ToInt32(minRate);
				}
			}
			catch(Exception ex)
			{

			}

			var wfg = new List<string>();
			// A band above 3 and below 6, such as the 5 from GetChannelBand, lands here. Mode "a"
			// is added only when the lowest rate is under 54; n, ac, ax and be follow from which
			// operation elements exist, with generations 4 to 7 alongside.
			if (ap.ChannelBand > 3 && ap.ChannelBand < 6)
			{//equivalent of if isHTOperationInfoElement present

				if (mdrate < 54)
				{
					ieParsedData.modes.Add("a");
				}
				if (ieParsedData.isHTOpPresent)
				{
					wfg.Add("4");
					ieParsedData.modes.Add("n");
				}
				if (ieParsedData.VHTWidthIndex != -1)
				{
					wfg.Add("5");
					ieParsedData.modes.Add("ac");
				}
				if (ieParsedData.isHEOpPresent)
				{
					wfg.Add("6");
					ieParsedData.modes.Add("ax");
				}
				if (ieParsedData.isEHTOpPresent)
				{
					ieParsedData.modes.Add("be");
					wfg.Add("7");
                }
            }
            else if (ap.ChannelBand >= 6)
            {
                ieParsedData.modes.Add("ax");
                wfg.Add("6");
                if (ieParsedData.isEHTOpPresent)
                {
                    ieParsedData.modes.Add("be");
                    wfg.Add("7");
                }
			}
            else
            {
				ieParsedData.modes.Add("b");
				ieParsedData.modes.Add("g");
				if (mdrate > 11)
				{
					ieParsedData.modes.Remove("b");
				}

				if (ieParsedData.isHTOpPresent)
				{
					ieParsedData.modes.Add("n");
					wfg.Add("4");
				}
				if (ieParsedData.isHEOpPresent)
				{
					ieParsedData.modes.Add("ax");
					wfg.Add("6");
				}
			}
			// Generation digits are sorted before joining, e.g. {6, 4} becomes "4, 6". Modes keep
			// insertion order and are joined with slashes, e.g. "a/n/ac".
			wfg.Sort();
			ap.WiFiGenerations = String.Join(", ", wfg.ToArray());

			ap.Radio = String.Join("/", ieParsedData.modes.ToArray());

			try
            {
                // The highest operation element present picks the rate table: EHT gives be, HE
                // gives ax, VHT gives ac, and otherwise n applies. ac is looked up in the n table.
                String modeName = "n";
                if (ieParsedData.isEHTOpPresent)
                {
                    modeName = "be";
                }
                else if (ieParsedData.isHEOpPresent)
                {
                    modeName = "ax";
                }
                else if(ieParsedData.VHTWidthIndex != -1)
                {
                    modeName = "ac";
                }
				
                List<MCSIndexModel> dataRates = MCSIndexHelper.getDataRates(modeName.Equals("ac") ? "n" : modeName, Convert.ToInt32(ap.ChannelWidth));
                if (dataRates != null && dataRates.Count > 0)
                {
                    // The last table entry for this width is multiplied by the stream count, e.g.
                    // 433.3 with 2 streams is 866.6, which rounds to 867.
                    double rate = dataRates.Last().Rate * Convert.ToInt32(ap.NumberOfStreams);
                    ap.MaxDataRate = Math.Round(rate) + "";
                }
                else
                {
                    WirelessInfo._logger.Info("max rate calculation with new logic failed, calculating using old method...");
                    populateMaxDataRate(ieParsedData, ap);
                }

                // The rounded rate and stream count are mapped back to an MCS index; modeName is
                // passed unchanged here, so ac is not folded into n.
                int maxRate = (int)Math.Round(Convert.ToDouble(ap.MaxDataRate));
                int mcs = MCSIndexHelper.GetMCSIndexFor(maxRate, Convert.ToInt32(ap.NumberOfStreams), false, modeName);
                ap.MCSIndex = mcs;
            }
            catch (Exception ex)
            {
                // Any conversion failure in this block, such as a width or stream text that is not
                // a number, is logged, and the remaining rate and MCS steps are skipped.
                WirelessInfo._logger.Error(ex);
            }
        }

		/// <summary>
		/// Fallback estimate. For each stream it accumulates base-rate steps, with steps 5 and 6
		/// counting double, and trims a tenth when short GI is off for the width. It keeps the
		/// largest distinct value. Example for 20 MHz, 2 streams, no HE: the base is 14.4, eight
		/// steps reach 144, and without short GI the maximum is 129.6.
		/// </summary>
		static void populateMaxDataRate(TypeNSettings typeSetting, WirelessAPInfo ap)
		{
			int numberOfDataRatesPerStream = 8;
			int w = Convert.ToInt32(ap.ChannelWidth);
			var drs = new ArrayList();
			for (int stream = 1; stream <= typeSetting.Streams; stream++)
			{
				// The base comes from the total stream count, not the loop's stream number, so
				// every pass yields the same values; the Contains checks keep one copy of each.
				double baseDataRate = getBaseValueForDataRate(typeSetting, w);
				double toAdd = 0;
				double secondLastval = 0;
				for (int i = 1; i <= numberOfDataRatesPerStream; i++)
				{
					if (i == 9)
					{
						secondLastval = baseDataRate;
						baseDataRate = baseDataRate + baseDataRate;
					}
					if (i == 10)
					{
						baseDataRate = secondLastval + secondLastval * 33.33 / 100;
					}
					if (i == 5 || i == 6)
					{
						toAdd = toAdd + baseDataRate + baseDataRate;
					}
					else
					{
						toAdd = toAdd + baseDataRate;
					}

					if (i == 10 && w == 160 && stream == 3)
					{
						break;
					}
					// At 80 MHz on the third pass, step 6 is not recorded, though its amount stays
					// in the running total.
					if (i == 6 && w == 80 && stream == 3)
					{
						continue;
					}

					bool sgi = false;


					// 20 MHz uses the 20 MHz short-GI flag, and every wider width uses the 40 MHz
					// flag.
					if (w == 20)
					{
						sgi = typeSetting.ShortGi20MHz;
					}
					else if (w > 20)
					{

						sgi = typeSetting.ShortGi40MHz;


					}
					if (!sgi)
					{
						var withoutGI = toAdd - toAdd / 10;
						if (!drs.Contains(withoutGI))
						{
							drs.Add(withoutGI);
						}
					}
					else
					{
						if (!drs.Contains(toAdd))
						{
							drs.Add(toAdd);
						}
					}

				}
			}
			// Sorting ascending puts the largest rate last; an empty list, as with zero streams,
			// leaves MaxDataRate untouched.
			drs.TrimToSize();
			drs.Sort();
			if (drs.Count > 0)
			{
				string maxVal = drs[drs.Count - 1].ToString();
				if (!string.IsNullOrEmpty(maxVal))
				{
					ap.MaxDataRate = maxVal;
				}
			}
		}

		/// <summary>
		/// Returns a per-step rate times the total stream count. The HE table is used when an HE
		/// operation element exists, and the older table otherwise. An unlisted width returns 7.2
		/// regardless of streams, e.g. HE at 80 MHz with 2 streams gives 72.
		/// </summary>
		static double getBaseValueForDataRate(TypeNSettings typeSetting, int channelWidth)
		{
			int numberOfStreams = typeSetting.Streams;

			double baseValue = (7.2);

			//HE/WiFi6/==============================================================================
			if (typeSetting.isHEOpPresent)
			{
				if (channelWidth == 20)
				{
					baseValue = ((8.60) * numberOfStreams);
				}
				else if (channelWidth == 40)
				{
					baseValue = ((17.2) * numberOfStreams);
				}
				else if (channelWidth == 80)
				{
					baseValue = ((36) * numberOfStreams);
				}
				else if (channelWidth == 160)
				{
					baseValue = ((72.10) * numberOfStreams);
				}
				return baseValue;
			}
			//=============================================================================================================
			if (channelWidth == 20)
			{
				baseValue = ((7.20) * numberOfStreams);
			}
			else if (channelWidth == 40)
			{
				baseValue = ((15) * numberOfStreams);
			}
			else if (channelWidth == 80)
			{
				baseValue = ((32.50) * numberOfStreams);
			}
			else if (channelWidth == 160)
			{
				baseValue = ((65) * numberOfStreams);
			}
			return baseValue;
		}

		/// <summary>
		/// Maps a width code to a noise floor and subtracts it from RSSI, e.g. code 2 with RSSI -60
		/// gives 38; any code outside 2 to 5 uses -101.
		/// </summary>
		private void setNoiseSnr(int Width, int Rssi)
		{
			try
			{
				int noise;
				if (Width == 5)
				{
					noise = -92;  //160 MHz
				}
				else if (Width == 4)
				{
					noise = -92; // 80 MHz
				}
				else if (Width == 3)
				{
					noise = -95; // 40 MHz
				}
				else if (Width == 2)
				{
					noise = -98; //20 MHz
				}
				else
				{
					noise = -101; // 10 MHz
				}
				int ssnr = Rssi - noise; //snr = rss- noise
			}
			catch (Exception e1)
			{
				Exception e = e1;
			}
		}

		/// <summary>
		/// Copies authentication, cipher and network type from the first available network whose
		/// SSID text equals this BSS entry's SSID. With no match, ap is left unchanged, and any
		/// exception is logged instead of thrown.
		/// </summary>
		public void PopulateDetailsFromWlanNetworkObject(WlanAvailableNetwork[] networks, WirelessAPInfo ap, WFSWlanBssSettings Bssentry, String connectedBssid) {
			try
			{
				String bssSSID = WFSUtils.GetStringForSSID(Bssentry.BaseEntry.dot11Ssid);
				foreach (WlanAvailableNetwork networkinList in networks)
				{
					WlanAvailableNetwork network = networkinList;
					System.String tempSSID = WFSUtils.GetStringForSSID(network.dot11Ssid);
					if (bssSSID.Equals(tempSSID))
					{
						ap.Authentication = (network.dot11DefaultAuthAlgorithm).ToString();
						// Keeps only the text before the first underscore, e.g. RSNA_PSK becomes
						// RSNA; a name without an underscore, or with one at index 0, stays whole.
						if (ap.Authentication.IndexOf('_') > 0)
							ap.Authentication = ap.Authentication.Remove(ap.Authentication.IndexOf('_'));
						ap.Encryption = network.dot11DefaultCipherAlgorithm.ToString();
						ap.NetworkType = ConvertToString(network.dot11BssType);
						// IBSS is Yes only for the independent BSS type, which ConvertToString
						// reports as Adhoc.
						if (ConvertToString(network.dot11BssType).Equals("Adhoc"))
						{
							ap.IBSS = "Yes";
						}
						else
						{
							ap.IBSS = "No";
						}
						break;
					}
				}
			}
			catch (System.Exception ex)
			{
				_logger.Error("WirelessInfo: unable to scan - ", ex);
			}
		}

		/// <summary>
		/// Any BSS type other than infrastructure, independent or any maps to Unknown.
		/// </summary>
		static String ConvertToString(Dot11BssType bssType)
		{
			String networkType;
			switch (bssType)
			{

				case Dot11BssType.Infrastructure:
					networkType = "Infrastructure";
					break;
				case Dot11BssType.Independent:
					networkType = "Adhoc";
					break;
				case Dot11BssType.Any:
					networkType = "AutoUnknown";
					break;
				default:
					networkType = "Unknown";
					break;
			}
			return networkType;
		}

		/// <summary>
		/// Matches on enum names: HT gives n, HRDSSS gives b, ERP gives g, VHT gives ac, and every
		/// other PHY type gives a.
		/// </summary>
		private static string GetRadioType(Dot11PhyType pt)
		{

			if (pt.ToString() == "HT")
			{
				return "n";
			}
			if (pt.ToString().Equals("HRDSSS"))
			{
				return "b";
			}
			if (pt.ToString().Equals("ERP"))
			{
				return "g";
			}

			if (pt.ToString() == "VHT")
			{
				return "ac";
			}
			return "a";
		}

		/// <summary>
		/// MHz to channel. Below 3000 it counts 5 MHz steps with 2412 as channel 1, e.g. 2437 gives
		/// 6, except that 2484 gives 14. From 5925 it counts from 5950, e.g. 5955 gives 1. Otherwise
		/// it counts from 5000, e.g. 5180 gives 36. Integer division drops any remainder.
		/// </summary>
		public static int ConvertFrequencyToChannel(int frequency)
		{
			if (frequency < 3000)
			{
				int chan;
				if (frequency == 2484)
				{
					return 14;
				}
				chan = frequency - 2412;
				chan /= 5;
				return (chan + 1);
			}
			if (frequency >= 5925)
			{
				int chan;
				chan = frequency - 5950;
				return (chan / 5);
			}

			var chan2 = frequency - 5000;

			return chan2 / 5;
		}

		/// <summary>
		/// MHz to band: below 3000 is 2.4, 5925 and above is 6, and everything between is 5.
		/// </summary>
		public static double ConvertFreqencyToBand(int frequency)
		{
			if (frequency < 3000)
            {
				return 2.4;
			}
			if (frequency >= 5925)
			{
				return 6;
			}
			return 5;
		}

		/// <summary>
		/// kHz to channel text. The 2.4 GHz range counts 5 MHz steps from 2407 MHz, e.g. 2437000
		/// gives 6. 2484000 to 2495000 is fixed at 14. 5 GHz counts from 5000 MHz, e.g. 5180000
		/// gives 36. Above 5900000 it converts to MHz and uses ConvertFrequencyToChannel.
		/// Frequencies outside these ranges return "0".
		/// </summary>
		public static string ConvertToChannel(uint frequency)
		{
			try
			{
				var fr = (uint)0;
				if (frequency > 2400000 && frequency < 2484000)
				{
					fr = (frequency - 2407000) / 5000;
				}
				if (frequency >= 2484000 && frequency <= 2495000)
				{
					fr = 14;
				}
				if (frequency > 5000000 && frequency < 5900000)
				{
					fr = (frequency - 5000000) / 5000;
				}
				if (frequency > 5900000)
				{
					var freq = (int)(frequency / 1000);
					fr = (uint)ConvertFrequencyToChannel(freq);
				}
				return fr + "";
			}
			catch
			{
				return "";
			}
		}

		/// <summary>
		/// kHz to band using the same range boundaries as ConvertToChannel; a frequency outside
		/// them, e.g. 3000000, returns 0.
		/// </summary>
		public static double GetChannelBand(uint frequency)
		{
			try
			{
				double band = 0;
				if (frequency > 2400000 && frequency < 2484000)
				{
					band = 2.4;
				}
				if (frequency >= 2484000 && frequency <= 2495000)
				{
					band = 2.4;
				}
				if (frequency > 5000000 && frequency < 5900000)
				{
					band = 5;
				}
				if (frequency >= 5900000)
                {
					band = 6;
				}
				return band;
			}
			catch
			{
				return 0;
			}
		}
	}

}
