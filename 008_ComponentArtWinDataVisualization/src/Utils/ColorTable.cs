/*
 * Holds an ordered list of colors. The string constructor fills it from comma-separated entries,
 * each parsed by ColorExt.FromString, and the type is marked for conversion by
 * ColorTableConverter.
 */
namespace ComponentArt.Win.DataVisualization.Utils
{
    using System;
    using System.Windows.Media;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.ComponentModel.Design.Serialization;
    using ComponentArt.Win.DataVisualization.Common;

    [TypeConverter(typeof(ColorTableConverter))]
    public class ColorTable : Collection<Color>
    {
        public ColorTable()
        {
        }

        public ColorTable(string value)
        {
            var parts = value.Split(',');
            for (int i = 0; i < parts.Length; i++)
            { 
                this.Add(ColorExt.FromString(parts[i]));
            }
        }
    }
}
