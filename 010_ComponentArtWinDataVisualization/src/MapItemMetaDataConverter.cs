/*
 * Reads one metadata entry of a MapItem for a label: the converter parameter names the entry.
 * A missing entry gives null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ComponentArt.Win.DataVisualization.Mapping
{
    public class MapItemMetaDataConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            MapItem item = value as MapItem;
            string key = parameter as string;
            if (item == null || key == null || !item.MetaData.ContainsKey(key))
                return null;
            return item.MetaData[key];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
