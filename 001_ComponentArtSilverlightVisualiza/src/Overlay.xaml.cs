/*
 * Overlay is the base for layers drawn over chart areas. Its own Render returns null, and
 * subclasses such as GradientOverlay override it. Predefined overlays are loaded once from the
 * embedded Overlays.xaml resource and looked up by name, or by the name of a TextureKind value.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;


namespace ComponentArt.Silverlight.Visualization.Charting
{
    [TypeConverter(typeof(OverlayTypeConverter))]
    public class Overlay : DependencyObject
    {
        public static Overlay PredefinedTexture(TextureKind textureKind)
        {
            return PredefinedOverlays[textureKind.ToString()];
        }

        public static Overlay Predefined(string overlayName)
        {
            return PredefinedOverlays[overlayName];
        }


        public Overlay()
        {
            Strength = 0.3;
        }

        public string Id { get; set; }

        virtual internal Canvas Render(Size targetSize, Geometry clip) { return null; }

        public double Strength { get; set; }

        /// <summary>
        /// Assigned with "as", so this is null when the loaded resource is not an Overlays list.
        /// </summary>
        static internal Overlays PredefinedOverlays = Chart.LoadFromEmbededResources("Overlays.xaml") as Overlays;
    }

    public class OverlayCollection : Collection<Overlay>
    {
        public OverlayCollection() : base() { }
    }

    public class Overlays : NamedObjectList<Overlay>
    {
        public Overlays() : base() { }
    }

    public class BrushCollection : Collection<Brush>
    {
        public BrushCollection() : base() { }
    }
}
