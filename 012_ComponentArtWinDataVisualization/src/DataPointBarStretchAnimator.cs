/*
 * Grows a bar data point into place. On Entering it targets the point's main visual and derives
 * the original, start and end rectangles of the stretch from the bar builder's device rectangle.
 * The rectangles are computed once, then shifted by the bar's Canvas.Left and Canvas.Top so they
 * are relative to the bar itself before the base stretch animator runs.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using ComponentArt.Win.DataVisualization.Utils;
using System.Windows.Resources;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Animation helper for bar DataPoint 
    /// </summary>
    public class DataPointBarStretchAnimator : StretchAnimator
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public DataPointBarStretchAnimator() { }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dataPoint"></param>
        public DataPointBarStretchAnimator(DataPoint dataPoint) 
        { 
            this.dataPoint = dataPoint; 
        }

        /// <inheritdoc/>
        public override void SetStatus(Animator.AnimationStatus status)
        {

            if (status == AnimationStatus.Begin)
            {
                // If the data point has no main visual, the method returns early
                // and the base never receives the status change.
                this.bar = dataPoint.MainVisual;
                if (this.bar == null)
                {
                    return;
                }

                this.TargetObject = bar;

                // The conversion runs only on the first Begin; running it again would subtract
                // the bar's canvas offset a second time.
                if (!this.rectsTransformed)
                {
                    this.rectsTransformed = true;
                    // Requires the point's builder to be a DataPointBarVisualBuilder.
                    var origRect = (dataPoint.Builder as DataPointBarVisualBuilder).DeviceRect();
                    this.OrigRect = origRect;
                    double origX = (double)bar.GetValue(Canvas.LeftProperty);
                    double origY = (double)bar.GetValue(Canvas.TopProperty);

                    // FromRect and ToRect keep any value set beforehand; otherwise they default to
                    // the bar's own device rectangle.
                    if (!this.FromRect.HasValue)
                    {
                        this.FromRect = this.OrigRect;
                    }

                    if (!this.ToRect.HasValue)
                    {
                        this.ToRect = this.OrigRect; 
                    }
                    // Moves all three rectangles into the bar's coordinates. With the bar at Left
                    // 40 and Top 100, a device rectangle at 40, 100 with size 20 by 80 becomes 0,
                    // 0 with size 20 by 80.
                    this.OrigRect = new Rect(this.OrigRect.Value.X - origX, this.OrigRect.Value.Y - origY, this.OrigRect.Value.Width, this.OrigRect.Value.Height);
                    this.FromRect = new Rect(this.FromRect.Value.X - origX, this.FromRect.Value.Y - origY, this.FromRect.Value.Width, this.FromRect.Value.Height);
                    this.ToRect = new Rect(this.ToRect.Value.X - origX, this.ToRect.Value.Y - origY, this.ToRect.Value.Width, this.ToRect.Value.Height);
                }
            }

            base.SetStatus(status);
        }

        private string Txt(Rect rect)
        {
            return rect.X.ToString("####0") + " " + rect.Y.ToString("####0") + " " + rect.Width.ToString("####0") + " " + rect.Height.ToString("####0");

        }

        private DataPoint dataPoint;
        private bool rectsTransformed = false;
        private FrameworkElement bar = null;
    }
}
