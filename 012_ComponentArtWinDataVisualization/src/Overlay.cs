/*
 * Base type for chart overlays. A static table of predefined overlays is read once from an
 * embedded XAML resource dictionary under the key "Values", and it backs lookup by name or by
 * TextureKind. A type converter lets markup name one of them directly. Subclasses override Render;
 * the base returns null.
 */
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Resources;

namespace ComponentArt.Win.DataVisualization.Charting
{
    [TypeConverter(typeof(OverlayTypeConverter))]
    public class Overlay : DependencyObject, INamedObject
    {
        internal static Overlays PredefinedOverlays = (Utils.LoadFromEmbededResources(typeof(Overlay), "Overlays.xaml") as ResourceDictionary)["Values"] as Overlays;

        public static Overlay PredefinedTexture(TextureKind textureKind)
        {
            return Overlay.PredefinedOverlays[textureKind.ToString()];
        }

        public static Overlay Predefined(string overlayName)
        {
            return PredefinedOverlays[overlayName];
        }

        public Overlay()
        {
            // Default strength of 0.3; TextureOverlay clamps this value into 0..1 and uses it as
            // opacity.
            Strength = 0.3;
        }

        public string Id { get; set; }

        internal virtual Canvas Render(Size targetSize, Geometry clip)
        {
            return null;
        }

        public double Strength { get; set; }
    }
}
