using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Collections.ObjectModel;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Provides visual exploration for annotations on axis such as major labels, minor grid lines, 
    /// and major grid lines.
    /// </summary>
    public class AxisAnnotation : DependencyObject
    {
        internal ObjectModelNode objectModelNode;
        public AxisAnnotation()
        {
            // Only the public constructor creates an object model node; an annotation built with
            // the internal constructor has none, and the code that touches the node checks it for
            // null first.
            this.objectModelNode = new ObjectModelNode(this);
        }

        internal AxisAnnotation(Axis axis)
        {
            // This constructor is used for generated annotations, which are never attached to an
            // object model node.
            Axis = axis;
        }

        internal Axis Axis { get; set; }

        internal AxisCoordinatesMapping AxisMapping
        {
            get
            {
                // Throws if no Axis is bound; callers check Axis before reading this.
                return this.Axis.AxisMapping;
            }
        }

        #region ObjectModelNode

        internal ObjectModelNode ObjectModelNode
        {
            get
            {
                return this.objectModelNode;
            }
        }

        #endregion

        #region FormattingString

        /// <summary>
        /// Gets or sets the formatting string used to format annotation.
        /// </summary>
        /// <value>
        /// Specifies a formatting string used to format annotation.
        ///</value>
        public string FormattingString
        {
            get { return (string)GetValue(FormattingStringProperty); }
            set { SetValue(FormattingStringProperty, value); }
        }

        /// <summary>
        ///  Identifies the <see cref="P:ComponentArt.Win.DataVisualization.Charting.AxisAnnotation.FormattingString" /> dependency
        /// property.
        /// </summary>
        /// <returns>
        ///  The <see cref="P:ComponentArt.Win.DataVisualization.Charting.AxisAnnotation.FormattingString" />
        /// dependency property.
        ///</returns>
        public static readonly DependencyProperty FormattingStringProperty =
            DependencyProperty.Register(
                "FormattingString",
                typeof(string),
                typeof(AxisAnnotation),
                new PropertyMetadata(OnFormattingStringChanged));

        /// <summary>
        /// Handles <see cref="FormattingStringProperty"/> changed event.
        /// </summary>
        private static void OnFormattingStringChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisAnnotation annotation = (AxisAnnotation)o;
        }
        #endregion FormattingString

        #region AnnotationValueConverter

        /// <summary>
        /// Gets or sets the converter used to format annotation of the axis.
        /// </summary>
        /// <value>
        /// An IValueConverter which specifies the converter of the axis.
        ///</value>
        public IValueConverter AnnotationValueConverter
        {
            get { return (IValueConverter)GetValue(AnnotationValueConverterProperty); }
            set { SetValue(AnnotationValueConverterProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="P:ComponentArt.Win.DataVisualization.Charting.AxisAnnotation.AnnotationValueConverter" /> dependency property.
        /// </summary>
        /// <returns>
        /// The <see cref="P:ComponentArt.Win.DataVisualization.Charting.AxisAnnotation.AnnotationValueConverter" />
        /// dependency property.
        ///</returns>
        public static readonly DependencyProperty AnnotationValueConverterProperty =
            DependencyProperty.Register(
                "AnnotationValueConverter",
                typeof(IValueConverter),
                typeof(AxisAnnotation),
                new PropertyMetadata(OnAnnotationValueConverterChanged));

        /// <summary>
        /// Handles <see cref="AnnotationValueConverterProperty"/> changed event.
        /// </summary>
        private static void OnAnnotationValueConverterChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisAnnotation annotation = (AxisAnnotation)o;
        }
        #endregion AnnotationValueConverter

        #region LabelCoordinates
        /// <summary>
        /// Gets or sets the coordinates on the axis used for major labelss.
        /// </summary>
        /// <value>
        /// A Coordinates object.
        ///</value>
        public Coordinates LabelCoordinates
        {
            get
            {
                Coordinates axisCoordinates = (Coordinates)GetValue(LabelCoordinatesProperty);
                if (axisCoordinates != null && this.Axis != null)
                {
                    // Reading the property binds the stored coordinates to the current axis, so
                    // coordinates assigned before the annotation had an axis still resolve
                    // correctly.
                    axisCoordinates.Axis = this.Axis;
                }

                return axisCoordinates;
            }
            set { SetValue(LabelCoordinatesProperty, value); }

        }

        /// <summary>
        /// Identifies the <see cref="P:ComponentArt.Win.DataVisualization.Charting.AxisAnnotation.LabelCoordinates" /> dependency
        /// property.
        /// </summary>
        /// <returns>
        ///  The <see cref="P:ComponentArt.Win.DataVisualization.Charting.AxisAnnotation.LabelCoordinates" />
        /// dependency property.
        ///</returns>
        public static readonly DependencyProperty LabelCoordinatesProperty =
            DependencyProperty.Register(
                "LabelCoordinates",
                typeof(Coordinates),
                typeof(AxisAnnotation),
                new PropertyMetadata(OnLabelCoordinatesChanged));

        /// <summary>
        /// Handles <see cref="LabelCoordinatesProperty"/> changed event.
        /// </summary>
        private static void OnLabelCoordinatesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisAnnotation annotation = (AxisAnnotation)o;
            if (e.NewValue != null && annotation.ObjectModelNode != null)
            {
                // The child node comes from ActualLabelCoordinates, which can differ from the
                // value just set when it does not match the axis's logarithmic setting.
                annotation.ObjectModelNode.AddPropertyChild(
                        annotation.ActualLabelCoordinates.ObjectModelNode,
                        "LabelCoordinates");
            }
        }
        #endregion LabelCoordinates

        #region ActualLabelCoordinates
        /// <summary>
        /// Gets the actual label coordinates, this method guarantees to
        /// return non null instance.
        /// </summary>
        internal Coordinates ActualLabelCoordinates
        {
            get
            {
                Coordinates axisCoordinates = this.LabelCoordinates;
                if (axisCoordinates != null && this.Axis != null)
                {
                    if (this.AxisMapping.Dimension is DataDimensionNumeric)
                    {
                        // Coordinates of the wrong kind for the current scale are ignored (log
                        // coordinates on a linear axis or the other way round), so toggling
                        // Logarithmic never pairs the scale with mismatched label coordinates.
                        if (this.AxisMapping.Logarithmic && !(axisCoordinates is NumericLogarithmicCoordinates)
                            || !this.AxisMapping.Logarithmic && axisCoordinates is NumericLogarithmicCoordinates)
                        {
                            axisCoordinates = null;
                        }
                    }
                }

                if (axisCoordinates == null)
                {
                    // Falls back to coordinates built for the axis, so the result is non-null
                    // whenever Coordinates.Build returns one.
                    axisCoordinates = Coordinates.Build(this.Axis);
                }

                return axisCoordinates;
            }
        }
        #endregion ActualLabelCoordinates

        #region MajorGridLineCoordinates
        /// <summary>
        /// Gets or sets the coordinates on the axis used for major 
        /// grid lines.
        /// </summary>
        /// <value>
        /// A <see cref="T:ComponentArt.Win.DataVisualization.Charting.Coordinates" /> object.
        ///</value>
        public Coordinates MajorGridLineCoordinates
        {
            get
            {
                Coordinates axisCoordinates = (Coordinates)GetValue(MajorGridLineCoordinatesProperty);
                if (axisCoordinates != null && this.Axis != null && this.Axis.AxisMapping != null)
                {
                    axisCoordinates.Axis = Axis;
                }
                return axisCoordinates;
            }
            set { SetValue(MajorGridLineCoordinatesProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="P:ComponentArt.Win.DataVisualization.Charting.AxisAnnotation.MajorGridLineCoordinates" /> dependency
        /// property.
        /// </summary>
        /// <returns>
        ///  The <see cref="P:ComponentArt.Win.DataVisualization.Charting.AxisAnnotation.MajorGridLineCoordinates" />
        /// dependency property.
        ///</returns>
        public static readonly DependencyProperty MajorGridLineCoordinatesProperty =
            DependencyProperty.Register(
                "MajorGridLineCoordinates",
                typeof(Coordinates),
                typeof(AxisAnnotation),
                new PropertyMetadata(OnMajorGridLineCoordinatesChanged));

        /// <summary>
        /// Handles <see cref="MajorGridLineCoordinatesProperty"/> changed event.
        /// </summary>
        private static void OnMajorGridLineCoordinatesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisAnnotation annotation = (AxisAnnotation)o;
        }

        #endregion MajorGridLineCoordinates


        #region MinorGridLineCoordinates
        /// <summary>
        /// Gets or sets the coordinates on the axis used for minor 
        /// grid lines.
        /// </summary>
        /// <value>
        /// A <see cref="T:ComponentArt.Win.DataVisualization.Charting.Coordinates" /> object.
        ///</value>
        public Coordinates MinorGridLineCoordinates
        {
            get
            {
                Coordinates axisCoordinates = (Coordinates)GetValue(MinorGridLineCoordinatesProperty);
                if (axisCoordinates != null && this.Axis != null && this.Axis.AxisMapping != null)
                {
                    axisCoordinates.Axis = Axis;
                }
                return axisCoordinates;
            }
            set { SetValue(MinorGridLineCoordinatesProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="P:ComponentArt.Win.DataVisualization.Charting.AxisAnnotation.MinorGridLineCoordinates" /> dependency
        /// property.
        /// </summary>
        /// <returns>
        ///  The <see cref="P:ComponentArt.Win.DataVisualization.Charting.AxisAnnotation.MinorGridLineCoordinates" />
        /// dependency property.
        ///</returns>
        public static readonly DependencyProperty MinorGridLineCoordinatesProperty =
            DependencyProperty.Register(
                "MinorGridLineCoordinates",
                typeof(Coordinates),
                typeof(AxisAnnotation),
                new PropertyMetadata(OnMinorGridLineCoordinatesChanged));

        /// <summary>
        /// Handles <see cref="MinorGridLineCoordinatesProperty"/> changed event.
        /// </summary>
        private static void OnMinorGridLineCoordinatesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisAnnotation annotation = (AxisAnnotation)o;
        }
        #endregion MinorGridLineCoordinates

        #region StripeCoordinates
        /// <summary>
        /// Gets or sets the coordinates on the axis used for stripes.
        /// </summary>
        /// <value>
        /// A <see cref="T:ComponentArt.Win.DataVisualization.Charting.Coordinates" /> object.
        ///</value>
        public Coordinates StripeCoordinates
        {
            get { return (Coordinates)GetValue(StripeCoordinatesProperty); }
            set { SetValue(StripeCoordinatesProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="P:ComponentArt.Win.DataVisualization.Charting.AxisAnnotation.StripeCoordinates" /> dependency
        /// property.
        /// </summary>
        /// <returns>
        ///  The <see cref="P:ComponentArt.Win.DataVisualization.Charting.AxisAnnotation.StripeCoordinates" />
        /// dependency property.
        ///</returns>
        public static readonly DependencyProperty StripeCoordinatesProperty =
            DependencyProperty.Register(
                "StripeCoordinates",
                typeof(Coordinates),
                typeof(AxisAnnotation),
                new PropertyMetadata(OnStripeCoordinatesChanged));

        /// <summary>
        /// Handles <see cref="StripeCoordinatesProperty"/> changed event.
        /// </summary>
        private static void OnStripeCoordinatesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AxisAnnotation annotation = (AxisAnnotation)o;
        }
        #endregion StripeCoordinates

        #region MaximumAnnotationLevel
        internal int MaximumAnnotationLevel
        {
            get
            {
                if (this.Axis != null)
                {
                    // At least one level is always allowed even if the axis limit is set to zero
                    // or less; the axis default of int.MaxValue means no practical limit.
                    return Math.Max(1, this.Axis.MaximumAnnotationLevel);
                }
                else
                {
                    // An annotation with no axis is limited to 100 levels.
                    return 100;
                }
            }
        }
        #endregion MaximumAnnotationLevel

        #region Levels
        private Collection<AxisAnnotationLevel> levelCollection = new Collection<AxisAnnotationLevel>();
        public Collection<AxisAnnotationLevel> Levels
        {
            get { return levelCollection; }
        }

        #endregion

        #region Internal methods
       
        #region ActualMinorGridLineCoordinates

        internal Coordinates ActualMinorGridLineCoordinates
        {
            get
            {
                if (MinorGridLineCoordinates != null)
                {
                    return MinorGridLineCoordinates;
                }
                else if (this.Axis != null)
                {
                    if (this.Axis.Logarithmic)
                    {
                        // Logarithmic axes get dedicated minor coordinates, since evenly spaced
                        // minor lines would not fit a log scale.
                        return new NumericLogarithmicCoordinatesMinor() { Axis = this.Axis };
                    }
                    return Coordinates.Build(this.Axis);
                }
                return null;
            }
        }

        #endregion

        #region ActualMajorGridLineCoordinates

        internal Coordinates ActualMajorGridLineCoordinates
        {
            get
            {
                if (MajorGridLineCoordinates != null)
                {
                    return MajorGridLineCoordinates;
                }

                // Without explicit major grid coordinates, grid lines follow the labels.
                return ActualLabelCoordinates;
            }
        }
        #endregion ActualMajorGridLineCoordinates

        #region ActualFormattingString
        /// <summary>
        /// Gets the formatting string that should be used.
        /// </summary>
        internal string ActualFormattingString
        {
            get
            { 
                // An empty annotation format string counts as unset and falls back to the
                // axis-level string, which requires Axis to be bound.
                if (!String.IsNullOrEmpty(this.FormattingString))
                {
                    return this.FormattingString;
                }
                else
                {
                    return this.Axis.AnnotationFormattingString;
                }
            }
        }
        #endregion ActualFormattingString

        #region ActualValueConverter
        /// <summary>
        /// Gets the converter that should be used.
        /// </summary>
        internal IValueConverter ActualAnnotationValueConverter
        {
            get
            {
                if (this.AnnotationValueConverter != null)
                {
                    return this.AnnotationValueConverter;
                }

                // Requires a bound Axis when the annotation has no converter of its own.
                return this.Axis.AnnotationValueConverter;
            }
        }

        #endregion ActualValueConverter
        #endregion

    }
} // namespace ComponentArt.Win.DataVisualization.Charting
