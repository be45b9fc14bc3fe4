/*
 * Colour table that MapLayerFillRule scans in collection order, so Values should ascend.
 * InterpolationMode chooses stepped or per-channel blended colours.
 */
using System.Collections.ObjectModel;

namespace ComponentArt.Win.DataVisualization.Mapping
{
	/// <summary>
	/// Represents a multiset of values on a Value Axis that control the fill colors of created polygons
	/// when their item is databound.
	/// </summary>
    public class ValueColorMappings : Collection<ValueColorMapping>
    {
		/// <summary>
		/// Specifies whether the values in between mappings are interpolated linearly or not
		/// </summary>
		/// <remarks>
		/// If there is only one mapping, this property is meaningless.
		/// </remarks>
		public ValueColorInterpolationMode InterpolationMode
		{
			get;
			set;
		}
    }
}
