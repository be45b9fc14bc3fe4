/*
 * Resolves a predefined marker template name to the DataTemplate stored under that key in the
 * marker's embedded resource dictionary. It reads Marker's static cache when one exists and
 * reparses the resource in design mode or before the cache is loaded, without storing that copy.
 * Unknown names and non-string input throw ArgumentException.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Globalization;
using System.Runtime.Remoting.Messaging;
using System.Windows.Markup;
using System.Windows.Controls;
using ComponentArt.Win.DataVisualization.Utils;

namespace ComponentArt.Win.DataVisualization.Common
{
	public class MarkerTemplateNameConverter : TypeConverter
	{
		#region Ctor

		public MarkerTemplateNameConverter()
			: base()
		{ }

		#endregion

		#region TypeConverter implementation

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return (sourceType == typeof(string)) || base.CanConvertFrom(context, sourceType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value.GetType() == typeof(string))
			{
				ResourceDictionary templates;
				if (DesignMode.Active || Marker.predefinedTemplates == null)
				{
					templates = Marker.GetResourceTemplates();
				}
				else
				{
					templates = Marker.predefinedTemplates;
				}

				DataTemplate dt = null;
				// A key that exists but holds something other than a DataTemplate is reported the
				// same way as a missing key.
				if (templates.Contains((string)value)) dt = templates[(string)value] as DataTemplate;
				if (dt == null) throw new ArgumentException("Marker template '" + (string)value + "' doesn't exist.");
				return dt;
			}
			else
			{
				throw new ArgumentException("Cannot convert to type 'DataTemplate' from type '" + value.GetType().Name + "'.");
			}
		}
		#endregion

	}
}
