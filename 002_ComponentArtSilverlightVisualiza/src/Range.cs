using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ComponentArt.Silverlight.UI;

namespace ComponentArt.Silverlight.Visualization.Gauges
{    
	/// <summary>
	/// Range.
	/// </summary>
	public abstract class Range : Control, IThemeable
	{
        private AnnotationCollection customAnnotations;

        private ScaleContext scaleContext;

        private Theme theme;

        /// <summary>
        /// Range constructor.
        /// </summary>
        public Range()
        {
            customAnnotations = new AnnotationCollection();
            this.Animate = true;

            // Each instance gets its own collection. A collection given as a default in the
            // property metadata would be one object shared by every Range.
            this.SetValue(StripColorsProperty, new ColorStopCollection());
            Loaded += new RoutedEventHandler(Range_Loaded);
        }

        /// <summary>
        /// Order matters here. An empty collection, such as the one the constructor made, is
        /// cleared first so a value from a style or theme can take effect. If that leaves no value
        /// at all, a fresh empty collection is set so StripColors is never null after loading.
        /// </summary>
        void Range_Loaded(object sender, RoutedEventArgs e)
        {
            
            if(this.StripColors.Count == 0)
            {
                this.ClearValue(StripColorsProperty);
            }

            if(this.StripColors == null)
            {
                this.SetValue(Range.StripColorsProperty, new ColorStopCollection());
            }
        }

        /// <summary>
        /// Gets or sets whether the range is animated.
        /// </summary>
        public bool Animate { get; set; }
        
        /// <summary>
        /// Gets the Range context.
        /// </summary>
        public RangeContext Context
        {
            // A new RangeContext is built on every read, so two reads never return the same
            // instance.
            get
            {
                return new RangeContext(this);
            }
        }

        internal ScaleContext ScaleContext 
        {
            get 
            { 
                return scaleContext; 
            }
            
            set 
            { 
                scaleContext = value; 
            } 
        }

        /// <summary>
        /// The Range Size.
        /// </summary>
        public static DependencyProperty SizeProperty = DependencyProperty.Register("Size",
            typeof(double), typeof(Range), new PropertyMetadata(1.0, OnPropertyChanged));

        /// <summary>
        /// Gets or sets the Size.  Usually a value between 0 and 1.  (Fraction of Scale that is filled by the range.)
        /// </summary>
        public double Size
        {
            get
            {
                return (double)GetValue(SizeProperty);
            }
            set
            {
                SetValue(SizeProperty, value);
            }
        }
        
        /// <summary>
        /// The Minvalue property.
        /// </summary>
        public static DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue",
            typeof(double), typeof(Range), new PropertyMetadata(Double.NaN, OnPropertyChanged));

        /// <summary>
        /// The Range Min Value.
        /// </summary>
        public double MinValue
        {
            get 
            {
                double minValue = (double)GetValue(MinValueProperty);

                // NaN is the registered default and stands for "not set". The range then spans the
                // scale's minimum, or 0 when no scale context is attached yet.
                if (Double.IsNaN(minValue))
                {
                    if (ScaleContext != null)
                        return ScaleContext.Scale.MinValue;

                    return 0;
                }
        
                return minValue; 
            }
            set 
            {
                SetValue(MinValueProperty, value);
            }
        }

        /// <summary>
        /// The MaxValue property.
        /// </summary>
        public static DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue",
            typeof(double), typeof(Range), new PropertyMetadata(double.NaN, OnPropertyChanged));

        /// <summary>
        /// Gets or sets the max Value.
        /// </summary>
        public double MaxValue
        {
            get 
            {
                double maxValue = (double)GetValue(MaxValueProperty);

                // NaN means "not set". The range then ends at the scale's maximum, or at 100 when
                // no scale context is attached yet.
                if (Double.IsNaN(maxValue))
                {
                    if (ScaleContext != null)
                        return ScaleContext.Scale.MaxValue;

                    return 100;
                }

                return maxValue; 
            }
            set 
            {
                SetValue(MaxValueProperty, value);
            }
        }

        /// <summary>
        /// The MajorTickMark control template property.
        /// </summary>
        public static DependencyProperty MajorTickMarkTemplateProperty = DependencyProperty.Register("MajorTickMarkTemplate",
            typeof(ControlTemplate), typeof(Range), null);

        /// <summary>
        /// Gets or sets the major TickMark template.
        /// </summary>
        public ControlTemplate MajorTickMarkTemplate
        {
            get 
            { 
                return (ControlTemplate)GetValue(MajorTickMarkTemplateProperty); 
            }
            set 
            { 
                SetValue(MajorTickMarkTemplateProperty, value); 
            }
        }

        /// <summary>
        /// MajorTickMarkOffset property.
        /// </summary>
        public static DependencyProperty MajorTickMarkOffsetProperty = DependencyProperty.Register("MajorTickMarkOffset",
            typeof(double), typeof(Range), new PropertyMetadata(OnPropertyChanged));

        /// <summary>
        /// Gets or sets the offset of the majorTickMarks.
        /// </summary>
        public double MajorTickMarkOffset
        {
            get 
            { 
                return (double)GetValue(MajorTickMarkOffsetProperty); 
            }
            set 
            { 
                SetValue(MajorTickMarkOffsetProperty, value); 
            }
        }

        /// <summary>
        /// MajorTickMarkStep property.
        /// </summary>
        public static DependencyProperty MajorTickMarkStepProperty = DependencyProperty.Register("MajorTickMarkStep",
            typeof(double), typeof(Range), new PropertyMetadata(double.NaN, OnPropertyChanged));

        /// <summary>
        /// Gets or sets the major TickMark step(distance between MajorTickMarks).
        /// </summary>
        public double MajorTickMarkStep
        {
            get 
            {
                return (double)GetValue(MajorTickMarkStepProperty); 
            }
            set 
            { 
                SetValue(MajorTickMarkStepProperty, value); 
            }
        }

        /// <summary>
        /// The MajorTickMarkSize property.
        /// </summary>
        public static DependencyProperty MajorTickMarkSizeProperty = DependencyProperty.Register("MajorTickMarkSize",
            typeof(double), typeof(Range), new PropertyMetadata(OnPropertyChanged));

        /// <summary>
        /// Gets or sets the property major TickMark size.
        /// </summary>
        public double MajorTickMarkSize
        {
            get 
            { 
                return (double)GetValue(MajorTickMarkSizeProperty); 
            }
            set 
            { 
                SetValue(MajorTickMarkSizeProperty, value); 
            }
        }

        /// <summary>
        /// The majorTickMarkVisibility property.
        /// </summary>
        public static DependencyProperty MajorTickMarkVisibilityProperty = DependencyProperty.Register("MajorTickMarkVisibility",
            typeof(Visibility), typeof(Range), new PropertyMetadata(OnPropertyChanged));

        /// <summary>
        /// Gets or sets the major TickMark VisibilityProperty.
        /// </summary>
        public Visibility MajorTickMarkVisibility
        {
            get 
            { 
                return (Visibility)GetValue(MajorTickMarkVisibilityProperty); 
            }
            set 
            { 
                SetValue(MajorTickMarkVisibilityProperty, value); 
            }
        }

        /// <summary>
        /// The majorTickMarkPosition property.
        /// </summary>
        public static DependencyProperty MajorTickMarkPositionProperty = DependencyProperty.Register("MajorTickMarkPosition",
            typeof(RangePosition), typeof(Range), new PropertyMetadata(RangePosition.Middle, OnPropertyChanged));

        /// <summary>
        /// Gets or sets the major TickMark position.
        /// </summary>
        public RangePosition MajorTickMarkPosition
        {
            get 
            { 
                return (RangePosition)GetValue(MajorTickMarkPositionProperty); 
            }
            set 
            { 
                SetValue(MajorTickMarkPositionProperty, value); 
            }
        }

        /// <summary>
        /// The MajorTickMarkStretch property.
        /// </summary>
        public static DependencyProperty MajorTickMarkStretchProperty = DependencyProperty.Register("MajorTickMarkStretch",
            typeof(TickMarkStretch), typeof(Range), new PropertyMetadata(TickMarkStretch.Uniform, OnPropertyChanged));

        /// <summary>
        /// Gets or sets the major TickMark stretch.
        /// </summary>
        public TickMarkStretch MajorTickMarkStretch
        {
            get 
            { 
                return (TickMarkStretch)GetValue(MajorTickMarkStretchProperty); 
            }
            set 
            { 
                SetValue(MajorTickMarkStretchProperty, value); 
            }
        }

        /// <summary>
        /// The MajorTickMarkOrientation property.
        /// </summary>
        public static DependencyProperty MajorTickMarkOrientationProperty = DependencyProperty.Register("MajorTickMarkOrientation",
            typeof(TickMarkOrientation), typeof(Range), new PropertyMetadata(TickMarkOrientation.Normal, OnPropertyChanged));
        
        /// <summary>
        /// Gets or sets the major TickMark orientation.
        /// </summary>
        public TickMarkOrientation MajorTickMarkOrientation
        {
            get 
            { 
                return (TickMarkOrientation)GetValue(MajorTickMarkOrientationProperty); 
            }
            set 
            {
                SetValue(MajorTickMarkOrientationProperty, value); 
            }
        }

        /// <summary>
        /// The MajorTickMarkMappingMode property.
        /// </summary>
        public static DependencyProperty MajorTickMarkMappingModeProperty = DependencyProperty.Register("MajorTickMarkMappingMode",
            typeof(RangeMappingMode), typeof(Range), new PropertyMetadata(RangeMappingMode.Absolute, OnPropertyChanged));
        
        /// <summary>
        /// Gets or sets the major TickMark MappingMode.
        /// </summary>
        public RangeMappingMode MajorTickMarkMappingMode
        {
            get 
            { 
                return (RangeMappingMode)GetValue(MajorTickMarkMappingModeProperty); 
            }
            set 
            { 
                SetValue(MajorTickMarkMappingModeProperty, value); 
            }
        }

        /// <summary>
        /// The MinorTickMarkTemplate property.
        /// </summary>
        public static DependencyProperty MinorTickMarkTemplateProperty = DependencyProperty.Register("MinorTickMarkTemplate",
            typeof(ControlTemplate), typeof(Range), null);

        /// <summary>
        /// Gets or sets the template for the minor TickMarks.
        /// </summary>
        public ControlTemplate MinorTickMarkTemplate
        {
            get 
            { 
                return (ControlTemplate)GetValue(MinorTickMarkTemplateProperty); 
            }
            set 
            { 
                SetValue(MinorTickMarkTemplateProperty, value); 
            }
        }

        /// <summary>
        /// The MinorTickMarkOffset Property.
        /// </summary>
        public static DependencyProperty MinorTickMarkOffsetProperty = DependencyProperty.Register("MinorTickMarkOffset",
            typeof(double), typeof(Range), new PropertyMetadata(OnPropertyChanged));

        /// <summary>
        /// Gets or sets the minor TickMark offset.
        /// </summary>
        public double MinorTickMarkOffset
        {
            get 
            { 
                return (double)GetValue(MinorTickMarkOffsetProperty); 
            }
            set 
            { 
                SetValue(MinorTickMarkOffsetProperty, value); 
            }
        }

        /// <summary>
        /// The MinorTickMarkStep property.
        /// </summary>
        public static DependencyProperty MinorTickMarkStepProperty = DependencyProperty.Register("MinorTickMarkStep",
            typeof(double), typeof(Range), new PropertyMetadata(double.NaN, OnPropertyChanged));

        /// <summary>
        /// Gets or sets the step of the minor TickMarks.
        /// </summary>
        public double MinorTickMarkStep
        {
            get 
            { 
                return (double)GetValue(MinorTickMarkStepProperty); 
            }
            set 
            { 
                SetValue(MinorTickMarkStepProperty, value); 
            }
        }

        /// <summary>
        /// The MinorTickMarkSize property.
        /// </summary>
        public static DependencyProperty MinorTickMarkSizeProperty = DependencyProperty.Register("MinorTickMarkSize",
            typeof(double), typeof(Range), new PropertyMetadata(OnPropertyChanged));

        /// <summary>
        /// Gets or sets the size of the  minor TickMark.
        /// </summary>
        public double MinorTickMarkSize
        {
            get 
            { 
                return (double)GetValue(MinorTickMarkSizeProperty); 
            }
            set 
            { 
                SetValue(MinorTickMarkSizeProperty, value); 
            }
        }

        /// <summary>
        /// The MinorTickMarkVisibility property.
        /// </summary>
        public static DependencyProperty MinorTickMarkVisibilityProperty = DependencyProperty.Register("MinorTickMarkVisibility",
            typeof(Visibility), typeof(Range), new PropertyMetadata(OnPropertyChanged));

        /// <summary>
        /// Gets or sets the visibility of the minor TickMarks.
        /// </summary>
        public Visibility MinorTickMarkVisibility
        {
            get 
            { 
                return (Visibility)GetValue(MinorTickMarkVisibilityProperty); 
            }
            set 
            { 
                SetValue(MinorTickMarkVisibilityProperty, value); 
            }
        }

        /// <summary>
        /// The MinorTickMarkPosition property.
        /// </summary>
        public static DependencyProperty MinorTickMarkPositionProperty = DependencyProperty.Register("MinorTickMarkPosition",
            typeof(RangePosition), typeof(Range), new PropertyMetadata(RangePosition.Middle, OnPropertyChanged));

        /// <summary>
        /// Gets or sets the position of the MinorTickMarks.
        /// </summary>
        public RangePosition MinorTickMarkPosition
        {
            get 
            { 
                return (RangePosition)GetValue(MinorTickMarkPositionProperty); 
            }
            set 
            { 
                SetValue(MinorTickMarkPositionProperty, value); 
            }
        }

        /// <summary>
        /// The MinorTickMarkStretch property.
        /// </summary>
        public static DependencyProperty MinorTickMarkStretchProperty = DependencyProperty.Register("MinorTickMarkStretch",
          typeof(TickMarkStretch), typeof(Range), new PropertyMetadata(TickMarkStretch.Uniform, OnPropertyChanged));

        /// <summary>
        /// Gets or sets the minor TickMark stretch.
        /// </summary>
        public TickMarkStretch MinorTickMarkStretch
        {
            get 
            { 
                return (TickMarkStretch)GetValue(MinorTickMarkStretchProperty); 
            }
            set 
            { 
                SetValue(MinorTickMarkStretchProperty, value); 
            }
        }

        /// <summary>
        /// The MinorTickMarkOrientation property.
        /// </summary>
        public static DependencyProperty MinorTickMarkOrientationProperty = DependencyProperty.Register("MinorTickMarkOrientation",
            typeof(TickMarkOrientation), typeof(Range), new PropertyMetadata(TickMarkOrientation.Normal, OnPropertyChanged));

        /// <summary>
        /// Gets or sets the minor TickMark orientation.
        /// </summary>
        public TickMarkOrientation MinorTickMarkOrientation
        {
            get 
            { 
                return (TickMarkOrientation)GetValue(MinorTickMarkOrientationProperty); 
            }
            set 
            { 
                SetValue(MinorTickMarkOrientationProperty, value); 
            }
        }

        /// <summary>
        /// The MinorTickMarkMappingMode property.
        /// </summary>
        public static DependencyProperty MinorTickMarkMappingModeProperty =DependencyProperty.Register("MinorTickMarkMappingMode",
            typeof(RangeMappingMode), typeof(Range), new PropertyMetadata(RangeMappingMode.Absolute, OnPropertyChanged));

        /// <summary>
        /// Gets or sets the minor TickMark MappingMode.
        /// </summary>
        public RangeMappingMode MinorTickMarkMappingMode
        {
            get
            {
                return (RangeMappingMode)GetValue(MinorTickMarkMappingModeProperty);
            }
            set
            {
                SetValue(MinorTickMarkMappingModeProperty, value);
            }
        }

        /// <summary>
        /// Gets the user-supplied custom annotations.
        /// </summary>
        public AnnotationCollection CustomAnnotations 
        {
            get 
            { 
                return customAnnotations; 
            }
        }

        /// <summary>
        /// The AnnotationTemplate propery.
        /// </summary>
        public static DependencyProperty AnnotationTemplateProperty = DependencyProperty.Register("AnnotationTemplate",
            typeof(ControlTemplate), typeof(Range), null);

        /// <summary>
        /// Gets or sets the Anotation tempate.
        /// </summary>
        public ControlTemplate AnnotationTemplate
        {
            get 
            { 
                return (ControlTemplate)GetValue(AnnotationTemplateProperty);
            }
            set 
            { 
                SetValue(AnnotationTemplateProperty, value); 
            }
        }
        
        /// <summary>
        /// The Annotation TextStyle property.
        /// </summary>
        public static DependencyProperty AnnotationTextStyleProperty = DependencyProperty.Register("AnnotationTextStyle",
            typeof(Style), typeof(Range), new PropertyMetadata(OnPropertyChanged));
        
        /// <summary>
        /// Gets or sets the anotation Text Style.
        /// </summary>
        public Style AnnotationTextStyle
        {
            get 
            { 
                return (Style)GetValue(AnnotationTextStyleProperty); 
            }
            set 
            { 
                SetValue(AnnotationTextStyleProperty, value); 
            }
        }

        /// <summary>
        /// The AnnotationOffsetProperty.
        /// </summary>
        public static DependencyProperty AnnotationOffsetProperty = DependencyProperty.Register("AnnotationOffset",
            typeof(double), typeof(Range), new PropertyMetadata(OnPropertyChanged));

        /// <summary>
        /// Gets or sets the Anotiation offset.
        /// </summary>
        public double AnnotationOffset
        {
            get 
            { 
                return (double)GetValue(AnnotationOffsetProperty); 
            }
            set 
            { 
                SetValue(AnnotationOffsetProperty, value); 
            }
        }

        /// <summary>
        /// The AnnotationVisibility property.
        /// </summary>
        public static DependencyProperty AnnotationVisibilityProperty = DependencyProperty.Register("AnnotationVisibility",
            typeof(Visibility), typeof(Range), new PropertyMetadata(OnPropertyChanged));

        /// <summary>
        /// Gets or sets the Anotation visibility.
        /// </summary>
        public Visibility AnnotationVisibility
        {
            get 
            {
                return (Visibility)GetValue(AnnotationVisibilityProperty); 
            }
            set 
            { 
                SetValue(AnnotationVisibilityProperty, value); 
            }
        }

        /// <summary>
        /// The AnnotationStep property.
        /// </summary>
        public static DependencyProperty AnnotationStepProperty = DependencyProperty.Register("AnnotationStep",
            typeof(double), typeof(Range), new PropertyMetadata(double.NaN, OnPropertyChanged));

        /// <summary>
        /// Gets or sets the interval between Anotations (logical units).
        /// </summary>
        public double AnnotationStep
        {
            get 
            { 
                return (double)GetValue(AnnotationStepProperty); 
            }
            set 
            { 
                SetValue(AnnotationStepProperty, value); 
            }
        }

        /// <summary>
        /// The AnnotationPosition property.
        /// </summary>
        public static DependencyProperty AnnotationPositionProperty = DependencyProperty.Register("AnnotationPosition",
            typeof(RangePosition), typeof(Range), new PropertyMetadata(RangePosition.Middle, OnPropertyChanged));

        /// <summary>
        /// Gets or sets the position of the Anotation.
        /// </summary>
        public RangePosition AnnotationPosition
        {
            get 
            { 
                return (RangePosition)GetValue(AnnotationPositionProperty); 
            }
            set 
            { 
                SetValue(AnnotationPositionProperty, value); 
            }
        }

        /// <summary>
        /// The AnnotationMappingMode property.
        /// </summary>
        public static DependencyProperty AnnotationMappingModeProperty = DependencyProperty.Register("AnnotationMappingMode",
            typeof(RangeMappingMode), typeof(Range), new PropertyMetadata(RangeMappingMode.Absolute, OnPropertyChanged));

        /// <summary>
        /// Gets or sets the Annotation MappingMode.
        /// </summary>
        public RangeMappingMode AnnotationMappingMode
        {
            get 
            { 
                return (RangeMappingMode)GetValue(AnnotationMappingModeProperty); 
            }
            set 
            { 
                SetValue(AnnotationMappingModeProperty, value); 
            }
        }

        /// <summary>
        /// The AnnotationPlacement property.
        /// </summary>
        public static DependencyProperty AnnotationPlacementProperty = DependencyProperty.Register("AnnotationPlacement",
            typeof(AnnotationPlacement), typeof(Range), new PropertyMetadata(AnnotationPlacement.AtMajorTickMarks, OnPropertyChanged));

        /// <summary>
        /// Gets or sets the placement of Annotations.
        /// </summary>
        public AnnotationPlacement AnnotationPlacement
        {
            get 
            { 
                return (AnnotationPlacement)GetValue(AnnotationPlacementProperty); 
            }
            set 
            { 
                SetValue(AnnotationPlacementProperty, value); 
            }
        }

        /// <summary>
        /// The AnnotationOrientationProperty.
        /// </summary>
        public static DependencyProperty AnnotationOrientationProperty = DependencyProperty.Register("AnnotationOrientation",
            typeof(AnnotationOrientation), typeof(Range), new PropertyMetadata(AnnotationOrientation.Horizontal, OnPropertyChanged));

        /// <summary>
        /// Gets or sets the orientation of the custom Annotations.
        /// </summary>
        public AnnotationOrientation AnnotationOrientation
        {
            get 
            { 
                return (AnnotationOrientation)GetValue(AnnotationOrientationProperty); 
            }
            set 
            { 
                SetValue(AnnotationOrientationProperty, value); 
            }
        }

        /// <summary>
        /// The StripColors property.
        /// </summary>
        public static DependencyProperty StripColorsProperty = DependencyProperty.Register("StripColors",
            typeof(ColorStopCollection), typeof(Range), new PropertyMetadata(OnPropertyChanged));

        /// <summary>
        /// Gets or sets the color composition of the strip.
        /// </summary>
        public ColorStopCollection StripColors
        {
            get 
            { 
                return (ColorStopCollection)GetValue(StripColorsProperty); 
            }
            set 
            { 
                SetValue(StripColorsProperty, value); 
            }
        }

        /// <summary>
        /// The StripOffset property.
        /// </summary>
        public static DependencyProperty StripOffsetProperty = DependencyProperty.Register("StripOffset",
            typeof(double), typeof(Range), new PropertyMetadata(OnPropertyChanged));

        /// <summary>
        /// Gets or sets the offset of the strip.
        /// </summary>
        public double StripOffset
        {
            get 
            { 
                return (double)GetValue(StripOffsetProperty); 
            }
            set 
            { 
                SetValue(StripOffsetProperty, value); 
            }
        }

        /// <summary>
        /// The strip start size property.
        /// </summary>
        public static DependencyProperty StripStartSizeProperty = DependencyProperty.Register("StripStartSize",
            typeof(double), typeof(Range), new PropertyMetadata(OnPropertyChanged));

        /// <summary>
        /// Gets or sets  the start size of the strip.
        /// </summary>
        public double StripStartSize
        {
            get 
            { 
                return (double)GetValue(StripStartSizeProperty); 
            }
            set 
            { 
                SetValue(StripStartSizeProperty, value); 
            }
        }

        /// <summary>
        /// The strip end size property.
        /// </summary>
        public static DependencyProperty StripEndSizeProperty = DependencyProperty.Register("StripEndSize",
            typeof(double), typeof(Range), new PropertyMetadata(OnPropertyChanged));
        
        /// <summary>
        /// Gets or sets the end size of the strip.
        /// </summary>
        public double StripEndSize
        {
            get 
            { 
                return (double)GetValue(StripEndSizeProperty); 
            }
            set 
            { 
                SetValue(StripEndSizeProperty, value); 
            }
        }

        /// <summary>
        /// The strip position property.
        /// </summary>
        public static DependencyProperty StripPositionProperty = DependencyProperty.Register("StripPosition",
            typeof(RangePosition), typeof(Range), new PropertyMetadata(RangePosition.Middle, OnPropertyChanged));

        /// <summary>
        /// Gets or sets the position of the range strip with respect to the TickMarks
        /// </summary>
        public RangePosition StripPosition
        {
            get 
            { 
                return (RangePosition)GetValue(StripPositionProperty); 
            }
            set 
            { 
                SetValue(StripPositionProperty, value); 
            }
        }

        /// <summary>
        /// The strip transition property.
        /// </summary>
        public static DependencyProperty StripTransitionProperty = DependencyProperty.Register("StripTransition",
            typeof(ColorStopTransition), typeof(Range), new PropertyMetadata(ColorStopTransition.Gradient, OnPropertyChanged));

        /// <summary>
        /// Gets or Sets the transition of the Colors to make the strip.
        /// </summary>
        public ColorStopTransition StripTransition
        {
            get 
            { 
                return (ColorStopTransition)GetValue(StripTransitionProperty); 
            }
            set 
            { 
                SetValue(StripTransitionProperty, value); 
            }
        }

        /// <summary>
        /// The strip visibility.
        /// </summary>
        public static DependencyProperty StripVisibilityProperty = DependencyProperty.Register("StripVisibility",
            typeof(Visibility), typeof(Range), new PropertyMetadata(OnPropertyChanged));

        /// <summary>
        /// Gets or sets the VisibilityProperty of the strip.
        /// </summary>
        public Visibility StripVisibility
        {
            get 
            { 
                return (Visibility)GetValue(StripVisibilityProperty); 
            }
            set 
            { 
                SetValue(StripVisibilityProperty, value); 
            }
        }

        /// <summary>
        /// The strip mapping mode property.
        /// </summary>
        public static DependencyProperty StripMappingModeProperty = DependencyProperty.Register("StripMappingMode",
            typeof(RangeMappingMode), typeof(Range), new PropertyMetadata(RangeMappingMode.Absolute, OnPropertyChanged));

        /// <summary>
        /// Gets or sets the Strip MappingMode.
        /// </summary>
        public RangeMappingMode StripMappingMode
        {
            get
            {
                return (RangeMappingMode)GetValue(StripMappingModeProperty);
            }
            set
            {
                SetValue(StripMappingModeProperty, value);
            }
        }

        /// <summary>
        /// The Animator Object.
        /// </summary>
        public static DependencyProperty AnimatorProperty = DependencyProperty.Register("Animator",
            typeof(Animator), typeof(Range), new PropertyMetadata(null, OnPropertyChanged));

        /// <summary>
        /// Gets or sets the animator.
        /// </summary>
        public Animator Animator
        {
            get 
            { 
                return (Animator)GetValue(AnimatorProperty); 
            }
            set 
            { 
                SetValue(AnimatorProperty, value); 
            }
        }

        /// <summary>
        /// Gets or sets the theme.
        /// </summary>
        public Theme Theme 
        { 
            get
            {
                return theme;
            }
            // The theme's style is looked up under DefaultStyleKey only for a non-null theme.
            // OnApplyTheme still runs when the theme is cleared.
            set 
            {
                theme = value;

                if (theme != null)
                    Style = (Style)Theming.GetResource(theme, DefaultStyleKey);

                OnApplyTheme();
            }
        }
 
        /// <summary>
        /// Called when the theme is applied to the Range.
        /// </summary>
        public virtual void OnApplyTheme() { }


        /// <summary>
        /// Draws the Range.
        /// </summary>
        protected virtual void Draw() { }

        /// <summary>
        /// Picks a "nice" tick step for the whole scale, not for this range's own bounds, that
        /// yields at least nSteps intervals. It starts at the power of ten at or above the span and
        /// divides by 2, 2.5, 2 in turn, so it walks 100, 50, 20, 10, 5, 2, 1 and so on. With a
        /// scale of 0 to 100 and nSteps 5, 100 gives 2 intervals and 50 gives 3, so the result is
        /// 20, which gives 6. ScaleContext must be set before this is called.
        /// </summary>
        internal double CalculateDefaultStep(int nSteps)
        {
            double[] divisors = new double[] { 2, 2.5, 2 };

            Scale scale = ScaleContext.Scale;
            double lowLimit = scale.MinValue;
            double highLimit = scale.MaxValue;

            double gap = highLimit - lowLimit;

            // An empty span has no step; returning 0 also makes CalculateValueRange return no
            // values.
            if (gap == 0)
                return 0.0;

            // Rounds the span up to a whole power of ten. A span of 37 gives 100, and a span of
            // 100 stays 100.
            gap = Math.Pow(10, Math.Ceiling(Math.Log10(gap)));

            int n = 0;

            while (true)
            {
                double low = Math.Floor(lowLimit / gap) * gap;
                double high = Math.Floor(highLimit / gap) * gap;

                int interval = 0;
                // Counts the lowest tick as an interval of its own when the scale minimum sits on
                // a multiple of the step, within 0.1% of the step.
                if ((lowLimit - low) / gap < 0.001)
                    interval++;

                interval += (int)((high - low) / gap);

                if (interval >= nSteps)
                    break;

                // The divisors cycle through 2, 2.5 and 2, so each step stays of the form 1, 2 or
                // 5 times a power of ten.
                gap /= divisors[n % 3];
                n++;
            }

            return gap;
        }

        internal double[] CalculateValueRange(double step)
        {
            return CalculateValueRange(step, 0);
        }

        internal double[] CalculateValueRange(double step, double start)
        {
            return CalculateValueRange(step, start, false);
        }

        /// <summary>
        /// Returns the tick values from MinValue to MaxValue at the given step, with both ends
        /// snapped inward to multiples of the step. A zero step, or a start above MaxValue, gives
        /// an empty array. On a logarithmic scale the values come from powers of the log base
        /// instead, and the array's length is not iMax.
        /// </summary>
        internal double[] CalculateValueRange(double step, double start, bool minorLog)
        {
            if (step == 0.0 || start > MaxValue)
                return new double[0];

            double fromValue = MinValue;

            double n = MinValue / step;
            // When MinValue is not a multiple of the step, the first value moves up to the next
            // multiple. With MinValue 3 and step 10, the sum 3 + 10 is cut to three decimals to
            // give 13, and 13 - 3 % 10 gives 10.
            if (n != Math.Floor(n))
            {
                // The shift up by one step applies only to a positive minimum. A negative minimum
                // such as -3 gives -3 - (-3 % 10) = 0, because C# % takes the sign of the
                // dividend. Either way the first value stays inside the range.
                if (fromValue > 0.0)
                    fromValue = Math.Floor( fromValue * 1000 + step * 1000) / 1000;

                fromValue = fromValue - (MinValue % step);
            }

            double toValue = MaxValue;

            n = MaxValue / step;
            // Snaps the last value down to a multiple of the step. With MaxValue 47 and step 10
            // this gives 40, so 3 to 47 yields 10, 20, 30 and 40, which is four values.
            if (n != Math.Floor(n))
            {
                toValue = toValue - (MaxValue % step);
            }

            int iMax;
            // For steps below 1, each bound is scaled by 1/step on its own before the difference
            // is taken. With step 0.1 and bounds 0.2 to 0.9 this gives 9 - 2 + 1 = 8 values.
            if (step < 1.0)
                iMax = (int)(toValue * (1.0 / step) - fromValue * (1.0 / step)) + 1;
            else
                iMax = (int)((toValue - fromValue) / step) + 1;

            double[] values = new double[iMax];

            Scale scale = ScaleContext.Scale;

            // Rounds a first value that lies within 1% of an integer to that integer, so a value
            // of 9.99 becomes 10. The test can only pass for a positive fromValue, because the
            // tolerance is fromValue / 100.
            if (Math.Abs(Math.Round(fromValue) - fromValue) < fromValue / 100)
              fromValue = Math.Round(fromValue);

            if (scale.IsLogarithmic)
            {
                // Special handling for logarithmic scale
                double logBase = scale.LogBase;

                // Powers are taken from at least 1, so repeated multiplication by the base always
                // grows and never starts from zero or a negative value.
                double x = Math.Max(1, fromValue);

                List<double> lst = new List<double>();
                // Collects x, x * base, x * base squared and so on, up to MaxValue. With base 10
                // and bounds 1 to 500 this gives 1, 10 and 100.
                while (x <= this.MaxValue)
                {
                    lst.Add(x);
                    if (minorLog)
                    {
                        double y = 1.0 / logBase;
                        for (int i = 1; i < (int)Math.Floor(logBase); i++)
                        {
                            // The expression reduces to x * i. With base 10 and x = 10, it adds
                            // 10, 20, ... up to 90 after the major value 10, and drops any that
                            // exceed MaxValue.
                            double z = x * logBase * (y * i);
                            if (z <= this.MaxValue)
                                lst.Add(z);
                        }
                    }

                    x *= logBase;
                }

                values = lst.ToArray();
            }
            else
            {
                // Normal scales
                for (int i = 0; i < iMax; i++)
                    values[i] = fromValue + i * step;
            }

            return values;
        }


        /// <summary>
        /// Called whenever the control's template is changed. (Control)
        /// </summary>
        public override void OnApplyTemplate()
        {
            // The base template is applied before the flag is set.
            base.OnApplyTemplate();

            templateApplied = true;
        }

        private bool templateApplied;

        /// <summary>
        /// Arranges the content of the Range and draws it. (Control)
        /// </summary>
        /// <param name="finalSize">The final size that is used to arrange the content.</param>
        /// <returns>The System.Windows.Size object that represents the arranged size.</returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // The base arrange runs first, so Draw works after the children have their final
            // layout.
            finalSize = base.ArrangeOverride(finalSize);

            Draw();

            return finalSize;
        }

        /// <summary>
        /// Shared change callback for most properties. It invalidates arrange, and ArrangeOverride
        /// then calls Draw on the next layout pass. Template properties are registered without it,
        /// so changing a template does not trigger a redraw through this path.
        /// </summary>
        private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { Range range = d as Range; if (range != null) range.InvalidateArrange(); }
    }
}
