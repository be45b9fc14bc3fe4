/*
 * Sets the entrance animation of an area series as four sub-animators kept at fixed slots in
 * SubAnimators: polygon, markers, series line and wall. A named style, trimmed and lowercased,
 * sets the timing of the polygon and series-line slots. When the animation status becomes Forward,
 * each slot is aimed at a child of the series' "Main" panel, chosen by its position. The wall
 * animator is then derived from the polygon's timing.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ComponentArt.Win.DataVisualization.Utils;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Animates an area series/dataseries.
    /// </summary>
    [TypeConverter("AreaSeriesAnimatorTypeConverter")]
    public class AreaSeriesAnimator : SeriesAnimator
    {
        /// <summary>
        /// Indices into SubAnimators, recorded as the count before each Add so they stay correct
        /// even if the base class already added entries.
        /// </summary>
        int polygonSlot;
        int markersSlot;
        int seriesLineSlot;
        int wallSlot;
        /// <summary>
        /// AreaSeriesAnimator.
        /// </summary>
        public AreaSeriesAnimator()
        {
            polygonSlot = SubAnimators.Count;
            SubAnimators.Add(new EmptyAnimator());
            markersSlot = SubAnimators.Count;
            SubAnimators.Add(new EmptyAnimator());
            seriesLineSlot = SubAnimators.Count;
            SubAnimators.Add(new EmptyAnimator());
            wallSlot = SubAnimators.Count;
            SubAnimators.Add(new EmptyAnimator());
            SetType("default");
        }

        /// <summary>
        /// Create animator given animator type.
        /// </summary>
        public static AreaSeriesAnimator Create(string animatorType)
        {
            AreaSeriesAnimator animator = new AreaSeriesAnimator();
            animator.SetType(animatorType);
            return animator;
        }

        /// <summary>
        /// Styles only replace the slots they name. For example, Create("swipesmooth") keeps the
        /// series-line swipe set by the default style. "default" resolves to "swipeandfade", and a
        /// null name throws in Trim.
        /// </summary>
        private void SetType(string animatorType)
        {
            animatorType = animatorType.Trim().ToLower();
            if (animatorType == "default")
            {
                SetType("swipeandfade");
            }
            else if (animatorType == "none")
            {
                PolygonAnimator = null;
                MarkersAnimator = null;
                SeriesLineAnimator = null;
                AnnotationAnimator = null;
            }
            else if (animatorType == "morph")
            {
                // The series line starts when the polygon morph ends, at 0 + 700, and runs for
                // 300.
                PolygonAnimator = new PolygonMorphingAnimator
                                      { BeginTime = 0, Duration = 700 };
                SeriesLineAnimator = new SwipeAnimator
                                         { BeginTime = 700, Duration = 300, Smoothness = 0.05 };
            }
            else if (animatorType == "swipe")
            {
                PolygonAnimator = new SwipeAnimator
                                      { BeginTime = 0, Duration = 1000, Smoothness = 0.01 };
                SeriesLineAnimator = new SwipeAnimator
                                         { BeginTime = 0, Duration = 1000, Smoothness = 0.01 };
            }
            else if (animatorType == "swipesmooth")
            {
                PolygonAnimator = new SwipeAnimator
                                      { BeginTime = 0, Duration = 1000, Smoothness = 0.05 };
            }
            else if (animatorType == "swipevertical")
            {
                PolygonAnimator = new SwipeAnimator
                                      {
                                          BeginTime = 0,
                                          Duration = 1000,
                                          Smoothness = 0.01,
                                          Direction = SwipeDirection.Vertical
                                      };
            }
            else if (animatorType == "swipeverticalsmooth")
            {
                PolygonAnimator = new SwipeAnimator
                                      {
                                          BeginTime = 0,
                                          Duration = 1000,
                                          Smoothness = 0.05,
                                          Direction = SwipeDirection.Vertical
                                      };
            }
            else if (animatorType == "fadeandswipe")
            {
                // The polygon fades over 0 to 800 while the line swipes over 200 to 1000, so both
                // finish together.
                PolygonAnimator = new FadeInAnimator
                                      { BeginTime = 0, Duration = 800 };
                SeriesLineAnimator = new SwipeAnimator
                                         { BeginTime = 200, Duration = 800, Smoothness = 0.05 };
            }
            else if (animatorType == "swipeandfade")
            {
                // The line swipes over 0 to 600 and the polygon fades over 400 to 1000; the two
                // overlap by 200.
                SeriesLineAnimator = new SwipeAnimator
                                         { BeginTime = 0, Duration = 600, Smoothness = 0.05 };
                PolygonAnimator = new FadeInAnimator
                                      { BeginTime = 400, Duration = 600 };
            }
        }

        /// <summary>
        /// Animator for polygon.
        /// </summary>
        public Animator PolygonAnimator
        {
            get
            {
                return SubAnimators[polygonSlot];
            }
            set
            {
                // A null value becomes an EmptyAnimator, so SetStatus can assign TargetObject
                // without checking for null.
                SubAnimators[polygonSlot] = value == null ? new EmptyAnimator() : value;
            }
        }

        /// <summary>
        /// Animator for markers.
        /// </summary>
        public Animator MarkersAnimator
        {
            get
            {
                return SubAnimators[markersSlot];
            }
            set
            {
                SubAnimators[markersSlot] = value == null ? new EmptyAnimator() : value;
            }
        }

        /// <summary>
        /// Animator for series line.
        /// </summary>
        public Animator SeriesLineAnimator
        {
            get
            {
                return SubAnimators[seriesLineSlot];
            }
            set
            {
                SubAnimators[seriesLineSlot] = value == null ? new EmptyAnimator() : value;
            }
        }

        /// <summary>
        /// Set animation status
        /// </summary>
        /// <param name="status">status</param>
        public override void SetStatus(Animator.AnimationStatus status)
        {
            // Targets are bound before the base call, so the base status change already sees them.
            // Binding happens only when starting forward with a series attached.
            if (status == Animator.AnimationStatus.Begin && Series != null)
            {
                PolygonAnimator.TargetObject = PolygonCanvas;
                MarkersAnimator.TargetObject = MarkerCanvas;
                SeriesLineAnimator.TargetObject = SeriesLineCanvas;
                if (PolygonCanvas != null) PolygonCanvas.Tag = "Polygon Canvas";
                if (SeriesLineCanvas != null) SeriesLineCanvas.Tag = "SeriesLine Canvas";
                SetWallAnimator();
            }
            base.SetStatus(status);
        }

        Animator WallLineAnimator
        {
            get
            {
                return SubAnimators[wallSlot];
            }
            set
            {
                SubAnimators[wallSlot] = value == null ? new EmptyAnimator() : value;
            }
        }

        /// <summary>
        /// The wall fades in after the polygon, over 5% of the polygon's duration. With the default
        /// style that is BeginTime 400 + 600 = 1000 and Duration 30.
        /// </summary>
        void SetWallAnimator()
        {
            if (WallCanvas != null)
            {
                WallLineAnimator = new FadeInAnimator() { TargetObject = WallCanvas, BeginTime = PolygonAnimator.BeginTime + PolygonAnimator.Duration, Duration = PolygonAnimator.Duration * 0.05 };
            }
            else
            {
                WallLineAnimator = new EmptyAnimator();
            }
        }

        /// <summary>
        /// The children of the Main panel are taken by position: 0 is the polygon canvas, 1 is the
        /// markers and 2 is the series line. Each getter returns null when the panel has too few
        /// children.
        /// </summary>
        Canvas PolygonCanvas
        {
            get
            {
                Panel panel = Series.ObjectModelNode.Visual["Main"] as Panel;
                if (panel == null || panel.Children.Count == 0) return null;
                return panel.Children[0] as Canvas;
            }
        }

        FrameworkElement SeriesLineCanvas
        {
            get
            {
                Panel panel = Series.ObjectModelNode.Visual["Main"] as Panel;
                if (panel == null || panel.Children.Count <= 2) return null;
                return panel.Children[2] as FrameworkElement;
            }
        }

        Canvas MarkerCanvas
        {
            get
            {
                Panel panel = Series.ObjectModelNode.Visual["Main"] as Panel;
                if (panel == null || panel.Children.Count <= 1) return null;
                return panel.Children[1] as Canvas;
            }
        }

        Canvas WallCanvas
        {
            get
            {
                return Series.ObjectModelNode.Visual["AreaWall"] as Canvas;
            }
        }
    }
}
