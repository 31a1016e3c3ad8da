/*
 * Computes the address range of an IPv4 subnet from an address and a mask, both parsed into 32-bit
 * values by IpHelpers.ParseIp; the inverted mask gives the host part.
 */
using System.Collections.Generic;

namespace WiFiScanner
{
    internal class IPSegment
    {
        private uint _ip;
        private uint _mask;

        public IPSegment(string ip, string mask)
        {
            _ip = IpHelpers.ParseIp(ip);
            _mask = IpHelpers.ParseIp(mask);
        }

        public uint NumberOfHosts
        {
            get { return ~_mask + 1; }
        }

        public uint NetworkAddress
        {
            get { return (_ip & _mask); }
        }

        public uint FirstNetworkAddress
        {
            get { return (_ip & _mask) + 1; }
        }

        public uint LastNetworkAddress
        {
            get { return NetworkAddress + (~_mask - 1); }
        }

        public uint BroadcastAddress
        {
            get { return NetworkAddress + ~_mask; }
        }

        public IEnumerable<uint> Hosts()
        {
            for (var host = NetworkAddress + 1; host < BroadcastAddress; host++)
            {
                yield return host;
            }
        }
    }
}
