/*
 * Describes a speed test server. Servers sort by name using a culture-sensitive comparison, and a
 * null name throws.
 */
using System;

namespace WiFiScanner
{
    public class TestServer : IComparable<TestServer>
    {
        public string name { get; set; }
        public string ipAddress { get; set; }
        public bool isNearestServer { get; set; }
        public long updatedDate { get; set; }

        public virtual int CompareTo(TestServer obj)
        {
            return name.CompareTo(obj.name);
        }
    }
}
