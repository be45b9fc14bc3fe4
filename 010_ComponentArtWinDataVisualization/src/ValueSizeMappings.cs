/*
 * Size table that MapLayerSizeRule reads in collection order, so Values should ascend.
 * InterpolationMode chooses between stepping to the last mapping at or below a value and blending
 * linearly between neighbouring mappings.
 */
using System.Collections.ObjectModel;

namespace ComponentArt.Win.DataVisualization.Mapping
{
    /// <summary>
    /// Represents a multiset of values on a Value Axis that control the sizes of symbols or bubbles
    /// when their value is data-bound.
    /// </summary>
    public class ValueSizeMappings : Collection<ValueSizeMapping>
    {
        /// <summary>
        /// Specifies whether the values in between mappings are interpolated linearly or not.
        /// </summary>
        /// <remarks>
        /// If there is only one mapping, this property is meaningless.
        /// </remarks>
        public ValueSizeInterpolationMode InterpolationMode
        {
            get;
            set;
        }
    }
}
