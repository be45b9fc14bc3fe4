using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using ComponentArt.Win.DataVisualization.Utils;
using System.Linq;
using System.Windows.Markup;

namespace ComponentArt.Win.DataVisualization.Charting
{
	/// <summary>
	/// Represents an axis on a chart
	/// </summary>
	public class Axis : DependencyObject, IAnimationProvider
	{
		#region Data members

		private bool isSecondaryYAxis;

		private ObjectModelNode objectModelNode;
		private ObjectModelNode maxValueObjectModelNode;
		private ObjectModelNode minValueObjectModelNode;

		private ResourceDictionary defaultDataTemplates;
		#endregion Data members

		internal ObjectModelNode ObjectModelNode
		{
			get
			{
				return this.objectModelNode;
			}
		}

		/// <summary>
		/// Constructs an axis
		/// </summary>
		public Axis()
		{
			// The mapping is created before any property is touched, because every
			// property-changed handler below writes straight into AxisMapping and would fail on a
			// null mapping.
			this.AxisMapping = new AxisCoordinatesMapping();
			// Each axis owns three object model nodes; only the main node gets children here,
			// through AddPropertyChild when an annotation is assigned.
			this.objectModelNode = new ObjectModelNode(this);
			this.minValueObjectModelNode = new ObjectModelNode(this);
			this.maxValueObjectModelNode = new ObjectModelNode(this);

			// The flag is stored as true for every axis, but IsSecondaryYAxis only reports true
			// once the mapping says this is a Y axis, so X axes are unaffected.
			this.IsSecondaryYAxis = true;
			this.Initialize();
		}

		/// <summary>
		/// Performs initiailization of the axis object.
		/// </summary>
		internal void Initialize()
		{
			// A generated annotation is dropped so it can be produced again, except while its
			// object model node is still in the Loading build state, where clearing it would
			// discard an annotation that is still being built.
			if (this.ActualAnnotation != null && this.ActualAnnotation.ObjectModelNode != null && this.ActualAnnotation.ObjectModelNode.BuildState != BuildState.Loading)
			{
				this.ActualAnnotation = null;
			}
			// Initialize can be called again after construction, so it resets these two flags as
			// well as clearing the generated annotation.
			this.EnableAnimation = true;
			this.ShowNarrowAxisVisual = true;
		}

		#region Position
		/// <summary>
		/// Gets or sets the position of the axis around the chart.
		/// </summary>
		/// <value>
		/// A <see cref="T:ComponentArt.Win.DataVisualization.Charting.AxisPosition" /> which specifies the position of the axis
		///</value>
		public AxisPosition Position
		{
			get { return (AxisPosition)GetValue(PositionProperty); }
			set { SetValue(PositionProperty, value); }
		}

		/// <summary>
		/// Identifies the <see cref="P:ComponentArt.Win.DataVisualization.Charting.Axis.Position" /> dependency
		/// property.
		/// </summary>
		/// <returns>
		/// The <see cref="P:ComponentArt.Win.DataVisualization.Charting.Axis.Position" />
		/// dependency property.
		///</returns>
		public static readonly DependencyProperty PositionProperty =
			DependencyProperty.Register(
				"Position",
				typeof(AxisPosition),
				typeof(Axis),
				new PropertyMetadata(OnPositionChanged));

		private static void OnPositionChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			Axis axis = (Axis)o;
			// Only Bottom and Top count as horizontal; every other position is mapped as vertical,
			// which decides whether AnnotationAreaSize puts TargetLength in the width or the
			// height.
			axis.AxisMapping.IsHorizontal = axis.Position == AxisPosition.Bottom || axis.Position == AxisPosition.Top;
		}
		#endregion Position

		#region MinValue
		/// <summary>
		/// Gets or sets the minimum value for the axis.
		/// </summary>
		/// <value>
		/// A value of type double specifying the minimum value of the axis.
		///</value>
		public object MinValue
		{
			get
			{
				return GetValue(MinValueProperty);
			}
			set
			{
				SetValue(MinValueProperty, value);
			}
		}

		/// <summary>
		///  Identifies the <see cref="P:ComponentArt.Win.DataVisualization.Charting.Axis.MinValue" /> dependency
		/// property.
		/// </summary>
		/// <returns>
		///  The <see cref="P:ComponentArt.Win.DataVisualization.Charting.Axis.MinValue" />
		/// dependency property.
		///</returns>
		public static readonly DependencyProperty MinValueProperty =
			DependencyProperty.Register(
				"MinValue",
				typeof(object),
				typeof(Axis),
				new PropertyMetadata(OnMinValueChanged));

		/// <summary>
		/// Handles <see cref="MinValueProperty"/> changed event.
		/// </summary>
		private static void OnMinValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			Axis axis = (Axis)o;
			// The raw object is handed to the mapping unconverted; a string bound here is
			// converted by the dimension only in UpdateFrom.
			axis.AxisMapping.MinValue = e.NewValue;
			if (axis.Chart != null)
			{
				// A range change moves every plotted point, so series are invalidated along with
				// the chart visual, unlike the reference or reversal handlers that redraw only the
				// chart visual.
				axis.Chart.InvalidateSeriesAndChartVisual("OnMinValueChanged");
			}
		}

		#endregion MinValue

		#region MaxValue

		/// <summary>
		/// Gets or sets the maximum value for the axis.
		/// </summary>
		/// <value>
		/// A value of type double specifying the maximum value of the axis.
		///</value>
		public object MaxValue
		{
			get
			{
				return GetValue(MaxValueProperty);
			}
			set
			{
				SetValue(MaxValueProperty, value);
			}
		}

		/// <summary>
		///identifies the <see cref="P:ComponentArt.Win.DataVisualization.Charting.Axis.MaxValue" /> dependency
		/// property.
		/// </summary>
		/// <returns>
		/// The <see cref="P:ComponentArt.Win.DataVisualization.Charting.Axis.MaxValue" />
		/// dependency property.
		///</returns>
		public static readonly DependencyProperty MaxValueProperty =
			DependencyProperty.Register(
				"MaxValue",
				typeof(object),
				typeof(Axis),
				new PropertyMetadata(OnMaxValueChanged));

		/// <summary>
		/// Handles <see cref="MaxValueProperty"/> changed event.
		/// </summary>
		private static void OnMaxValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			Axis axis = (Axis)o;
			axis.AxisMapping.MaxValue = e.NewValue;
			if (axis.Chart != null)
			{
				axis.Chart.InvalidateSeriesAndChartVisual("OnMaxValueChanged");
			}
		}

		#endregion MaxValue

		#region ReferenceValue

		/// <summary>
		/// Gets or sets the reference value for the axis to cross the Y axis.
		/// This property is used only for X axes with UseReferenceValue set to true.
		/// </summary>
		/// <value>
		/// A double specifying the reference value of the axis.
		///</value>
		public double ReferenceValue
		{
			get { return (double)GetValue(ReferenceValueProperty); }
			set { SetValue(ReferenceValueProperty, value); }
		}

		/// <summary>
		/// Identifies the <see cref="P:ComponentArt.Win.DataVisualization.Charting.Axis.ReferenceValue" /> dependency property.
		/// </summary>
		/// <returns>
		/// The <see cref="P:ComponentArt.Win.DataVisualization.Charting.Axis.ReferenceValue" />
		/// dependency property.
		///</returns>
		public static readonly DependencyProperty ReferenceValueProperty =
			DependencyProperty.Register(
				"ReferenceValue",
				typeof(double),
				typeof(Axis),
				new PropertyMetadata(0.0, OnReferenceValueChanged));

		/// <summary>
		/// Handles <see cref="ReferenceValueProperty"/> changed event.
		/// </summary>
		private static void OnReferenceValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			Axis axis = (Axis)o;
			// Defaults to 0.0, so an axis using a reference value with nothing set crosses its
			// complementary axis at zero.
			axis.AxisMapping.ReferenceValue = (double)e.NewValue;
			if (axis.Chart != null)
			{
				axis.Chart.InvalidateChartVisual("OnReferenceValueChanged");
			}
		}
		#endregion ReferenceValue

		#region UseReferenceValue

		/// <summary>
		/// Gets or sets if the axis will use a reference value to determine the crossing
		/// with its complementary axis.
		/// </summary>
		/// <value>
		/// A bool which specifies if the axis will use a reference value.
		///</value>
		public bool UseReferenceValue
		{
			get { return (bool)GetValue(UseReferenceValueProperty); }
			set { SetValue(UseReferenceValueProperty, value); }
		}

		/// <summary>
		/// Identifies the <see cref="P:ComponentArt.Win.DataVisualization.Charting.Axis.UseReferenceValue" /> dependency property.
		/// </summary>
		/// <returns>
		/// The <see cref="P:ComponentArt.Win.DataVisualization.Charting.Axis.UseReferenceValue" />
		/// dependency property.
		///</returns>
		public static readonly DependencyProperty UseReferenceValueProperty =
			DependencyProperty.Register(
				"UseReferenceValue",
				typeof(bool),
				typeof(Axis),
				new PropertyMetadata(true, OnUseReferenceValueChanged));

		/// <summary>
		/// Handles <see cref="UseReferenceValueProperty"/> changed event.
		/// </summary>
		private static void OnUseReferenceValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			Axis axis = (Axis)o;
			// UseReferenceValue defaults to true, so ReferenceValue is in effect unless this is
			// switched off.
			axis.AxisMapping.UseReferenceValue = (bool)e.NewValue;
			if (axis.Chart != null)
			{
				axis.Chart.InvalidateChartVisual("OnUseReferenceValueChanged");
			}
		}
		#endregion UseReferenceValue

		#region Logarithmic

		/// <summary>
		/// Gets or sets whether the axis is logrithmic.
		/// </summary>
		/// <value>
		/// A bool that specifies if the axis is logarithmic.
		///</value>
		public bool Logarithmic
		{
			get { return (bool)GetValue(LogarithmicProperty); }
			set { SetValue(LogarithmicProperty, value); }
		}

		/// <summary>
		/// Identifies the <see cref="P:ComponentArt.Win.DataVisualization.Charting.Axis.Logarithmic" /> dependency property.
		/// </summary>
		/// <returns>
		/// The <see cref="P:ComponentArt.Win.DataVisualization.Charting.Axis.Logarithmic" />
		/// dependency property.
		///</returns>
		public static readonly DependencyProperty LogarithmicProperty =
			DependencyProperty.Register(
				"Logarithmic",
				typeof(bool),
				typeof(Axis),
				new PropertyMetadata(false, OnLogarithmicChanged));

		/// <summary>
		/// Handles <see cref="LogarithmicProperty"/> changed event.
		/// </summary>
		private static void OnLogarithmicChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			Axis axis = (Axis)o;
			// Like the other range settings, a scale change moves every plotted point, so series
			// are invalidated along with the chart visual.
			axis.AxisMapping.Logarithmic = (bool)e.NewValue;
			if (axis.Chart != null)
			{
				axis.Chart.InvalidateSeriesAndChartVisual("OnLogarithmicChanged");
			}
		}

		#endregion Logarithmic

		#region LogarithmBase
		/// <summary>
		/// Gets or sets the base number of a logarithmic axis.
		/// Used when Logarithmic is set to true.
		/// </summary>
		/// <value>
		/// An int which specifies the log base.
		///</value>
		public int LogarithmBase
		{
			get { return (int)GetValue(LogarithmBaseProperty); }
			set { SetValue(LogarithmBaseProperty, value); }
		}

		/// <summary>
		/// Identifies the <see cref="P:ComponentArt.Win.DataVisualization.Charting.Axis.LogarithmBase" /> dependency property.
		/// </summary>
		/// <returns>
		/// The <see cref="P:ComponentArt.Win.DataVisualization.Charting.Axis.LogarithmBase" />
		/// dependency property.
		///</returns>
		public static readonly DependencyProperty LogarithmBaseProperty =
			DependencyProperty.Register(
				"LogarithmBase",
				typeof(int),
				typeof(Axis),
				new PropertyMetadata(10, OnLogarithmBaseChanged));

		/// <summary>
		/// Handles <see cref="LogarithmBaseProperty"/> changed event.
		/// </summary>
		private static void OnLogarithmBaseChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			Axis axis = (Axis)o;
			// A base of 1 or less gives no usable logarithm (log base 1 divides by zero), so it is
			// reported through the exception handler.
			if ((int)e.NewValue <= 1)
			{
				Utils.ExceptionHandler(new Exception("Logartihm base <= 1 is not allowed."));
			}
			// The value is still passed to the mapping after being reported, so whether an invalid
			// base is kept depends on how the exception handler behaves.
			axis.AxisMapping.LogarithmBase = (int)e.NewValue;
		}
		#endregion LogarithmBase

		#region UseOnlyVisiblePointsToComputeRange

		/// <summary>
		/// Gets or sets whether to discard data points not rendered in current view and
		/// caculate the axis range using only visible data points.
		/// </summary>
		/// <value>
		/// A bool which specifies if only visible data points are used to compute the axis range.
		///</value>
		public bool UseOnlyVisiblePointsToComputeRange
		{
			get { return (bool)GetValue(UseOnlyVisiblePointsToComputeRangeProperty); }
			set { SetValue(UseOnlyVisiblePointsToComputeRangeProperty, value); }
		}

		/// <summary>
		/// Identifies the <see cref="P:ComponentArt.Win.DataVisualization.Charting.Axis.UseOnlyVisiblePointsToComputeRange" /> dependency property.
		/// </summary>
		/// <returns>
		/// The <see cref="P:ComponentArt.Win.DataVisualization.Charting.Axis.UseOnlyVisiblePointsToComputeRange" />
		/// dependency property.
		///</returns>
		public static readonly DependencyProperty UseOnlyVisiblePointsToComputeRangeProperty =
			DependencyProperty.Register(
				"UseOnlyVisiblePointsToComputeRange",
				typeof(bool),
				typeof(Axis),
				new PropertyMetadata(OnUseOnlyVisiblePointsToComputeRangeChanged));

		/// <summary>
		/// Handles <see cref="UseOnlyVisiblePointsToComputeRangeProperty"/> changed event.
		/// </summary>
		private static void OnUseOnlyVisiblePointsToComputeRangeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			Axis axis = (Axis)o;
			axis.AxisMapping.UseOnlyVisiblePointsToComputeRange = (bool)e.NewValue;
			if (axis.Chart != null)
			{
				axis.Chart.InvalidateChartVisual("OnUseOnlyVisiblePointsToComputeRangeChanged");
			}
		}
		#endregion UseOnlyVisiblePointsToComputeRange

		#region Reverse

		/// <summary>
		/// Gets or sets whether the axis prints its values in opposite
		/// directions
		/// </summary>
		/// <value>
		/// A boolean indicating the reverse axis property.
		///</value>
		public bool Reversed
		{
			get { return (bool)GetValue(ReversedProperty); }
			set { SetValue(ReversedProperty, value); }
		}

		/// <summary>
		/// Identifies the <see cref="P:ComponentArt.Win.DataVisualization.Charting.Axis.Reversed" /> dependency property.
		/// </summary>
		/// <returns>
		/// The <see cref="P:ComponentArt.Win.DataVisualization.Charting.Axis.Reversed" />
		/// dependency property.
		///</returns>
		public static readonly DependencyProperty ReversedProperty =
			DependencyProperty.Register(
				"Reversed",
				typeof(bool),
				typeof(Axis),
				new PropertyMetadata(OnReversedChanged));

		/// <summary>
		/// Handles <see cref="ReversedProperty"/> changed event.
		/// </summary>
		private static void OnReversedChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			Axis axis = (Axis)o;
			axis.AxisMapping.Reversed = (bool)e.NewValue;
			if (axis.Chart != null)
			{
				axis.Chart.InvalidateChartVisual("OnReversedChanged");
			}
		}

		#endregion Reverse

		#region AnnotationFormattingString
		/// <summary>
		/// Gets or sets the formatting string used to format annotation of the axis.
		/// </summary>
		/// <value>
		/// Specifies a formatting string used to format annotation of the axis.
		///</value>
		public string AnnotationFormattingString
		{
			get { return (string)GetValue(AnnotationFormattingStringProperty); }
			set { SetValue(AnnotationFormattingStringProperty, value); }
		}

		/// <summary>
		/// Identifies the <see cref="P:ComponentArt.Win.DataVisualization.Charting.Axis.AnnotationFormattingString" /> dependency property.
		/// </summary>
		/// <returns>
		/// The <see cref="P:ComponentArt.Win.DataVisualization.Charting.Axis.AnnotationFormattingString" />
		/// dependency property.
		///</returns>
		public static readonly DependencyProperty AnnotationFormattingStringProperty =
			DependencyProperty.Register(
				"AnnotationFormattingString",
				typeof(string),
				typeof(Axis),
				new PropertyMetadata("", OnAnnotationFormattingStringChanged));

		/// <summary>
		/// Handles <see cref="AnnotationFormattingStringProperty"/> changed event.
		/// </summary>
		private static void OnAnnotationFormattingStringChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			Axis axis = (Axis)o;
			if (axis.Chart != null)
			{
				axis.Chart.InvalidateChartVisual("OnAnnotationFormattingStringChanged");
			}
		}
		#endregion AnnotationFormattingString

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
		/// Identifies the <see cref="P:ComponentArt.Win.DataVisualization.Charting.Axis.AnnotationValueConverter" /> dependency property.
		/// </summary>
		/// <returns>
		/// The <see cref="P:ComponentArt.Win.DataVisualization.Charting.Axis.AnnotationValueConverter" />
		/// dependency property.
		///</returns>
		public static readonly DependencyProperty AnnotationValueConverterProperty =
			DependencyProperty.Register(
				"AnnotationValueConverter",
				typeof(IValueConverter),
				typeof(Axis),
				new PropertyMetadata(OnAnnotationValueConverterChanged));

		/// <summary>
		/// Handles <see cref="AnnotationValueConverterProperty"/> changed event.
		/// </summary>
		private static void OnAnnotationValueConverterChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			Axis axis = (Axis)o;
			if (axis.Chart != null)
			{
				axis.Chart.InvalidateChartVisual("OnAnnotationValueConverterChanged");
			}
		}
		#endregion AnnotationValueConverter

		#region IdProperty
		public string Id { get; set; }
		#endregion IdProperty

		#region MaxValueForAllZeroSeries

		/// <summary>
		/// Gets or sets the maximum value for the axis to use when all series are zero.
		/// </summary>
		/// <value>
		/// A double specifying the maximum value of the axis to use when 
		/// all series are zero.
		///</value>
		public double MaxValueForAllZeroSeries
		{
			get { return (double)GetValue(MaxValueForAllZeroSeriesProperty); }
			set { SetValue(MaxValueForAllZeroSeriesProperty, value); }
		}

		/// <summary>
		/// identifies the <see cref="P:ComponentArt.Win.DataVisualization.Charting.Axis.MaxValueForAllZeroSeries" /> dependency
		/// property.
		/// </summary>
		/// <returns>
		/// The <see cref="P:ComponentArt.Win.DataVisualization.Charting.Axis.MaxValueForAllZeroSeries" />
		/// dependency property.
		///</returns>
		public static readonly DependencyProperty MaxValueForAllZeroSeriesProperty =
			DependencyProperty.Register(
				"MaxValueForAllZeroSeries",
				typeof(double),
				typeof(Axis),
				new PropertyMetadata(1.0, OnMaxValueForAllZeroSeriesChanged));

		/// <summary>
		/// The all-zero fallback changes only the computed range, so coordinate ranges are
		/// invalidated rather than the chart visual.
		/// </summary>
		private static void OnMaxValueForAllZeroSeriesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			Axis axis = (Axis)o;
			if (axis.Chart != null)
			{
				axis.Chart.InvalidateCoordinateRanges("OnMaxValueForAllZeroSeriesChanged()");
			}
		}

		#endregion MaxValueForAllZeroSeries

		#region MaximumAnnotationLevel
		/// <summary>
		/// Gets or sets the maximum number of stack levels allowed for this axis to use during annotation.
		/// </summary>
		/// <value>
		/// An int specifying the maximum annotation levels.
		///</value>
		public int MaximumAnnotationLevel
		{
			get { return (int)GetValue(MaximumAnnotationLevelProperty); }
			set { SetValue(MaximumAnnotationLevelProperty, value); }
		}

		/// <summary>
		/// Identifies the <see cref="P:ComponentArt.Win.DataVisualization.Charting.Axis.MaximumAnnotationLevel" /> dependency property.
		/// </summary>
		/// <returns>
		/// The <see cref="P:ComponentArt.Win.DataVisualization.Charting.Axis.MaximumAnnotationLevel" />
		/// dependency property.
		///</returns>
		public static readonly DependencyProperty MaximumAnnotationLevelProperty =
			DependencyProperty.Register(
				"MaximumAnnotationLevel",
				typeof(int),
				typeof(Axis),
				new PropertyMetadata(int.MaxValue, OnMaximumAnnotationLevelChanged));

		/// <summary>
		/// Handles <see cref="MaximumAnnotationLevelProperty"/> changed event.
		/// </summary>
		private static void OnMaximumAnnotationLevelChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			// The handler only casts; changing the level limit triggers no redraw on its own.
			Axis axis = (Axis)o;
		}
		#endregion MaximumAnnotationLevel

		#region Annotation
		/// <summary>
		/// Gets or sets the user defined axis annotation.
		/// </summary>
		/// <value>
		/// The axis annotation object.
		///</value>
		public AxisAnnotation Annotation
		{
			get { return (AxisAnnotation)GetValue(AnnotationProperty); }
			set { SetValue(AnnotationProperty, value); }
		}

		/// <summary>
		/// Identifies the <see cref="P:ComponentArt.Win.DataVisualization.Charting.Axis.Annotation" /> dependency property.
		/// </summary>
		/// <returns>
		/// The <see cref="P:ComponentArt.Win.DataVisualization.Charting.Axis.Annotation" />
		/// dependency property.
		///</returns>
		public static readonly DependencyProperty AnnotationProperty =
			DependencyProperty.Register(
				"Annotation",
				typeof(AxisAnnotation),
				typeof(Axis),
				new PropertyMetadata(OnAnnotationChanged));

		private static void OnAnnotationChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			Axis axis = (Axis)o;
			AxisAnnotation newValue = e.NewValue as AxisAnnotation;
			AxisAnnotation oldValue = e.OldValue as AxisAnnotation;
			if (newValue != null)
			{
				// The annotation is bound back to this axis so its coordinate getters can resolve
				// the axis mapping.
				newValue.Axis = axis;
				// A new annotation is attached under the "Annotation" name in this axis's object
				// model node.
				axis.ObjectModelNode.AddPropertyChild(newValue.ObjectModelNode, "Annotation");
			}
			else
			{
				// The old node is removed only when the property is cleared to null; replacing one
				// annotation with another does not remove the old node here.
				if (oldValue != null && oldValue.ObjectModelNode != null)
				{
					oldValue.ObjectModelNode.Remove();
				}
			}
		}
		#endregion Annotation

		/// <summary>
		/// Holds a generated annotation used only when no user-defined Annotation is set; the
		/// setter writes this field and never overrides a user annotation.
		/// </summary>
		private AxisAnnotation actualAnnotation = null;
		/// <summary>
		/// Gets the annotation used by this axis.
		/// </summary>
		public AxisAnnotation ActualAnnotation
		{
			get
			{
				if (this.Annotation != null)
				{
					return Annotation;
				}
				else
				{
					return actualAnnotation;
				}
			}
			set
			{
				actualAnnotation = value;
			}
		}

		private bool inScrollingMode;
		internal bool InScrollingMode
		{
			get { return inScrollingMode; }
			set
			{
				inScrollingMode = value;
				// Scrolling state is mirrored into the mapping, which does the value-to-coordinate
				// work.
				if (this.AxisMapping != null)
				{
					this.AxisMapping.InScrolling = value;
				}
			}
		}

		#region computedMinValue
		/// <summary>
		/// The min value of the axis.
		/// </summary>
		internal object ComputedMinValue
		{
			get
			{
				return AxisMapping.ComputedMinValue;
			}
			set
			{
				AxisMapping.ComputedMinValue = value;
			}
		}
		#endregion computedMinValue

		#region computedMaxValue
		/// <summary>
		/// The max value of the axis.
		/// </summary>
		internal object ComputedMaxValue
		{
			get
			{
				return AxisMapping.ComputedMaxValue;
			}
			set
			{
				AxisMapping.ComputedMaxValue = value;
			}
		}
		#endregion computedMaxValue

		/// <summary>
		/// Gets the computed (actual) min value used to layout the plotting area.
		/// </summary>
		public object ActualMinValue
		{
			get
			{
				return AxisMapping.ActualMinValue;
			}
		}

		/// <summary>
		/// Gets the computed (actual) max value used to layout the plotting area.
		/// </summary>
		public object ActualMaxValue
		{
			get
			{
				return AxisMapping.ActualMaxValue;
			}
		}

		internal  ResourceDictionary DefaultDataTemplates
		{
			get
			{
				if (defaultDataTemplates == null)
				{
					// The embedded dictionary is loaded once on first use and cached; if the cast
					// fails the field stays null and loading is retried on the next access.
					defaultDataTemplates = Utils.LoadFromEmbededResources(this.GetType(), "Chart.DefaultDataTemplates.xaml") as ResourceDictionary;
				} 
				return defaultDataTemplates;
			}
		}

		/// <summary>
		/// Gets or sets the chart the axisowns to.
		/// </summary>
		internal ChartBase Chart { get; set; }

		/// <summary>
		/// Gets the palette from which the axis can get formats for
		/// its annotation.
		/// </summary>
		internal ChartPalette Palette
		{
			get
			{
				if (Chart != null)
				{
					return Chart.ChartPalette;
				}
				return null;
			}
		}

		/// <summary>
		/// Gets or sets the primary Y axis.
		/// </summary>
		internal Axis PrimaryYAxis { get; set; }

		/// <summary>
		/// Produce a default axis coordinates for axis annotation if Coordinates is not explicitly set 
		/// by the user.
		/// </summary>
		/// <returns></returns>
		internal Coordinates DefaultAxisLabelCoordinates()
		{
			// Default label coordinates exist only for numeric dimensions; other dimensions get
			// null and are left to the caller.
			if (AxisMapping.Dimension is DataDimensionNumeric)
			{
				if (AxisMapping.Logarithmic)
				{
					NumericLogarithmicCoordinates numericLogCoordinates = Coordinates.Build(this) as NumericLogarithmicCoordinates;
					numericLogCoordinates.Base = AxisMapping.LogarithmBase;
					// Asks for at least 5 log labels so a short range still shows several ticks.
					numericLogCoordinates.NumberOfPointsAtLeast = 5;
					return numericLogCoordinates;
				}
				else
				{
					NumericCoordinates numericCoordinates = Coordinates.Build(this) as NumericCoordinates;
					// A secondary axis copies the label count of the primary Y axis so that both
					// axes' ticks line up; for example, 6 labels on the primary axis gives this
					// axis 6 points.
					if (this.PrimaryYAxis != null)
					{
						// The primary's label count is applied only when none of the three
						// point-count settings is set, so any explicit count from the user wins.
						if (!numericCoordinates.IsSet(numericCoordinates.NumberOfPoints) &&
							!numericCoordinates.IsSet(numericCoordinates.NumberOfPointsAtLeast) &&
							!numericCoordinates.IsSet(numericCoordinates.NumberOfPointsAtMost))
						{
							numericCoordinates.NumberOfPoints = this.PrimaryYAxis.ActualAnnotation.ActualLabelCoordinates.GetCoordinateValues().Count;
						}
					}
					else
					{
						numericCoordinates.NumberOfPointsAtLeast = 5;
					}
					return numericCoordinates;
				}
			}

			return null;
		}

		/// <summary>
		/// Produces a default axis annotation.
		/// </summary>
		internal AxisAnnotation GetDefaultAxisAnnotation()
		{
			// Radar charts with string X values get one label per category (Step = 1) instead of
			// the measured default scheme.
			if (this.Chart is RadarChart && AxisMapping.IsXAxis && AxisMapping.Dimension is DataDimensionString)
			{

				Coordinates coordinates = new StringCoordinates();

				((StringCoordinates)coordinates).Step = 1;
				AxisAnnotation annotation = new AxisAnnotation(this);
				annotation.LabelCoordinates = coordinates;

				return annotation;
			}
			else
			{
				// set a sample axis coordinates to the axis, and create an sample axis annotation
				CoordinateAxisStackPanel axisStackPanel = AxisMapping.IsXAxis ? Chart.ChartAreasManager.X1AxisStackPanel : Chart.ChartAreasManager.Y1AxisStackPanel;
				AxisCoordinates sampleAxisCoordinates = new AxisCoordinates() { AxisId = this.Id, InternalySetChart = this.Chart };

				// deal with logarithmic
				if (this.Logarithmic)
				{
					// The logarithmic case returns before the measuring pass below, so the sample
					// coordinates are never built for it.
					return AxisAnnotationScheme.CreateLogarithmicScheme(this);
				}
				else
				{
					// The sample coordinates are briefly placed in the measuring grid so
					// CreateVisual can measure them; they are removed right afterwards so nothing
					// stays in the chart.
					this.Chart.MeasuringGrid.Children.Add(sampleAxisCoordinates.Visual);
					sampleAxisCoordinates.CreateVisual(axisStackPanel);
					this.Chart.MeasuringGrid.Children.Remove(sampleAxisCoordinates.Visual);

					// CreateVisual is expected to have stored the generated annotation in
					// actualAnnotation; it is taken out and the field cleared so the next call
					// builds a fresh one.
					AxisAnnotation annotation = actualAnnotation;
					actualAnnotation = null;

					return annotation;
				}
			}
		}

		#region AxisMapping

		/// <summary>
		/// Gets the AxisCoordinatesMapping used to mapped values to coordinates.
		/// </summary>
		internal AxisCoordinatesMapping AxisMapping { get; private set; }

		#endregion

		#region ShowNarrowAxisVisual

		internal bool ShowNarrowAxisVisual { get; set; }

		#endregion

		#region IsSecondaryYAxis

		internal bool IsSecondaryYAxis
		{
			get
			{
				// Both the stored flag and the mapping's Y-axis role are needed, so setting the
				// flag on an X axis has no effect.
				return isSecondaryYAxis && this.AxisMapping.IsYAxis;
			}
			set
			{
				isSecondaryYAxis = value;
			}
		}

		#endregion

		#region ActualSecondaryAxisVisualWidth
		internal double ActualSecondaryAxisVisualWidth
		{
			get
			{
				// A secondary Y axis with the narrow visual enabled reserves 10 units of width;
				// every other axis reserves none.
				return AxisMapping.IsYAxis && IsSecondaryYAxis && ShowNarrowAxisVisual ? 10 : 0;
			}
		}

		#endregion

		#region AnnotationAreaSize
		internal System.Windows.Size AnnotationAreaSize
		{
			get
			{ 
				if (this.AxisMapping.IsHorizontal)
				{
					// 1000 stands for the unbounded cross-direction space available to labels,
					// while the length along the axis is the mapped TargetLength.
					return new System.Windows.Size(this.AxisMapping.TargetLength, 1000);
				}
				else
				{
					return new System.Windows.Size(1000, this.AxisMapping.TargetLength);
				}
			}
		}

		#endregion

		#region HighlightRangeMethod
		public void HighlightRange(object coordinate0, object coordinate1)
		{
			// A single supplied end point is mirrored to the other, so highlighting one value
			// makes a zero-width range; two nulls clear the highlight.
			if (coordinate0 == null && coordinate1 != null)
			{
				coordinate0 = coordinate1;
			} 
			else if(coordinate0 != null && coordinate1 == null)
			{
				coordinate1 = coordinate0;
			}

			// The event fires only when an end point actually changes, compared with Object.Equals
			// so boxed numbers compare by value.
			if (!Object.Equals(HighlightRangeStart, coordinate0) || !Object.Equals(HighlightRangeEnd, coordinate1))
			{
				this.HighlightRangeStart = coordinate0;
				this.HighlightRangeEnd = coordinate1;
				if (HighlightRangeChanged != null)
					HighlightRangeChanged(this, EventArgs.Empty);
			}
		}

		public event EventHandler HighlightRangeChanged;

		public object HighlightRangeStart { get; private set; }

		public object HighlightRangeEnd { get; private set; }

		#endregion

		#region Animation

		public Animator Animator { get; set; }
		public bool EnableAnimation { get; set; }

		/// <summary>
		/// Animates the layout transition represented by this axis.
		/// </summary>
		/// <param name="duration">The duration of the animation.</param>
		public void Animate(TimeSpan duration)
		{
			if (!EnableAnimation)
				return;

			var animator = ActualAnimator;
			if (animator != null)
				animator.Animate(duration);
		}

		/// <summary>
		/// Gets the actual axis animator used to animate from the last render of the chart to the current one.
		/// </summary>
		/// <value>A <see cref="Animator"/> object that performs the animation.</value>
		public Animator ActualAnimator
		{
			get
			{
				// A new EmptyAnimator is returned on every read, so Animate runs an empty animator
				// whatever Animator is set to.
				return new EmptyAnimator();
			}
		}

		private Animator DefaultVerticalAnimator()
		{
			return new AxisAnimator()
			{
				Axis = this,
				GridAnimator = new StretchAnimator(),
				StripesAnimator = new FadeInAnimator()
			};
		}

		private Animator DefautHorizontalAnimator()
		{
			FadeInAnimator animation = new FadeInAnimator();

			return animation;
		}

		#endregion

		#region Internal methods

		/// <summary>
		/// Merges the properties of the specified axis into this one.
		/// </summary>
		/// <param name="axis">The axis to use a template for property, but isn't ever referenced by this axis after this call.</param>
		/// <remarks>
		/// This method is used when we have to combine two axes into one. For example, if
		/// we have a line series and a spline series both bound to the same primary Y axis. In 
		/// other words, they're basically the same axis, but defined at different places, so we 
		/// have two objects of similar types, but with different properties set. We combine them
		/// into one axis using this method.
		/// </remarks>
		internal void UpdateFrom(Axis axis)
		{
			// Merging an axis into itself or from null is a no-op.
			if (axis == null || axis == this)
				return;

			// Only these properties are merged; Id, MaxValueForAllZeroSeries,
			// MaximumAnnotationLevel and the range values are not copied through this list.
			DependencyProperty[] propertyList =
				{
					Axis.AnnotationProperty,
					Axis.AnnotationFormattingStringProperty,
					Axis.AnnotationValueConverterProperty,
					Axis.ReversedProperty,
					Axis.ReferenceValueProperty,
					Axis.UseReferenceValueProperty,
					Axis.PositionProperty,
					Axis.LogarithmicProperty,
					Axis.LogarithmBaseProperty,
					Axis.UseOnlyVisiblePointsToComputeRangeProperty
				};

			foreach (DependencyProperty property in propertyList)
			{
				// Only values explicitly set on the other axis are copied, so defaults there never
				// overwrite values set here.
				if (Utils.IsSet(property, axis))
				{
					this.SetValue(property, axis.GetValue(property));
				}
			}

			// String range values are converted through this axis's dimension before being stored;
			// non-string values, and strings when there is no dimension yet, are not copied at
			// all.
			if (axis.MaxValue is string && this.AxisMapping != null && this.AxisMapping.Dimension != null)
			{
				this.MaxValue = this.AxisMapping.Dimension.ConvertValue(axis.MaxValue);
			}
			if (axis.MinValue is string && this.AxisMapping != null && this.AxisMapping.Dimension != null)
			{
				this.MinValue = this.AxisMapping.Dimension.ConvertValue(axis.MinValue);
			}
		}

		#endregion Internal methods
	}
} // namespace ComponentArt.Win.DataVisualization.Charting
