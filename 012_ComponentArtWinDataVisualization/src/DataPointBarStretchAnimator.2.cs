/*
 * Stretch animator for a single bar. On the first start it reads the bar's device rectangle from
 * its builder. It converts that rectangle, plus any caller-supplied from and to rectangles, into
 * coordinates relative to the bar's canvas position, then hands control to the stretch base.
 */
namespace ComponentArt.Win.DataVisualization.Charting {
using System.Windows;
using System.Windows.Controls;
using ComponentArt.Win.DataVisualization.Utils;

    public class DataPointBarStretchAnimator: StretchAnimator {
        private DataPoint dataPoint;
        private FrameworkElement bar;
        private bool rectsTransformed;

        public DataPointBarStretchAnimator(DataPoint dataPoint) : base() { 
            this.dataPoint = dataPoint;
        }                      
		
        public override void SetStatus(AnimationStatus status) {
            if (status == AnimationStatus.Started) {
                bar = dataPoint.MainVisual;         
                // Without a visual the status is not forwarded to the base.
                if (bar == null) return;

                TargetObject = bar;

                // The flag makes the conversion happen only once; a second start would otherwise
                // subtract the canvas offset again.
                if (!rectsTransformed) {
                    rectsTransformed = true;
                    Rect deviceRect = (this.dataPoint.Builder as DataPointBarVisualBuilder).DeviceRect();
                    this.OrigRect = deviceRect;
                    // translate in  relative coords
                    double x = (double)bar.GetValue(Canvas.LeftProperty);
                    double y = (double)bar.GetValue(Canvas.TopProperty);
                    if (this.FromRect == null) this.FromRect = OrigRect;
                    if (this.ToRect == null) this.ToRect = OrigRect;
                    // Example: a bar at Canvas.Left 40 and Top 10 with device rect (40,10,20,100)
                    // becomes (0,0,20,100).
                    this.OrigRect = new Rect(this.OrigRect.Value.X - x, this.OrigRect.Value.Y - y, this.OrigRect.Value.Width, this.OrigRect.Value.Height);
                    this.FromRect = new Rect(this.FromRect.Value.X - x, this.FromRect.Value.Y - y, this.FromRect.Value.Width, this.FromRect.Value.Height);
                    this.ToRect = new Rect(this.ToRect.Value.X - x, this.ToRect.Value.Y - y, this.ToRect.Value.Width, this.ToRect.Value.Height);
                }
            }

            base.SetStatus(status);  
        }

        /// <summary>
        /// Formats a rectangle as X, Y, width and height, rounded to whole numbers and separated by
        /// spaces.
        /// </summary>
        private string Txt(Rect rect) {
            return rect.X.ToString("####0") + " " + rect.Y.ToString("####0") + " " + rect.Width.ToString("####0") + " " + rect.Height.ToString("####0");
        }
    }
}
