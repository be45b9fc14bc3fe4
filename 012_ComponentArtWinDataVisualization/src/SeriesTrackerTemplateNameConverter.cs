using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using ComponentArt.Win.DataVisualization.Utils;
using System.Collections.Generic;

namespace ComponentArt.Win.DataVisualization.Charting
{
	/// <summary>
	/// Converts a string value that names a series tracker template to the corresponding DataTemplate.
	/// </summary>
	public class SeriesTrackerTemplateNameConverter : System.ComponentModel.TypeConverter
	{
		/// <summary>
		/// Creates an instance of the class.
		/// </summary>
		public SeriesTrackerTemplateNameConverter()
		{
		}

		/// <summary>
		/// Returns whether this converter can convert an object of the given type
		/// to the type of this converter, using the specified context.
		/// </summary>

		public override bool CanConvertFrom(System.ComponentModel.ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}

		/// <summary>
		/// Gets a DataTemplate instance associated with the template name passed in.
		/// </summary>
		/// <param name="context">System.ComponentModel.DescriptorContext instance.</param>
		/// <param name="culture">CultureInfo instance.</param>
		/// <param name="value">String value identifying the template.</param>
		/// <returns>
		/// DataTemplate corresponding to the template name.
		/// </returns>
		public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			// Only string names are converted; any other value yields null.
			if (value.GetType() == typeof(string))
			{
				string valueString = (string)value;
				// Names are looked up in the embedded SeriesTrackerTemplates.xaml dictionary.
				ResourceDictionary d = Utils.LoadFromEmbededResources("SeriesTrackerTemplates.xaml") as ResourceDictionary;
				
				// For an unknown name the error lists the valid keys, e.g. with keys A, B, C:
				// "'A', 'B', or 'C'".
				if (! d.Contains(valueString))
				{
					string message = "SeriesTracker template '" + valueString + "' is not known. Use ";
					ICollection keys = d.Keys;
					int i = 0;
					int n = keys.Count;
					foreach (object ko in keys)
					{
						string k = (string)ko;
						message += "'" + k + "'";
						if (i < n - 2)
						{
							message += ", ";
						}
						else if (i < n - 1)
						{
							message += n > 2 ? ", or " : " or ";
						}
						i++;
					}
					throw new Exception(message);
				}
				return d[valueString] as DataTemplate;
			}
			return null;
		}
	}
}
