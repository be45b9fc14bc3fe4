/*
 * Linear gauge: a scaled gauge that starts with one LinearScale, picks its style from the theme by
 * orientation, and stretches its background, cover and frame canvases to the control size once its
 * template is applied. The base constructor runs CreateDefaultScale before this constructor sets
 * Orientation and applies a default theme. Orientation can change only until OnApplyTemplate sets
 * templateApplied, and each accepted change reapplies the default theme. Until the template is in
 * place, Draw does only the base work; after that it arranges the three decorative layers in
 * order.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ComponentArt.Silverlight.UI;
using System;

namespace ComponentArt.Silverlight.Visualization.Gauges 
{
    public class LinearGauge : ScaledGauge
    {
        #region Fields (3) 

        /// <summary>
        /// Changes go through OnOrientationChanged, which reapplies the default theme so the style
        /// follows the new orientation.
        /// </summary>
        public static DependencyProperty OrientationProperty = DependencyProperty.Register(
				"Orientation",
				typeof(Orientation),
				typeof(LinearGauge),
				new PropertyMetadata(new PropertyChangedCallback(OnOrientationChanged)));
        
        /// <summary>
        /// Set at the end of OnApplyTemplate. From then on the Orientation setter ignores writes
        /// and Draw arranges the decorative layers.
        /// </summary>
        private bool templateApplied = false;
        /// <summary>
        /// Backing store for the Theme override, held in a plain field rather than a dependency
        /// property.
        /// </summary>
        private ComponentArt.Silverlight.UI.Theme theme;

        #endregion Fields 

        #region Constructors (1) 

        public LinearGauge() {
                Orientation = Orientation.Horizontal;

                // if no custom theme has been created, create a default one.
                ApplyDefaultTheme();
            }

        #endregion Constructors 
        
        #region Properties (2) 

        public Orientation Orientation {
                get {
                    return (Orientation)GetValue(OrientationProperty);
                }
                // Writes after the template is applied are silently dropped, so an orientation
                // takes effect only if it is set before the control is shown.
                set {
                    if (templateApplied)
                        return;

                    SetValue(OrientationProperty, value);
                }
            }

		private static void OnOrientationChanged(DependencyObject d , DependencyPropertyChangedEventArgs e)
		{
			LinearGauge target = d as LinearGauge;
			if (target != null)
				target.ApplyDefaultTheme();
		}

        public override Theme Theme {
            get {
                return theme;
            }

            // Stores the theme, then looks up a style keyed by orientation; for example,
            // Horizontal gives the key "LinearGaugeHorizontal". OnApplyTheme then passes the theme
            // on to the scales, whether it is null or not.
            set {
                theme = value;
                //LinearGauge - Horizontal
                if(theme!=null)
                    this.Style =(Style)theme.GetResource(string.Format("LinearGauge{0}",this.Orientation));
                OnApplyTheme();
            }
        }

        #endregion Properties 

        #region Methods (8) 

        #region Public Overriden Methods (2) 

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application 
        /// code or internal processes (such as a rebuilding layout pass) call 
        /// System.Windows.Controls.Control.ApplyTemplate(). In simplest terms,
        /// this means the method is called just before a UI element displays
        /// in an application.
        /// </summary>
        public override void OnApplyTemplate() {
                base.OnApplyTemplate();

                // Scales without their own layout inherit the gauge's ScaleLayout. The loop casts
                // each entry to LinearScale, so Scales is expected to hold linear scales.
                foreach (LinearScale scale in Scales) {
                    if (scale.ScaleLayout == null)
                        scale.ScaleLayout = ScaleLayout;
                }

                templateApplied = true;
            }

        #endregion Public Overriden Methods 

        #region Private Methods (6) 

        /// <summary>
        /// Fits a decorative element to ControlWidth by ControlHeight. In Explicit sizing mode it
        /// just sets the element's size. Otherwise it keeps the element's layout size and stretches
        /// it with a ScaleTransform whose factors are taken per axis; for example, a 100 by 50
        /// element in a 200 by 200 control gets ScaleX 2 and ScaleY 4.
        /// </summary>
        private void ArrangeElement(FrameworkElement element) {
                SizingMode sizingMethod = GetSizingMethod(element);

                if (sizingMethod == SizingMode.Explicit) {
                    element.Width = ControlWidth;
                    element.Height = ControlHeight;

                    return;
                }

                Size gaugeSize = GetLayoutSize(this);
                Size elSize = GetLayoutSize(element);

                double scaleX = ControlWidth / elSize.Width;
                double scaleY = ControlHeight / elSize.Height;

                TransformGroup transformGroup = new TransformGroup();

                double scale = Math.Min(scaleX, scaleY);

                ScaleTransform scaleTransform = new ScaleTransform();
                scaleTransform.ScaleX = scaleX;
                scaleTransform.ScaleY = scaleY;
                transformGroup.Children.Add(scaleTransform);
                
                element.RenderTransform = transformGroup;

                if (scaleX < scaleY) {
                    element.SetValue(Canvas.TopProperty, 0.0);
                    element.SetValue(Canvas.LeftProperty, 0.0);
                } else {
                    double left = 
                        Math.Abs(element.ActualWidth * scale - gaugeSize.Width) / 2.0;

                    element.SetValue(Canvas.TopProperty, 0.0);
                    element.SetValue(Canvas.LeftProperty, 0.0);
                }
            }

        /// <summary>
        /// Maps a point from the -1..1 range to 0..1 with both axes flipped: -1 becomes 1, 0
        /// becomes 0.5 and 1 becomes 0.
        /// </summary>
        private Point NormalizePoint(Point p) {
                return new Point((p.X * -1.0 + 1)/2.0,
                    (p.Y * -1.0 + 1)/2.0);
            }

        protected override void Draw() {
            base.Draw();

            // Until OnApplyTemplate has run, only the base drawing happens. After that the layers
            // are arranged with the background first and the frame last.
            if (!templateApplied)
                return;
            
            DrawBackground();
            DrawCover();
            DrawFrame();
        }

        private void DrawBackground() {
            // Each layer is optional, and a missing canvas is skipped.
            if (canvasBackground == null) return;

            ArrangeElement(canvasBackground);
        }

        private void DrawCover() {
            if (canvasCover == null) return;

            ArrangeElement(canvasCover);
        }

        private void DrawFrame() {
            if (canvasFrame == null) return;

            ArrangeElement(canvasFrame);
        }

        /// <summary>
        /// Called from the ScaledGauge constructor before this class's constructor body runs, so it
        /// uses the scales field directly and cannot rely on Orientation or the theme.
        /// </summary>
        protected override void CreateDefaultScale() {
                scales.Add(new LinearScale());
            }

    #endregion Private Methods 

    #endregion Methods 
    }
}
