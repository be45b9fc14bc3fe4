/*
 * Describes one level of a multi-level axis annotation: its rotation angle, formatting string,
 * value converter and the context property used to merge neighbouring labels. Each level belongs
 * to an AxisAnnotation, and the Actual accessors fall back to that owner when the level's own
 * setting is null. A level must therefore be attached to an owner before those accessors or Axis
 * are read. Clone copies a level with a fresh ObjectModelNode, and the caller re-attaches the copy
 * to its owner.
 */
namespace ComponentArt.Win.DataVisualization.Charting
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media.Effects;


    /// <summary>
    /// Describes a single annotation level of instance of AxisAnnotationScheme.
    /// AxisAnnotationScheme contains a collection of coordinates level. These levels define how labels are distributed between different axies.
    /// A single scheme can be used for a multi-level hierarhicay annotation of a single axis
    /// </summary>
    public class AxisAnnotationLevel : DependencyObject
    {
        /// <summary>
        /// Created with the level and replaced in Clone, so each instance has a node built around
        /// itself.
        /// </summary>
        private ObjectModelNode objectModelNode;

        /// <summary>
        /// Creates instance of AxisAnnotationLevel
        /// </summary>
        public AxisAnnotationLevel()
        {
            objectModelNode = new ObjectModelNode(this);
        }

        internal ObjectModelNode ObjectModelNode
        {
            get { return objectModelNode; }
        }

        /// <summary>
        /// Rotates the axis
        /// </summary>
        public double Angle
        {
            get;
            set;
        }

        public bool Split
        {
            get;
            set;
        }

        /// <summary>
        /// Specifies a string to used to formatting the text defiend by the value and templated provided by the owner AxisAnnotationScheme. 
        /// The text defined by the formatting string and value configuration can be overriden by an optioanl binding converter.
        /// </summary>
        public string FormattingString
        {
            get;
            set;
        }

        /// <summary>
        /// Defines a binding converter between a coordinate value and the annotation text of the label
        /// </summary>
        public System.Windows.Data.IValueConverter AnnotationValueConverter
        {
            get;
            set;
        }

        /// <summary>
        /// Name of the bound property data context property to merge the cells on the level when its property value evalutes to the same value. 
        /// </summary>
        public string MergeCellsOnEqualProperty
        {
            get;
            set;
        }

        internal DataTemplate DataTemplate
        {
            get
            {
                // Always reads the axis's default "AxisAnnotation" template.
                return Axis.DefaultDataTemplates["AxisAnnotation"] as DataTemplate;
            }
            set
            {
            }
        }

        internal Axis Axis
        {
            get
            {
                // Reads through AxisAnnotation, so it throws NullReferenceException while the
                // level has no owner.
                return AxisAnnotation.Axis;
            }
        }

        internal AxisAnnotation AxisAnnotation
        {
            get;
            set;
        }

        internal string ActualFormattingString
        {
            get
            {
                // Any non-null string wins, including an empty one, which then hides the owner's
                // formatting string; only null falls through to the owner.
                if (FormattingString != null)
                    return FormattingString;

                return AxisAnnotation.ActualFormattingString;
            }
        }

        internal System.Windows.Data.IValueConverter ActualAnnotationValueConverter
        {
            get
            {
                // Same rule as ActualFormattingString: the level's own converter wins, otherwise
                // the owner's is used.
                if (AnnotationValueConverter != null)
                    return AnnotationValueConverter;

                return AxisAnnotation.ActualAnnotationValueConverter;
            }
        }

        #region IClonable

        internal AxisAnnotationLevel Clone()
        {
            // AxisAnnotation is not reassigned here; AxisAnnotationScheme.Clone points it at the
            // new scheme after cloning.
            var clone = Utils.Clone(this) as AxisAnnotationLevel;
            clone.objectModelNode = new ObjectModelNode(clone);
            return clone;
        }
        #endregion
    }
}
