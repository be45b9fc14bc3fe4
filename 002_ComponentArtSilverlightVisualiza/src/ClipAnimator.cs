/*
 * Reveals an element gradually by setting its Clip geometry from the progress value. The geometry
 * is either a rectangle growing from an edge or the centre, a circle, or an ellipse. Progress
 * comes from the base animator, which calls HandleProgress on each change. ActualWidth and
 * ActualHeight are read on every call, so size changes during the animation are followed.
 */
using System.Windows;
using System.Windows.Media;
using System;

namespace ComponentArt.Silverlight.Visualization.Gauges {
    public class ClipAnimator : ProgressAnimator {
        public ClipAnimator()
            : base() {
            // Vertical growth from the bottom is the default when ClipKind isn't set.
            this.ClipKind = ClipAnimator.Kind.VerticalGrow;
        }

        public enum Kind { 
            HorizontalGrow, 
            HorizontalGrowBackwards, 
            HorizontalGrowFromCentre, 
            VerticalGrow, 
            VerticalGrowDownwards, 
            VerticalGrowFromCentre,
            RadialGrow,
            EllipticGrow
        }
        public Kind ClipKind { get; set; }
        internal override void HandleProgress(double p) {
            FrameworkElement element = this.TargetObject as FrameworkElement;
            if (element == null) {
                return;
            }
            // Near the end the clip is dropped entirely so the whole element shows, including
            // corners that a circular clip would still cut off.
            if (p > 0.99)
            {
                element.Clip = null;
                return;
            }

            double w = element.ActualWidth;
            double h = element.ActualHeight;

            // Before layout the size may be zero or undefined; such calls leave the current clip
            // untouched.
            if (double.IsNaN(w) || double.IsInfinity(w) || w <= 0) { return; }
            if (double.IsNaN(h) || double.IsInfinity(h) || h <= 0) { return; }

            if (this.ClipKind == ClipAnimator.Kind.EllipticGrow)
            {
                EllipseGeometry clip = new EllipseGeometry();
                clip.Center = new Point(w / 2, h / 2);
                clip.RadiusX = w / 2 * p;
                clip.RadiusY = h / 2 * p;

                element.Clip = clip;
            }
            else
                if (this.ClipKind == ClipAnimator.Kind.RadialGrow)
                {
                    EllipseGeometry clip = new EllipseGeometry();
                    clip.Center = new Point(w / 2, h / 2);
                    // The circle's radius uses the longer side, so for w = 200, h = 100 and p =
                    // 0.5 it is 50.
                    clip.RadiusX = Math.Max(w, h) / 2 * p;
                    clip.RadiusY = clip.RadiusX;

                    element.Clip = clip;
                }
                else
                {
                    RectangleGeometry clip = new RectangleGeometry();
                    switch (this.ClipKind)
                    {
                        case ClipAnimator.Kind.HorizontalGrow: clip.Rect = new Rect(0, 0, w * p, h); break;
                        case ClipAnimator.Kind.HorizontalGrowBackwards: clip.Rect = new Rect((1 - p) * w, 0, w * p, h); break;
                        // Centred growth shifts the left edge by half the hidden width: w = 200
                        // and p = 0.5 give a rect starting at x = 50 that is 100 wide.
                        case ClipAnimator.Kind.HorizontalGrowFromCentre: clip.Rect = new Rect(w / 2 * (1 - p), 0, w * p, h); break;
                        // Grows upward from the bottom: h = 100 and p = 0.25 give a top of 75 and
                        // a height of 25.
                        case ClipAnimator.Kind.VerticalGrow: clip.Rect = new Rect(0, h * (1 - p), w, h * p); break;
                        case ClipAnimator.Kind.VerticalGrowDownwards: clip.Rect = new Rect(0, 0, w, h * p); break;
                        case ClipAnimator.Kind.VerticalGrowFromCentre: clip.Rect = new Rect(0, h / 2 * (1 - p), w, h * p); break;
                    }

                    element.Clip = clip;
                }
        }
    }
}
