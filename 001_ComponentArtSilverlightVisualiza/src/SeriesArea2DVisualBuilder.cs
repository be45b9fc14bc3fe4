/*
 * Area builder variant that switches off the 3D side wall by overriding ToBuildWall.
 */
namespace ComponentArt.Silverlight.Visualization.Charting
{
	internal class SeriesArea2DVisualBuilder : SeriesAreaVisualBuilder
	{
		internal SeriesArea2DVisualBuilder(Series series)
			: base(series)
		{
		}
		
		internal override bool ToBuildWall()
		{
			return false;
		}
	}
}
