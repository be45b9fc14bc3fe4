/*
 * Supplies the owning grid's accent brush to template bindings on column headers and group boxes.
 * The bound value is the element itself. Convert walks from that element to its grid and returns
 * the grid's AccentBrush. It returns null when the element is of another type or is not yet
 * attached to a grid.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Media;

namespace ComponentArt.Win.DataVisualization.DataGrids
{
    /// <summary>
    /// Provides a way to link an accent brush from a GridView to the ThemeManager
    /// </summary>
    public class GridViewAccentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Brush accentBrush = null;
            if (value is GridViewColumnHeader)
            {
                GridViewColumnHeader header = value as GridViewColumnHeader;
                if (header.OwningGrid != null) accentBrush = header.OwningGrid.AccentBrush;
            }
            else if (value is GridViewGroupBox)
            {
                GridViewGroupBox groupbox = value as GridViewGroupBox;
                if (groupbox.OwningColumn != null && groupbox.OwningColumn.OwningGrid != null) accentBrush = groupbox.OwningColumn.OwningGrid.AccentBrush;
            }
            return accentBrush;
        }

        /// <summary>
        /// One-way only: the brush is never written back, so this always returns null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
