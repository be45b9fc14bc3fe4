/*
 * Gradient overlays stack one rectangle per brush over the target, optionally scaled to fill it. A
 * type converter turns a string or a TextureKind into one of the predefined overlays. The
 * converter searches Overlay.PredefinedOverlays, so names in markup resolve to the shared
 * instances loaded from resources.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Resources;
using System.Globalization;

namespace ComponentArt.Win.DataVisualization.Charting
{
    public class BrushCollection : System.Collections.ObjectModel.Collection<Brush> {
        public BrushCollection() { }

    }

    [ContentProperty("Gradients")]
    public class GradientOverlay : Overlay
    {
        public BrushCollection Gradients { get; set; }
        Geometry _clip;
        public Geometry Clip
        {
            get
            {
                // Reads pass through Utils.Clone; Render uses its own clip parameter, not this
                // property.
                return (Geometry)Utils.Clone(_clip);
            }
            set
            {
                _clip = value;
            }
        }
        public Point Center { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        public bool Stretch
        {
            get;
            set;
        }

        public GradientOverlay()
        {
            this.Stretch = true;
            this.Gradients = new BrushCollection();
            this.Clip = null;
            this.Width = 0;
            this.Height = 0;
            this.Center = new Point(0, 0);
        }

        internal override Canvas Render(Size targetSize, Geometry clip)
        {
            // No brushes means no canvas, so callers must handle a null result.
            if (this.Gradients == null || this.Gradients.Count == 0)
            {
                return null;
            }

            Canvas c = new Canvas();
            c.Clip = clip;
            
            for (int i = 0; i < this.Gradients.Count; i++)
            {
                Rectangle r = new Rectangle();

                // A non-positive size takes the target size for this render only. For example,
                // Width 0 on a 400x300 target renders 400 wide, and on an 800-wide target 800 wide.
                double width = this.Width <= 0 ? targetSize.Width : this.Width;
                double height = this.Height <= 0 ? targetSize.Height : this.Height;

                r.Width = width;
                r.Height = height;

                // Stretch scales the rectangle from its own size to the target's, so Width 200 on
                // a 400-wide target gives ScaleX 2. Center is a relative origin for the transform:
                // (0,0) is the top-left corner and (0.5,0.5) the middle.
                if (this.Stretch)
                {
                    ScaleTransform t = new ScaleTransform();
                    t.ScaleX = targetSize.Width / width;
                    t.ScaleY = targetSize.Height / height;
                    r.RenderTransform = t;
                    r.RenderTransformOrigin = this.Center;
                }

                // All rectangles sit at the canvas origin, so later brushes paint over earlier
                // ones.
                r.Fill = this.Gradients[i];
                c.Children.Add(r);
            }

            return c;
        }
    }

}
