/*
 * Holds an X, Y, Z triple of doubles; the parameterless constructor leaves all three at zero.
 */
namespace ComponentArt.Win.DataVisualization.Charting
{
	public class ViewPoint
	{
		public ViewPoint()
		{
		}

		public ViewPoint(double x, double y, double z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public double X { get; set; }

		public double Y { get; set; }

		public double Z { get; set; }
	}
}
