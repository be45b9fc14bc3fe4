using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Schema;
using System.Xml.Serialization;
using ComponentArt.Win.DataVisualization.CalcEngine;



namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Default data context for default legend item template.
    /// </summary>
    public class DefaultLegendItemDataContext
    {
        /// <summary>
        /// Gets or sets the series referenced by legend item data context.
        /// </summary>
        public Series Series { get; set; }

        /// <summary>
        /// Gets or sets the data point referenced by the legend item data context.
        /// </summary>
        public DataPoint DataPoint { get; set; }
    }

    /// <summary>
    /// Data template converter.
    /// </summary>
    public class DefaultDataTemplateConverter: TypeConverter
    {
        /// <summary>
        /// Loaded once per process by the static constructor and shared by every converter
        /// instance; a null dictionary makes every string conversion fail.
        /// </summary>
        static ResourceDictionary dict;

        static DefaultDataTemplateConverter()
        {
            dict = ChartBase.GetDefaultDataTemplates();
        }

        /// <summary>
        /// Can convert from.
        /// </summary>
        /// <param name="context">Type converter context.</param>
        /// <param name="sourceType">Type being converted from.</param>
        /// <returns>Whether conversion can happen.</returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Only strings are accepted here; any other source type is left to the base converter.
            return (sourceType == typeof(string)) || base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Convert from.
        /// </summary>
        /// <param name="context">Type converter context.</param>
        /// <param name="culture">Culture info.</param>
        /// <param name="value">Value to be converted.</param>
        /// <returns>Converted value.</returns>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // A null value throws NullReferenceException here, before any lookup is tried.
            if (value.GetType() == typeof(string))
            {
                DataTemplate result = null;

                if (dict != null)
                {
                    result = dict[(value as string)] as DataTemplate;
                }

                // An unknown key and a resource that is not a DataTemplate are reported the same
                // way, as a missing template.
                if (result == null)
                {
                    throw new ArgumentException("Data template '"+(value as string)+"' doesn't exist.");
                }

                return result;
            }

            throw new ArgumentException("Cannot convert to type 'DataTemplate' from type '"+value.GetType().Name+"'.");
        }
    }
}
