/*
 * Holds one labelling scheme for an axis: which data dimension it annotates, its orientation, an
 * identifying Id and a list of annotation levels, together with the label, stripe and grid line
 * coordinate sets inherited from AxisAnnotation. CreateLogarithmicScheme builds a ready-made
 * scheme for a logarithmic axis. Clone produces a copy with its own coordinate sets and levels,
 * and points each level at the copy so that lookups falling back to the owning annotation resolve
 * against the copy.
 */
namespace ComponentArt.Win.DataVisualization.Charting
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media.Effects;

    /// <summary>
    /// Describes visualization of annotation axis defining labels for the coordinates defined on some data dimension.
    /// Annotation scheme is an optional component of chart axis that can be defined to define the logic of and rules for annotation of some coordinate axis.
    /// If annotation scheme is not specified then chart axis will annotate the axis using its default visualization. Chart axis can have any number of annotation schemes
    /// that are applied consecutively on the same axis. This way more complex axis labeling can be achieved, for example two levels of annotations.
    /// </summary>
    public class AxisAnnotationScheme : AxisAnnotation, INamedObject
    {
        /// <summary>
        /// Creates the logarithmic scheme.
        /// </summary>
        /// <param name="axis">The axis.</param>
        internal static AxisAnnotationScheme CreateLogarithmicScheme(Axis axis)
        {
            // Labels get a NumericCoordinates set, while major and minor grid lines get the two
            // logarithmic coordinate types; stripes are left unset.
            return new AxisAnnotationScheme { Axis = axis, LabelCoordinates = new NumericCoordinates(), MajorGridLineCoordinates=new NumericLogarithmicCoordinates(), MinorGridLineCoordinates=new NumericLogarithmicCoordinatesMinor()};
        }

        /// <summary>
        /// String tag to identify annoattion scheme
        /// </summary>
        public string Id
        {
            get;
            set;
        }

        /// <summary>
        /// Defines which data dimension is associated with this annotation scheme. Defines which coordinates will be used for annotation.
        /// </summary>
        public DataDimensionKind DimensionKind
        {
            get;
            set;
        }

        /// <summary>
        /// Constant denoting that axis annotation is vertical (ticks are applied for each horizonal axis value and placed along x-axis annatoation
        /// </summary>
        public Orientation Orientation
        {
            get;
            set;
        }

        #region IClonable

        /// <summary>
        /// Clones this instance.
        /// </summary>
        internal AxisAnnotationScheme Clone()
        {
            var clone = Utils.Clone(this) as AxisAnnotationScheme;
            // The copy gets an ObjectModelNode built around itself rather than keeping the one
            // produced by Utils.Clone.
            clone.objectModelNode = new ObjectModelNode(clone);
            // The resolved Actual coordinate sets are cloned into the copy's settable properties,
            // so the copy holds concrete coordinates of its own; a null source leaves the copy's
            // property as Utils.Clone produced it.
            if (ActualLabelCoordinates != null)
            {
                clone.LabelCoordinates = Utils.Clone(ActualLabelCoordinates) as Coordinates;
                // TimeFormattingSchema is assigned from the source after cloning, so the copy uses
                // the source's schema value whatever Utils.Clone gave it.
                if (clone.LabelCoordinates is DateTimeHierarchyCoordinates)
                {
                    (clone.LabelCoordinates as DateTimeHierarchyCoordinates).TimeFormattingSchema = (ActualLabelCoordinates as DateTimeHierarchyCoordinates).TimeFormattingSchema;
                }
            }
            if (StripeCoordinates != null)
            {
                // Stripes are read through StripeCoordinates itself, not through an Actual variant
                // like the other sets.
                clone.StripeCoordinates = Utils.Clone(StripeCoordinates) as Coordinates;
                if (clone.StripeCoordinates is DateTimeHierarchyCoordinates)
                {
                    (clone.StripeCoordinates as DateTimeHierarchyCoordinates).TimeFormattingSchema = (StripeCoordinates as DateTimeHierarchyCoordinates).TimeFormattingSchema;
                }
            }
            if (ActualMajorGridLineCoordinates != null)
            {
                clone.MajorGridLineCoordinates = Utils.Clone(ActualMajorGridLineCoordinates) as Coordinates;
                if (clone.MajorGridLineCoordinates is DateTimeHierarchyCoordinates)
                {
                    (clone.MajorGridLineCoordinates as DateTimeHierarchyCoordinates).TimeFormattingSchema = (ActualMajorGridLineCoordinates as DateTimeHierarchyCoordinates).TimeFormattingSchema;
                }
            }
            if (ActualMinorGridLineCoordinates != null)
            {
                clone.MinorGridLineCoordinates = Utils.Clone(ActualMinorGridLineCoordinates) as Coordinates;
                if (clone.MinorGridLineCoordinates is DateTimeHierarchyCoordinates)
                {
                    (clone.MinorGridLineCoordinates as DateTimeHierarchyCoordinates).TimeFormattingSchema = (ActualMinorGridLineCoordinates as DateTimeHierarchyCoordinates).TimeFormattingSchema;
                }
            }
            // Levels is emptied and rebuilt from clones of the source levels, each with
            // AxisAnnotation pointed at the copy; a level's ActualFormattingString,
            // ActualAnnotationValueConverter and Axis all go through AxisAnnotation, so without
            // this they would resolve through the original scheme.
            clone.Levels.Clear();
            for (int i = 0; i < Levels.Count; ++i)
            {
                AxisAnnotationLevel item = Levels[i].Clone();
                item.AxisAnnotation = clone;
                clone.Levels.Add(item);
            }
            return clone;
        }

        #endregion
    }
}
