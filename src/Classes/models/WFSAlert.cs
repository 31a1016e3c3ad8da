/*
 * Holds one alert's type, title, subtitle, message, category, priority and support article as
 * settable properties. ToString renders the stored properties as six labelled lines, each ended by
 * Environment.NewLine. Two private switches map each listed AlertType to a fixed title and advice
 * text, returning "Unknown" for any other value.
 */
using System;
using WiFiScanner.Classes.Database.entity;

namespace WiFiScanner.Classes.models
{
    public class WFSAlert
    {
        /// <summary>
        /// AlertType selects the text in the two private switches; ToString does not read it.
        /// </summary>
        public AlertTypes AlertType { get; set; }
        public string AlertSubTitle { get; set; }
        public string AlertMessage { get; set; }
        /// <summary>
        /// AlertTitle is set independently of getAlertTitle's result, and ToString prints this
        /// property rather than the switch output.
        /// </summary>
        public string AlertTitle { get; set; }
        public String Category { get; set; }
        public Priority Priority { get; set; }
        public String SupportArticle { get; set; }
        /// <summary>
        /// Maps each of the eight listed AlertTypes values to a display title; any value without a
        /// case falls to the default and yields "Unknown".
        /// </summary>
        private String getAlertTitle()
        {
            switch (AlertType)
            {
                case AlertTypes.BandSteering:
                    return "Band Steering Needed";
                case AlertTypes.BeaconOverhead:
                    return "High Beacon Overhead";
                case AlertTypes.HiddenNetworks:
                    return "Hidden networks (hiding the SSID)";
                case AlertTypes.LRAndMBR:
                    return "Legacy Rates & Minimum Basic Rates (MBR)";
                case AlertTypes.LoadBalancing:
                    return "Load Balancing may be needed";
                case AlertTypes.TransmitBeamforming:
                    return "Transmit Beamforming (TxBF)";
                case AlertTypes.RSSIPerBand:
                    return "RSSI per band";
                case AlertTypes.ClientPerRadio:
                    return "Clients per radio";
                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// Uses the same cases in the same order as getAlertTitle, returning advice text instead; a
        /// new AlertTypes value needs a case in both switches, or each returns "Unknown".
        /// </summary>
        private String getAlertMessage()
        {
            switch (AlertType)
            {
                case AlertTypes.BandSteering:
                    return "If an SSID is not on both 2.4GHz and 5GHz, then band steering is not needed. If an SSID is on both bands, use cautiously.";
                case AlertTypes.BeaconOverhead:
                    return "Too many SSIDs are being used and overhead is high.";
                case AlertTypes.HiddenNetworks:
                    return "Don’t hide networks unless it is temporary (e.g. pilot) or you have complete control of all client devices.";
                case AlertTypes.LRAndMBR:
                    return "Legacy Rates & Minimum Basic Rates (MBR) – 12M for standard density and 24M for high density environments. Legacy rates are 11a/b/g (1-54Mbps).";
                case AlertTypes.LoadBalancing:
                    return "Load balancing should only be used in HD areas, within an AP group. Enabling it may negatively impact client roaming in other locations (If possible enable load balancing).";
                case AlertTypes.TransmitBeamforming:
                    return "Detected Transmit Beamforming (TxBF). Disable Recommended (TxBF yields very little gain for the airtime it uses).";
                case AlertTypes.RSSIPerBand:
                    return "Move client closer or Add more APs (-65dBm on 5GHz and -67dBm on 2.4GHz for the LCMI device).";
                case AlertTypes.ClientPerRadio:
                    return "High channel utilization and connected client count.";
                default:
                    return "Unknown";
            }
        }
        /// <summary>
        /// Builds six "Label: value" lines in a fixed order; a null string property concatenates as
        /// empty, so a null SupportArticle gives "Support Article: " followed by the newline.
        /// </summary>
        public override string ToString()
        {
            String alertString = "";
            alertString += "Title: " + AlertTitle + Environment.NewLine;
            alertString += "Subtitle: " + AlertSubTitle + Environment.NewLine;
            alertString += "Text: " + AlertMessage + Environment.NewLine;
            alertString += "Category: " + Category + Environment.NewLine;
            // Priority is dereferenced here to read Name, so it must be set before ToString is
            // called.
            alertString += "Priority: " + Priority.Name + Environment.NewLine;
            alertString += "Support Article: " + SupportArticle + Environment.NewLine;
            return alertString;
        }
    }
}
