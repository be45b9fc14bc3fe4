/*
 * A values strip whose cells show the change from Target to Value (part 012): XDeltasStrip builds
 * one under the X axis and copies its settings onto it. Each delta indicator that the values strip
 * makes for a cell takes this strip's brushes for rises, falls and unchanged values, its formats,
 * its unit type and its value orientation; a brush or format left unset keeps the indicator's own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Charting
{
    public class DeltasStrip : ValuesStrip
    {
        public SolidColorBrush PositiveBrush { get; set; }
        public SolidColorBrush NegativeBrush { get; set; }
        public SolidColorBrush NeutralBrush { get; set; }
        public string FormatLong { get; set; }
        public string FormatShort { get; set; }
        public string FormatPercent { get; set; }
        public FormatType FormatType { get; set; }
        public UnitType UnitType { get; set; }
        public ValueOrientation ValueOrientation { get; set; }

        protected override FrameworkElement GetCell(object item, double x0, double x1)
        {
            Grid grid = (Grid)base.GetCell(item, x0, x1);
            foreach (UIElement child in grid.Children)
            {
                DeltaIndicator di = child as DeltaIndicator;
                if (di == null)
                {
                    continue;
                }
                if (PositiveBrush != null) di.PositiveBrush = PositiveBrush;
                if (NegativeBrush != null) di.NegativeBrush = NegativeBrush;
                if (NeutralBrush != null) di.NeutralBrush = NeutralBrush;
                if (!string.IsNullOrEmpty(FormatLong)) di.FormatLong = FormatLong;
                if (!string.IsNullOrEmpty(FormatShort))
                {
                    di.FormatShort = FormatShort;
                    di.FormatType = FormatType;
                }
                if (!string.IsNullOrEmpty(FormatPercent)) di.FormatPercent = FormatPercent;
                di.UnitType = UnitType;
                di.ValueOrientation = ValueOrientation;
                di.Foreground = Foreground;
            }
            return grid;
        }
    }
}
