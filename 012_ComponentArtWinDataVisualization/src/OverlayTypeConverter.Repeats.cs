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
    public class OverlayTypeConverter : TypeConverter
    {
        public OverlayTypeConverter()
        {
        }
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {

            // TextureKind is accepted alongside string, so enum values can be given where an
            // Overlay is expected.
            return sourceType == typeof(string) || sourceType == typeof(TextureKind) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // TextureKind.None maps to no overlay; any other kind is looked up by its enum name,
            // the same key PredefinedTexture uses.
            if (value.GetType() == typeof(TextureKind) && ((TextureKind)value) == TextureKind.None)
            {
                return null;
            }
            if (value.GetType() == typeof(TextureKind))
            {
                value = value.ToString();
            }

            if (value.GetType() == typeof(string))
            {

                Overlays overlays = Overlay.PredefinedOverlays;

                // Exact, case-sensitive match against Id; the first overlay with that Id wins.
                for (int i = 0; i < overlays.Count; i++)
                {
                    var o = overlays[i];
                    if (o.Id == (string)value)
                    {
                        return o;
                    }
                }

                // Unknown names and unsupported source types are reported through
                // Utils.ExceptionHandler, and null is returned if that call returns.
                Utils.ExceptionHandler(this, new ArgumentException("Overlay '" + (string)value + "' doesn't exist."));
            }
            else
            {
                Utils.ExceptionHandler(this, new ArgumentException("Cannot convert to type 'Overlay' from type '" + value.GetType().Name + "'."));
            }
            return null;
        }
    }
}
