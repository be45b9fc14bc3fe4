/*
 * Filters a list of predefined axis annotation schemes down to those that can label a given axis,
 * and builds the logarithmic scheme. GetAnnotationList walks the collection's own items and keeps
 * those whose dimension kind matches the axis. It clones each match and binds the clone to the
 * axis, so the predefined entries are never modified. It keeps a clone only if its label
 * coordinates produce at least one value at a minimum spacing of 10 pixels, and it trims the
 * clone's levels to the requested maximum. Clone copies coordinates and levels separately and
 * rebinds each level to the new scheme.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ComponentArt.Win.DataVisualization.Charting;
using ComponentArt.Win.DataVisualization;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Defines an <see cref="AxisAnnotationScheme"/> for an <see cref="Axis"/>.
    /// </summary>
    public class AxisAnnotationScheme : AxisAnnotation, INamedObject
    {
        /// <summary>
        /// Label positions use plain numeric coordinates, while major and minor grid lines use the
        /// logarithmic coordinate types. AxisCoordinates uses this scheme in place of the
        /// predefined list when the axis is logarithmic.
        /// </summary>
        internal static AxisAnnotationScheme CreateLogarithmicScheme(Axis axis)
        {
            return
                new AxisAnnotationScheme()
                {
                    Axis = axis,
                    LabelCoordinates = new NumericCoordinates(),
                    MajorGridLineCoordinates = new NumericLogarithmicCoordinates(),
                    MinorGridLineCoordinates = new NumericLogarithmicCoordinatesMinor()
                };
        }
        /// <summary>
        /// Gets or sets the id of this <see cref="AxisAnnotationScheme"/>
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// Gets or sets the <see cref="DataDimensionKind"/>
        /// </summary>
        public DataDimensionKind DimensionKind { get; set; }
        /// <summary>
        /// Gets or sets the orientation
        /// </summary>
        public System.Windows.Controls.Orientation Orientation { get; set; }        
        internal AxisAnnotationScheme Clone()
        {
            AxisAnnotationScheme clone = (AxisAnnotationScheme)Utils.Clone(this);
            // Gives the clone an ObjectModelNode bound to the clone itself instead of keeping the
            // one carried over from the source.
            clone.objectModelNode = new ObjectModelNode(clone);
            if (ActualLabelCoordinates != null)
                clone.LabelCoordinates = (Coordinates)Utils.Clone(ActualLabelCoordinates);
            if (StripeCoordinates != null)
                clone.StripeCoordinates = (Coordinates)Utils.Clone(StripeCoordinates);
            if (ActualMajorGridLineCoordinates != null)
                clone.MajorGridLineCoordinates = (Coordinates)Utils.Clone(ActualMajorGridLineCoordinates);
            if (ActualMinorGridLineCoordinates != null)
                clone.MinorGridLineCoordinates = Utils.Clone(ActualMinorGridLineCoordinates) as Coordinates;
            // Whatever Utils.Clone left in Levels is discarded first, so the clone ends with
            // exactly one fresh copy of each source level. Each copy has its AxisAnnotation set
            // back to the clone.
            clone.Levels.Clear();
            for (int i = 0; i < this.Levels.Count; i++)
            {
                var l = this.Levels[i].Clone();
                l.AxisAnnotation = clone;
                clone.Levels.Add(l);
            }
            return clone;
        }
    }
    /// <summary>
    /// Defines a <see cref="NamedObjectList{AxisAnnotationScheme}"/> for AxisAnnotationScheme
    /// </summary>
    public class AxisAnnotationSchemeCollection : NamedObjectList<AxisAnnotationScheme>
    {
        /// <summary>
        /// The collection serves as its own predefined list, so GetAnnotationList filters the
        /// schemes that were added to this instance.
        /// </summary>
        private AxisAnnotationSchemeCollection PredefinedSchemes { get { return this; } }
        internal AxisAnnotationSchemeCollection GetAnnotationList(Axis axis, int maxNumberOfLevels)
        {
            AxisAnnotationSchemeCollection result = new AxisAnnotationSchemeCollection();
            AxisCoordinatesMapping mapping = axis.AxisMapping;
            DataDimensionDateTime dd2 = mapping.Dimension as DataDimensionDateTime;
            DateTimeLevel axisDateLevel = DateTimeLevel.None;
            var currentSchemes = this.PredefinedSchemes;
            if (dd2 != null)
                axisDateLevel = dd2.Level;
            // Converts the 10-pixel minimum label spacing into the mapping's logical units. For
            // example, a Target2LogicalScale of 0.2 gives a spacing of 2.0.
            double minLabelDistance = this.minLabelPxlDistance * mapping.Target2LogicalScale();
            for (int i = 0; i < currentSchemes.Count; i++)
            {
                var predefined = currentSchemes[i];
                if (predefined.DimensionKind == axis.AxisMapping.Dimension.Kind)
                {
                    // A non-date-time axis accepts any scheme of matching kind. A date-time axis
                    // rejects schemes whose label DateLevel is below the axis's own level. A
                    // scheme with no label coordinates passes and gets coordinates from
                    // Coordinates.Build.
                    if (dd2 == null || predefined.ActualLabelCoordinates == null || (int)(predefined.ActualLabelCoordinates as DateTimeCoordinates).DateLevel >= (int)axisDateLevel)
                        {
                            var a = predefined.Clone();
                            a.Axis = axis;
                            if (a.LabelCoordinates == null)
                                a.LabelCoordinates = Coordinates.Build(axis);
                            var coords = a.ActualLabelCoordinates.GetCoordinateValues(minLabelDistance);
                            if (coords != null && coords.Count > 0)
                            {
                                // Removing at index maxNumberOfLevels repeatedly trims from the
                                // end. For example, 4 levels with a maximum of 2 removes index 2
                                // twice and keeps levels 0 and 1.
                                while (a.Levels.Count > maxNumberOfLevels)
                                    a.Levels.RemoveAt(maxNumberOfLevels);
                                result.Add(a);
                            }
                        }
                }
            }
            return result;
        }
        private int minLabelPxlDistance = 10;
    }
}
