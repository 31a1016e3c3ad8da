/*
 * Builds the pairwise distance matrix of sample points and checks that PluSolver.Solver solves it
 * for the weights. It must solve a case with a zero leading pivot and throw when two samples
 * coincide.
 */
using System;
using Xunit;

namespace WiFiScanner.Tests.Survey
{
    /// <summary>
    /// The heat map's weight solve: the distance matrix of the samples (zero diagonal) solved for
    /// the RSSI values through PluSolver.Solver, as LUSolver.calculate runs it.
    /// </summary>
    public class HeatMapMathsTests
    {
        /// <summary>
        /// Entry [i,j] is the Euclidean distance from point i to point j, so the matrix is
        /// symmetric with a zero diagonal.
        /// </summary>
        private static double[,] DistanceMatrix(double[,] points)
        {
            int n = points.GetLength(0);
            double[,] a = new double[n, n];
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    double dx = points[j, 0] - points[i, 0];
                    double dy = points[j, 1] - points[i, 1];
                    a[i, j] = Math.Sqrt(dx * dx + dy * dy);
                }
            }
            return a;
        }

        [Fact]
        public void SolverFindsTheRbfWeightsOfThreeSamples()
        {
            // Samples (0,0), (3,0), (0,4): A = [[0,3,4],[3,0,5],[4,5,0]]; the zero first pivot
            // needs row pivoting.
            double[,] a = DistanceMatrix(new double[,] { { 0, 0 }, { 3, 0 }, { 0, 4 } });

            // Check: 3·(-6)+4·(-5.5) = -40, 3·(-7.5)+5·(-5.5) = -50, and 4·(-7.5)+5·(-6) = -60.
            double[] w = new PluSolver.Solver(a, new double[] { -40, -50, -60 }).SolveX();

            Assert.Equal(new[] { -7.5, -6, -5.5 }, w, new ToleranceComparer(1e-9));
        }

        [Fact]
        public void SolverThrowsWhenTwoSamplesShareOnePixel()
        {
            // Identical first two points give identical first two rows, so the matrix is singular
            // and no unique solution exists.
            double[,] a = DistanceMatrix(new double[,] { { 10, 10 }, { 10, 10 }, { 40, 50 } });

            Assert.Throws<InvalidOperationException>(() => new PluSolver.Solver(a, new double[] { -40, -45, -60 }).SolveX());
        }

        private class ToleranceComparer : System.Collections.Generic.IEqualityComparer<double>
        {
            private readonly double tolerance;

            public ToleranceComparer(double tolerance)
            {
                this.tolerance = tolerance;
            }

            public bool Equals(double x, double y)
            {
                return Math.Abs(x - y) <= tolerance;
            }

            public int GetHashCode(double obj)
            {
                // A constant hash keeps values within tolerance from hashing apart.
                return 0;
            }
        }
    }
}
