/*
 * Converts text, such as a XAML attribute value, into an AreaSeriesAnimator by passing it to
 * AreaSeriesAnimator.Create, and leaves every other source type to the base TypeConverter.
 */
using System;
using System.ComponentModel;
using System.Windows;


namespace ComponentArt.Win.DataVisualization.Charting
{
	public class AreaSeriesAnimatorTypeConverter : TypeConverter
	{
		public AreaSeriesAnimatorTypeConverter()
		{
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			// String is added here; any other source type is accepted only if the base converter
			// accepts it.
			return (sourceType == typeof(string)) || base.CanConvertFrom(context, sourceType);
		}

		/// <summary>
		/// Strings go through AreaSeriesAnimator.Create, which trims and lower-cases them.
		/// </summary>
		public override Object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, Object value)
		{
			if (value.GetType() == typeof(String))
				return AreaSeriesAnimator.Create((String)value);
			else
				return base.ConvertFrom(context, culture, value);
		}
	}
}
