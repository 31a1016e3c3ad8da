/*
 * Stand-in for Accord.DoubleRange of the Accord.NET library (not served here): a range of real
 * numbers given by its Min and Max, as the heat-map grid uses it.
 */
namespace Accord
{
    /// <summary>
    /// A range from Min to Max.
    /// </summary>
    public struct DoubleRange
    {
        /// <summary>
        /// Lower end of the range.
        /// </summary>
        public double Min { get; set; }

        /// <summary>
        /// Upper end of the range.
        /// </summary>
        public double Max { get; set; }
    }
}
