/*
 * Turns a polygon of integer points into a GDI+ region for hit-testing survey points.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace WiFiScanner.SurveyTab
{

    public class SurveyPolygon
    {
        private Region region;

        public Point[] Vertices { get; private set; }

        private GraphicsPath path = new GraphicsPath();

        public SurveyPolygon(Point[] polygon)
        {
            path.AddPolygon(polygon);
            region = new Region(path);
        }

        public bool IsPointInsidePolygon(Point point)
        {
            // True when the point lies in the region's filled area.
            return region.IsVisible(point);
        }
    }
}
