using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using ComponentArt.Win.DataVisualization.Utils;

namespace ComponentArt.Win.DataVisualization.Charting
{
    public class SeriesAnimator : CompositeAnimator
    {
        // Fields
        internal static readonly double DefaultDataPointAnimationOverlap = 0.5;

        internal static readonly double DefaultSeriesAnimationOverlap = 0.5;
        Series series;
        // Methods
        public SeriesAnimator()
        {
            // Slot 0 of SubAnimators is kept for the annotation animator, which starts at 850 and
            // runs for 150 units, ending at 1000.
            this.SubAnimators.Add(new SeriesAnnotationAnimator() { BeginTime = 850, Duration = 150 });
        }

        // Properties
        internal Series Series
        {
            get { return this.series; }
            set { this.series = value; }
        }

        public override void SetStatus(AnimationStatus status)
        {

            if ((status == AnimationStatus.Started) && (this.Series != null))
            {
                // The series is handed to the annotation animator before the composite starts its
                // children.
                if (AnnotationAnimator != null)
                {
                    AnnotationAnimator.Series = this.Series;
                }
            }
            base.SetStatus(status);
        }

        public SeriesAnnotationAnimator AnnotationAnimator
        {
            get
            {
                // Returns null when slot 0 holds an EmptyAnimator or any other animator that is
                // not a SeriesAnnotationAnimator.
                return this.SubAnimators[0] as SeriesAnnotationAnimator;
            }
            set
            {
                SeriesAnnotationAnimator animator = value;
                // Assigning null stores an EmptyAnimator, keeping slot 0 filled so index 0 stays
                // valid for the getter.
                if (animator == null)
                {
                    this.SubAnimators[0] = new EmptyAnimator();
                }
                else
                {
                    this.SubAnimators[0] = animator;
                }
            }
        }
    }

    public class PolygonRadialMorphingAnimator : ProgressAnimator
    {
        /// <summary>
        /// Number of entries in lineData; HandleProgress does nothing while it is 0.
        /// </summary>
        int nLines;

        LineWorkingData[] lineData;

        /// <summary>
        /// Per-shape snapshot: the live point collection to write, a copy of the original points,
        /// and their centroid.
        /// </summary>
        struct LineWorkingData
        {

            public Polyline polyline;
            public Polygon polygon;
            public double cx;
            public double cy;
            public PointCollection originalPoints;
            public PointCollection linePoints;
            public int nPoints;
        }

        public override void SetStatus(AnimationStatus status)
        {

            if (status == AnimationStatus.Started)
            {

                Panel panel = TargetObject as Panel;
                if (panel != null && panel.Children.Count > 0)
                {


                    // The snapshot is cached in the panel's Tag, so a later run reuses the first
                    // set of original points instead of copying points a previous run already
                    // scaled. The array type is private to this class, so only arrays stored by
                    // this class match.
                    lineData = panel.Tag as LineWorkingData[];
                    if (lineData != null)
                    {
                        nLines = lineData.Length;
                    }
                    else
                    {
                        nLines = panel.Children.Count;
                        lineData = new LineWorkingData[nLines];

                        for (int i = 0; i < nLines; i++)
                        {
                            LineWorkingData item;

                            item = new LineWorkingData();
                            item.polyline = panel.Children[i] as Polyline;
                            item.polygon = panel.Children[i] as Polygon;

                            item.originalPoints = new PointCollection();



                            if (item.polyline != null)
                            {
                                item.linePoints = item.polyline.Points;
                            }
                            else if (item.polygon != null)
                            {
                                item.linePoints = item.polygon.Points;
                            }
                            else
                            {
                                // A child that is neither Polyline nor Polygon leaves a default
                                // entry with nPoints 0, so HandleProgress writes nothing for it.
                                continue;
                            }

                            item.nPoints = item.linePoints.Count;

                            item.cx = 0;
                            item.cy = 0;
                            if (item.nPoints > 0)
                            {
                                item.originalPoints = new PointCollection();
                                for (int j = 0; j < item.nPoints; j++)
                                {

                                    Point p = item.linePoints[j];
                                    // The centre is the mean of the vertices: (0,0), (4,0), (4,2)
                                    // and (0,2) give (2, 1).
                                    item.cx += p.X;
                                    item.cy += p.Y;
                                    item.originalPoints.Add(new Point(p.X, p.Y));


                                }
                                if (item.nPoints > 0)
                                {

                                    item.cx = item.cx / item.nPoints;
                                    item.cy = item.cy / item.nPoints;

                                }


                            }

                            lineData[i] = item;
                        }
                        panel.Tag = lineData;

                    }

                }

                // base.SetStatus is called only for Started; other statuses are not forwarded.
                base.SetStatus(status);
            }
        }

        public override void HandleProgress(double p)
        {
            if (nLines > 0)
            {
                // item is a copy of the struct, but linePoints refers to the shape's own
                // collection, so the writes below reach the shape.
                foreach (LineWorkingData item in lineData)
                {

                    // Each original point is scaled by p about the shape's centre: p = 0.5 moves
                    // (4, 2) around centre (2, 1) to (3, 1.5). Opacity is then forced to 1.
                    ScaleTransform t = new ScaleTransform()
                    {
                        CenterY = item.cy,
                        CenterX = item.cx,
                        ScaleY = p,
                        ScaleX = p
                    };
                    for (int j = 0; j < item.nPoints; j++)
                    {

                        item.linePoints[j] = t.Transform(item.originalPoints[j]);

                    }
                    if (item.polyline != null)
                    {

                        item.polyline.Opacity = 1;
                    }
                    else if (item.polygon != null)
                    {

                        item.polygon.Opacity = 1;
                    }

                }
            }
        }



    }

    public class PolygonMorphingAnimator : ProgressAnimator
    {
        int nLines;

        /// <summary>
        /// Fraction of the progress spent on the horizontal phase; it is clamped to 0..1 at start.
        /// </summary>
        double stretchRelativeDuration = 0.5;
        LineWorkingData[] lineData;

        struct LineWorkingData
        {

            public Polyline polyline;
            public Polygon polygon;
            public double cx;
            public double cy;
            public PointCollection originalPoints;
            public PointCollection linePoints;
            public int nPoints;
        }

        public override void SetStatus(AnimationStatus status)
        {

            if (status == AnimationStatus.Started)
            {
                // Setup and the base call happen on every Started, so a new target panel gets its
                // own lines; later starts on the same panel reuse the lines cached in its Tag.
                {
                    Panel panel = TargetObject as Panel;
                    if (panel != null && panel.Children.Count > 0)
                    {


                        // Same Tag cache as the radial animator, but keyed by this class's own
                        // private struct type.
                        lineData = panel.Tag as LineWorkingData[];
                        if (lineData != null)
                        {
                            nLines = lineData.Length;
                        }
                        else
                        {
                            nLines = panel.Children.Count;
                            lineData = new LineWorkingData[nLines];

                            for (int i = 0; i < nLines; i++)
                            {
                                LineWorkingData item;

                                item = new LineWorkingData();
                                item.polyline = panel.Children[i] as Polyline;
                                item.polygon = panel.Children[i] as Polygon;

                                item.originalPoints = new PointCollection();



                                if (item.polyline != null)
                                {
                                    item.linePoints = item.polyline.Points;
                                }
                                else if (item.polygon != null)
                                {
                                    item.linePoints = item.polygon.Points;
                                }
                                else
                                {
                                    continue;
                                }

                                item.nPoints = item.linePoints.Count;

                                item.cx = 0;
                                item.cy = 0;
                                if (item.nPoints > 0)
                                {
                                    item.originalPoints = new PointCollection();
                                    for (int j = 0; j < item.nPoints; j++)
                                    {

                                        Point p = item.linePoints[j];
                                        item.cx += p.X;
                                        item.cy += p.Y;
                                        item.originalPoints.Add(new Point(p.X, p.Y));


                                    }
                                    if (item.nPoints > 0)
                                    {

                                        item.cx = item.cx / item.nPoints;
                                        item.cy = item.cy / item.nPoints;

                                    }


                                }

                                lineData[i] = item;
                            }
                            panel.Tag = lineData;

                        }

                    }
                    // Clamped so the phase split in HandleProgress stays inside the progress
                    // range.
                    stretchRelativeDuration = Math.Max(0, Math.Min(1, stretchRelativeDuration));
                    base.SetStatus(status);
                }
            }
        }

        public override void HandleProgress(double p)
        {
            if (nLines > 0)
            {
                foreach (LineWorkingData item in lineData)
                {
                    ScaleTransform v;

                    // First phase: every shape is flattened onto its centre line (ScaleY 0) and
                    // widened about its centre. With the default 0.5, p = 0.25 gives ScaleX 0.5.
                    if (p < stretchRelativeDuration)
                    {

                        v = new ScaleTransform()
                        {
                            CenterY = item.cy,
                            CenterX = item.cx,
                            ScaleY = 0,
                            ScaleX = p / stretchRelativeDuration
                        };
                    }
                    else
                    {

                        // Second phase: full width, with height growing from the centre line. With
                        // 0.5, p = 0.75 gives k = (0.75 - 0.5) / 0.5 = 0.5. CenterX is 0 here,
                        // which has no effect because ScaleX is 1.
                        double k = (p - stretchRelativeDuration) / (1 - stretchRelativeDuration);
                        v = new ScaleTransform()
                        {
                            CenterY = item.cy,
                            CenterX = 0,
                            ScaleY = k,
                            ScaleX = 1
                        };


                    }


                    for (int j = 0; j < item.nPoints; j++)
                    {


                        // Points always come from the original copy, never from the previous
                        // tick's values, so errors do not build up.
                        item.linePoints[j] = v.Transform(item.originalPoints[j]);

                    }


                }
            }
        }



    }

}
