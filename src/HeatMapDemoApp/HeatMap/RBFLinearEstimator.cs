/*
 * Estimates RSSI at arbitrary (x, y) locations as a weighted sum over known sample points. Each
 * sample contributes HeatmapUtils.hypo of its offset from the location, times its weight.
 * InterpolateForPoints walks the paired xPoints and yPoints arrays on a thread-pool task, which
 * must be set and equally long beforehand, and hands the list of results to
 * DidFinishEstimationEvent.
 */
using Accord.Math;
using log4net;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace HeatMapDemoApp.HeatMap
{
    public class RBFLinearEstimator
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(RBFLinearEstimator));

        /// <summary>
        /// An n-by-2 array of sample coordinates, so Length / 2 is the number of samples n.
        /// </summary>
        private double[,] points { get; set; } = null;

        public double[] xPoints { get; set; } = null;
        public double[] yPoints { get; set; } = null;
        double[] luWeight { get; set; } = new double[0];
        public delegate void DidFinishEstimation(List<EstimatedPoint> estimations);

        public event DidFinishEstimation DidFinishEstimationEvent = (a) => {};

        public RBFLinearEstimator(double[,] pts, double[] we)
        {
            points = pts;
            luWeight = we;
        }
        
        /// <summary>
        /// luWeight must have at least as many entries as there are sample rows, or the indexing
        /// throws.
        /// </summary>
        public double InterpolateSinglePoint(double x, double y)
        {
            double res = 0;
            int numOfPoints = points.Length / 2;
            double[] r = new double[numOfPoints];
            for (int j = 0; j < numOfPoints; j++)
            {
                double dx = points[j, 0] - x;
                double dy = points[j, 1] - y;
                double h = HeatmapUtils.hypo(dx, dy);
                r[j] = h;
            }
            for (int i = 0; i < r.Length; i++)
            {
                r[i] = r[i] * luWeight[i];
                res = res + r[i];
            }
            return res;
        }

        /// <summary>
        /// The event fires on a thread-pool thread only when every point is computed; an exception
        /// ends the returned task as faulted without raising it.
        /// </summary>
        public async Task InterpolateForPoints()
        {
            await Task.Run( () => 
            {
                List<EstimatedPoint> res = new List<EstimatedPoint>();
                DateTime start = DateTime.Now;
                for (int i = 0; i < xPoints.Length; i++)
                {
                    double x = xPoints[i];
                    double y = yPoints[i];
                    double rssi = InterpolateSinglePoint(x, y);
                    EstimatedPoint ep = new EstimatedPoint();
                    ep.X = x;
                    ep.Y = y;
                    ep.RSSI = rssi;
                    res.Add(ep);
                }
                DidFinishEstimationEvent(res);
            });
        }
    }
}
