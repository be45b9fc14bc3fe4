/*
 * Draws a set of brushes as rectangles stacked on one Canvas, to be laid over a target area.
 * Render builds one Rectangle per brush in Gradients order, so later brushes paint over earlier
 * ones. Each rectangle is sized from Width and Height or from the target, and is scaled to fill
 * the target around Center when Stretch is set. The canvas is clipped by the geometry passed to
 * Render, while each rectangle is clipped by the Clip property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Markup;

namespace ComponentArt.Silverlight.Visualization.Charting
{
    /// <summary>
    /// XAML content placed inside a GradientOverlay element goes into Gradients.
    /// </summary>
    [ContentProperty("Gradients")]
    public class GradientOverlay : Overlay
    {
        public BrushCollection Gradients { get; set; }

        Geometry _clip;

        public Geometry Clip
        {
            // Each read goes through Utils.Clone, and Render reads Clip once per rectangle.
            get { return (Geometry)Utils.Clone(_clip); }
            set { _clip = value; }
        }

        public Point Center { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public bool Stretch { get; set; }

        public GradientOverlay()
            : base()
        {
            Stretch = true;
            Gradients = new BrushCollection();
            Clip = null;
            Width = 0;
            Height = 0;
            Center = new Point(0, 0);
        }
        internal override Canvas Render(Size targetSize, Geometry clip)
        {
            // Gradients is null only if it is assigned null, and nothing is drawn in that case.
            if (Gradients == null || Gradients.Count == 0)
                return null;

            Canvas canvas = new Canvas();
            canvas.Clip = clip;

            for (int i = 0; i < Gradients.Count; i++)
            {
                Rectangle rectangle = new System.Windows.Shapes.Rectangle();
                rectangle.Clip = Clip;
                // A non-positive size takes the target size for this render only. Example: Width
                // 200 with a target width of 400 gives ScaleX 2.
                double width = Width <= 0 ? targetSize.Width : Width;
                double height = Height <= 0 ? targetSize.Height : Height;
                rectangle.Width = width;
                rectangle.Height = height;
                if (Stretch)
                {
                    ScaleTransform scale = new ScaleTransform();
                    scale.ScaleX = targetSize.Width / width;
                    scale.ScaleY = targetSize.Height / height;
                    rectangle.RenderTransform = scale;
                    // RenderTransformOrigin is relative to the rectangle's own size, so the
                    // default Center of (0,0) scales from the top-left corner and (0.5,0.5) scales
                    // from the middle.
                    rectangle.RenderTransformOrigin = Center; 
                }
                rectangle.Fill = Gradients[i];
                canvas.Children.Add(rectangle);
            }
            return canvas;
        }
    }
}
