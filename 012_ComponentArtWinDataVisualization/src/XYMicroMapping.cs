/*
 * Holds a microchart's size, orientation and padding and pushes them into one XAxisMapping and one
 * YAxisMapping, which do the data-to-pixel arithmetic. The Size, Orientation and Padding setters
 * each rerun SetupCoordinateMappings, so both axis objects always match the latest layout. Range
 * properties are forwarded to the axis objects, and XPixel and YPixel only delegate to them.
 */
using System.Windows;
using ComponentArt.Win.DataVisualization.Data;
using System.Windows.Controls;
using ComponentArt.Win.DataVisualization.Common;
using ComponentArt.Win.DataVisualization.CalcEngine;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Maps the X and Y axis of microchart data coordinates to screen
    /// pixels.
    /// </summary>
    public class XYMicroMapping
    {
        Size size;
        Orientation orientation;
        XAxisMapping xAxisMapping = new XAxisMapping();
        YAxisMapping yAxisMapping = new YAxisMapping();
        /// <summary>
        /// Writing this field directly skips SetupCoordinateMappings; only the Padding property
        /// pushes the new padding into the axis mappings.
        /// </summary>
        internal Thickness padding;

        internal XYMicroMapping()
        {
            // Each of these setters reruns the axis setup while the size is still zero; the real
            // lengths arrive when Size is assigned.
            Orientation = Orientation.Vertical;
            Padding = new Thickness(0);
        }

        internal object XDataMinimum
        {
            get { return xAxisMapping.DataMinimum; }
            set { xAxisMapping.DataMinimum = value; }
        }
        internal object XDataMaximum
        {
            get { return xAxisMapping.DataMaximum; }
            set { xAxisMapping.DataMaximum = value; }
        }

       

        internal double YMinimum
        {
            get { return yAxisMapping.Minimum; }
            set { yAxisMapping.Minimum = value; }
        }

        internal double YMaximum
        {
            get { return yAxisMapping.Maximum; }
            set{yAxisMapping.Maximum=value;}
        }

        internal Thickness Padding
        {
            get { return padding; }
            set{
                padding = value;
                SetupCoordinateMappings();
            }
        }

        public Orientation Orientation
        {
            get { return orientation; }
            set
            {
                orientation = value;
                SetupCoordinateMappings();
            }
        }
        public XAxisMapping XAxisMapping { get { return xAxisMapping; } }
        public YAxisMapping YAxisMapping { get { return yAxisMapping; } }

        public Size Size
        {
            get { return size; }
            set { size = value; SetupCoordinateMappings();}
        }

        void SetupCoordinateMappings()
        {
            // When the orientation is not Vertical, the data X axis runs along the height and Y
            // along the width, as ChartCanvas.XAxisLength reads them. Example: Size 100×20 in
            // horizontal mode gives the X axis length 20 with Top/Bottom padding and the Y axis
            // length 100 with Left/Right padding. The Vertical branch swaps these.
            if (Orientation != Orientation.Vertical)
            {
                xAxisMapping.AxisLength = size.Height;
                xAxisMapping.IsAxisHorizontal = false;

                yAxisMapping.AxisLength = size.Width;
                yAxisMapping.IsAxisHorizontal = true;

                // Padding0 is always the edge where pixel measurement starts, Top for a vertical
                // axis and Left for a horizontal one; Padding1 is the opposite edge.
                xAxisMapping.Padding0 = this.Padding.Top;
                xAxisMapping.Padding1 = this.Padding.Bottom;
                yAxisMapping.Padding0 = this.Padding.Left;
                yAxisMapping.Padding1 = this.Padding.Right;
            }
            else
            {
                xAxisMapping.AxisLength = size.Width;
                xAxisMapping.IsAxisHorizontal = true;

                yAxisMapping.AxisLength = size.Height;
                yAxisMapping.IsAxisHorizontal = false;

                xAxisMapping.Padding0 = this.Padding.Left;
                xAxisMapping.Padding1 = this.Padding.Right;
                yAxisMapping.Padding0 = this.Padding.Top;
                yAxisMapping.Padding1 = this.Padding.Bottom;


            }
        }



        /// <summary>
        /// X takes an object because X values may be numbers, dates or range expressions; Y values
        /// are already plain doubles.
        /// </summary>
        internal double XPixel(object xCoordinate)
        {
            return (xAxisMapping.Pixel(xCoordinate)) ;
        }
        internal double YPixel(double yCoordinate)
        {
            return (yAxisMapping.Pixel(yCoordinate)) ;
        }
    }
}
