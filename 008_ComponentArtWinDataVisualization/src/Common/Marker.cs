/*
 * Renders a point marker by loading a DataTemplate whose root is a Canvas and scaling that canvas
 * from its own Width and Height to the marker's current size. Built-in shapes come from an
 * embedded XAML resource dictionary, which is loaded into a static cache shared with
 * MarkerTemplateNameConverter, and names are turned into templates by that converter. Property
 * changes call InvalidateVisual, which queues a single CreateVisual. Size changes record the new
 * width and height, then either build the visual or only rescale it. ComputeLayout derives the
 * scale transform, the optional hot-spot shift and InternalStrokeThickness, which the template can
 * reach through its DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using System.ComponentModel;
using System.Xml.Linq;
using System.IO;
using System.Reflection;
using ComponentArt.Win.DataVisualization.Utils;

namespace ComponentArt.Win.DataVisualization.Common
{
	#region Marker

	/// <summary>
	/// Lets XAML write a marker as a bare template name string, producing a Marker that uses that
	/// predefined shape.
	/// </summary>
	public class MarkerTypeConverter : TypeConverter
	{
		public MarkerTypeConverter() { }
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) { return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType); }
		public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			// Any failure in the name constructor, such as an unknown template name, yields a
			// plain Marker with no template rather than an exception. Only markers built
			// successfully from a name get the Tag.
			if (value.GetType() == typeof(string))
			{
				object m;
				try { m = new Marker((string)value) { Tag = "Created from name" }; }
				catch { m = new Marker(); }
				return m;
			}
			else
			{
				return base.ConvertFrom(context, culture, value);
			}
		}
	}

	/// <summary>
	/// Marker object is a configurable shape that can be used to mark points.
	/// 
	/// To specify a custom shape, set the Template property (DataTemplate) that represents the custom shape.
	/// 
	/// To use a predefined shape set the Template property to the name of a predefined template.
	/// 
	/// Marker.Stroke and Marker.StrokeThickness properties allow for definition of the outline shape, while Fill property 
	/// allows for definition of Marker fill.
	/// 
	/// Marker control honors its Width and Height properties.
	/// </summary>
	[TypeConverter(typeof(MarkerTypeConverter))]
	public class Marker : System.Windows.Controls.ContentControl
	{
		/// <summary>
		/// These static brushes are shared by every marker as property defaults. The stroke is
		/// black at alpha 128.
		/// </summary>
		static Brush defaultStroke = new SolidColorBrush(Color.FromArgb(128, 0, 0, 0));
		static Brush defaultFill = new SolidColorBrush(Colors.Red);
		static Point defaultHotSpot = new Point(0, 0);

		#region Dependency Properties

		public static readonly DependencyProperty TemplateProperty =
			DependencyProperty.Register("Template", typeof(object), typeof(Marker), new PropertyMetadata(null, OnTemplateChanged));

		public static readonly DependencyProperty StrokeProperty =
			DependencyProperty.Register("Stroke", typeof(Brush), typeof(Marker), new PropertyMetadata(defaultStroke, OnStrokeChanged));

		public static readonly DependencyProperty StrokeThicknessProperty =
			DependencyProperty.Register("StrokeThickness", typeof(double), typeof(Marker), new PropertyMetadata(1.0, OnStrokeThicknessChanged));

		public static readonly DependencyProperty FillProperty =
			DependencyProperty.Register("Fill", typeof(Brush), typeof(Marker), new PropertyMetadata(defaultFill, OnFillChanged));

		public static readonly DependencyProperty UseHotSpotProperty =
			DependencyProperty.Register("UseHotSpot", typeof(bool), typeof(Marker), new PropertyMetadata(false, OnUseHotSpotChanged));

		public static readonly DependencyProperty ScaleStrokeThicknessProperty =
			DependencyProperty.Register("ScaleStrokeThickness", typeof(bool), typeof(Marker), new PropertyMetadata(false, OnScaleStrokeThicknessChanged));

		public static readonly DependencyProperty InternalStrokeThicknessProperty =
			DependencyProperty.Register("InternalStrokeThickness", typeof(double), typeof(Marker), new PropertyMetadata(0.0, OnInternalStrokeThicknessChanged));

		/// <summary>
		/// Static cache of the embedded template dictionary, filled lazily by the constructor or by
		/// GetAvailableTemplates and read by MarkerTemplateNameConverter.
		/// </summary>
		internal static ResourceDictionary predefinedTemplates = null;

		#endregion

		#region Ctor

		/// <summary>
		/// Reparses the embedded dictionary on every call and does no caching of its own; callers
		/// store the result in predefinedTemplates. It throws if no manifest resource name matches,
		/// and it returns null if the stream is null or the XAML root is not a ResourceDictionary.
		/// </summary>
		public static ResourceDictionary GetResourceTemplates()
		{
			TypeExt.Assembly(typeof(Marker));
			ResourceDictionary result = null;
			lock (new Object())
			{
				string fileName = "defaultmarkertemplates.xaml";
				Assembly assembly = TypeExt.Assembly(typeof(Marker));
				string[] names = assembly.GetManifestResourceNames();
				string resName = null;
				for (int i = 0; i < names.Length; i++)
				{
					// The comparison ignores case and accepts any resource namespace prefix. The
					// first matching name wins.
					if (names[i].ToLower().EndsWith(fileName))
					{
						resName = names[i];
						break;
					}
				}
				if (resName == null)
				{
					throw new Exception("Assembly '" + assembly.FullName.Split(',')[0] + "' doesn't have embeded resource '" + fileName + "'.");
				}
				else
				{
					using (Stream s = TypeExt.Assembly(typeof(Marker)).GetManifestResourceStream(resName))
					{
						if (s != null)
						{
							result = XamlReader.Load(s) as ResourceDictionary;
							s.Close();
						}
					}
				}
			}
			return result;
		}

		public static string[] GetAvailableTemplates()
		{
			// In design mode the dictionary is reloaded on every call, so edits to the resource
			// show up; otherwise the cached copy is reused.
			if (predefinedTemplates == null || DesignMode.Active)
			{
				predefinedTemplates = GetResourceTemplates();
			}

			string[] st = new string[predefinedTemplates.Count];
			System.Collections.IEnumerator e = predefinedTemplates.Keys.GetEnumerator();
			int i = 0;
			while (e.MoveNext())
			{
				// Every key is cast to string, so a non-string key in the dictionary throws
				// InvalidCastException.
				st[i] = (string)e.Current;
				i++;
			}
			return st;
		}

		public Marker()
		{
			// Outside design mode the first marker constructed loads the shared cache. In design
			// mode the cache is left alone and the converter reloads the dictionary on each use.
			if (predefinedTemplates == null && !DesignMode.Active)
			{
				predefinedTemplates = GetResourceTemplates();
			}
			this.SizeChanged += new SizeChangedEventHandler(Marker_SizeChanged);
			// Sets a starting value until ComputeLayout replaces it with StrokeThickness divided
			// by the scale.
			InternalStrokeThickness = 1.0;
		}

		/// <summary>
		/// Throws ArgumentException from the converter when the name is not in the dictionary;
		/// MarkerTypeConverter catches this case.
		/// </summary>
		public Marker(string predefinedTemplateName)
			: this()
		{
			MarkerTemplateNameConverter mc = new MarkerTemplateNameConverter();
			Template = mc.ConvertFrom(null, null, predefinedTemplateName) as DataTemplate;
		}

		/// <summary>
		/// Copies the template, both brushes, StrokeThickness and ScaleStrokeThickness; every other
		/// setting keeps its default.
		/// </summary>
		public Marker(Marker original)
		{
			Template = original.Template;
			Stroke = original.Stroke;
			StrokeThickness = original.StrokeThickness;
			Fill = original.Fill;
			ScaleStrokeThickness = original.ScaleStrokeThickness;
			this.SizeChanged += new SizeChangedEventHandler(Marker_SizeChanged);
		}

		void Marker_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// The cached size is what ComputeLayout divides by the template size, so the scale
			// always follows the last SizeChanged event.
			width = e.NewSize.Width;
			height = e.NewSize.Height;
			UpdateVisual();
		}

		#endregion

		#region Runtime information variables

		/// <summary>
		/// The ratio of the marker size to the template size on each axis, as set by ComputeLayout.
		/// </summary>
		double scaleX, scaleY;
		double width, height;
		bool visualCreationScheduled = false;

		/// <summary>
		/// Canvas.Left, Canvas.Top, Width and Height read from the template's root canvas before
		/// its position is reset to zero. Left and Top act as the hot spot.
		/// </summary>
		double xTemplate;
		double yTemplate;
		double wTemplate;
		double hTemplate;

		#endregion

		#region Hot Spot

		double HotSpotXOffset
		{
			get
			{
				// Gives the template's hot spot in marker pixels. For example, xTemplate 5 with
				// scaleX 2 gives -10.
				return -(xTemplate) * scaleX;
			}
		}

		double HotSpotYOffset
		{
			get
			{
				return -(yTemplate) * scaleY;
			}
		}

		#endregion

		#region Dependency Property Handling

		[TypeConverter(typeof(MarkerTemplateNameConverter))]
		public object Template
		{
			get { return GetValue(TemplateProperty); }
			set
			{
				// A string is resolved to a DataTemplate at once, and an unknown name throws
				// ArgumentException. Null and DataTemplate values are stored as given, and any
				// other type throws.
				if (value is string)
				{
					SetValue(TemplateProperty, (new MarkerTemplateNameConverter()).ConvertFrom(null, null, (string)value));
				}
				else if (value == null || value is DataTemplate)
				{
					SetValue(TemplateProperty, value);
				}
				else
				{
					throw new Exception("This argument can be string (representing template name) od DataTemplate.");
				}
			}
		}
		static void OnTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			Marker tmpl = (Marker)o;
			// Every visual property change funnels into InvalidateVisual, so setting several
			// properties in a row rebuilds the canvas once.
			tmpl.InvalidateVisual();
		}

		public Brush Stroke
		{
			get { return (Brush)GetValue(StrokeProperty); }
			set { SetValue(StrokeProperty, value); }
		}
		static void OnStrokeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			Marker tmpl = (Marker)o;
			tmpl.InvalidateVisual();
		}

		public double StrokeThickness
		{
			get { return (double)GetValue(StrokeThicknessProperty); }
			set { SetValue(StrokeThicknessProperty, value); }
		}
		static void OnStrokeThicknessChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			Marker tmpl = (Marker)o;
			tmpl.InvalidateVisual();
		}

		public Brush Fill
		{
			get { return (Brush)GetValue(FillProperty); }
			set { SetValue(FillProperty, value); }
		}
		static void OnFillChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			Marker tmpl = (Marker)o;
			tmpl.InvalidateVisual();
		}

		public bool UseHotSpot
		{
			get { return (bool)GetValue(UseHotSpotProperty); }
			set { SetValue(UseHotSpotProperty, value); }
		}
		static void OnUseHotSpotChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			Marker tmpl = (Marker)o;
			tmpl.InvalidateVisual();
		}

		public bool ScaleStrokeThickness
		{
			get { return (bool)GetValue(ScaleStrokeThicknessProperty); }
			set { SetValue(ScaleStrokeThicknessProperty, value); }
		}
		static void OnScaleStrokeThicknessChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			Marker tmpl = (Marker)o;
			tmpl.InvalidateVisual();
		}

		public double InternalStrokeThickness
		{
			get { return (double)GetValue(InternalStrokeThicknessProperty); }
			set { SetValue(InternalStrokeThicknessProperty, value); }
		}
		static void OnInternalStrokeThicknessChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			Marker tmpl = (Marker)o;
		}

		#endregion

		#region Helper functions

		Canvas MarkerCanvas
		{
			get
			{
				return Content as Canvas;
			}
		}

		void InvalidateVisual()
		{
			// The flag stays set until CreateVisual runs, so repeated calls before then queue only
			// one rebuild through DispatcherQueue.
			if (!visualCreationScheduled)
			{
				visualCreationScheduled = true;
				DispatcherQueue.Current.QueueMethod(CreateVisual);
			}
		}

		void CreateVisual()
		{
			// The flag is cleared first, so a property changed during or after this build queues a
			// fresh one.
			visualCreationScheduled = false;
			Canvas templateContent = new Canvas();
			DataTemplate dataTemplate = Template as DataTemplate;
			// When Template is null, the existing Content stays in place unchanged.
			if (dataTemplate != null)
			{
				try
				{
					// A fresh canvas instance is loaded on every rebuild. A template whose root is
					// not a Canvas leaves Content untouched.
					templateContent = dataTemplate.LoadContent() as Canvas;
					if (templateContent != null)
					{
						// Setting the DataContext to the marker lets template elements bind to
						// Stroke, Fill and InternalStrokeThickness.
						templateContent.DataContext = this;
						templateContent.HorizontalAlignment = HorizontalAlignment.Left;
						templateContent.VerticalAlignment = VerticalAlignment.Top;
						xTemplate = (double)templateContent.GetValue(Canvas.LeftProperty);
						yTemplate = (double)templateContent.GetValue(Canvas.TopProperty);
						wTemplate = templateContent.Width;
						hTemplate = templateContent.Height;

						// The template's own offset is moved into the transform by ComputeLayout,
						// so the canvas itself sits at the marker's origin.
						templateContent.SetValue(Canvas.LeftProperty, 0.0);
						templateContent.SetValue(Canvas.TopProperty, 0.0);

						Content = templateContent;
						ComputeLayout();
					}
				}
				catch (Exception e)
				{
					// Errors from loading or from ComputeLayout are rethrown with the template's
					// text attached.
					throw new Exception("Marker template cannot load content: " + e.Message + "\n" + dataTemplate.ToString());
				}
			}
		}

		/// <summary>
		/// For example, a 10×10 template shown at 20×30 gives scaleX 2 and scaleY 3. The larger
		/// scale, 3, turns a StrokeThickness of 1.5 into an InternalStrokeThickness of 0.5, which
		/// is drawn 1.5 wide after scaling on the longer axis. A zero or negative scale yields a
		/// thickness of 0.
		/// </summary>
		void ComputeLayout()
		{
			if (MarkerCanvas != null)
			{
				scaleX = width / wTemplate;
				scaleY = height / hTemplate;

				double scale = Math.Max(scaleX, scaleY);
				InternalStrokeThickness = scale <= 0 ? 0.0 : StrokeThickness / scale;

				if (UseHotSpot)
				{
					// The canvas is scaled about the hot spot, so the hot spot stays fixed, and
					// then shifted by the template offset so it lands on the marker origin. For
					// example, xTemplate 5 with scaleX 2 leaves x 5 at 5, then moves it to 0.
					ScaleTransform scaleTransform = new ScaleTransform() { CenterX = xTemplate, CenterY = yTemplate, ScaleX = scaleX, ScaleY = scaleY };
					TranslateTransform translateTransform = new TranslateTransform() { X = -xTemplate, Y = -yTemplate };
					TransformGroup transform = new TransformGroup();
					transform.Children.Add(scaleTransform);
					transform.Children.Add(translateTransform);
					MarkerCanvas.RenderTransform = transform;
				}
				else
				{
					MarkerCanvas.RenderTransform = new ScaleTransform() { ScaleX = scaleX, ScaleY = scaleY };
				}
			}
		}

		void UpdateVisual()
		{
			// The first size change after construction builds the canvas; later ones only
			// recompute the transform.
			if (MarkerCanvas == null)
			{
				CreateVisual();
			}
			else
			{
				ComputeLayout();
			}
		}

		#endregion
	}

	#endregion
}
