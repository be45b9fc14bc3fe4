/*
 * Plain internal struct holding hue, saturation and lightness as doubles.
 */
namespace ComponentArt.Win.DataVisualization.Common
{
    internal struct HSL
    {
        public double Hue;
        public double Saturation;
        public double Lightness;
    }
}
