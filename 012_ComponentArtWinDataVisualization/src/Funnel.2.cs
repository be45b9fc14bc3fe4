/*
 * Draws a funnel chart as a WPF Grid: the middle column holds the segment canvases, and the two
 * auto-sized outer columns hold side annotations. Segments start as four fixed entries built in
 * the constructor, then come from DataSource. A DataSourceProvider or IListSource is unwrapped to
 * its data, and each enumerated item becomes a FunnelSegment chained to the next through Next.
 * Most property changes go through QueueUpdateVisual, which posts a single UpdateVisual to the
 * dispatcher. UpdateVisual refreshes colors, lays out segment heights in RenderFunnel and hands
 * the control to FunellLabelsAndBackground. Nothing is laid out until Loaded has run and
 * SizeChanged has given a positive size, and each layout can restart an animation that runs from
 * the last segment to the first before fading in the side canvases.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using ComponentArt.Win.DataVisualization.Utils;
using ComponentArt.Win.DataVisualization.Debug;

namespace ComponentArt.Win.DataVisualization.Charting
{
	public class Funnel : Grid, IControl, IDisposable, IThemable, IPalettizable
	{
		#region Construction 

		/// <summary>
		/// The grid and canvases must exist before anything renders, and Geometry must exist before
		/// any dependency-property callback runs, because those callbacks write into it. The three
		/// relative values are percentages turned into fractions, so the defaults 25, 25 and 1
		/// become 0.25, 0.25 and 0.01, the same scaling the change callbacks apply with / 100.
		/// </summary>
		public Funnel()
		{
			InitializeStructure();

			Geometry = new FunnelGeometry();
			Geometry.RelativeNeckHeight = RelativeNeckHeight * .01;
			Geometry.RelativeNeckRadius = RelativeNeckRadius * .01;
			Geometry.RelativeSegmentGap = RelativeSegmentGap * .01;
			// An empty Size makes RenderFunnel return at once until SizeChanged reports a usable
			// size.
			Size = Size.Empty;
			IsLoaded = false;

			SizeChanged += new SizeChangedEventHandler(Funnel_SizeChanged);
			Loaded += new RoutedEventHandler(Funnel_Loaded);

			SetupInternalVisibility();

			// Gives the control segments to draw before a DataSource is set; assigning a
			// DataSource replaces the whole collection.
			CreateTestSegments();
		}
		public void Dispose()
		{
		}
		/// <summary>
		/// Runs once, because the handler detaches itself first. Palette and theme are applied
		/// before IsLoaded turns true, so the first UpdateVisual, called directly rather than
		/// queued, renders with both in place. The license check comes after that first render.
		/// </summary>
		void Funnel_Loaded(object sender, RoutedEventArgs e)
		{
			Loaded -= new RoutedEventHandler(Funnel_Loaded);

			Palette.UpdateEffectivePalette(this);
			Theming.UpdateTheme(this);

			IsLoaded = true;
			UpdateVisual();

			Licensing.VerifyLicense(this);
		}
		/// <summary>
		/// Sizes that are empty, NaN, or not positive in either dimension are ignored, so Size
		/// keeps its last usable value. For example, a change to 0 by 300 leaves the previous size
		/// and triggers no redraw.
		/// </summary>
		void Funnel_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			var newSize = e.NewSize;
			if (!newSize.IsEmpty &&
				!Double.IsNaN(newSize.Width) && !Double.IsNaN(newSize.Height) &&
				newSize.Width > 0 && newSize.Height > 0)
			{
				Size = newSize;

				UpdateVisual();
			}
		}
		/// <summary>
		/// Every segment shares the control's single Geometry and points back to the control. The
		/// loop then links each segment to its successor, so with four segments Next is set on the
		/// first three and stays null on the last.
		/// </summary>
		void CreateTestSegments()
		{
			Segments = new FunnelSegments();
			Segments.Add(new FunnelSegment { Value = 450, Label = "Step 1", Geometry = Geometry, SideColor = Colors.Blue, Funnel = this });
			Segments.Add(new FunnelSegment { Value = 190, Label = "Step 2", Geometry = Geometry, SideColor = Colors.Green, Funnel = this });
			Segments.Add(new FunnelSegment { Value =  60, Label = "Step 3", Geometry = Geometry, SideColor = Colors.Orange, Funnel = this });
			Segments.Add(new FunnelSegment { Value =  20, Label = "Step 4", Geometry = Geometry, SideColor = Colors.Red, Funnel = this });

			for (int i = 0; i < Segments.Count - 1; i++)
				Segments[i].Next = Segments[i + 1];
		}
		/// <summary>
		/// Columns 0 and 2 are Auto and size to the left and right annotation canvases, while
		/// column 1 keeps the default star width and takes the remaining space. Child order sets
		/// drawing order: BackgroundCanvas, which keeps the default column 0, is drawn beneath the
		/// rest, and CenterCanvas sits on top of Canvas in the shared middle column.
		/// </summary>
		void InitializeStructure()
		{
			Column0 = new ColumnDefinition();
			Column1 = new ColumnDefinition();
			Column2 = new ColumnDefinition();
			this.ColumnDefinitions.Add(Column0);
			this.ColumnDefinitions.Add(Column1);
			this.ColumnDefinitions.Add(Column2);

			Column0.Width = GridLength.Auto;
			Column2.Width = GridLength.Auto;

			BackgroundCanvas = new Canvas();
			Canvas = new Canvas();
			LeftCanvas = new Canvas();
			CenterCanvas = new Canvas();
			RightCanvas = new Canvas();

			this.Children.Add(BackgroundCanvas);
			this.Children.Add(Canvas);
			this.Children.Add(LeftCanvas);
			this.Children.Add(CenterCanvas);
			this.Children.Add(RightCanvas);

			LeftCanvas.SetValue(Grid.ColumnProperty, 0);
			Canvas.SetValue(Grid.ColumnProperty, 1);
			CenterCanvas.SetValue(Grid.ColumnProperty, 1);
			RightCanvas.SetValue(Grid.ColumnProperty, 2);
		}
		#endregion
		#region Properties

		/// <summary>
		/// Gets or sets the palette for this control.
		/// For the control to use the palette, it should be acceded through the <see cref="P:EffectivePalette"/>.
		/// </summary>
		public Palette Palette
		{
			get { return (Palette)GetValue(PaletteProperty); }
			set { SetValue(PaletteProperty, value); }
		}
		public static readonly DependencyProperty PaletteProperty =
			DependencyProperty.Register("Palette",
			typeof(Palette),
			typeof(Funnel),
			new PropertyMetadata(new PropertyChangedCallback(OnPaletteChanged)));
		/// <summary>
		/// Re-resolves the effective palette after Palette changes. The redraw is queued, so
		/// several changes in a row cost one render.
		/// </summary>
		private static void OnPaletteChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var c = (Funnel)o;
			Palette.UpdateEffectivePalette(c);
			c.QueueUpdateVisual();
		}
		/// <summary>
		/// Gets the effective or resolved palette for this control.
		/// If the <see cref="P:Palette"/> is set/overriden, that is the effective palette,
		/// otherwise the effective palette is searched and resolved starting from this control and up in the visual tree.
		/// </summary>
		public Palette EffectivePalette
		{
			get { return (Palette)GetValue(EffectivePaletteProperty); }
			set { SetValue(EffectivePaletteProperty, value); }
		}
		public static readonly DependencyProperty EffectivePaletteProperty =
			DependencyProperty.Register("EffectivePalette",
			typeof(Palette),
			typeof(Funnel),
			new PropertyMetadata(new PropertyChangedCallback(OnEffectivePaletteChanged)));
		/// <summary>
		/// Clearing segmentColors drops the colors taken from the old palette; GetSegmentColors
		/// fetches them again from the new one before the next render.
		/// </summary>
		private static void OnEffectivePaletteChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var c = (Funnel)o;
			c.InternalPalette = (Palette)e.NewValue;
			c.segmentColors = null;
			c.QueueUpdateVisual();
		}
		public ChartAppearance Appearance
		{
			get { return (ChartAppearance)GetValue(AppearanceProperty); }
			set { SetValue(AppearanceProperty, value); }
		}
		public static readonly DependencyProperty AppearanceProperty =
			DependencyProperty.Register("Appearance",
			typeof(ChartAppearance),
			typeof(Funnel),
			new PropertyMetadata(new ChartAppearance(),
				new PropertyChangedCallback(OnAppearanceChanged)));
		private static void OnAppearanceChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var c = (Funnel)o;
			c.QueueUpdateVisual();
		}

		public string Theme
		{
			get { return (string)GetValue(ThemeProperty); }
			set { SetValue(ThemeProperty, value); }
		}
		public static readonly DependencyProperty ThemeProperty =
			DependencyProperty.Register("Theme",
			typeof(string),
			typeof(Funnel),
			new PropertyMetadata(new PropertyChangedCallback(OnThemeChanged)));
		/// <summary>
		/// Theme and ThemeVariant changes go only through Theming.UpdateTheme; no redraw is queued
		/// here.
		/// </summary>
		private static void OnThemeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var c = (Funnel)o;
			Theming.UpdateTheme(c);
		}

		public ThemeVariant? ThemeVariant
		{
			get { return (ThemeVariant?)GetValue(ThemeVariantProperty); }
			set { SetValue(ThemeVariantProperty, value); }
		}
		public static readonly DependencyProperty ThemeVariantProperty =
			DependencyProperty.Register("ThemeVariant",
			typeof(ThemeVariant?),
			typeof(Funnel),
			new PropertyMetadata(new PropertyChangedCallback(OnThemeVariantChanged)));
		private static void OnThemeVariantChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var c = (Funnel)o;
			Theming.UpdateTheme(c);
		}




		public object DataSource
		{
			get { return (object)GetValue(DataSourceProperty); }
			set { SetValue(DataSourceProperty, value); }
		}
		public static readonly DependencyProperty DataSourceProperty =
			DependencyProperty.Register("DataSource",
			typeof(object),
			typeof(Funnel),
			new PropertyMetadata(new PropertyChangedCallback(OnDataSourceChanged)));
		/// <summary>
		/// Detaching DataChanged from a replaced DataSourceProvider stops it from rebuilding this
		/// control's segments later. Collection-change handlers are detached inside
		/// HandleDataSource.
		/// </summary>
		private static void OnDataSourceChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var c = (Funnel)o;
			if (e.OldValue is DataSourceProvider)
				(e.OldValue as DataSourceProvider).DataChanged -= c.DataSource_DataChanged;
			c.HandleDataSource();
		}

		public string ValuePath
		{
			get { return (String)GetValue(ValuePathProperty); }
			set { SetValue(ValuePathProperty, value); }
		}
		public static readonly DependencyProperty ValuePathProperty =
			DependencyProperty.Register("ValuePath",
			typeof(String),
			typeof(Funnel),
			new PropertyMetadata(null, new PropertyChangedCallback(OnValuePathChanged)));
		/// <summary>
		/// Paths are bound into each segment's DataLinks only when the segment is created, so any
		/// path change rebuilds every segment from the current data.
		/// </summary>
		private static void OnValuePathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var c = (Funnel)o;
			c.CreateSegmentsFromDataSource();
		}
		public string LabelPath
		{
			get { return (String)GetValue(LabelPathProperty); }
			set { SetValue(LabelPathProperty, value); }
		}
		public static readonly DependencyProperty LabelPathProperty =
			DependencyProperty.Register("LabelPath",
			typeof(String),
			typeof(Funnel),
			new PropertyMetadata(null, new PropertyChangedCallback(OnLabelPathChanged)));
		private static void OnLabelPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var c = (Funnel)o;
			c.CreateSegmentsFromDataSource();
		}

		public string ColorPath
		{
			get { return (String)GetValue(ColorPathProperty); }
			set { SetValue(ColorPathProperty, value); }
		}
		public static readonly DependencyProperty ColorPathProperty =
			DependencyProperty.Register("ColorPath",
			typeof(String),
			typeof(Funnel),
			new PropertyMetadata(null, new PropertyChangedCallback(OnColorPathChanged)));
		private static void OnColorPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var c = (Funnel)o;
			c.CreateSegmentsFromDataSource();
		}
		public string InnerColorPath
		{
			get { return (String)GetValue(InnerColorPathProperty); }
			set { SetValue(InnerColorPathProperty, value); }
		}
		public static readonly DependencyProperty InnerColorPathProperty =
			DependencyProperty.Register("InnerColorPath",
			typeof(String),
			typeof(Funnel),
			new PropertyMetadata(null, new PropertyChangedCallback(OnInnerColorPathChanged)));
		private static void OnInnerColorPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var c = (Funnel)o;
			c.CreateSegmentsFromDataSource();
		}


		public double RelativeNeckRadius
		{
			get { return (double)GetValue(RelativeNeckRadiusProperty); }
			set { SetValue(RelativeNeckRadiusProperty, value); }
		}
		public static readonly DependencyProperty RelativeNeckRadiusProperty =
			DependencyProperty.Register("RelativeNeckRadius",
			typeof(double),
			typeof(Funnel),
			new PropertyMetadata(25.0,
				OnRelativeNeckRadiusChanged));
		/// <summary>
		/// The value is a percentage: 25 becomes 0.25 in Geometry, and 50 becomes 0.5.
		/// </summary>
		private static void OnRelativeNeckRadiusChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var c = (Funnel)o;
			c.Geometry.RelativeNeckRadius = (double)e.NewValue / 100.0;
			c.QueueUpdateVisual();
		}


		public double RelativeNeckHeight
		{
			get { return (double)GetValue(RelativeNeckHeightProperty); }
			set { SetValue(RelativeNeckHeightProperty, value); }
		}
		public static readonly DependencyProperty RelativeNeckHeightProperty =
			DependencyProperty.Register("RelativeNeckHeight",
			typeof(double),
			typeof(Funnel),
			new PropertyMetadata(25.0,
				OnRelativeNeckHeightChanged));
		private static void OnRelativeNeckHeightChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var c = (Funnel)o;
			c.Geometry.RelativeNeckHeight = (double)e.NewValue / 100.0;
			c.QueueUpdateVisual();
		}

		public double RelativeSegmentGap
		{
			get { return (double)GetValue(RelativeSegmentGapProperty); }
			set { SetValue(RelativeSegmentGapProperty, value); }
		}
		public static readonly DependencyProperty RelativeSegmentGapProperty =
			DependencyProperty.Register("RelativeSegmentGap",
			typeof(double),
			typeof(Funnel),
			new PropertyMetadata(1.0,
				OnRelativeSegmentGapChanged));
		private static void OnRelativeSegmentGapChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var c = (Funnel)o;
			c.Geometry.RelativeSegmentGap = (double)e.NewValue / 100.0;
			c.QueueUpdateVisual();
		}

		public double BackgroundAreasSeparatorHeight
		{
			get { return (double)GetValue(BackgroundAreasSeparatorHeightProperty); }
			set { SetValue(BackgroundAreasSeparatorHeightProperty, value); }
		}
		public static readonly DependencyProperty BackgroundAreasSeparatorHeightProperty =
			DependencyProperty.Register("BackgroundAreasSeparatorHeight",
			typeof(double),
			typeof(Funnel),
			new PropertyMetadata(3.0,
				OnBackgroundAreasSeparatorHeightChanged));
		private static void OnBackgroundAreasSeparatorHeightChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var c = (Funnel)o;
			c.QueueUpdateVisual();
		}
		public bool Is3D
		{
			get { return (bool)GetValue(Is3DProperty); }
			set { SetValue(Is3DProperty, value); }
		}
		public static readonly DependencyProperty Is3DProperty =
			DependencyProperty.Register("Is3D",
			typeof(bool),
			typeof(Funnel),
			new PropertyMetadata(true,
				OnIs3DChanged));
		private static void OnIs3DChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var c = (Funnel)o;
			// True maps to RadiusRatio 0.2 and false to 0. UpdateVisual reapplies the same mapping
			// on every render, so Geometry matches Is3D even when this callback has not run.
			c.Geometry.RadiusRatio = (bool)e.NewValue ? 0.2 : 0;
			c.QueueUpdateVisual();
		}

		public bool HasReflection
		{
			get { return (bool)GetValue(HasReflectionProperty); }
			set { SetValue(HasReflectionProperty, value); }
		}
		public static readonly DependencyProperty HasReflectionProperty =
			DependencyProperty.Register("HasReflection",
			typeof(bool),
			typeof(Funnel),
			new PropertyMetadata(true,
				OnHasReflectionChanged));
		private static void OnHasReflectionChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var c = (Funnel)o;
			c.Geometry.HasReflection = (bool)e.NewValue;
			c.QueueUpdateVisual();
		}

		public bool ShowCenterLabels
		{
			get { return (bool)GetValue(ShowCenterLabelsProperty); }
			set { SetValue(ShowCenterLabelsProperty, value); }
		}
		public static readonly DependencyProperty ShowCenterLabelsProperty =
			DependencyProperty.Register("ShowCenterLabels",
			typeof(bool),
			typeof(Funnel),
			new PropertyMetadata(true,
				OnShowCenterLabelsChanged));
		private static void OnShowCenterLabelsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var c = (Funnel)o;
			c.QueueUpdateVisual();
		}
		public bool ShowLeftLabels
		{
			get { return (bool)GetValue(ShowLeftLabelsProperty); }
			set { SetValue(ShowLeftLabelsProperty, value); }
		}
		public static readonly DependencyProperty ShowLeftLabelsProperty =
			DependencyProperty.Register("ShowLeftLabels",
			typeof(bool),
			typeof(Funnel),
			new PropertyMetadata(
				OnShowLeftLabelsChanged));
		private static void OnShowLeftLabelsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var c = (Funnel)o;
			c.QueueUpdateVisual();
		}
		public bool ShowRightLabels
		{
			get { return (bool)GetValue(ShowRightLebelsProperty); }
			set { SetValue(ShowRightLebelsProperty, value); }
		}
		public static readonly DependencyProperty ShowRightLebelsProperty =
			DependencyProperty.Register("ShowRightLabels",
			typeof(bool),
			typeof(Funnel),
			new PropertyMetadata(
				OnShowRightLebelsChanged));
		private static void OnShowRightLebelsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var c = (Funnel)o;
			c.QueueUpdateVisual();
		}
		public bool ShowLeftStripes
		{
			get { return (bool)GetValue(ShowLeftStripesProperty); }
			set { SetValue(ShowLeftStripesProperty, value); }
		}
		public static readonly DependencyProperty ShowLeftStripesProperty =
			DependencyProperty.Register("ShowLeftStripes",
			typeof(bool),
			typeof(Funnel),
			new PropertyMetadata(
				OnShowLeftStripesChanged));
		private static void OnShowLeftStripesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var c = (Funnel)o;
			c.QueueUpdateVisual();
		}
		public bool ShowRightStripes
		{
			get { return (bool)GetValue(ShowRightStripesProperty); }
			set { SetValue(ShowRightStripesProperty, value); }
		}
		public static readonly DependencyProperty ShowRightStripesProperty =
			DependencyProperty.Register("ShowRightStripes",
			typeof(bool),
			typeof(Funnel),
			new PropertyMetadata(
				OnShowRightStripesChanged));
		private static void OnShowRightStripesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var c = (Funnel)o;
			c.QueueUpdateVisual();
		}

		public bool ShowLeftSegmentLines
		{
			get { return (bool)GetValue(ShowLeftSegmentLinesProperty); }
			set { SetValue(ShowLeftSegmentLinesProperty, value); }
		}
		public static readonly DependencyProperty ShowLeftSegmentLinesProperty =
			DependencyProperty.Register("ShowLeftSegmentLines",
			typeof(bool),
			typeof(Funnel),
			new PropertyMetadata(
				OnShowLeftSegmentLinesChanged));
		private static void OnShowLeftSegmentLinesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var c = (Funnel)o;
			c.UpdateVisual();
		}
		public bool ShowRightSegmentLines
		{
			get { return (bool)GetValue(ShowRightSegmentLinesProperty); }
			set { SetValue(ShowRightSegmentLinesProperty, value); }
		}
		public static readonly DependencyProperty ShowRightSegmentLinesProperty =
			DependencyProperty.Register("ShowRightSegmentLines",
			typeof(bool),
			typeof(Funnel),
			new PropertyMetadata(
				OnShowRightSegmentLinesChanged));
		private static void OnShowRightSegmentLinesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var c = (Funnel)o;
			c.QueueUpdateVisual();
		}

		public Brush LeftStripesBrush
		{
			get { return (Brush)GetValue(LeftStripesBrushProperty); }
			set { SetValue(LeftStripesBrushProperty, value); }
		}
		public static readonly DependencyProperty LeftStripesBrushProperty =
			DependencyProperty.Register("LeftStripesBrush",
			typeof(Brush),
			typeof(Funnel),
			new PropertyMetadata(
				OnLeftStripesBrushChanged));
		private static void OnLeftStripesBrushChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var c = (Funnel)o;
			c.QueueUpdateVisual();
		}

		public ComponentArt.Win.DataVisualization.Common.ColorShiftGradient LeftStripesShiftGradient
		{
			get { return (ComponentArt.Win.DataVisualization.Common.ColorShiftGradient)GetValue(LeftStripesShiftGradientProperty); }
			set { SetValue(LeftStripesShiftGradientProperty, value); }
		}
		public static readonly DependencyProperty LeftStripesShiftGradientProperty =
			DependencyProperty.Register("LeftStripesShiftGradient",
			typeof(ComponentArt.Win.DataVisualization.Common.ColorShiftGradient),
			typeof(Funnel),
			 new PropertyMetadata(
				OnLeftStripesShiftGradientChanged));
		private static void OnLeftStripesShiftGradientChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var c = (Funnel)o;
		}

		public bool LeftStripesUseSegmentColor
		{
			get { return (bool)GetValue(LeftStripesUseSegmentColorProperty); }
			set { SetValue(LeftStripesUseSegmentColorProperty, value); }
		}
		public static readonly DependencyProperty LeftStripesUseSegmentColorProperty =
			DependencyProperty.Register("LeftStripesUseSegmentColor",
			typeof(bool),
			typeof(Funnel),
			new PropertyMetadata(
				OnLeftStripesUseSegmentColorChanged));
		private static void OnLeftStripesUseSegmentColorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var c = (Funnel)o;
		}


		public Brush RightStripesBrush
		{
			get { return (Brush)GetValue(RightStripesBrushProperty); }
			set { SetValue(RightStripesBrushProperty, value); }
		}
		public static readonly DependencyProperty RightStripesBrushProperty =
			DependencyProperty.Register("RightStripesBrush",
			typeof(Brush),
			typeof(Funnel),
			new PropertyMetadata(
				OnRightStripesBrushChanged));
		private static void OnRightStripesBrushChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var c = (Funnel)o;
			c.QueueUpdateVisual();
		}

		public ComponentArt.Win.DataVisualization.Common.ColorShiftGradient RightStripesShiftGradient
		{
			get { return (ComponentArt.Win.DataVisualization.Common.ColorShiftGradient)GetValue(RightStripesShiftGradientProperty); }
			set { SetValue(RightStripesShiftGradientProperty, value); }
		}
		public static readonly DependencyProperty RightStripesShiftGradientProperty =
			DependencyProperty.Register("RightStripesShiftGradient",
			typeof(ComponentArt.Win.DataVisualization.Common.ColorShiftGradient),
			typeof(Funnel),
			 new PropertyMetadata(
				OnRightStripesShiftGradientChanged));
		private static void OnRightStripesShiftGradientChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var c = (Funnel)o;
		}

		public Brush LeftSegmentLinesBrush
		{
			get { return (Brush)GetValue(LeftSegmentLinesBrushProperty); }
			set { SetValue(LeftSegmentLinesBrushProperty, value); }
		}
		public static readonly DependencyProperty LeftSegmentLinesBrushProperty =
			DependencyProperty.Register("LeftSegmentLinesBrush",
			typeof(Brush),
			typeof(Funnel),
			new PropertyMetadata(
				OnLeftSegmentLinesBrushChanged));
		private static void OnLeftSegmentLinesBrushChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var c = (Funnel)o;
			c.QueueUpdateVisual();
		}


		public Brush RightSegmentLinesBrush
		{
			get { return (Brush)GetValue(RightSegmentLinesBrushProperty); }
			set { SetValue(RightSegmentLinesBrushProperty, value); }
		}
		public static readonly DependencyProperty RightSegmentLinesBrushProperty =
			DependencyProperty.Register("RightSegmentLinesBrush",
			typeof(Brush),
			typeof(Funnel),
			new PropertyMetadata(
				OnRightSegmentLinesBrushChanged));
		private static void OnRightSegmentLinesBrushChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var c = (Funnel)o;
			c.QueueUpdateVisual();
		}

		public bool RightStripesUseSegmentColor
		{
			get { return (bool)GetValue(RightStripesUseSegmentColorProperty); }
			set { SetValue(RightStripesUseSegmentColorProperty, value); }
		}
		public static readonly DependencyProperty RightStripesUseSegmentColorProperty =
			DependencyProperty.Register("RightStripesUseSegmentColor",
			typeof(bool),
			typeof(Funnel),
			new PropertyMetadata(
				OnRightStripesUseSegmentColorChanged));
		private static void OnRightStripesUseSegmentColorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var c = (Funnel)o;
		}

		public DataTemplate CenterLabelsTemplate
		{
			get { return (DataTemplate)GetValue(CenterLabelsTemplateProperty); }
			set { SetValue(CenterLabelsTemplateProperty, value); }
		}
		public static readonly DependencyProperty CenterLabelsTemplateProperty =
			DependencyProperty.Register("CenterLabelsTemplate",
			typeof(DataTemplate),
			typeof(Funnel),
			new PropertyMetadata(
				OnCenterLabelsTemplateChanged));
		private static void OnCenterLabelsTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var c = (Funnel)o;
			c.QueueUpdateVisual();
		}

		public DataTemplate LeftLabelsTemplate
		{
			get { return (DataTemplate)GetValue(LeftLabelsTemplateProperty); }
			set { SetValue(LeftLabelsTemplateProperty, value); }
		}
		public static readonly DependencyProperty LeftLabelsTemplateProperty =
			DependencyProperty.Register("LeftLabelsTemplate",
			typeof(DataTemplate),
			typeof(Funnel),
			new PropertyMetadata(
				OnLeftLabelsTemplateChanged));
		private static void OnLeftLabelsTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var c = (Funnel)o;
			c.QueueUpdateVisual();
		}

		public DataTemplate RightLabelsTemplate
		{
			get { return (DataTemplate)GetValue(RightLabelsTemplateProperty); }
			set { SetValue(RightLabelsTemplateProperty, value); }
		}
		public static readonly DependencyProperty RightLabelsTemplateProperty =
			DependencyProperty.Register("RightLabelsTemplate",
			typeof(DataTemplate),
			typeof(Funnel),
			new PropertyMetadata(
				OnRightLabelsTemplateChanged));
		private static void OnRightLabelsTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var c = (Funnel)o;
			c.QueueUpdateVisual();
		}

		public DataTemplate PopupIndexTemplate
		{
			get { return (DataTemplate)GetValue(PopupIndexTemplateProperty); }
			set { SetValue(PopupIndexTemplateProperty, value); }
		}
		public static readonly DependencyProperty PopupIndexTemplateProperty =
			DependencyProperty.Register("PopupIndexTemplate",
			typeof(DataTemplate),
			typeof(Funnel),
			new PropertyMetadata(
				OnPopupIndexTemplateChanged));
		private static void OnPopupIndexTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var c = (Funnel)o;
		}

		public DataTemplate PopupValueTemplate
		{
			get { return (DataTemplate)GetValue(PopupValueTemplateProperty); }
			set { SetValue(PopupValueTemplateProperty, value); }
		}
		public static readonly DependencyProperty PopupValueTemplateProperty =
			DependencyProperty.Register("PopupValueTemplate",
			typeof(DataTemplate),
			typeof(Funnel),
			new PropertyMetadata(
				OnPopupValueTemplateChanged));
		private static void OnPopupValueTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var c = (Funnel)o;
		}


		public bool EnableAnimation
		{
			get { return (bool)GetValue(EnableANimationProperty); }
			set { SetValue(EnableANimationProperty, value); }
		}
		public static readonly DependencyProperty EnableANimationProperty =
			DependencyProperty.Register("EnableAnimation",
			typeof(bool),
			typeof(Funnel),
			new PropertyMetadata(true,
				OnEnableAnimationChanged));
		private static void OnEnableAnimationChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var c = (Funnel)o;
		}

		public TimeSpan AnimationDuration
		{
			get { return (TimeSpan)GetValue(AnimationDurationProperty); }
			set { SetValue(AnimationDurationProperty, value); }
		}
		public static readonly DependencyProperty AnimationDurationProperty =
			DependencyProperty.Register("AnimationDuration",
			typeof(TimeSpan),
			typeof(Funnel),
			new PropertyMetadata(TimeSpan.FromSeconds(1),
				OnAnimationDurationChanged));
		private static void OnAnimationDurationChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var c = (Funnel)o;
		}
		public double SegmentAnimationOverlap
		{
			get { return (double)GetValue(SegmentAnimationOverlapProperty); }
			set { SetValue(SegmentAnimationOverlapProperty, value); }
		}
		public static readonly DependencyProperty SegmentAnimationOverlapProperty =
			DependencyProperty.Register("SegmentAnimationOverlap",
			typeof(double),
			typeof(Funnel),
			new PropertyMetadata(0.85,
				OnSegmentAnimationOverlapChanged));
		private static void OnSegmentAnimationOverlapChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var c = (Funnel)o;
		}
		/// <summary>
		/// Restarts the animation for the current segments without laying them out again; it does
		/// nothing when EnableAnimation is false.
		/// </summary>
		public void Animate()
		{
			ScheduleAnimation();
		}
		#endregion
		#region Internal

		internal ColumnDefinition Column0 { get; private set; }
		internal ColumnDefinition Column1 { get; private set; }
		internal ColumnDefinition Column2 { get; private set; }
		internal Canvas Canvas { get; private set; }
		internal Canvas CenterCanvas { get; private set; }
		internal Canvas LeftCanvas { get; private set; }
		internal Canvas RightCanvas { get; private set; }
		internal Canvas BackgroundCanvas { get; private set; }


		internal FunnelSegments Segments { get; set; }
		internal FunnelGeometry Geometry { get; private set; }

		/// <summary>
		/// Subtracted from Size.Width in RenderFunnel to get the width left for the funnel itself.
		/// </summary>
		internal double LeftAnnotationsWidth { get; set; }
		internal double RightAnnotationsWidth { get; set; }

		/// <summary>
		/// Last usable size of the control; RenderFunnel does nothing while it is Empty.
		/// </summary>
		internal Size Size { get; set; }
		internal bool IsLoaded { get; set; }

		// refreshes the size and visual when the control becomes visible again
		void SetupInternalVisibility()
		{
			// binds the Visibility value to InternalVisibility
			internalVisibilityBinding = new Binding("Visibility");
			internalVisibilityBinding.Source = this;
			// Binding Visibility onto InternalVisibility routes every visibility change through
			// OnInternalVisibilityChanged.
			SetBinding(InternalVisibilityProperty, internalVisibilityBinding);
		}
		internal Visibility InternalVisibility
		{
			get { return (Visibility)GetValue(InternalVisibilityProperty); }
			set { SetValue(InternalVisibilityProperty, value); }
		}
		internal static readonly DependencyProperty InternalVisibilityProperty =
			DependencyProperty.Register("InternalVisibility",
			typeof(Visibility),
			typeof(Funnel),
			new PropertyMetadata(
				OnInternalVisibilityChanged));
		/// <summary>
		/// On becoming Visible, Size is reset from the current ActualWidth and ActualHeight and a
		/// redraw is queued. Changes to Hidden or Collapsed do nothing.
		/// </summary>
		private static void OnInternalVisibilityChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var c = (Funnel)o;
			if ((Visibility)e.NewValue == Visibility.Visible)
			{
				c.Size = new Size(c.ActualWidth, c.ActualHeight);
				c.QueueUpdateVisual();
			}
		}
		DataTemplate centerLabelsTemplate;
		/// <summary>
		/// An explicitly set CenterLabelsTemplate wins. Otherwise the "CenterAnnotation" entry is
		/// loaded from the default templates once and cached in centerLabelsTemplate for this
		/// control.
		/// </summary>
		internal DataTemplate ActualCenterLabelsTemplate
		{
			get
			{
				if (CenterLabelsTemplate != null)
					return CenterLabelsTemplate;

				if (centerLabelsTemplate == null)
				{
					var defaults = GetDefaultDataTemplates();
					centerLabelsTemplate = defaults["CenterAnnotation"] as DataTemplate;
				}
				return centerLabelsTemplate;
			}
		}
		DataTemplate leftLabelsTemplate;
		/// <summary>
		/// Same rule as the center template, using the "LeftAnnotation" default entry and caching
		/// it in leftLabelsTemplate.
		/// </summary>
		internal DataTemplate ActualLeftLabelsTemplate
		{
			get
			{
				if (LeftLabelsTemplate != null)
					return LeftLabelsTemplate;

				if (leftLabelsTemplate == null)
				{
					var defaults = GetDefaultDataTemplates();
					leftLabelsTemplate = defaults["LeftAnnotation"] as DataTemplate;
				}
				return leftLabelsTemplate;
			}
		}

		DataTemplate rightLabelsTemplate;
		/// <summary>
		/// Same rule as the center template, using the "RightAnnotation" default entry and caching
		/// it in rightLabelsTemplate.
		/// </summary>
		internal DataTemplate ActualRightLabelsTemplate
		{
			get
			{
				if (RightLabelsTemplate != null)
					return RightLabelsTemplate;

				if (rightLabelsTemplate == null)
				{
					var defaults = GetDefaultDataTemplates();
					rightLabelsTemplate = defaults["RightAnnotation"] as DataTemplate;
				}
				return rightLabelsTemplate;
			}
		}

		Brush leftStripesBrush = null;
		Brush leftSegmentLinesBrush = null;
		Brush rightStripesBrush = null;
		Brush rightSegmentLinesBrush = null;

		#region Palette

		internal Palette InternalPalette { get; set; }
		#endregion
		#region Theme

		Binding internalVisibilityBinding;

		#endregion
		#region Colors
		/// <summary>
		/// Palette colors for the segments. The field is set to null when the effective palette
		/// changes and refilled by GetSegmentColors.
		/// </summary>
		Color[] segmentColors;
		/// <summary>
		/// Falls back to the palette returned by GetPalette(null) when no effective palette is
		/// resolved. Colors are requested for the current segment count; UpdateVisual calls this
		/// again after Segments is replaced.
		/// </summary>
		internal void GetSegmentColors()
		{
			var palette = EffectivePalette;
			if (palette == null) palette = ComponentArt.Win.DataVisualization.Palette.GetPalette(null);
			segmentColors = palette.GetColors("Charting", "DataPoints", Segments.Count);
		}
		/// <summary>
		/// Wraps the index with modulo, so a shorter color array still covers every segment. With
		/// three colors, segment 4 takes color 4 % 3 = 1.
		/// </summary>
		internal Color ActualSegmentColor(int iSegment)
		{
			return segmentColors[iSegment % segmentColors.Length];
		}
		/// <summary>
		/// A value set on this control, as reported by Utils.IsSet, wins. Otherwise the
		/// "LeftSegmentLinesBrush" entry is read once from DefaultValues and cached in
		/// leftSegmentLinesBrush.
		/// </summary>
		internal Brush ActualLeftSegmentLinesBrush
		{
			get
			{
				if (Utils.IsSet(LeftSegmentLinesBrushProperty, this))
					return LeftSegmentLinesBrush;

				if (leftSegmentLinesBrush == null)
				{
					var defaults = DefaultValues();
					leftSegmentLinesBrush = defaults["LeftSegmentLinesBrush"] as Brush;
				}
				return leftSegmentLinesBrush;
			}
		}
		/// <summary>
		/// Same rule as the left brush, using the "RightSegmentLinesBrush" default entry and
		/// caching it in rightSegmentLinesBrush.
		/// </summary>
		internal Brush ActualRightSegmentLinesBrush
		{
			get
			{
				if (Utils.IsSet(RightSegmentLinesBrushProperty, this))
					return RightSegmentLinesBrush;

				if (rightSegmentLinesBrush == null)
				{
					var defaults = DefaultValues();
					rightSegmentLinesBrush = defaults["RightSegmentLinesBrush"] as Brush;
				}
				return rightSegmentLinesBrush;
			}
		}

		#endregion
		#region Data Source

		/// <summary>
		/// The source currently being read and listened to. It can differ from the DataSource
		/// property once a provider or IListSource has been unwrapped to its data.
		/// </summary>
		object dataSource;
		/// <summary>
		/// The handler last attached to a collection, kept so the same delegate can later be
		/// detached.
		/// </summary>
		NotifyCollectionChangedEventHandler notifyCollectionChangedEventHandler;

		/// <summary>
		/// Detaching has to use the stored delegate and the previous source, or the old collection
		/// would keep rebuilding this control's segments after being replaced.
		/// </summary>
		void HandleDataSource()
		{
			// un-register old, register new
			if (dataSource != null && dataSource is INotifyCollectionChanged)
				(dataSource as INotifyCollectionChanged).CollectionChanged -= notifyCollectionChangedEventHandler;

			// Reading the DataSource property again restores a provider whose Data an earlier
			// unwrap had put in the field.
			dataSource = DataSource;
			if (dataSource is INotifyCollectionChanged)
			{
				notifyCollectionChangedEventHandler = new NotifyCollectionChangedEventHandler(Funnel_CollectionChanged);
				(dataSource as INotifyCollectionChanged).CollectionChanged += notifyCollectionChangedEventHandler;
			}

			CreateSegmentsFromDataSource();
		}

		/// <summary>
		/// Returns when no source is held, so path properties set before DataSource cause no work;
		/// the rebuild happens once DataSource arrives.
		/// </summary>
		void CreateSegmentsFromDataSource()
		{
			if (dataSource == null) return; 

			GetSegmentColors();

			// A DataSourceProvider is replaced by its current Data, and its DataChanged event
			// rebuilds the segments once data arrives. Note that dataSource itself is
			// overwritten here, so the next call no longer sees the provider. Changes to an
			// observable Data collection are tracked as for a collection set as DataSource.
			if (dataSource is DataSourceProvider)
			{
				var dsp = dataSource as DataSourceProvider;
				dataSource = dsp.Data;
				dsp.DataChanged -= new EventHandler(DataSource_DataChanged);
				dsp.DataChanged += new EventHandler(DataSource_DataChanged);
				if (dataSource == null)
					return;
				if (dataSource is INotifyCollectionChanged)
				{
					notifyCollectionChangedEventHandler = new NotifyCollectionChangedEventHandler(Funnel_CollectionChanged);
					(dataSource as INotifyCollectionChanged).CollectionChanged += notifyCollectionChangedEventHandler;
				}
			}
			// An IListSource, such as a DataTable, is replaced by the list it exposes, which is
			// then enumerated.
			if (dataSource is IListSource)
				dataSource = (dataSource as IListSource).GetList();

			var dataSourceAsIEnum = dataSource as IEnumerable;

			// A source that is not enumerable is reported through Utils.ExceptionHandler, and the
			// current segments stay as they are.
			if (dataSourceAsIEnum == null)
			{
				Utils.ExceptionHandler(this, new NotSupportedException("The object type '" + dataSource.GetType().Name + "' cannot be used as funnel data source"));
				return;
			}
			// New segments go into a fresh collection and replace Segments only at the end, so the
			// old set stays whole and drawable until the swap.
			var segments = new FunnelSegments();
			var enumerator = dataSourceAsIEnum.GetEnumerator();

			FunnelSegment prevSegment = null;
			int nSegment = 0;
			while (enumerator.MoveNext())
			{
				var dataItem = enumerator.Current;
				var newSegment = new FunnelSegment{
					Geometry = this.Geometry,
					Funnel = this,
				};

				segments.Add(newSegment);
				newSegment.DataLinks.RegisterLink("Value", ValuePath);

				// Without a color path, the segment takes palette index nSegment, its position in
				// the data; with a path, SideColor is read from the item.
				if (string.IsNullOrEmpty(ColorPath))
					newSegment.SideColorPaletteIndex = nSegment;
				else
					newSegment.DataLinks.RegisterLink("SideColor", ColorPath);

				// Same rule for TopColor, driven by InnerColorPath.
				if (string.IsNullOrEmpty(InnerColorPath))
					newSegment.TopColorPaletteIndex = nSegment;
				else
					newSegment.DataLinks.RegisterLink("TopColor", InnerColorPath);
				
				newSegment.DataLinks.RegisterLink("Label", LabelPath);

				newSegment.DataSource = dataItem;

				// Chains each segment to the one after it, so the last segment's Next stays null.
				if (prevSegment != null)
					prevSegment.Next = newSegment;
				prevSegment = newSegment;
				nSegment++;
			}

			// The render is queued, so a burst of collection changes rebuilds the segments each
			// time but draws them once.
			Segments = segments;
			QueueUpdateVisual();
		}

		#endregion
		#region Event handlers
		/// <summary>
		/// Runs when a provider's data arrives or changes. HandleDataSource reads the DataSource
		/// property again, so the provider is unwrapped to its new Data.
		/// </summary>
		void DataSource_DataChanged(object sender, EventArgs e)
		{
			HandleDataSource();
		}
		/// <summary>
		/// Collection changes rebuild the segments from the changed collection.
		/// </summary>
		void Funnel_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			CreateSegmentsFromDataSource();
		}
		#endregion
		#region Visual update

		/// <summary>
		/// True while a posted UpdateVisual has not yet run; cleared at the start of UpdateVisual.
		/// </summary>
		bool isVisualUpdateQueued = false;
		/// <summary>
		/// Calls made before the dispatcher runs the posted work are ignored, so ten property
		/// changes in one pass give one render. A direct UpdateVisual call also clears the flag,
		/// and the posted call still runs later and renders again.
		/// </summary>
		internal void QueueUpdateVisual()
		{
			if (isVisualUpdateQueued) return;

			isVisualUpdateQueued = true;
			Dispatcher.BeginInvoke(new Action(() => { UpdateVisual(); }));
		}
		/// <summary>
		/// Geometry is refreshed from HasReflection and Is3D and colors are fetched before layout,
		/// because the segments read both while rendering. The final labels-and-background step
		/// runs even when RenderFunnel returns early.
		/// </summary>
		internal void UpdateVisual()
		{
			isVisualUpdateQueued = false;

			Geometry.HasReflection = HasReflection;
			Geometry.RadiusRatio = Is3D ? 0.2 : 0;

			GetSegmentColors();
			RenderFunnel();
			new FunellLabelsAndBackground(this).Render();
		}
		/// <summary>
		/// Lays out segment heights and adds their visuals to Canvas. It returns without touching
		/// the canvas before Loaded, before a usable size, or when there are no segments.
		/// </summary>
		internal void RenderFunnel()
		{
			if (Size.IsEmpty || !IsLoaded || Segments == null || Segments.Count == 0) return;

			// The funnel gets the width the annotation columns leave: a width of 600 with
			// annotation widths 150 and 100 gives 350.
			Geometry.Width = Size.Width - LeftAnnotationsWidth - RightAnnotationsWidth;
			Geometry.Height = Size.Height;
			Geometry.PrepareCoordinates();

			Canvas.Children.Clear();
			Canvas.Width = Size.Width;
			Canvas.Height = Size.Height;

			double sumV = 0.0;
			for (int i = 0; i < Segments.Count; i++)
				sumV += Segments[i].Value;

			// The gap is a fraction of the funnel's span from FunnelH0 to FunnelH1. Each inner
			// boundary gives half the gap to the preceding segment and half to the following one,
			// while the first segment's start and the last segment's end get none.
			var hGap = (Geometry.FunnelH1 - Geometry.FunnelH0) * Geometry.RelativeSegmentGap;

			double prevH1 = 0;
			for (int i = 0; i < Segments.Count; i++)
			{
				Segments[i].H0 = Geometry.H(prevH1) + (i > 0 ? hGap * 0.5 : 0);
				// Each segment's share of the height is its value over the sum of all values. With
				// the sample values 450, 190, 60 and 20 (sum 720), the first segment spans t from
				// 0 to 0.625 and the second from 0.625 to about 0.889. A sum of zero gives
				// equal shares.
				var t = prevH1 + (sumV != 0 ? Segments[i].Value / sumV : 1.0 / Segments.Count);
				Segments[i].H1 = Geometry.H(t) - (i < Segments.Count - 1 ? hGap * 0.5 : 0);
				prevH1 = t;
			}
			// Segments are added from last to first, and later children draw on top, so earlier
			// segments end up above later ones where they overlap. Canvas was cleared above, so
			// each visual normally has no parent and is added again.
			for (int i = Segments.Count - 1; i >= 0; i--)
			{
				Segments[i].Render();
				if (Segments[i].Visual.Parent == null)
					Canvas.Children.Add(Segments[i].Visual);
			}
			// Every layout restarts the animation when EnableAnimation is on.
			ScheduleAnimation();
		}

		void ComputeRelativeHeights()
		{
			double sumV = 0.0;
			for (int i = 0; i < Segments.Count; i++)
				sumV += Segments[i].Value;

			double hAvail = 1 - (Segments.Count - 1) * Geometry.RelativeSegmentGap;
			double prevPos = 0;
		
			for (int i = 0; i < Segments.Count; i++)
			{
				Segments[i].H0 = prevPos;
				var v = Segments[i].Value;
				Segments[i].H1 = prevPos + hAvail * Segments[i].Value / sumV;
				prevPos = Segments[i].H1 + Geometry.RelativeSegmentGap;
			}
		}
		/// <summary>
		/// Loaded from embedded resources on first use and cached in defaultValues for the life of
		/// the control.
		/// </summary>
		internal ResourceDictionary DefaultValues()
		{
			if (defaultValues == null)
				defaultValues = Utils.LoadFromEmbededResources("Funnel.DefaultValues.xaml") as ResourceDictionary;
			return defaultValues;
		}
		/// <summary>
		/// Loads the dictionary on every call; the Actual*LabelsTemplate properties cache what they
		/// take from it.
		/// </summary>
		internal static ResourceDictionary GetDefaultDataTemplates()
		{
			return Utils.LoadFromEmbededResources("Funnel.DefaultDataTemplates.xaml") as ResourceDictionary;
		}
		internal ResourceDictionary defaultValues = null;

		/// <summary>
		/// Holds the animator built by the last read of ActualAnimator; DoAnimation plays this
		/// field.
		/// </summary>
		CompositeAnimator actualAnimator;
		/// <summary>
		/// Builds a new animator on every read. With n segments, each runs for 1000 / (n - (n - 1)
		/// * overlap). With four segments and the default overlap 0.85 that is 1000 / 1.45, about
		/// 689.7, and each segment is appended with a delay of (1 - 0.85) * 689.7, about 103.4.
		/// With overlap 0, both values are 250.
		/// </summary>
		internal Animator ActualAnimator
		{
			get
			{
				actualAnimator = new CompositeAnimator();
				// Clamps the overlap to the range 0 to 1, so 1.5 acts as 1 and -0.2 acts as 0.
				var segmentOverlap = Math.Min(1, Math.Max(0, SegmentAnimationOverlap));
				var compositeAnimator = new CompositeAnimator();
				var delay = 1000.0 / (Segments.Count - (Segments.Count - 1) * segmentOverlap);
				for (int i = 0; i < Segments.Count; i++)
				{
					// Appends segments from the last to the first.
					var nSegment = Segments.Count - i - 1;
					var a = Segments[nSegment].ActualAnimator;
					a.Duration = delay;
					compositeAnimator.AppendWithDelay(a, (1 - segmentOverlap) * delay);
				}
				compositeAnimator.Duration = 1000.0;

				actualAnimator.Add(compositeAnimator);

				// The background fade starts with no added delay. The left canvas gets a delay of
				// 500, and the right canvas is appended with none after it.
				var fa1 = new FadeInAnimator { TargetObject = BackgroundCanvas, Duration = 500.0 };
				actualAnimator.AppendWithDelay(fa1, 0);

				var fa0 = new FadeInAnimator { TargetObject = LeftCanvas, Duration = 500.0 };
				actualAnimator.AppendWithDelay(fa0, 500.0);
				var fa2 = new FadeInAnimator { TargetObject = RightCanvas, Duration = 500.0 };
				actualAnimator.AppendWithDelay(fa2, 0);

				return actualAnimator;
			}
		}
		/// <summary>
		/// The fresh animator is reset to its start state at once, but playback is posted to the
		/// dispatcher with at most one post outstanding. Calls made before it runs only rebuild the
		/// animator, and DoAnimation plays whichever animator was built last.
		/// </summary>
		void ScheduleAnimation()
		{
			if (!EnableAnimation) return;

			var a = ActualAnimator;
			if (a != null)
			{
				a.SetStatus(Animator.AnimationStatus.Start);

				if (!animationScheduled)
				{
					animationScheduled = true;
					Dispatcher.BeginInvoke(new Action(() => DoAnimation()));
				}
			}
		}
		/// <summary>
		/// Plays over AnimationDuration, then clears the flag so the next ScheduleAnimation can
		/// post again.
		/// </summary>
		void DoAnimation()
		{
			if (actualAnimator != null)
				actualAnimator.Animate(AnimationDuration);
			animationScheduled = false;
		}

		/// <summary>
		/// True from posting DoAnimation until it has run.
		/// </summary>
		bool animationScheduled = false;
		#endregion
		#endregion
	}
}
