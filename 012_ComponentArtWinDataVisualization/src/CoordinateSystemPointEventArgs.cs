using System;
using System.Windows;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Event arguments with xValue, yValue and position of the mouse 
    /// arguments for a mouse interaction on the main chart area
    /// </summary>
    public class CoordinateSystemPointEventArgs : EventArgs
    {
        /// <summary>
        /// Coordinates are typed as object because their type depends on the axis that produced
        /// them; either may be null, while the position is always set.
        /// </summary>
        public CoordinateSystemPointEventArgs(object xCoordinate, object yCoordinate, Point mainChartAreaPosition)
        {
            this.XCoordinate = xCoordinate;
            this.YCoordinate = yCoordinate;
            // The position is relative to the main chart area, not to the whole chart.
            this.MousePosition = mainChartAreaPosition;
        }

        /// <summary>
        /// The value for the x coordinate of the current mouse position. May be null
        /// if there is no x axis with current value.
        /// </summary>
        public object XCoordinate { get; private set; }

        /// <summary>
        /// The value for the y coordinate of the current mouse position. May be null
        /// if there is no y axis with current value.
        /// </summary>
        public object YCoordinate { get; private set; }

        /// <summary>
        /// The position on the main chart area.
        /// </summary>
        public Point MousePosition { get; private set; }
    }
}
