/*
 * Holds the settings for the labels drawn around a radar chart axis and works out which template
 * and label positions to use. Changes to Template and Coordinates call UpdateVisual, while changes
 * to Format, the font properties, FontBrush and LabelValueConverter call BuildVisual.
 * ActualTemplate and ActualCoordinates prefer an explicitly set Template or Coordinates. Otherwise
 * they fall back to a chart default template or to the axis annotation's label coordinates, and
 * cache that fallback in private fields. Derived classes supply the template name and the axis
 * through the two virtual members; the base versions return a fixed name and null.
 */
namespace ComponentArt.Win.DataVisualization.Charting {
	using System.Collections.ObjectModel;
	using System.Windows;
	using System.Windows.Media;
	using System.Windows.Controls;
	using System.Windows.Markup;
	using System.Windows.Media.Animation;
	using System.Windows.Data;
	using System.ComponentModel;


	/// <summary>
	/// Modifies the visual layout of annotations on a RadarChart.
	/// </summary>
	public class RadarAxisLabels : MainChartAreaMember {

		/// <summary>
		/// Cached default template from the chart's DefaultDataTemplates, filled on the first read
		/// of ActualTemplate while Template is null.
		/// </summary>
		private DataTemplate actualTemplate;
		/// <summary>
		/// Cached label coordinates taken from the axis annotation; it stays null while no
		/// annotation is available, so the lookup is tried again on the next read.
		/// </summary>
		private Collection<Coordinate> computedCoordinates;

		/// <summary>
		/// Template and Coordinates changes go through UpdateVisual rather than BuildVisual, unlike
		/// the format and font handlers below.
		/// </summary>
		private static void OnTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
			RadarAxisLabels target = (RadarAxisLabels)o;
            target.UpdateVisual();
		}


		#region public DataTemplate Template

		/// <summary>
		///     Dependency property for <see cref="Template"/>.
		/// </summary>
		public static readonly DependencyProperty TemplateProperty =
			DependencyProperty.Register(
					"Template",
					typeof(DataTemplate),
					typeof(RadarAxisLabels),
					new PropertyMetadata(OnTemplateChanged));

		public DataTemplate Template {
			get {
				return (DataTemplate)GetValue(TemplateProperty);
			}
			set {
				SetValue(TemplateProperty, value);
			}
		}
		#endregion


		/// <summary>
		/// An explicit Template always wins and is not cached; otherwise the chart default named by
		/// LabelTemplateName is returned.
		/// </summary>
		protected DataTemplate ActualTemplate {
			get {
				if (Template != null) {
					return Template;
				}

				// The as cast yields null when the entry is null or not a DataTemplate;
				// actualTemplate then stays null and the lookup repeats on the next read.
				if (actualTemplate == null) {
					actualTemplate = Chart.DefaultDataTemplates[LabelTemplateName] as DataTemplate;
				}

				return actualTemplate;
			}
		}



		/// <summary>
		/// Key into Chart.DefaultDataTemplates for the fallback template; derived classes override
		/// it to pick their own entry.
		/// </summary>
		internal virtual string LabelTemplateName {
			get {
				return "Undefined";
			}
		}

		/// <summary>
		/// Axis whose annotation supplies the fallback label coordinates; with the base null value,
		/// ActualCoordinates returns null unless Coordinates is set.
		/// </summary>
		internal virtual Axis Axis {
			get {
				return null;
			}
		}


		private static void OnCoordinatesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
			RadarAxisLabels target = (RadarAxisLabels)o;
			target.UpdateVisual();
		}
		#region public Coordinates Coordinates

		/// <summary>
		///     Dependency property for <see cref="Coordinates"/>.
		/// </summary>
		public static readonly DependencyProperty CoordinatesProperty =
			DependencyProperty.Register(
					"Coordinates",
					typeof(Coordinates),
					typeof(RadarAxisLabels),
					new PropertyMetadata(OnCoordinatesChanged));

		public Coordinates Coordinates {
			get {
				return (Coordinates)GetValue(CoordinatesProperty);
			}
			set {
				SetValue(CoordinatesProperty, value);
			}
		}
		#endregion


		/// <summary>
		/// Explicit Coordinates are converted on every read, and only the annotation-derived
		/// fallback is cached. For example, with Coordinates null and an axis whose
		/// ActualAnnotation is null, the axis default annotation supplies the values, which are
		/// then kept in computedCoordinates.
		/// </summary>
		internal Collection<Coordinate> ActualCoordinates {
			get {
				if (Coordinates != null) {
					return Coordinates.GetCoordinateValues();
				}

				// Once filled, computedCoordinates is returned as is on later reads and the axis
				// is not consulted again.
				if (computedCoordinates == null) {

					AxisAnnotation annotation = null;
					if (Axis != null) {
						// Uses the axis default annotation when the axis has no annotation of its
						// own.
						if (Axis.ActualAnnotation == null) {
							annotation = Axis.GetDefaultAxisAnnotation();
						}
						else {
							annotation = Axis.ActualAnnotation;
						}
					}
					if (annotation != null) {
						computedCoordinates = annotation.ActualLabelCoordinates.GetCoordinateValues();
					}
				}
				return computedCoordinates;
			}
		}

		/// <summary>
		/// Unlike Template and Coordinates, formatting changes rebuild the visual directly through
		/// BuildVisual.
		/// </summary>
		private static void OnFormatChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
			RadarAxisLabels target = (RadarAxisLabels)o;
			target.BuildVisual();
		}
		#region public string Format

		/// <summary>
		///     Dependency property for <see cref="Format"/>.
		/// </summary>
		public static readonly DependencyProperty FormatProperty =
			DependencyProperty.Register(
					"Format",
					typeof(string),
					typeof(RadarAxisLabels),
					new PropertyMetadata("g",
											OnFormatChanged));

		/// <summary>
		/// Format string for label values, defaulting to "g" through the property metadata.
		/// </summary>
		public string Format {
			get {
				return (string)GetValue(FormatProperty);
			}
			set {
				SetValue(FormatProperty, value);
			}
		}
		#endregion

		private static void OnFontFamilyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
			RadarAxisLabels target = (RadarAxisLabels)o;
			target.BuildVisual();
		}
		#region public FontFamily FontFamily

		/// <summary>
		///     Dependency property for <see cref="FontFamily"/>.
		/// </summary>
		public static readonly DependencyProperty FontFamilyProperty =
			DependencyProperty.Register(
					"FontFamily",
					typeof(System.Windows.Media.FontFamily),
					typeof(RadarAxisLabels),
					new PropertyMetadata(new System.Windows.Media.FontFamily("Tahoma"),
											OnFontFamilyChanged));

		/// <summary>
		/// Defaults to Tahoma; the default instance in the metadata is shared by every instance
		/// that does not set its own value.
		/// </summary>
		public System.Windows.Media.FontFamily FontFamily {
			get {
				return (System.Windows.Media.FontFamily)GetValue(FontFamilyProperty);
			}
			set {
				SetValue(FontFamilyProperty, value);
			}
		}
		#endregion

		private static void OnFontSizeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
			RadarAxisLabels target = (RadarAxisLabels)o;
			target.BuildVisual();
		}
		#region public double FontSize

		/// <summary>
		///     Dependency property for <see cref="FontSize"/>.
		/// </summary>
		public static readonly DependencyProperty FontSizeProperty =
			DependencyProperty.Register(
					"FontSize",
					typeof(double),
					typeof(RadarAxisLabels),
					new PropertyMetadata(11.0,
											OnFontSizeChanged));

		/// <summary>
		/// FontSizeConverter lets XAML give the size as a string, including units such as pt, which
		/// are converted to device-independent pixels; the default is 11.
		/// </summary>
		[TypeConverter(typeof(FontSizeConverter))]
		public double FontSize {
			get {
				return (double)GetValue(FontSizeProperty);
			}
			set {
				SetValue(FontSizeProperty, value);
			}
		}
		#endregion

		private static void OnFontStyleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
			RadarAxisLabels target = (RadarAxisLabels)o;
			target.BuildVisual();
		}
		#region public FontStyle FontStyle

		/// <summary>
		///     Dependency property for <see cref="FontStyle"/>.
		/// </summary>
		public static readonly DependencyProperty FontStyleProperty =
			DependencyProperty.Register(
					"FontStyle",
					typeof(FontStyle),
					typeof(RadarAxisLabels),
					new PropertyMetadata(FontStyles.Normal,
											OnFontStyleChanged));

		public FontStyle FontStyle {
			get {
				return (FontStyle)GetValue(FontStyleProperty);
			}
			set {
				SetValue(FontStyleProperty, value);
			}
		}
		#endregion

		private static void OnFontWeightChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
			RadarAxisLabels target = (RadarAxisLabels)o;
			target.BuildVisual();
		}
		#region public FontWeight FontWeight

		/// <summary>
		///     Dependency property for <see cref="FontWeight"/>.
		/// </summary>
		public static readonly DependencyProperty FontWeightProperty =
			DependencyProperty.Register(
					"FontWeight",
					typeof(FontWeight),
					typeof(RadarAxisLabels),
					new PropertyMetadata(FontWeights.Normal,
											OnFontWeightChanged));

		public FontWeight FontWeight {
			get {
				return (FontWeight)GetValue(FontWeightProperty);
			}
			set {
				SetValue(FontWeightProperty, value);
			}
		}
		#endregion

		private static void OnFontBrushChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
			RadarAxisLabels target = (RadarAxisLabels)o;
			target.BuildVisual();
		}
		#region public Brush FontBrush

		/// <summary>
		///     Dependency property for <see cref="FontBrush"/>.
		/// </summary>
		public static readonly DependencyProperty FontBrushProperty =
			DependencyProperty.Register(
					"FontBrush",
					typeof(Brush),
					typeof(RadarAxisLabels),
					new PropertyMetadata(OnFontBrushChanged));

		/// <summary>
		/// Registered without a default value, so it is null until it is set.
		/// </summary>
		public Brush FontBrush {
			get {
				return (Brush)GetValue(FontBrushProperty);
			}
			set {
				SetValue(FontBrushProperty, value);
			}
		}
		#endregion


		/// <summary>
		/// As with the font handlers, a converter change triggers BuildVisual.
		/// </summary>
		private static void OnLabelValueConverterChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
			RadarAxisLabels target = (RadarAxisLabels)o;
			target.BuildVisual();
		}
		#region public IValueConverter LabelValueConverter

		/// <summary>
		///     Dependency property for <see cref="LabelValueConverter"/>.
		/// </summary>
		public static readonly DependencyProperty LabelValueConverterProperty =
			DependencyProperty.Register(
					"LabelValueConverter",
					typeof(IValueConverter),
					typeof(RadarAxisLabels),
					new PropertyMetadata(OnLabelValueConverterChanged));

		/// <summary>
		/// Registered without a default value, so it is null until it is set.
		/// </summary>
		public IValueConverter LabelValueConverter {
			get {
				return (IValueConverter)GetValue(LabelValueConverterProperty);
			}
			set {
				SetValue(LabelValueConverterProperty, value);
			}
		}
		#endregion

	}
}
