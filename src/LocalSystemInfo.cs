/*
 * Holds the local computer's name, adapter and addressing details as plain strings and converts
 * them to and from one comma-separated text of "Key: value" pairs. ToString writes that text and
 * PopulateUsingData reads it back by key prefix, so both must keep the same key names.
 */
using System;
using log4net;

namespace WiFiScanner
{
    public class LocalSystemInfo
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(LocalSystemInfo));

        public LocalSystemInfo()
        {
        }

        /// <summary>
        /// Set from the COMPUTERNAME environment variable when the object is created. A parsed
        /// PCName replaces it only when the text has that key; the other properties default to
        /// empty.
        /// </summary>
        public string PCName { get; set; } = Environment.GetEnvironmentVariable("COMPUTERNAME");

        public string PCIP { get; set; } = "";

        public string PCMAC { get; set; } = "";

        public string AdapterName { get; set; } = "";

        public string GatewayIP { get; set; } = "";

        public string DNS { get; set; } = "";

        public string Subnet { get; set; } = "";

        public string DriverVersion { get; set; } = "";

        public override string ToString()
        {
            // GatewayIP and DriverVersion have no space after the colon; the parser trims each
            // value, so both forms read back the same.
            return "PCName: " + PCName + ", PCIP: " + PCIP + ", PCMAC: " + PCMAC + ", AdapterName: " + AdapterName + ", DNS: " + DNS + ", Subnet: " + Subnet + ", GatewayIP:" + GatewayIP + ", DriverVersion:" + DriverVersion;
        }//To String

        /// <summary>
        /// Fills properties from text in the ToString format. Null or empty text changes nothing,
        /// and keys missing from the text keep their current values.
        /// </summary>
        public void PopulateUsingData(string inputData)
        {
            if (!string.IsNullOrEmpty(inputData))
            {
                // Splits on every comma, so a value that itself contains a comma is cut there. The
                // rest becomes its own chunk, matches no key and is dropped.
                string[] localSystemInfoChunk = inputData.Split(',');
                if (localSystemInfoChunk.Length > 0)
                {
                    for (var i = 0; i < localSystemInfoChunk.Length; i++)
                    {
                        try
                        {
                            var localSystemInfoInString = localSystemInfoChunk[i];
                            if (!string.IsNullOrEmpty(localSystemInfoInString))
                            {
                                localSystemInfoInString = localSystemInfoInString.Trim();
                                if (localSystemInfoInString.StartsWith("PCName:"))
                                {
                                    // Replace removes every occurrence of the key text, not only
                                    // the leading one.
                                    PCName = localSystemInfoInString.Replace("PCName:", "").Trim();
                                }
                                else if (localSystemInfoInString.StartsWith("PCIP:"))
                                {
                                    PCIP = localSystemInfoInString.Replace("PCIP:", "").Trim();
                                }
                                else if (localSystemInfoInString.StartsWith("PCMAC:"))
                                {
                                    PCMAC = localSystemInfoInString.Replace("PCMAC:", "").Trim();
                                }
                                else if (localSystemInfoInString.StartsWith("AdapterName:"))
                                {
                                    AdapterName = localSystemInfoInString.Replace("AdapterName:", "").Trim();
                                }
                                else if (localSystemInfoInString.StartsWith("DNS:"))
                                {
                                    DNS = localSystemInfoInString.Replace("DNS:", "").Trim();
                                }
                                else if (localSystemInfoInString.StartsWith("Subnet:"))
                                {
                                    Subnet = localSystemInfoInString.Replace("Subnet:", "").Trim();
                                }
                                else if (localSystemInfoInString.StartsWith("GatewayIP:"))
                                {
                                    GatewayIP = localSystemInfoInString.Replace("GatewayIP:", "").Trim();
                                }
                                else if (localSystemInfoInString.StartsWith("DriverVersion:"))
                                {
                                    DriverVersion = localSystemInfoInString.Replace("DriverVersion:", "").Trim();
                                }

                            }
                        }
                        catch (Exception ex)
                        {
                            logger.Error(ex.Message);
                        }
                    }//for
                }//Got data
            }//com data
        }

    }//class
}//nam
