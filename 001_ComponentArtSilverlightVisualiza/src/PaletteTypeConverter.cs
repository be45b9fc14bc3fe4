/*
 * Turns a palette name string into a Palette by looking it up with Palette.Predefined.
 * CanConvertFrom also passes other source types to the base converter, but ConvertFrom itself
 * converts only strings.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Globalization;

namespace ComponentArt.Silverlight.Visualization.Charting
{
	public class PaletteTypeConverter : System.ComponentModel.TypeConverter
	{
		public PaletteTypeConverter() : base()
		{
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			bool r;
			r = sourceType == typeof(string);
			if (r == false)
				r = base.CanConvertFrom(context, sourceType);
			return r;
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			object r = null;
			// An unknown name and any value that is not exactly a string both end in an
			// ArgumentException, so a null result is never returned.
			if(value.GetType() == typeof(string))
			{
				r = Palette.Predefined ((string)value);
				if(r == null)
					throw new ArgumentException("Palette '" + (string)value + "' doesn't exist.");
			}					
			if(r == null)
				throw new ArgumentException("Cannot convert to type 'Palette' from type '" + value.GetType().Name + "'.");
			return r;
		}
	}
}
