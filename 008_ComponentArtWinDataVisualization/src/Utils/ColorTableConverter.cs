/*
 * Lets a ColorTable be written as text, as in XAML: the comma-separated colours go to
 * ColorTable's string constructor.
 */
namespace ComponentArt.Win.DataVisualization.Utils
{
    using System;
    using System.ComponentModel;
    using System.Globalization;

    public class ColorTableConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = value as string;
            return text != null ? new ColorTable(text) : base.ConvertFrom(context, culture, value);
        }
    }
}
