/*
 * Rotates every child about its own top-left corner by Angle degrees and resizes this canvas to
 * the bounding box of the rotated children. Loaded records each child's original Canvas.Left/Top
 * in the parallel lists x0 and y0, and Update works only from those recorded positions. Update
 * runs again whenever the canvas size or Angle changes. It moves each child so the box's minimum
 * corner sits at the canvas origin, and HShift/VShift report that offset.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;

namespace ComponentArt.Win.DataVisualization.Charting
{
    internal class Slant : Canvas
    {
        /// <summary>
        /// Offsets added to the recorded positions by the last Update that found a validly sized
        /// child; they stay 0 before that and keep their old values when Update returns early.
        /// </summary>
        double hShift;
        double vShift;
        /// <summary>
        /// Update does nothing until Loaded has filled x0/y0, so earlier Angle or size changes have
        /// no effect on layout.
        /// </summary>
        public Slant()
        {
            this.Loaded +=Slant_Loaded;
            this.SizeChanged += Slant_SizeChanged;
        }

        private void Slant_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Update();
        }

        private void Slant_Loaded(object sender, RoutedEventArgs e)
        {
            // Positions are recorded in Children order so index i of x0/y0 matches child i;
            // non-FrameworkElement children get 0 placeholders to keep the indexes aligned.
            foreach(UIElement ch in this.Children)
            {
                if(ch is FrameworkElement)
                {
                    FrameworkElement fe = ch as FrameworkElement;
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
            Update();
        }

        private void Child_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }
        #region Fields
        /// <summary>
        /// Original Canvas.Left/Top per child, captured once in Loaded. Update always starts from
        /// these rather than the current Left/Top, so repeated calls, such as the SizeChanged that
        /// follows setting Width, do not pile shifts on top of each other.
        /// </summary>
        Collection<double> x0 = new Collection<double>();
        Collection<double> y0 = new Collection<double>();
        #endregion

        #region Functions
        internal double HShift()
        {
            return hShift;
        }
        #endregion


        internal double VShift()
        {
            return vShift;
        }

        #region Angle

        public static readonly DependencyProperty AngleProperty =
            DependencyProperty.Register("Angle", typeof(double),
            typeof(Slant), new PropertyMetadata(OnAngleChanged));

        public double Angle
        {
            set { SetValue(AngleProperty, value); }
            get { return (double)GetValue(AngleProperty); }
        }

        private static void OnAngleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Slant s = (Slant)o;
            s.Update();
        }
        #endregion

        private void Update()
        {
            // Returns when there are no children or when positions were not recorded for every
            // child, which is the case before Loaded and for children added afterwards.
            if(this.Children.Count == 0 || x0.Count < this.Children.Count)
            {
                return;
            }
            double cos = Math.Cos((Angle * Math.PI) / 180.0);
            double sin = Math.Sin((Angle * Math.PI) / 180.0);
            double xMin = double.MaxValue;
            double yMin = double.MaxValue;
            double xMax = double.MinValue;
            double yMax = double.MinValue;
            bool anyValid = false;
            for (int i = 0; i < this.Children.Count; i++)
            {
                if (this.Children[i] is FrameworkElement)
                {
                    FrameworkElement e = this.Children[i] as FrameworkElement;
                    Size size = Utils.MeaningFulSize(e);
                    if(Utils.IsValidSize(size))
                    {
                        anyValid = true;
                        // Rotates the four corners (0 or width, 0 or height) of the child with the
                        // same matrix RotateTransform uses and offsets them by the recorded
                        // position. Example: Angle 90 gives cos 0 and sin 1; a 100x20 child at
                        // (0,0) maps to corners (0,0), (-20,0), (0,100) and (-20,100), so xMin is
                        // -20 and yMax is 100.
                        for (int j0 = 0; j0 < 2; j0++)
                        {
                            for (int j1 = 0; j1 < 2; j1++)
                            {
                                double x1 = j0 * size.Width;
                                double y1 = j1 * size.Height;
                                double x2 = this.x0[i] + x1 * cos - y1 * sin;
                                double y2 = this.y0[i] + x1 * sin + y1 * cos;
                                
                                xMin = Math.Min(xMin, x2);
                                yMin = Math.Min(yMin, y2);
                                xMax = Math.Max(xMax, x2);
                                yMax = Math.Max(yMax, y2);
                            }
                        }
                    }
                }
            }
            // If no child had a positive, non-NaN size, the canvas size, the shifts and the child
            // transforms are all left as they were.
            if (!anyValid)
            {
                return;
            }
            // Continuing the 90-degree example, the canvas becomes 20 wide and 100 high, and
            // hShift becomes 20.
            this.Width = xMax - xMin;
            this.Height = yMax - yMin;

            hShift = -xMin;
            vShift = -yMin;
            for (int i = 0; i < this.Children.Count; i++)
            {
                if (this.Children[i] is FrameworkElement)
                {
                    FrameworkElement e = this.Children[i] as FrameworkElement;
                    // Rotating about (0,0) matches the corner math above, which turns each child
                    // about its own top-left corner. A new transform replaces any RenderTransform
                    // the child already had.
                    RotateTransform rt = new RotateTransform();
                    rt.Angle = Angle;
                    rt.CenterX = 0;
                    rt.CenterY = 0;
                    e.RenderTransform = rt;
                    // Subtracting the minimum corner places the rotated box at the origin; in the
                    // example the child's Left becomes 0 - (-20) = 20.
                    e.SetValue(Canvas.LeftProperty, x0[i] - xMin);
                    e.SetValue(Canvas.TopProperty, y0[i] - yMin);
                }
            }

        }
    }
}
