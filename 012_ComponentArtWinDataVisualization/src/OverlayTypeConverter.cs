using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// * Provides Chart overlay type converter
    /// </summary>
    public class OverlayTypeConverter : TypeConverter
    {
        /// <summary>
        /// * Initializes a new instance of the <see cref="OverlayTypeConverter"/> class.
        /// </summary>
        public OverlayTypeConverter()
            : base()
        {
        }

        /// <summary>
        /// * Returns whether this converter can convert an object of the given type to the type of this converter.
        /// </summary>
        /// <param name="context">An <see cref="System.ComponentModel.ITypeDescriptorContext"/> that provides a format context. </param>
        /// <param name="sourceType">A <see cref="System.Type"/> that represents the type you wish to convert from. </param>
        /// <returns>
        /// True if this converter can perform the conversion; otherwise, False.
        /// </returns>
        /// <remarks>
        /// <para>
        /// * This method is typically used by the designer to determine converter capability from string to enum value, but you can also use it when programming with the component.
        /// </para>
        /// </remarks>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // These are the two input types that ConvertFrom resolves itself.
            return (sourceType == typeof(string) || sourceType == typeof(TextureKind)
                || base.CanConvertFrom(context, sourceType));
        }

        /// <summary>
        /// * Converts the given object to the type of this converter, using the specified context and culture information.
        /// </summary>
        /// <param name="context">An <see cref="System.ComponentModel.ITypeDescriptorContext"/> that provides a format context. </param>
        /// <param name="culture">The <see cref="System.Globalization.CultureInfo"/> to use as the current culture. </param>
        /// <param name="value">The object to convert. </param>
        /// <returns>
        /// An <see cref="System.Object"/> that represents the converted value. 
        /// </returns>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // A zero texture kind means no overlay, so it returns null before the name lookup
            // below.
            if (value.GetType() == typeof(TextureKind) && ((int) (TextureKind) value) == 0)
            {
                return null;
            }
            if (value.GetType() == typeof(TextureKind))
            {
                // A texture kind is matched by its enum name, so that name has to equal an overlay
                // Id exactly.
                value = value.ToString();
            }
            if (value.GetType() == typeof(String))
            {
                Overlays overlays = Overlay.PredefinedOverlays;
                // The comparison is exact and case-sensitive. If two predefined overlays share an
                // Id, the first one found wins.
                for (int i = 0; i < overlays.Count; i++)
                    if (overlays[i].Id == (string)value)
                        return overlays[i];

                // Unknown names go to the component's error handler. If the handler returns, the
                // method falls through and yields null.
                Utils.ExceptionHandler(this, new ArgumentException("Overlay '" + (string) value + "' doesn't exist."));
            }
            else
            {
                // Any input that is not a string or a texture kind is reported here, including
                // types that only the base converter accepts.
                Utils.ExceptionHandler(this, new ArgumentException("Cannot convert to type \'Overlay\' from type \'" +
                                                                    value.GetType().Name + "\'."));
            }
            return null;
        }
    }
}
