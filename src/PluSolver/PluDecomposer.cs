/*
 * Factors a square matrix as P·A = L·U by Gaussian elimination with partial (row) pivoting. The
 * row permutation P is kept as the original row index of each row of the result. L and U share
 * one combined matrix: below the diagonal are the multipliers of L (its unit diagonal is implied),
 * the diagonal and above are U. A matrix with no usable pivot in some column is singular and
 * makes FindPAndCombinedLU throw.
 */
using System;

namespace PluSolver
{
    public class PluDecomposer
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(PluDecomposer));

        double[,] A;

        /// <summary>
        /// Keeps the matrix to factor; it is copied before elimination, so A itself is not changed.
        /// </summary>
        public PluDecomposer(double[,] A)
        {
            this.A = A;
        }

        /// <summary>
        /// Returns the row permutation (Item1[i] is the row of A that became row i) and the
        /// combined L and U matrix. Throws when A is not square or is singular.
        /// </summary>
        public Tuple<int[], double[,]> FindPAndCombinedLU()
        {
            int n = A.GetLength(0);
            if (n != A.GetLength(1))
            {
                throw new ArgumentException("Matrix must be square to be decomposed, it is " + n + " by " + A.GetLength(1));
            }

            double[,] lu = (double[,])A.Clone();
            int[] p = new int[n];
            double largest = 0;
            for (int i = 0; i < n; i++)
            {
                p[i] = i;
                for (int j = 0; j < n; j++)
                {
                    largest = Math.Max(largest, Math.Abs(lu[i, j]));
                }
            }
            // A pivot this small next to the largest entry is rounding noise left where an exact
            // zero was due, as when two rows are equal.
            double tolerance = largest * n * 1e-14;

            for (int k = 0; k < n; k++)
            {
                // The row with the largest entry in column k, at or below the diagonal, becomes
                // the pivot row.
                int pivotRow = k;
                for (int i = k + 1; i < n; i++)
                {
                    if (Math.Abs(lu[i, k]) > Math.Abs(lu[pivotRow, k]))
                    {
                        pivotRow = i;
                    }
                }
                if (!(Math.Abs(lu[pivotRow, k]) > tolerance))
                {
                    logger.Error("Matrix is singular, no pivot in column " + k);
                    throw new InvalidOperationException("Matrix is singular, no pivot in column " + k);
                }
                if (pivotRow != k)
                {
                    for (int j = 0; j < n; j++)
                    {
                        double t = lu[k, j];
                        lu[k, j] = lu[pivotRow, j];
                        lu[pivotRow, j] = t;
                    }
                    int tp = p[k];
                    p[k] = p[pivotRow];
                    p[pivotRow] = tp;
                }
                for (int i = k + 1; i < n; i++)
                {
                    double m = lu[i, k] / lu[k, k];
                    lu[i, k] = m;
                    for (int j = k + 1; j < n; j++)
                    {
                        lu[i, j] -= m * lu[k, j];
                    }
                }
            }
            return new Tuple<int[], double[,]>(p, lu);
        }
    }
}
