/*
 * Lets a Palette be given as a string, for example in XAML, by passing the string to
 * Palette.GetPalette. Any other source type is handed to the base TypeConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using ComponentArt.Win.DataVisualization.Data;

namespace ComponentArt.Win.DataVisualization
{
    /// <summary>
    /// Type converter for Palette.
    /// </summary>
    public class PaletteConverter : TypeConverter
    {
        /// <summary>
        /// Accepts string in addition to whatever source types the base converter accepts.
        /// </summary>
        public override bool CanConvertFrom(System.ComponentModel.ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value is string)
            {
                return Palette.GetPalette(value as string);
            }

            return base.ConvertFrom(context, culture, value);
        }
    }
}
