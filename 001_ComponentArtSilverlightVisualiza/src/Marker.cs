using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace ComponentArt.Silverlight.Visualization.Charting {
    public class Marker : Control {
        #region Private Static Data Members
        private static ResourceDictionary defaultMarkers;
        #endregion

        #region Instance Data Members
        // The Canvas drawn by the marker's ControlTemplate: <Canvas>
        private Canvas markerCanvas;
        #endregion

        #region DependencyProperties
        /// <summary>
        /// This brush has the same half-transparent black as the default Stroke value below, but it
        /// is a separate instance.
        /// </summary>
        internal static Brush DefaultMarkerStroke = new SolidColorBrush(Color.FromArgb(128, 0, 0, 0));

        /// <summary>
        /// Identifies the <see cref="IgnoreHotSpot" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty IgnoreHotSpotProperty =
            DependencyProperty.Register(
                "IgnoreHotSpot",
                typeof(bool),
                typeof(Marker),
                new PropertyMetadata(false, OnIgnoreHotSpotChanged));

        /// <summary>
        /// Identifies the <see cref="StyleName" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty StyleNameProperty =
            DependencyProperty.Register(
                "StyleName",
                typeof(string),
                typeof(Marker),
                new PropertyMetadata(OnStyleNameChanged));

        /// <summary>
        /// Identifies the <see cref="DesignWidth" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty DesignWidthProperty =
            DependencyProperty.Register(
                "DesignWidth",
                typeof(double),
                typeof(Marker),
                new PropertyMetadata(0.0, OnDesignWidthChanged));

        /// <summary>
        /// Identifies the <see cref="DesignHeight" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty DesignHeightProperty =
            DependencyProperty.Register(
                "DesignHeight",
                typeof(double),
                typeof(Marker),
                new PropertyMetadata(OnDesignHeightChanged));

        /// <summary>
        /// Identifies the <see cref="DesignHotSpot" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty DesignHotSpotProperty =
            DependencyProperty.Register(
                "DesignHotSpot",
                typeof(Point),
                typeof(Marker),
                new PropertyMetadata(OnDesignHotSpotChanged));

        /// <summary>
        /// Identifies the <see cref="Fill" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty FillProperty =
            DependencyProperty.Register(
                "Fill",
                typeof(Brush),
                typeof(Marker),
                new PropertyMetadata(new SolidColorBrush(Colors.Green), OnFillChanged));

        /// <summary>
        /// Identifies the <see cref="Stroke" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty StrokeProperty =
            DependencyProperty.Register(
                "Stroke",
                typeof(Brush),
                typeof(Marker),
                new PropertyMetadata(new SolidColorBrush(Color.FromArgb(128, 0, 0, 0)), OnStrokeChanged));

        /// <summary>
        /// Identifies the <see cref="StrokeThickness" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.Register(
                "StrokeThickness",
                typeof(double),
                typeof(Marker),
                new PropertyMetadata(2.0, OnStrokeThicknessChanged));

        /// <summary>
        /// Identifies the <see cref="ScaledStrokeThickness" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty ScaledStrokeThicknessProperty =
            DependencyProperty.Register(
                "ScaledStrokeThickness",
                typeof(double),
                typeof(Marker),
                new PropertyMetadata(OnScaledStrokeThicknessChanged));
        #endregion

        #region Constructors
        /// <summary>
        /// Create a marker based on a predefined marker style (ex: "Circle")
        /// </summary>
        public static Marker PredefinedMarker(string name) {
            var result = new Marker();
            // If the entry under this name is not a Style, the "as" cast leaves Style null.
            result.Style = defaultMarkers[name] as Style;
            return result;
        }

        /// <summary>
        /// Gets the set of ResourceDictionary intended to be used with the Marker Controls
        /// </summary>
        public static ResourceDictionary PredefinedStyles() {
            // This returns the shared dictionary itself. Changing it affects every marker created
            // afterwards through PredefinedMarker.
            return defaultMarkers;
        }

        /// <summary>
        /// The built-in styles are loaded once per application domain, before the first Marker is
        /// used, and are shared by every marker.
        /// </summary>
        static Marker() {
            defaultMarkers = Chart.LoadFromEmbededResources("Markers.xaml") as ResourceDictionary;
        }

        /// <summary>
        /// Initializes an instance of the Marker class.
        /// </summary>
        public Marker() {
            // SizeChanged recomputes the transform whenever the rendered size changes, in addition
            // to the call made when the template is applied.
            this.SizeChanged += new SizeChangedEventHandler(this.ChartMarker_SizeChanged);
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets or sets the color of this data source.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Windows.Media.Color" /> value that indicates this
        /// data source's color.
        /// </returns>
        public Color Color { get; set; }

        /// <summary>
        /// Gets or sets a value that indicates whether to ignore the HotSpot of
        /// the Marker Style.
        /// </summary>
        /// <returns>
        /// A Boolean value that indicates whether to ignore the HotSpot of the Marker Style.
        /// </returns>
        public bool IgnoreHotSpot {
            get {
                return (bool)GetValue(IgnoreHotSpotProperty);
            }

            set {
                SetValue(IgnoreHotSpotProperty, value);
            }
        }
        /// <summary>
        /// Toggling the hot spot moves the symbol, so the transform is rebuilt right away.
        /// </summary>
        private static void OnIgnoreHotSpotChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            Marker marker = (Marker)o;
            marker.SetTransforms();
        }

        /// <summary>
        /// Gets or sets the marker's name.
        /// </summary>
        /// <returns>
        /// A string value that indicates the marker's name. The default is null.
        /// </returns>
        public string StyleName {
            get {
                return (string)GetValue(StyleNameProperty);
            }
            set {
                SetValue(StyleNameProperty, value);
            }
        }

        private static void OnStyleNameChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            Marker marker = (Marker)o;
        }

        /// <summary>
        /// Handles the <see cref="E:System.Windows.FrameworkElement.SizeChanged"/> event of the <see cref="T:ChartMarker"/> control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="T:System.Windows.SizeChangedEventArgs"/> instance containing the event data.</param>
        private void ChartMarker_SizeChanged(object sender, SizeChangedEventArgs e) {
            SetTransforms();
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            // The template must name its Canvas "LayoutRoot". Without it, markerCanvas is null and
            // AddContentsTo below fails when Visual is set.
            this.markerCanvas = this.GetTemplateChild("LayoutRoot") as Canvas;
            // The contents are added before the transforms are set, so the first transform already
            // covers Visual.
            AddContentsTo(markerCanvas);
            SetTransforms();
        }

        /// <summary>
        /// Adds the contents to <c>markerCanvas.Children</c>.
        /// </summary>
        /// <param name="markerCanvas">The marker canvas.</param>
        private void AddContentsTo(Canvas markerCanvas) {
            // When Visual is null, only what the template draws is shown.
            if (Visual != null) {
                // A Canvas can have only one parent, so the same Visual instance cannot be placed
                // in two markers.
                markerCanvas.Children.Add(Visual);
            }
        }

        /// <summary>
        /// Sets the transforms.
        /// </summary>
        private void SetTransforms() {
            // Before the template is applied there is no canvas to transform. OnApplyTemplate
            // calls this method again once the canvas exists.
            if (this.markerCanvas == null) {
                return;
            }

            // An unset Width or Height falls back to 12, so a marker without an explicit size
            // still gets a finite transform.
            double width = this.GetWidth(), height = this.GetHeight();
            MatrixTransform transform = new MatrixTransform();

            // The larger of the two design sizes sets a single scale for both axes, so the symbol
            // keeps its proportions: a 100 x 50 design drawn in a 12 x 12 marker covers 12 x 6. At
            // least one of DesignWidth and DesignHeight must be above zero for the scale to be
            // finite.
            double scale = 1 / Math.Max(DesignWidth, DesignHeight);
            // The canvas is scaled by scale * width, so the thickness is divided by that factor to
            // give the wanted on-screen thickness after scaling. For example, a 100-wide design at
            // width 12 gives a factor of 0.12, so a StrokeThickness of 2 becomes 2 / 0.12 ≈ 16.67
            // design units, which draws as 2 pixels. Only the horizontal factor is used, so the
            // outline thickness matches exactly only when both axes scale alike.
            ScaledStrokeThickness = StrokeThickness / (scale * width);
            // With IgnoreHotSpot set, the design origin is placed at the control origin instead of
            // the hot spot.
            Point hotSpot = IgnoreHotSpot ? new Point(0, 0) : DesignHotSpot;
            // The scale factors fill the diagonal. The offsets move the hot spot, after scaling,
            // to the control origin. For example, hot spot (50, 25) with factors 0.12 gives
            // offsets (-6, -3).
            Matrix matrix = new Matrix(
                        scale * width, 0, 0, scale * height,
                        -scale * width * hotSpot.X, -scale * height * hotSpot.Y);
            transform.Matrix = matrix;
            // The transform goes on the template canvas, so it applies to everything added to it,
            // including Visual.
            this.markerCanvas.RenderTransform = transform;
        }

        private double GetWidth() {
            // Only a locally set Width counts here. An unset Width is NaN and cannot be used in
            // the matrix.
            if (Utils.IsSet(WidthProperty, this)) {
                return this.Width;
            }
            else {
                return 12;
            }
        }

        private double GetHeight() {
            if (Utils.IsSet(HeightProperty, this)) {
                return this.Height;
            }
            else {
                return 12;
            }
        }

        /// <summary>
        /// Gets or sets the width that the Marker design was created for.
        /// </summary>
        /// <returns>
        /// A Double value that indicates the width that the Marker design was
        /// created for.
        /// </returns>
        public double DesignWidth {
            get {
                return (double)GetValue(DesignWidthProperty);
            }

            set {
                SetValue(DesignWidthProperty, value);
            }
        }

        private static void OnDesignWidthChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            Marker marker = (Marker)o;
        }

        /// <summary>
        /// Gets or sets the height the Marker design was created for.
        /// </summary>
        /// <returns>
        /// A Double value that indicates the height that the Marker design was
        /// created for.
        /// </returns>
        public double DesignHeight {
            get {
                return (double)GetValue(DesignHeightProperty);
            }

            set {
                SetValue(DesignHeightProperty, value);
            }
        }

        private static void OnDesignHeightChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            Marker marker = (Marker)o;
        }

        /// <summary>
        /// Gets or sets the location of the Control's center of the Marker
        /// Style.
        /// </summary>
        /// <returns>
        /// A Point value that indicates the Control's center of the Marker
        /// Style.
        /// </returns>
        public Point DesignHotSpot {
            get {
                return (Point)GetValue(DesignHotSpotProperty);
            }
            set {
                SetValue(DesignHotSpotProperty, value);
            }
        }
        private static void OnDesignHotSpotChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            Marker marker = (Marker)o;
        }

        /// <summary>
        /// Gets or sets a Brush value that describes how the Marker is filled.
        /// </summary>
        /// <returns>
        /// A Brush value that describes how the Marker is filled.
        /// </returns>
        public System.Windows.Media.Brush Fill {
            get {
                return (System.Windows.Media.Brush)GetValue(FillProperty);
            }
            set {
                SetValue(FillProperty, value);
            }
        }
        private static void OnFillChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            Marker marker = (Marker)o;
        }

        /// <summary>
        /// Gets or sets a Brush value that describes how the Marker is outlined.
        /// </summary>
        /// <returns>
        /// A Brush value that describes how the Marker is outlined.
        /// </returns>
        public System.Windows.Media.Brush Stroke {
            get {
                return (System.Windows.Media.Brush)GetValue(StrokeProperty);
            }
            set {
                SetValue(StrokeProperty, value);
            }
        }

        private static void OnStrokeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            Marker marker = (Marker)o;
        }

        /// <summary>
        /// Gets or sets the thickness of the Marker outline.
        /// </summary>
        /// <returns>
        /// A Double value that indicates the thickness of the Marker outline.
        /// </returns>
        public double StrokeThickness {
            get {
                return (double)GetValue(StrokeThicknessProperty);
            }
            set {
                SetValue(StrokeThicknessProperty, value);
            }
        }

        private static void OnStrokeThicknessChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            Marker marker = (Marker)o;
        }

        /// <summary>
        /// Gets or sets the outline thickness in the coordinates of the Marker design.
        /// </summary>
        /// <returns>
        /// A Double value that indicates the outline thickness in the coordinates of the Marker design.
        /// </returns>
        public double ScaledStrokeThickness {
            get {
                return (double)GetValue(ScaledStrokeThicknessProperty);
            }
            set {
                SetValue(ScaledStrokeThicknessProperty, value);
            }
        }

        private static void OnScaledStrokeThicknessChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            Marker marker = (Marker)o;
        }
        /// <summary>
        /// Canvas representing the  visual for this data source.  A derived class overrides this property to provide the Canvas that represents the DataSource.  If this is null, the default marker style as defined by the default marker ControlTemplate is used.
        /// </summary>
        /// <returns>A <see cref="Canvas"/>  that defines the marker, or <c>null</c> if the default marker design should be used.
        /// </returns>
        public virtual Canvas Visual {
            get;
            set;
        }
        #endregion
    }
}
