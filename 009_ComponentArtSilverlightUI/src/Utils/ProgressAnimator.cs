/*
 * Drives visual effects from a single number. A storyboard animates the animator's own Progress
 * dependency property, and each change is passed to HandleProgress, which subclasses turn into a
 * change on TargetObject. ClipAnimator maps progress to a clip geometry that reveals the element.
 * StretchAnimator maps it to a scale-and-translate render transform between two rectangles.
 * SetStatus jumps straight to the From or To value through the same HandleProgress path, so the
 * start and end states match what the storyboard produces.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ComponentArt.Silverlight.UI.Utils
{
    /// <summary>
    /// Use progress, and 0..1 Double animation to animate arbitrary property in a way that 
    /// the animation can be easily reversed, etc.
    /// </summary>
    public class ProgressAnimator : Animator
    {
        #region ctor ProgressAnimator()
        /// <summary>
        /// These defaults make Progress run from 0 to 1, the range the subclasses' mappings are
        /// written for.
        /// </summary>
        public ProgressAnimator()
        {
            From = 0;
            To = 1;
        }
        #endregion

        #region public object From;
        public object From { get; set; }
        #endregion

        #region public object To;
        public object To { get; set; }
        #endregion

        #region public object By;
        public object By { get; set; }
        #endregion

        #region public override Storyboard GetStoryboard(double allowedTimeMs)
        /// <summary>
        /// Each call builds a new storyboard with one DoubleAnimation. From, To and By are copied
        /// only when set. The duration is the allowed time passed in, not DesiredDurationMs, so a
        /// parent such as CompositeAnimator can rescale it.
        /// </summary>
        public override Storyboard GetStoryboard(double allowedTimeMs)
        {
            Storyboard result = new Storyboard();
            DoubleAnimation tl = new DoubleAnimation();
            if (From != null) tl.From = Convert.ToDouble(this.From);
            if (To != null) tl.To = Convert.ToDouble(this.To);
            if (By != null) tl.By = Convert.ToDouble(this.By);
            tl.EasingFunction = EasingFunction;
            tl.Duration = new Duration(TimeSpan.FromMilliseconds(allowedTimeMs));
            tl.AutoReverse = AutoReverse;
            // The animation targets this animator, not TargetObject. The effect reaches the target
            // only through OnProgressChanged and HandleProgress.
            Storyboard.SetTarget(tl, this);
            Storyboard.SetTargetProperty(tl, new PropertyPath("Progress"));
            result.Children.Add(tl);
            return result;
        }
        #endregion

        #region public double Progress;
        public double Progress
        {
            get { return (double)GetValue(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }

        /// <summary>
        /// The change callback is what links the running storyboard to HandleProgress; dependency
        /// property callbacks run only when the value actually changes.
        /// </summary>
        public static readonly DependencyProperty ProgressProperty =
            DependencyProperty.Register("Progress", typeof(double), typeof(ProgressAnimator),
                new PropertyMetadata(new PropertyChangedCallback(OnProgressChanged)));
        
        /// <summary>
        /// Relays each new Progress value to the HandleProgress of the instance that changed.
        /// </summary>
        private static void OnProgressChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
                ProgressAnimator animator = (ProgressAnimator)o;
                if (e.NewValue != null)
                {
                    animator.HandleProgress((double)e.NewValue);
                }
        }
        #endregion

        #region public virtual SetStatus()
        public override void SetStatus(AnimationStatus status)
        {
            try
            {
                double v = Convert.ToDouble((status == Animator.AnimationStatus.Begin) ? From : To);
                HandleProgress(v);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Hook for subclasses. p follows the animated Progress, which runs 0 to 1 with the default
        /// From and To. The base version does nothing.
        /// </summary>
        public virtual void HandleProgress(double p)
        {
        }
        #endregion

        #region public override void Dump(int depth)
        /// <summary>
        /// Builds an indent and a From/To description; when neither end is set, the description
        /// becomes a fixed placeholder.
        /// </summary>
        public override void Dump(int depth)
        {
            string indent = "";
            for (int i = 0; i < depth; i++)
            {
                indent += "  ";
            }
            base.Dump(depth);
            string strFrom = "";
            string strTo = "";
            string strBoth= "";
            if (From != null) strFrom = "From: " + From.ToString() + " ";
            if (To != null) strTo = "To: " + To.ToString() + " ";
            strBoth = strFrom + strTo;
            if (strBoth == "")
            {
                strBoth = "From, To undefined";
            }
        }
        #endregion
    }

    /// <summary>
    /// Making dependecy object clipped, with the specified Size (if null, use target's),
    /// and the specified center for radial animaions (default to Size * 0.5).
    /// Use Animator.Target = dependency object. Use progress to animate.
    /// 
    /// For elliptic visualization use a Panel as the target. For radial visualization,
    /// use a Panel that is a circle.
    /// </summary>
    public class ClipAnimator : ProgressAnimator
    {
        #region public enum Kind
        /// <summary>
        /// Selects the clip shape and the edge, line or point it grows from. In HandleProgress
        /// every kind shows an empty area at p = 0 and a larger one as p rises, until the clip is
        /// dropped above 0.99.
        /// </summary>
        public enum Kind
        {
            /// <summary>
            /// Shrink from left border
            /// </summary>
            HorizontalGrow,                 
            /// <summary>
            /// Shrink from right border
            /// </summary>
            HorizontalGrowBackwards,
            /// <summary>
            /// Shrink from central vertical line
            /// </summary>
            HorizontalGrowFromCentre,
            /// <summary>
            /// Shrink from bottom border
            /// </summary>
            VerticalGrow,
            /// <summary>
            /// Shrink from top border
            /// </summary>
            VerticalGrowDownwards,
            /// <summary>
            /// Horizontal band centred on the middle of the box, growing up and down.
            /// </summary>
            VerticalGrowFromCentre,
            /// <summary>
            /// Circle around the centre point whose radius scales with the larger widened side.
            /// </summary>
            RadialGrow,
            /// <summary>
            /// Ellipse around the centre point whose radii scale with the widened width and height
            /// separately.
            /// </summary>
            EllipticGrow
        };
        #endregion

        #region ctor ClipAnimator()
        public ClipAnimator()
        {
            // With VerticalGrow, the visible area rises from the bottom edge.
            ClipKind = Kind.VerticalGrow;
        }
        #endregion

        #region public Kind ClipAnimation {get; set;}
        public Kind ClipKind { get; set; }
        #endregion

        #region public Size Size: Size
        /// <summary>
        /// When null, the element's ActualWidth and ActualHeight are read at every progress step.
        /// </summary>
        public Size? Size { get; set; }
        #endregion

        #region public Center: Point
        /// <summary>
        /// When null, the centre of the widened box is used.
        /// </summary>
        public Point? Center { get; set; }
        #endregion

        #region public override void HandleProgress(double p)
        /// <summary>
        /// Rebuilds the clip from scratch at each progress value. Above 0.99 the clip is removed,
        /// so the finished element shows unclipped. A width or height that is NaN, infinite, zero
        /// or negative (for example before layout) skips the update and keeps the previous clip.
        /// </summary>
        public override void HandleProgress(double p)
        {
            FrameworkElement fe = TargetObject as FrameworkElement;
            if (fe == null) return;
            if (p > 0.99)
            {
                fe.Clip = null;
                return;
            }
            
            double w, h;
            if (Size != null)
            {
                w = Size.Value.Width;
                h = Size.Value.Height;
            }
            else
            {
                w = fe.ActualWidth;
                h = fe.ActualHeight;
            }
            if (double.IsNaN(w) || double.IsInfinity(w) || w <= 0) return;
            if (double.IsNaN(h) || double.IsInfinity(h) || h <= 0) return;

            // do not clip on-screen shadow effects
            var margin = 10.0;
            // Widens the box by the margin on every side and starts it at (-10, -10). Example: a
            // 100x50 element becomes a 120x70 box.
            w += 2*margin;
            h += 2*margin;
            double L, T;
            L = -margin;
            T = -margin;
            Point c;
            if (Center != null)
            {
                c = Center.Value;
            }
            else
            {
                // Taken from the widened size: for 120x70 this is (60, 35).
                c = new Point(w * 0.5, h * 0.5);
            }
            if (ClipKind == Kind.EllipticGrow)
            {
                // Radii grow linearly with p, up to half the widened width and height; for 120x70
                // at p = 0.5 they are 30 and 17.5.
                EllipseGeometry eg = new EllipseGeometry();
                eg.Center = c;
                eg.RadiusX = w / 2.0 * p;
                eg.RadiusY = h / 2.0 * p;
                fe.Clip = eg;
                return;
            }
            if (ClipKind == Kind.RadialGrow)
            {
                // Grows from c. Radius is half the larger widened side; example: 120x70 at p =
                // 0.5 gives 30.
                EllipseGeometry eg = new EllipseGeometry();
                eg.Center = c;
                eg.RadiusX = Math.Max(w, h) / 2.0 * p;
                eg.RadiusY = eg.RadiusX;
                fe.Clip = eg;
                return; 
            }
            var result = new RectangleGeometry();
            switch (ClipKind)
            {
                case Kind.HorizontalGrow:
                    // Left edge fixed at -10 while the width grows; with w = 120 at p = 0.5 this
                    // gives a 60-wide strip.
                    result.Rect = new Rect(L, T, w * p, h);
                    break;
                case Kind.HorizontalGrowBackwards:
                    // Right-anchored: the strip starts at (1 - p) * w and ends at w, for example
                    // 60 to 120 when w = 120 and p = 0.5.
                    result.Rect = new Rect((1 - p) * w, T, w * p, h);
                    break;
                case Kind.HorizontalGrowFromCentre:
                    // Centred on w / 2: with w = 120 at p = 0.5 the strip runs from 30 to 90.
                    result.Rect = new Rect(w / 2.0 * (1 - p), T, w * p, h);
                    break;
                case Kind.VerticalGrow:
                    // Bottom-anchored: the top is at h * (1 - p), so with h = 70 at p = 0.5 the
                    // band spans 35 to 70.
                    result.Rect = new Rect(L, h * (1 - p), w, h * p);
                    break;
                case Kind.VerticalGrowDownwards:
                    // Top fixed at -10 while the height grows with p.
                    result.Rect = new Rect(L, T, w, h * p);
                    break;
                case Kind.VerticalGrowFromCentre:
                    // Centred on h / 2, growing up and down by equal amounts.
                    result.Rect = new Rect(L, h / 2.0 * (1 - p), w, h * p);
                    break;
            }
            // A new geometry is assigned at every step rather than changing the previous one.
            fe.Clip = result;
        }
        #endregion
    }

    
    /// <summary>
    /// Making a dependency object scale in from the given center, with the specified initial Size,
    /// and in the specified orientation, using progress.
    /// </summary>
    public class StretchAnimator : ProgressAnimator
    {
        #region ctor StretchAnimator()
        public StretchAnimator()
        {
            // The default grows outward from the vertical centre line.
            StretchKind = Kind.HorizontalGrowFromCentre;
        }
        #endregion

        #region public enum Kind
        /// <summary>
        /// Selects the collapsed FromRect the element starts from in SetStatus. Every kind ends at
        /// ToRect, which is the full original rectangle unless set. In that code, VerticalGrow
        /// starts at the bottom edge and VerticalGrowDownwards starts at the top.
        /// </summary>
        public enum Kind
        {
            /// <summary>
            /// Grow towards right   : (0,1) -> (1,1) ==> (0,1) -> (W,1)
            /// </summary>
            HorizontalGrow,
            /// <summary>
            /// Grow towards left   : (0,1) -> (1,0) ==> (W,1) -> (0,1)
            /// </summary>
            HorizontalGrowBackwards,
            /// <summary>
            /// Grow from central vertical line to both sides:
            /// </summary>
            HorizontalGrowFromCentre,
            /// <summary>
            /// Grow towards bottom: (0,0) -> (0,1) ==> (0,0) -> (0, H)
            /// </summary>
            VerticalGrow,
            /// <summary>
            /// Grow towards top: (0,1) -> (0,0) ==> (0,H) -> (0, 0)
            /// </summary>
            VerticalGrowDownwards,
            /// <summary>
            /// Grow from central horizontal line to both & bottom
            /// </summary>
            VerticalGrowFromCentre,
            /// <summary>
            /// Grow from center of the object (0,0) -> (1,1) ==> ()
            /// </summary>
            ScalingGrow,
        };
        #endregion

        #region public Kind StretchKind {get; set;}
        public Kind StretchKind { get; set; }
        #endregion

        #region public Rect? OrigRect
        /// <summary>
        /// Box, in the element's own coordinates, that the transform maps from. It is measured
        /// once, on the first SetStatus while null, and reused by later runs.
        /// </summary>
        public Rect? OrigRect { get; set; }
        #endregion

        #region public Rect? FromRect : Translate from here to the desired place
        /// <summary>
        /// Rectangle the element is mapped onto at p = 0. It is filled from StretchKind on Begin
        /// only while null, so a value, once set, stays for later runs.
        /// </summary>
        public Rect? FromRect { get; set; }
        #endregion

        #region public Rect? ToRect
        /// <summary>
        /// Rectangle at p = 1; it defaults to OrigRect's size placed at the origin.
        /// </summary>
        public Rect? ToRect { get; set; }
        #endregion

        #region public override void SetStatus(AnimationStatus status)
        // compute the start and the end size, then set the FromRect and the ScaleFrom on SetStatus
        public override void SetStatus(AnimationStatus status)
        {
            FrameworkElement fe = TargetObject as FrameworkElement;
            if (fe == null) return;
            
            Size s;
            // The element is measured only while OrigRect is null. A zero side becomes 1 so the
            // scale division in HandleProgress has a nonzero divisor. A NaN or negative side still
            // fails the check and throws, naming the target's type.
            if (OrigRect == null)
            {
                s = MeaningFulSize(fe);
                if (s.Width == 0)
                {
                    // this way we, at least in the case of ScalingGrow work fine
                    s = new Size(1, s.Height);
                }
                if (s.Height == 0)
                {
                    // this way we, at least in the case of ScalingGrow work fine
                    s = new Size(s.Width, 1);
                }
                if (IsValidSize(s))
                {
                    OrigRect = new Rect(0, 0, s.Width, s.Height);
                }
                else
                {
                    throw new Exception("Size not set on StretchAnimator for an object type '" + TargetObject.GetType().Name + "'.");
                }
            }
            double w = OrigRect.Value.Width;
            double h = OrigRect.Value.Height;
            // Begin fills in any missing rectangle and shows the p = 0 state; End shows p = 1.
            // HandleProgress needs OrigRect, FromRect and ToRect, so Begin must run before any
            // progress update. The base Animate calls SetStatus(Begin) before starting the
            // storyboard.
            if (status == AnimationStatus.Begin) 
            {
                // calculate FromRect
                if (FromRect == null)
                {
                    // Each kind collapses one dimension to zero at an edge or centre line. For
                    // 200x100, HorizontalGrowFromCentre gives (100, 0, 0, 100) and VerticalGrow
                    // gives (0, 100, 200, 0).
                    switch (StretchKind)
                    {
                        case Kind.HorizontalGrow:
                            FromRect = new Rect(0, 0, 0, h);
                            break;
                        case Kind.HorizontalGrowBackwards:
                            FromRect = new Rect(w, 0, 0, h);
                            break;
                        case Kind.HorizontalGrowFromCentre:
                            FromRect = new Rect(w / 2.0, 0, 0, h);
                            break;
                        case Kind.VerticalGrow:
                            FromRect = new Rect(0, h, w, 0);
                            break;
                        case Kind.VerticalGrowDownwards:
                            FromRect = new Rect(0, 0, w, 0);
                            break;
                        case Kind.VerticalGrowFromCentre:
                            FromRect = new Rect(0, h / 2.0, w, 0);
                            break;
                        case Kind.ScalingGrow:
                            FromRect = new Rect(w/2.0, h/2.0, 0, 0);
                            break;
                        default:
                            // Any value outside the listed kinds falls back to the same centre
                            // point as ScalingGrow.
                            FromRect = new Rect(w / 2.0, h / 2.0, 0, 0);
                            break;
                    }// switch
                }
                // calculate ToRect
                if (ToRect == null)
                {
                    ToRect = new Rect(0, 0, w, h);
                }
                HandleProgress(0);
            }
            else // status == AnimationStatus.End
            {
                HandleProgress(1);
            }
        }
        #endregion

        #region public override void HandleProgress(double p)
        /// <summary>
        /// Blends FromRect into ToRect linearly. It then builds a matrix that scales OrigRect to
        /// the blended size and moves its corner to the blended position. Example: OrigRect 200x100
        /// at the origin with HorizontalGrowFromCentre at p = 0.5 gives x = 50, width 100 and scale
        /// 0.5 by 1, mapping 0..200 to 50..150. Reading .Value on an unset rectangle throws.
        /// </summary>
        public override void HandleProgress(double p)
        {
            FrameworkElement fe = TargetObject as FrameworkElement;
            if (fe == null) return;
            double x2, y2, w2, h2, w, h;

            x2 = p * this.ToRect.Value.X + (1 - p) * this.FromRect.Value.X;
            y2 = p * this.ToRect.Value.Y + (1 - p) * this.FromRect.Value.Y;
            w2 = p * this.ToRect.Value.Width + (1 - p) * FromRect.Value.Width;
            h2 = p * this.ToRect.Value.Height + (1 - p) * FromRect.Value.Height;
            w = w2/OrigRect.Value.Width;
            h = h2/OrigRect.Value.Height;
            MatrixTransform transform = new MatrixTransform();
            // The translation subtracts the scaled OrigRect origin so that OrigRect's corner, not
            // the element's origin, lands on (x2, y2).
            Matrix m = new Matrix(w, 0, 0, h, x2-w*OrigRect.Value.X, y2-h*OrigRect.Value.Y);
            transform.Matrix = m;
            // Replaces whatever RenderTransform the element had.
            fe.RenderTransform = transform;
        }
        #endregion

        #region static public bool IsValidSize(FrameworkElement)
        /// <summary>
        /// True when the element has been laid out with a positive, non-NaN width and height.
        /// </summary>
        static public bool IsValidActualSize(FrameworkElement e)
        {
            return IsValidSize(e.ActualWidth, e.ActualHeight);
        }
        #endregion

        #region static public bool IsValidSize(Size size)
        /// <summary>
        /// Infinity passes this check; only NaN and non-positive sides fail.
        /// </summary>
        static public bool IsValidSize(Size size)
        {
            return !double.IsNaN(size.Width) && !double.IsNaN(size.Height) &&
                   size.Width > 0 && size.Height > 0;
        }
        #endregion

        #region static public bool IsValidSize(double w, double h)
        static public bool IsValidSize(double w, double h)
        {
            return !double.IsNaN(w) && !double.IsNaN(h) &&
                   w > 0 && h > 0;
        }
        #endregion

        #region static public Size MeaningFullSize(FrameworkElement e)
        /// <summary>
        /// For each side, takes the first usable value of actual size, explicit size, then desired
        /// size. Example: ActualWidth 0 before layout, Width NaN (Auto) and DesiredSize.Width 80
        /// give 80.
        /// </summary>
        static public Size MeaningFulSize(FrameworkElement e)
        {
            var ds = e.DesiredSize;
            var w = ChooseFrom(e.ActualWidth, e.Width, ds.Width);
            var h = ChooseFrom(e.ActualHeight, e.Height, ds.Height);
            return new Size(w, h);
        }
        #endregion

        #region static private double ChooseFrom(double v0, double v1, double v2)
        /// <summary>
        /// v0 and v1 must be finite and positive to be chosen; v2 is returned without checks, so
        /// the result can be 0.
        /// </summary>
        static private double ChooseFrom(double v0, double v1, double v2)
        {
            if (!double.IsNaN(v0) && !double.IsInfinity(v0) && v0 > 0)
            {
                return v0;
            }
            if (!double.IsNaN(v1) && !double.IsInfinity(v1) && v1 > 0)
            {
                return v1;
            }
            return v2;
        }
        #endregion

    }
}
