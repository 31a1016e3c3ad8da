/*
 * Turns a polygon of integer points into a GDI+ region for hit-testing survey points.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace WiFiScanner.SurveyTab
{

    public class SurveyPolygon : System.IDisposable
    {
        private Region region;

        public Point[] Vertices { get; private set; }

        private GraphicsPath path = new GraphicsPath();

        public SurveyPolygon(Point[] polygon)
        {
            Vertices = polygon;
            path.AddPolygon(polygon);
            region = new Region(path);
        }

        public void Dispose()
        {
            region.Dispose();
            path.Dispose();
        }

        public bool IsPointInsidePolygon(Point point)
        {
            // True when the point lies in the region's filled area.
            return region.IsVisible(point);
        }
    }
}
