/*
 * Stand-in for Accord.Math.Vector of the Accord.NET library (not served here): Range, the evenly
 * spaced values of a DoubleRange, as the heat-map grid uses it.
 */
using System;

namespace Accord.Math
{
    /// <summary>
    /// Vector helpers.
    /// </summary>
    public static class Vector
    {
        /// <summary>
        /// Returns Min, Min + step, Min + 2·step, ... for every value below Max (Max itself is
        /// left out), so Min 0, Max 100, step 10 gives 0, 10, ..., 90. Min equal to Max gives an
        /// empty array; a step of 0 throws.
        /// </summary>
        public static double[] Range(this DoubleRange range, double step)
        {
            if (step == 0 || double.IsNaN(step))
            {
                throw new ArgumentOutOfRangeException("step", "The step must be a non-zero number.");
            }
            double count = System.Math.Ceiling((range.Max - range.Min) / step);
            int n = count > 0 ? (int)count : 0;
            // Rounding in the division may count one value too many; that value would be Max or
            // beyond it.
            while (n > 0 && (step > 0 ? range.Min + (n - 1) * step >= range.Max : range.Min + (n - 1) * step <= range.Max))
            {
                n--;
            }
            double[] values = new double[n];
            for (int i = 0; i < n; i++)
            {
                values[i] = range.Min + i * step;
            }
            return values;
        }
    }
}
