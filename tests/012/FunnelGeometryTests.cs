using System;
using ComponentArt.Win.DataVisualization.Charting;
using Xunit;

namespace Tests.P012
{
    // The funnel's outline and the heights that give each segment its share of the funnel.
    public class FunnelGeometryTests
    {
        private static FunnelGeometry Geometry(ProportionMeasure measure)
        {
            FunnelGeometry g = new FunnelGeometry() { Width = 200, Height = 400, RadiusRatio = 0.2, ProportionMeasure = measure };
            g.PrepareCoordinates();
            return g;
        }

        // The height, area (sum of radii) or volume (sum of squared radii) of the outline from the
        // bottom up to h.
        private static double Below(FunnelGeometry g, double h, int power)
        {
            const int n = 20000;
            double sum = 0;
            double dh = (h - g.FunnelH0) / n;
            for (int i = 0; i < n; i++)
            {
                sum += Math.Pow(g.FunnelRadius(g.FunnelH0 + (i + 0.5) * dh), power) * dh;
            }
            return sum;
        }

        [Fact]
        public void PrepareCoordinates_NarrowsFromTheBottomRadiusToTheNeck()
        {
            FunnelGeometry g = Geometry(ProportionMeasure.Height);
            Assert.Equal(100.0, g.FunnelXC);
            Assert.Equal(20.0, g.FunnelH0, 9);
            Assert.Equal(395.0, g.FunnelH1, 9);
            Assert.Equal(301.25, g.FunnelHNeck, 9);
            Assert.Equal(100.0, g.FunnelR0, 9);
            Assert.Equal(25.0, g.FunnelR1, 9);
            Assert.Equal(62.5, g.FunnelRadius((20 + 301.25) / 2), 9);
            Assert.Equal(25.0, g.FunnelRadius(350), 9);
            // Angle 0 is the right edge at the given height.
            Assert.Equal(100.0 + 25.0, g.Polar(0, 350).X, 9);
        }

        [Fact]
        public void H_GivesEachValueItsShareOfTheMeasure()
        {
            // Height grows with the height, area with the radius, volume with its square.
            foreach (ProportionMeasure measure in new[] { ProportionMeasure.Height, ProportionMeasure.Area, ProportionMeasure.Volume })
            {
                FunnelGeometry g = Geometry(measure);
                int power = measure == ProportionMeasure.Height ? 0 : measure == ProportionMeasure.Area ? 1 : 2;
                Assert.Equal(g.FunnelH0, g.H(0), 6);
                Assert.Equal(g.FunnelH1, g.H(1), 6);
                double whole = Below(g, g.FunnelH1, power);
                // 0.3 ends in the narrowing part, 0.97 in the neck.
                foreach (double share in new[] { 0.3, 0.97 })
                {
                    Assert.True(Math.Abs(share - Below(g, g.H(share), power) / whole) < 1e-4, measure + " " + share);
                }
            }
        }

        [Fact]
        public void H_OfAStraightColumnGrowsWithTheHeight()
        {
            // A neck as wide as the bottom makes area and volume grow linearly with the height.
            foreach (ProportionMeasure measure in new[] { ProportionMeasure.Area, ProportionMeasure.Volume })
            {
                FunnelGeometry g = new FunnelGeometry() { Width = 200, Height = 400, RelativeNeckRadius = 1, ProportionMeasure = measure };
                g.PrepareCoordinates();
                Assert.Equal(100.0, g.H(0.25), 9);
            }
        }
    }
}
