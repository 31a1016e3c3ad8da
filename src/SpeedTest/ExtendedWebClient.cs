/*
 * WebClient that applies its own Timeout (in milliseconds, 100000 by default) and
 * AllowWriteStreamBuffering to every request it creates.
 */
using System;
using System.Net;

namespace WiFiScanner.SpeedTest
{
    public class ExtendedWebClient :WebClient
	{

		public int Timeout { get; set; }
		public bool AllowWriteStreamBuffering { get; set; }

		public ExtendedWebClient ()
		{
			Timeout = 100000;
		}

		protected override WebRequest GetWebRequest (Uri address)
		{
			var result = base.GetWebRequest (address);

			if (result != null) {
				result.Timeout = Timeout;

				HttpWebRequest castedResult = result as HttpWebRequest;
				// Buffering is set only on HTTP requests; other request types get just the
				// timeout.
				if (castedResult != null) {
					castedResult.AllowWriteStreamBuffering = AllowWriteStreamBuffering;

				}
			}
			return result;
		}
	}


}
