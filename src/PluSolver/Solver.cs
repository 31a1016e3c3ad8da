/*
 * Solves A·x = B: each SolveX call asks PluDecomposer for P and the combined LU of A, then has
 * XFinder compute x from them and B.
 */
namespace PluSolver
{
    public class Solver
    {
        double[,] A;
        double[] B;
        PluDecomposer pluDecomposer;
        XFinder xFinder;

        public Solver(double[,] A, double[] B)
        {
            this.A = A;
            this.B = B;
            pluDecomposer = new PluDecomposer(A);
        }

        public double[] SolveX()
        {
            var combinedLuAndP = pluDecomposer.FindPAndCombinedLU();
            var P = combinedLuAndP.Item1;
            var combinedLU = combinedLuAndP.Item2;
            xFinder = new XFinder(combinedLU, P, B);
            return xFinder.Solve();
        }
    }
}
