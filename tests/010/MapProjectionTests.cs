/*
 * Checks each projection's Convert on single points against hand-worked values, Mercator's
 * latitude clamp and Robinson's table limits. Convert(Rect) is checked both for the bounds it
 * returns and for following a changed Origin. Inputs and outputs are (longitude, latitude) pairs
 * in degrees.
 */
using System.Collections.Generic;
using System.Windows;
using ComponentArt.Win.DataVisualization.Mapping;
using Xunit;

namespace Tests.P010
{
    // The seven projections of part 010 on points whose projected values were worked out from the
    // textbook formulas (x = longitude, y = latitude, results in degrees).
    public class MapProjectionTests
    {
        /// <summary>
        /// Both coordinates are compared to three decimal places, the precision the expected values
        /// were worked to.
        /// </summary>
        static void Near(double expectedX, double expectedY, Point actual)
        {
            Assert.Equal(expectedX, actual.X, 3);
            Assert.Equal(expectedY, actual.Y, 3);
        }

        [Fact]
        public void EachProjectionConvertsKnownPoints()
        {
            Near(12.5, -40, new EquirectangularMapProjection().Convert(new Point(12.5, -40)));
            // Mercator keeps longitude and stretches latitude: ln(tan(45 + 45/2 degrees)) is
            // 0.8814 radians, which is about 50.499 degrees.
            Near(10, 50.499, new MercatorMapProjection().Convert(new Point(10, 45)));
            Near(10, 48.291, new MillerMapProjection().Convert(new Point(10, 45)));
            // Robinson here shrinks only x, from 100 to 93.426, and passes the latitude through as
            // -37.
            Near(93.426, -37, new RobinsonMapProjection().Convert(new Point(100, -37)));
            Near(18.518, 52.046, new AlbersMapProjection().Convert(new Point(30, 45)));
            Near(6.811, 48.481, new LambertConformalConicMapProjection().Convert(new Point(10, 45)));
            // Moving Origin to (-96, 23) moves the centre of the projection, so (-100, 40) lands
            // near (-2.972, 17.026).
            Near(-2.972, 17.026, new LambertConformalConicMapProjection() { Origin = new Point(-96, 23) }.Convert(new Point(-100, 40)));
            Near(51.338, 31.856, new BonneMapProjection().Convert(new Point(90, 45)));
            Near(0, -15, new BonneMapProjection().Convert(new Point(0, 30)));
        }

        [Fact]
        public void MercatorClampsLatitudeToItsLimits()
        {
            MercatorMapProjection mercator = new MercatorMapProjection();
            // 89.9 and -80 both project to the Y of a limit rather than their own Mercator values,
            // so latitude is clamped before projecting.
            Assert.Equal(231.941, mercator.Convert(new Point(0, 89.9)).Y, 3);
            Assert.Equal(-75.456, mercator.Convert(new Point(0, -80)).Y, 3);
        }

        [Fact]
        public void RobinsonUsesTheLastRowAtThePolesAndThrowsBeyondIt()
        {
            RobinsonMapProjection robinson = new RobinsonMapProjection();
            // At -90 the last table row is used, so x 10 shrinks to 5.322.
            Near(5.322, -90, robinson.Convert(new Point(10, -90)));
            // Latitudes beyond the table, and NaN, find no row and throw KeyNotFoundException.
            Assert.Throws<KeyNotFoundException>(() => robinson.Convert(new Point(10, 95)));
            Assert.Throws<KeyNotFoundException>(() => robinson.Convert(new Point(10, double.NaN)));
        }

        [Fact]
        public void ConvertRectBoundsTheProjectedGridIncludingInnerSamples()
        {
            // The corners at the poles shrink to +-95.8, but the equator row inside reaches +-180.
            Assert.Equal(new Rect(-180, -90, 360, 180), new RobinsonMapProjection().Convert(new Rect(-180, -90, 360, 180)));
            // Latitudes -60 to 88 project to -75.456 and 231.941, the same Y values the clamp test
            // gets for -80 and 89.9.
            Rect mercator = new MercatorMapProjection().Convert(new Rect(-180, -60, 360, 148));
            Assert.Equal(-180, mercator.X, 6);
            Assert.Equal(360, mercator.Width, 6);
            Assert.Equal(-75.456, mercator.Y, 3);
            Assert.Equal(231.941, mercator.Bottom, 3);
        }

        [Fact]
        public void ConvertRectFollowsAChangedParameter()
        {
            Rect box = new Rect(-120, 20, 60, 30);
            AlbersMapProjection albers = new AlbersMapProjection();
            // The first Convert runs with the default origin; the comparison below shows the
            // second call follows the new Origin and not anything kept from the first.
            albers.Convert(box);
            albers.Origin = new Point(-96, 23);
            Assert.Equal(new AlbersMapProjection() { Origin = new Point(-96, 23) }.Convert(box), albers.Convert(box));
        }
    }
}
