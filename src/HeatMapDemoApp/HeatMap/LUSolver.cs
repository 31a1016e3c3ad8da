/*
 * Builds an N by N matrix of pairwise distances between measured points, with the points' weights
 * as the right-hand side, and passes both to PluSolver.Solver. calculate checks the inputs, fills
 * the matrix, calls SolveX, and keeps the result in luWeight before returning it. Any solve
 * failure is logged with the inputs and rethrown as a System.Exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace HeatMapDemoApp.HeatMap
{
    class LUSolver
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        double[,] points = new double[0,0];

        double[] weight = new double[0];

        double epsilon = -1;

        double[] luWeight = new double[0];

        public LUSolver(double[,] pts, double[] we, float esp = -1)
        {
            this.points = pts;
            this.weight = we;
            this.epsilon = esp;
        }

        public double[] calculate()
        {
            if(points.Length == 0)
            {
                LUSolver.logger.Error("No points are provided for the estimation...");
                throw new System.Exception("No points are provided for the estimation...");
            }

            // points must hold one row per point, with x in column 0 and y in column 1. Length
            // counts all elements, so a 5 by 2 array gives N = 5.
            int N = points.Length / 2;
            if (N != weight.Length)
            {
                LUSolver.logger.Error("points and weights size is not matching so estimations can't be performed...");
                throw new System.Exception("points and weights size is not matching so estimations can't be performed...");
            }

            int row = 0, col = 0;

            double[,] A = new double[N, N];

            double[] B = new double[N];

            logger.Debug("Total number of points are : " + N);

            // Get the weight matrix equation
            for (int i = 0; i < N; i++)
            {
                // Calculate the distance with every other point
                for (int j = 0; j < N; j++)
                {
                    double x = points[j, 0] - points[i, 0];
                    double y = points[j, 1] - points[i, 1];

                    double distance = HeatmapUtils.hypo(x, y);

                    // The matrix is symmetric with a zero diagonal. A NaN or infinite distance
                    // from bad coordinates is stored as 0 instead.
                    if (Double.IsNaN(distance) == true || Double.IsInfinity(distance) == true)
                    {
                        distance = 0;
                    }
                    A[row, col] = distance;
                    col++;
                }
                col = 0;
                B[row] = weight[row];
                row++;
            }

			// Do the LU Decomposition
			PluSolver.Solver solver = new PluSolver.Solver(A, B);
            double[] result = null;

            try
            {
                result = solver.SolveX();
            }
            catch(System.Exception e)
            {
                // The solver's message is copied into the new exception, but the caught exception
                // is not attached as its inner exception.
                LUSolver.logger.Error("Matrix solve failed : " + e.Message);

                LUSolver.logger.Error("All provided weights are: " + string.Join<double>(",",B));

                LUSolver.logger.Error("All points: " + HeatmapUtils.Print2DArray<double>(this.points));

                throw new System.Exception("Can't resolve LU equation for heatmap generation, error: " + e.Message);
            }


            logger.Info("Calculate method ended...");

            this.luWeight = result;
            return luWeight;
        }

        public delegate void DidFinishEstimation(System.Collections.Generic.List<EstimatedPoint> estimations);

        /// <summary>
        /// Starts with an empty handler, so raising the event needs no null check even when nothing
        /// is subscribed.
        /// </summary>
        public event DidFinishEstimation DidFinishEstimationEvent = delegate { };

    }
}
