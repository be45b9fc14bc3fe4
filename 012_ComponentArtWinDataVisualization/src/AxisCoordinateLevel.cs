/*
 * Lays out one level of axis labels on a canvas. PopulateCanvas takes that level's coordinates,
 * keeps those inside the mapping's logical range and wraps each one in an AxisCoordinateLabel. It
 * merges neighbours whose chosen context property matches, rotates the labels and, when asked,
 * abandons the level as soon as two labels come too close. The remaining labels are then sized
 * into the canvas and anchored on the side that faces the axis, according to the stack panel
 * position.
 */
namespace ComponentArt.Win.DataVisualization.Charting
{
    using System;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Reflection;

    /// <summary>
    /// An utility class used to output axis annotaions
    /// </summary>
    internal class AxisCoordinateLevel
    {
        /// <summary>
        /// Selects which level of the coordinates GetCoordinateValues returns.
        /// </summary>
        internal int LevelIndex
        {
            get;
            set;
        }

        /// <summary>
        /// Returns true when labels were placed; returns false with an empty canvas when the level
        /// has no coordinates or an overlap stopped it.
        /// </summary>
        internal bool PopulateCanvas(Canvas localCanvas, AxisCoordinates axisCoordinates, Coordinates coordinates, bool breakIfOverlapping, string mergingPropertyName)
        {
            Collection<AxisCoordinateLabel> alphas = new Collection<AxisCoordinateLabel>();
            Collection<double> renderPositions = new Collection<double>();
            PropertyInfo mergingProperty = null;

            double maxLabelWidth = 0d;
            double maxLabelHeight = 0d;

            localCanvas.Children.Clear();
            double labelMargin = axisCoordinates.LabelMargin;
            double labelGap = axisCoordinates.LabelGap;

            // Device span of the last kept label; NaN until the first label, so the first label
            // never counts as overlapping.
            double pos1 = double.NaN;
            double pos2 = double.NaN;

            Collection<Coordinate> cvv = coordinates.GetCoordinateValues(LevelIndex);

            AxisCoordinatesMapping mapping = axisCoordinates.AxisMapping;

            Collection<object> data = new Collection<object>();

            if (cvv == null || cvv.Count == 0)
            {
                return false;
            }

            for (int i = 0; i < cvv.Count; i++)
            {
                double logicalValue = coordinates.LogicalLabelReferenceValue(cvv[i]);
                // The range test is negated so that NaN logical values are skipped along with
                // out-of-range ones.
                if (!(logicalValue >= mapping.ActualLogicalMinValue && logicalValue <= mapping.ActualLogicalMaxValue))
                    continue;

                // create element
                AxisCoordinateLabel wrap = new AxisCoordinateLabel(cvv[i], axisCoordinates, localCanvas);

                // handle merging, if required
                if (mergingProperty == null && !string.IsNullOrEmpty(mergingPropertyName))
                {
                    if (wrap.Visual!=null && wrap.Visual.DataContext != null)
                    {
                        var type = wrap.Visual.DataContext.GetType();
                        mergingProperty = type.GetProperty(mergingPropertyName);
                    }
                }

                if (mergingProperty != null && alphas.Count > 0)
                {
                    AxisCoordinateLabel previosAlpha = alphas[alphas.Count - 1];
                    object previousValue = mergingProperty.GetValue(previosAlpha.Visual.DataContext, null);
                    object currentValue = mergingProperty.GetValue(wrap.Visual.DataContext, null);
                    // On equal values the current label is dropped, skipping rotation and the
                    // overlap check. The last kept label moves to the midpoint between the start
                    // of the first value in the run and the end of the current one. Example: three
                    // days in one month merged on MonthName leave one label centred over all three
                    // days.
                    if (object.Equals(previousValue, currentValue))
                    {
                        renderPositions[renderPositions.Count - 1] = (mapping.Data2Logical(data[data.Count - 1], 0) + mapping.Data2Logical(cvv[i].Value, 1)) * 0.5;
                        localCanvas.Children.Remove(wrap.Visual);
                        Utils.Detach(wrap.Visual);
                        continue;
                    }
                }

                logicalValue = coordinates.LogicalLabelReferenceValue(cvv[i]);
                renderPositions.Add(logicalValue);
                alphas.Add(wrap);
                data.Add(cvv[i].Value);

                // do axis-specific rotation
                wrap.Rotate(axisCoordinates.Angle);

                // collect maximum dimensions
                Rect bounds = wrap.GetEnclosingRect();
                maxLabelWidth = Math.Max(maxLabelWidth, bounds.Width);
                maxLabelHeight = Math.Max(maxLabelHeight, bounds.Height);

                if (breakIfOverlapping)
                {
                    if (axisCoordinates.AxisStackPanel.Position != AxisPosition.Bottom)
                    {
                        mapping.Logical2Device(logicalValue, 1);
                    }
                    else
                    {
                        mapping.Logical2Device(logicalValue, 0);
                    }

                    // The label's span runs from its trailing device position to that position
                    // plus OccupiedAxisWidth, and v is its overlap length with the previous span,
                    // negative when there is a gap. Example: previous [100,140] and current
                    // [150,190] give v = 140 - 150 = -10; with LabelGap 5 that is no overlap, with
                    // LabelGap 15 it is.
                    double mappedPositionTrailing = axisCoordinates.AxisMapping.Logical2Device(logicalValue, 1);

                    // these are general purpose coordinates that apply for both vertical and horizontal axies 
                    double v2 = mappedPositionTrailing + wrap.OccupiedAxisWidth(axisCoordinates.AxisStackPanel.Position == AxisPosition.Top || axisCoordinates.AxisStackPanel.Position == AxisPosition.Bottom);
                    double v = Math.Min(pos2, v2) - Math.Max(pos1, mappedPositionTrailing);
                    bool overlap = v > -labelGap && !double.IsNaN(pos1);
                    if (overlap)
                    {
                        // A single overlap discards every label of this level, not just the latest
                        // one.
                        localCanvas.Children.Clear();
                        return false;
                    }
                    else
                    {
                        pos1 = mappedPositionTrailing;
                        pos2 = v2;
                    }
                }
            }

            // The canvas thickness across the axis is the tallest or widest rotated label plus
            // LabelMargin; its length matches the mapping's TargetLength.
            if (mapping.IsHorizontal)
            {
                localCanvas.Height = maxLabelHeight + labelMargin;
                localCanvas.Width = mapping.TargetLength;
            }
            else
            {
                localCanvas.Width = maxLabelWidth + labelMargin;
                localCanvas.Height = mapping.TargetLength;
            }

            for (int i = 0; i < alphas.Count; ++i)
            {
                AxisCoordinateLabel alpha = alphas[i];
                double q = renderPositions[i];
                switch (axisCoordinates.AxisStackPanel.Position)
                {
                    case AxisPosition.Left:
                        // Left labels are anchored by their right side at maxLabelWidth, so they
                        // line up against the axis side of the canvas.
                        alpha.MoveToTheLeftOf(new Point(maxLabelWidth, mapping.Logical2Device(q, mapping.Depth)));
                        break;
                    case AxisPosition.Right:
                        // Right labels start LabelMargin in from the axis side.
                        alpha.MoveToTheRightOf(new Point(labelMargin, mapping.Logical2Device(q, mapping.Depth)));
                        break;
                    case AxisPosition.Top:
                        // Top labels end LabelMargin above the bottom of the label band.
                        alpha.MoveAbove(new Point(mapping.Logical2Device(q, mapping.Depth), maxLabelHeight));
                        break;
                    case AxisPosition.Bottom:
                        // Bottom labels hang LabelMargin below the top and use depth 0 instead of
                        // mapping.Depth.
                        alpha.MoveBelow(new Point(mapping.Logical2Device(q, 0), labelMargin));
                        break;
                }
            }

            return true;
        }

        private double LogicalLabelReferenceValue(Coordinates coordinates, Coordinate coord)
        {
            DateTimeCoordinates dt = coordinates as DateTimeCoordinates;
            if (dt != null && dt.ActualDateLevel < DateTimeLevel.Day)
            {
                return coordinates.Axis.AxisMapping.Data2Logical(coord.Value);
            }
            else
            {
                return 0.5 * (coordinates.Axis.AxisMapping.Data2Logical(coord.Value, 0) + coordinates.Axis.AxisMapping.Data2Logical(coord.Value, 1));
            }
        }
    }
}
