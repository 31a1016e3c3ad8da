/*
 * Solves A·x = B from the factors PluDecomposer gives for A: forward substitution for L·y = P·B
 * (L has a unit diagonal), then back substitution for U·x = y.
 */
namespace PluSolver
{
    public class XFinder
    {
        double[,] combinedLU;
        int[] P;
        double[] B;

        /// <summary>
        /// Takes the combined L and U matrix, the row permutation that goes with it and the
        /// right-hand side B.
        /// </summary>
        public XFinder(double[,] combinedLU, int[] P, double[] B)
        {
            this.combinedLU = combinedLU;
            this.P = P;
            this.B = B;
        }

        /// <summary>
        /// Returns x with A·x = B.
        /// </summary>
        public double[] Solve()
        {
            int n = B.Length;
            double[] y = new double[n];
            for (int i = 0; i < n; i++)
            {
                double sum = B[P[i]];
                for (int j = 0; j < i; j++)
                {
                    sum -= combinedLU[i, j] * y[j];
                }
                y[i] = sum;
            }

            double[] x = new double[n];
            for (int i = n - 1; i >= 0; i--)
            {
                double sum = y[i];
                for (int j = i + 1; j < n; j++)
                {
                    sum -= combinedLU[i, j] * x[j];
                }
                x[i] = sum / combinedLU[i, i];
            }
            return x;
        }
    }
}
