/*
 * Rotates every child of a canvas by Angle about its own top-left corner, then resizes the canvas
 * to the rotated bounding box and shifts the children into it. Each child's starting
 * Canvas.Left/Top is recorded once, by the first Update that sees the child, in lists indexed
 * like Children. Update reads those
 * starting points, so the positions it writes never feed back into it. Update runs on load, on
 * resize and whenever Angle changes. HShift and VShift expose the offset added to every child, so
 * callers can map original positions into the canvas.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ComponentArt.Win.DataVisualization.Charting
{
    internal class Slant : Canvas
    {
        double hShift, vShift;
        /// <summary>
        /// Starting Canvas.Left/Top of each child, by Children index. Entries for children that are
        /// not FrameworkElements are 0.
        /// </summary>
        Collection<double> x0 = new Collection<double>();
        Collection<double> y0 = new Collection<double>();

        public Slant()
        {
            Loaded += Slant_Loaded;
            SizeChanged += Slant_SizeChanged;
        }

        void Slant_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Update();
        }

        private void Slant_Loaded(object sender, RoutedEventArgs e)
        {
            Update();
        }

        /// <summary>
        /// Records the start position of each child not yet recorded, before Update rewrites its
        /// Canvas.Left/Top.
        /// Update relies on one entry per child, in the same order as Children.
        /// </summary>
        private void RecordStartPositions()
        {
            for (int i = x0.Count; i < Children.Count; ++i)
            {
                UIElement item = Children[i];
                if (item is FrameworkElement)
                {
                    FrameworkElement fe = item as FrameworkElement;
                    fe.SizeChanged += Child_SizeChanged;
                    x0.Add((double)fe.GetValue(Canvas.LeftProperty));
                    y0.Add((double)fe.GetValue(Canvas.TopProperty));
                }
                else
                {
                    x0.Add(0);
                    y0.Add(0);
                }
            }
        }

        private void Child_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// The amount added to every child's recorded Left to keep the rotated bounding box at x ≥
        /// 0.
        /// </summary>
        internal double HShift()
        {
            return hShift;
        }

        internal double VShift()
        {
            return vShift;
        }

        public double Angle
        {
            get { return (double)GetValue(AngleProperty); }
            set { SetValue(AngleProperty, value); }
        }

        public static readonly DependencyProperty AngleProperty =
            DependencyProperty.Register("Angle", typeof(double), typeof(Slant), new PropertyMetadata(0.0, OnAngleChanged));

        private static void OnAngleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Slant slant = (Slant)o;
            slant.Update();
        }

        private void Update()
        {
            if (Children.Count == 0)
            {
                return;
            }
            RecordStartPositions();

            // Each child's four corners are rotated about its recorded top-left: (lx, ly) becomes
            // (x0 + lx·cos - ly·sin, y0 + lx·sin + ly·cos). Example: a 100×20 child at (0, 0) with
            // Angle 90 gives corners x in [-20, 0] and y in [0, 100]. The canvas becomes 20×100
            // and the child's Left becomes 20.
            double cos = Math.Cos(Angle * Math.PI / 180);
            double sin = Math.Sin(Angle * Math.PI / 180);
            double minX = Double.MaxValue;
            double minY = Double.MaxValue;
            double maxX = Double.MinValue;
            double maxY = Double.MinValue;
            bool areChildrenValid = false;
            for (int i = 0; i < Children.Count; ++i)
            {
                FrameworkElement fe = Children[i] as FrameworkElement;
                if (fe != null)
                {
                    Size fes = Utils.MeaningFulSize(fe);
                    // Children whose size has no positive width and height add nothing to the
                    // bounding box.
                    if (Utils.IsValidSize(fes))
                    {
                        areChildrenValid = true;
                        for (int dx = 0; dx < 2; ++dx)
                        {
                            for (int dy = 0; dy < 2; ++dy)
                            {
                                double lx = (double)dx * fes.Width;
                                double ly = (double)dy * fes.Height;
                                double ax = x0[i] + lx * cos - ly * sin;
                                double ay = y0[i] + lx * sin + ly * cos;
                                minX = Math.Min(minX, ax);
                                minY = Math.Min(minY, ay);
                                maxX = Math.Max(maxX, ax);
                                maxY = Math.Max(maxY, ay);
                            }
                        }
                    }
                }
            }
            // If no child has a usable size yet, the canvas size and the children's positions are
            // left as they were.
            if (!areChildrenValid)
            {
                return;
            }
            Width = maxX - minX;
            Height = maxY - minY;
            hShift = -minX;
            vShift = -minY;
            for (int i = 0; i < Children.Count; ++i)
            {
                FrameworkElement fe = Children[i] as FrameworkElement;
                if (fe != null)
                {
                    // The rotation centre is (0, 0), so it matches the corner rotation used for
                    // the bounding box above.
                    RotateTransform rt = new RotateTransform();
                    rt.Angle = Angle;
                    rt.CenterX = 0;
                    rt.CenterY = 0;
                    fe.RenderTransform = rt;
                    fe.SetValue(Canvas.LeftProperty, x0[i] - minX);
                    fe.SetValue(Canvas.TopProperty, y0[i] - minY);
                }
            }
        }
    }
}
