using System.Windows;
using ComponentArt.Win.DataVisualization.Charting;
using Xunit;

namespace Tests.P012
{
    // The perspective of 3D pies, as ChartCoordinatesMapping makes it; the microcharts' Y mapping.
    public class PerspectiveMappingTests
    {
        [Fact]
        public void MapPerspective_KeepsTheMiddleAndDrawsTheNearSideLarger()
        {
            PerspectiveMapping map = new PerspectiveMapping(400, 300, 0.5, -1.5, 1.5);
            Point middle = map.MapPerspective(200, 150, 0);
            Assert.Equal(200.0, middle.X, 9);
            Assert.Equal(150.0, middle.Y, 9);

            // The near edge (larger y) is drawn lower and wider than the far edge.
            Point nearRight = map.MapPerspective(300, 250, 0);
            Point farRight = map.MapPerspective(300, 50, 0);
            Assert.True(nearRight.Y > 150 && farRight.Y < 150);
            Assert.True(nearRight.X - 200 > farRight.X - 200);
            // Depth is drawn shortened: 200 units of depth take less than 200 on the device.
            Assert.True(nearRight.Y - farRight.Y < 200);

            // A lifted point is drawn higher.
            Assert.True(map.MapPerspective(200, 150, 30).Y < 150);

            map.UpdateMapping(800, 600);
            Assert.Equal(300.0, map.MapPerspective(400, 300, 0).Y, 9);
        }

        [Fact]
        public void MicroYAxisMapping_DrawsAConstantSeriesInTheMiddle()
        {
            YAxisMapping map = new YAxisMapping() { AxisLength = 40 };
            map.ReportRange(this, 5, 5);
            Assert.Equal(20.0, map.Pixel(5));
        }
    }
}
