/*
 * Produces an RSSI estimate for every grid location over a width-by-height area spaced onefeet
 * apart. LUSolver turns the sample points and weights into RBF weights. The flattened grid is
 * split into chunks of at most 1000 locations, each given to its own RBFLinearEstimator task that
 * shares the same points and weights. Chunk results arrive through an event and are collected
 * under a lock. startEstimation blocks until all tasks end, then either raises
 * DidFinishHeatmapEstimationsEvent or throws if any locations are missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Accord;
using Accord.Math;
using log4net;

namespace HeatMapDemoApp.HeatMap
{
    public class RSSIEstimatorForHeatMap
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(RSSIEstimatorForHeatMap));

        public delegate void DidFinishHeatmapEstimations(List<EstimatedPoint> estimations);

        public event DidFinishHeatmapEstimations DidFinishHeatmapEstimationsEvent = (a) => { };

        int totalLocationsToEstimate = 0;

        /// <summary>
        /// Upper bound on grid locations given to one RBFLinearEstimator task.
        /// </summary>
        int MAX_POINTS_TO_PROCESS_PER_THREAD = 1000;

        double[,] points = new double[0, 0];

        double[] weights = new double[0];

        List<EstimatedPoint> estimations = new List<EstimatedPoint>();

        /// <summary>
        /// Guards estimations because chunk events can arrive at the same time on different
        /// thread-pool threads.
        /// </summary>
        private readonly object estimationsLock = new object();

        public RSSIEstimatorForHeatMap(double[,] pts, double[] wgts)
        {
            points = pts;
            weights = wgts;
        }

        List<RBFLinearEstimator> RBFsList = new List<RBFLinearEstimator>();

        public void startEstimation(double width, double height, int numberOfSamples, double onefeet)
        {
            DateTime start = DateTime.Now;
            double[] xrange = Vector.Range(new DoubleRange() { Min = 0, Max = width }, onefeet);
            double[] yrange = Vector.Range(new DoubleRange() { Min = 0, Max = height }, onefeet);

            start = DateTime.Now;
            Tuple<double[,], double[,]> xy = Matrix.MeshGrid(xrange, yrange);

            LUSolver weightSolver = new LUSolver(points, weights);
            double[] luWeight = weightSolver.calculate();

            // Flattening both mesh grids the same way keeps xPoints[i] and yPoints[i] as one
            // location.
            double[] xPoints = xy.Item1.Flatten();
            double[] yPoints = xy.Item2.Flatten();

            totalLocationsToEstimate = xPoints.Length;
            // Both are reset on each call so results and estimators from an earlier run are not
            // mixed in.
            estimations = new List<EstimatedPoint>(totalLocationsToEstimate);
            RBFsList.Clear();

            if (xPoints.Length > MAX_POINTS_TO_PROCESS_PER_THREAD)
            {
                //we have too many points to process, we need to split to multiple threads
                int totalArraysToProcess = (int)Math.Ceiling(xPoints.Length / (MAX_POINTS_TO_PROCESS_PER_THREAD + 0.0));
                int totalSize = xPoints.Length;
                for (int i = 0; i < totalArraysToProcess; i++)
                {
                    int begin = i * MAX_POINTS_TO_PROCESS_PER_THREAD;
                    int end = begin + MAX_POINTS_TO_PROCESS_PER_THREAD;
                    int processSize = MAX_POINTS_TO_PROCESS_PER_THREAD;
                    if (end > totalSize)
                    {
                        //this is the last segment. So, we just pick the reminder.
                        processSize = totalSize - begin;
                    }
                    double[] xp = HeatmapUtils.SubArray(xPoints, begin, processSize);
                    double[] yp = HeatmapUtils.SubArray(yPoints, begin, processSize);
                    if(xp.Length == 0 || yp.Length == 0)
                    {
                        break;
                    }
                    RBFLinearEstimator rbf = new RBFLinearEstimator(points, luWeight);
                    rbf.DidFinishEstimationEvent += Rbf_DidFinishEstimationEvent;
                    rbf.xPoints = xp;
                    rbf.yPoints = yp;
                    RBFsList.Add(rbf);
                }
            }
            else
            {
                //just one single thread is doing the job
                RBFLinearEstimator rbf = new RBFLinearEstimator(points, luWeight);
                rbf.DidFinishEstimationEvent += Rbf_DidFinishEstimationEvent;
                rbf.xPoints = xPoints;
                rbf.yPoints = yPoints;
                RBFsList.Add(rbf);
            }
            
            List<Task> tasks = new List<Task>();

            start = DateTime.Now;

            RBFsList.ForEach(item => {
                Task t = item.InterpolateForPoints();
                tasks.Add(t);
            });
            
            Task task = Task.WhenAll(tasks);

            try
            {
                // Wait throws an AggregateException if a chunk faults; it is swallowed here and
                // the task status is checked instead.
                task.Wait();
            }
            catch
            {
            }
            //check if all tasks succeeded
            if (task.Status == TaskStatus.RanToCompletion)
            {
                logger.Debug("All rssi estimator task succeeded.");
            }
            else
            {
                if (task.Status == TaskStatus.Faulted)
                {
                    logger.Error("rssi estimator failed");
                }
            }

            // The completion event fires only when every location was collected; a failed chunk
            // throws instead, so the caller can report the failure.
            if (totalLocationsToEstimate <= estimations.Count)
            {
                // Chunks are appended in the order they finish, so estimations need not follow
                // grid order.
                DidFinishHeatmapEstimationsEvent(estimations);
            }
            else
            {
                throw new Exception("Only " + estimations.Count + " of " + totalLocationsToEstimate + " locations were estimated.");
            }
        }

        /// <summary>
        /// Called once for each chunk that completes.
        /// </summary>
        private void Rbf_DidFinishEstimationEvent(List<EstimatedPoint> ep)
        {
            lock (estimationsLock)
            {
                estimations.AddRange(ep);
            }
        }
    }
}
