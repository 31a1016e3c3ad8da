/*
 * Holds one estimated position and its RSSI value; ToString renders it as "XY= (x,y), rssi".
 */
namespace HeatMapDemoApp.HeatMap
{
    public class EstimatedPoint
    {
        public double X { get; set; }

        public double Y { get; set; }

        public double RSSI { get; set; }

        public override string ToString()
        {
            return "XY= (" + this.X.ToString() + "," + this.Y.ToString() + "), " + this.RSSI.ToString();
        }
    }
}
