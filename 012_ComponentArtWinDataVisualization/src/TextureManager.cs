/*
 * Tiles an embedded bitmap over a target area as a texture overlay, alongside simple collection
 * types for overlays. Render loads the bitmap from assembly resources on first use, keyed by the
 * overlay's Id, and then fills a clipped canvas with copies of it.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Media.Effects;
using System.Windows.Resources;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Markup;

namespace ComponentArt.Win.DataVisualization.Charting
{
    public class OverlayCollection : System.Collections.ObjectModel.Collection<Overlay>
    {
        public OverlayCollection()
        {
        }
    }

    public class Overlays : NamedObjectList<Overlay>
    {
        public Overlays() : base() { }
    }

    public class TextureOverlay : Overlay
    {
        BitmapImage image;

        public TextureOverlay()
        { }
        internal TextureOverlay(string id)
        {
            this.Id = id;
        }

        public BitmapImage Image
        {
            get { return image; }
            set { image = value; }
        }

        /// <summary>
        /// Maps Id to a manifest resource name, so Id "Foo" gives
        /// "ComponentArt.Win.DataVisualization.Charting.Resources.Foo.png"; returns false when no
        /// such resource exists.
        /// </summary>
        bool GetImageFromId()
        {
            image = LoadBitmapFromEmbededResources("Resources." + this.Id + ".png");
            return image != null;
        }

        internal override Canvas Render(Size targetSize, Geometry clip)
        {
            // An explicitly set Image takes priority; the Id-based resource is tried only when
            // none is set, and a missing resource yields no canvas.
            if (image == null && !GetImageFromId())
            {
                return null;
            }
            // Zero-size images are refused, because the tile offsets would never advance and the
            // tiling loops would not end.
            if (image.PixelHeight == 0 || image.PixelWidth == 0)
            {
                return null;
            }

            Canvas c = new Canvas();
            c.Clip = clip;
            c.Width = targetSize.Width;
            c.Height = targetSize.Height;
            ImageBrush brush = new ImageBrush();
            brush.ImageSource = image;
            // Both loops are do-while and stop only once the offset passes the size, so at least
            // one tile is always drawn and edge tiles overhang the target. For example, a 100x60
            // image on a 250x130 target places columns at 0, 100, 200 and rows at 0, 60, 120: nine
            // rectangles, all sharing one ImageBrush.
            double x = 0;
            do
            {
                double y = 0;
                do
                {
                    Rectangle ri = new Rectangle();
                    ri.Width = image.PixelWidth;
                    ri.Height = image.PixelHeight;

                    ri.Fill = brush;
                    ri.SetValue(Canvas.TopProperty, y);
                    ri.SetValue(Canvas.LeftProperty, x);

                    c.Children.Add(ri);
                    y += image.PixelHeight;
                }
                while (!(y > targetSize.Height));

                x += image.PixelWidth;
            }
            while (!(x > targetSize.Width));
            // Clamping keeps Strength values outside 0..1 from producing an invalid opacity.
            c.Opacity = Math.Max(0,Math.Min(1,Strength));
            return c;
        }

        BitmapImage LoadBitmapFromEmbededResources(string resourceName)
        {
            return LoadBitmapFromResources("ComponentArt.Win.DataVisualization.Charting." + resourceName);
        }


        /// <summary>
        /// Looks in the assembly that defines Overlay; a missing resource yields null rather than
        /// an exception.
        /// </summary>
        BitmapImage LoadBitmapFromResources(string fullResourceName)
        {
            var a = typeof(Overlay).Assembly;
            using (var stream = a.GetManifestResourceStream(fullResourceName))
            {
                if (stream != null)
                {
                    BitmapImage src = new BitmapImage();
                    src.BeginInit();
                    src.CacheOption = BitmapCacheOption.OnLoad;
                    src.StreamSource = stream;
                    src.EndInit();
                    return src;
                }
                else
                {
                    return null;
                }
            }
        }

    }
}
