/*
 * One throughput sample: the bytes moved during an interval and that interval's length in
 * milliseconds.
 */
using System.Collections.Generic;
 
using System.Collections;


namespace WiFiScanner.SpeedTest
{
   public class Sample : IComparer
    {
        public long time { get; set; }
        public long bytes { get; set; }
 

        /// <summary>
        /// Orders samples by bytes only, ascending; time is ignored, so equal byte counts compare
        /// as 0.
        /// </summary>
        public int Compare(object lhs, object rhs)
        {
            if (((Sample)lhs).bytes > ((Sample)rhs).bytes)
            {
                return 1;
            }
            else if (((Sample)lhs).bytes < ((Sample)rhs).bytes)
            {
                return -1;
            }
            else
            {
                return 0;
            }
        }
    }

}
