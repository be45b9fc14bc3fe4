/*
 * Lets XAML or code give an Overlay as a string or a TextureKind, and maps it to the predefined
 * overlay with the matching Id.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Globalization;

namespace ComponentArt.Silverlight.Visualization.Charting
{
    public class OverlayTypeConverter : TypeConverter
    {
        public OverlayTypeConverter() : base() { }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || sourceType == typeof(TextureKind) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // TextureKind.None means no overlay and converts to null; other TextureKind values
            // continue as their enum name. A null value throws at GetType.
            if (value.GetType() == typeof(TextureKind) && (TextureKind)value == TextureKind.None)
                return null;
            if (value.GetType() == typeof(TextureKind))
                value = value.ToString();
            if (value.GetType() == typeof(string))
            {
                var o = Overlay.PredefinedOverlays;
                // Linear search on Id: the first match wins, and no match throws
                // ArgumentException.
                for (int i = 0; i < o.Count; i++)
                    if (o[i].Id == (string)value)
                    {
                        return o[i];
                    }
                throw new ArgumentException("Overlay '" + (string)value + "' doesn't exist.");

            }
            // Other source types do not fall back to the base converter.
            throw new ArgumentException("Cannot convert to type 'Overlay' from type '" + value.GetType().Name + "'.");
        }
    }
}
