using System;
using System.Windows;
using System.Windows.Controls;

namespace ComponentArt.Win.DataVisualization.Charting
{
    public class SelectedDataPointEventArgs : EventArgs
    {
        DataPointContext dataPointContext;
        Point position;

        /// <summary>
        /// A null data point leaves DataPointContext null, so handlers must check for it.
        /// </summary>
        public SelectedDataPointEventArgs(DataPoint dataPoint, Point position)
        {
            if (dataPoint != null)
                dataPointContext = new DataPointContext(dataPoint);
            this.position = position;
        }

        /// <summary>
        /// The mouse position, in the chart's plot area, when the event was raised.
        /// </summary>
        public Point Position
        {
            get
            {
                return position;
            }
        }

        public DataPointContext DataPointContext
        {
            get
            {
                return dataPointContext;
            }
        }
    }

    public class SelectedSeriesEventArgs : EventArgs
    {
        Series series;
        Point position;

        public SelectedSeriesEventArgs(Series series, Point position)
        {
            this.series = series;
            this.position = position;
        }

        /// <summary>
        /// The mouse position, in the chart's plot area, when the event was raised.
        /// </summary>
        public Point Position
        {
            get
            {
                return position;
            }
        }

        public Series Series
        {
            get
            {
                return series;
            }
        }
    }
}
