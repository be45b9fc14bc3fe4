/*
 * Turns the map's zoom into a label's font size. Labels sit on the template canvas, which the zoom
 * scales when the map scales templates; the size is then divided by the zoom so that labels keep
 * the same size on screen. The parameter is the label's TextBlock, whose item leads to the map.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace ComponentArt.Win.DataVisualization.Mapping
{
    public class MapLabelFontSizeConverter : IValueConverter
    {
        /// <summary>
        /// Label font size on screen.
        /// </summary>
        const double LabelFontSize = 12.0;

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double zoom = value is double && (double)value > 0 ? (double)value : 1.0;
            TextBlock tb = parameter as TextBlock;
            MapItem item = tb != null ? tb.DataContext as MapItem : null;
            if (item != null && !item.OwningLayer.OwningMap.ScaleTemplates)
                return LabelFontSize;
            return LabelFontSize / zoom;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
