/*
 * Checks SurveyPolygon.IsPointInsidePolygon on a 100 by 100 square. The centre and the origin
 * corner count as inside, but the opposite corner and a point right of the square do not, so
 * corners are treated unevenly.
 */
using System.Drawing;
using WiFiScanner.SurveyTab;
using Xunit;

namespace WiFiScanner.Tests.Survey
{
    /// <summary>
    /// The boundary test that keeps heat-map points inside the project boundary.
    /// </summary>
    public class SurveyPolygonTests
    {
        [Theory]
        [InlineData(50, 50, true)]
        [InlineData(0, 0, true)]
        [InlineData(100, 100, false)]
        [InlineData(150, 50, false)]
        public void PointsInsideTheBoundaryAreKept(int x, int y, bool inside)
        {
            SurveyPolygon square = new SurveyPolygon(new[] { new Point(0, 0), new Point(100, 0), new Point(100, 100), new Point(0, 100) });

            Assert.Equal(inside, square.IsPointInsidePolygon(new Point(x, y)));
        }
    }
}
