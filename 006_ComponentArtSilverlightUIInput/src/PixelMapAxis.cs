/*
 * Lets the slider take only the pixel positions listed in Tickmarks, where each value is itself a
 * pixel offset along the axis line. Conversions in both directions go through
 * GetNearestTickMarkIndex. It scans the list in order and compares neighbours, so it relies on
 * Tickmarks being ascending. Minimum is the first mark, and Maximum is the last mark that fits
 * within the current axis length. Replacing or editing the Tickmarks collection, or changing
 * LargeChange, redraws the marks and raises the axis-changed event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Ink;
using System.Windows.Controls.Primitives;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Markup;
using System.ComponentModel;



namespace ComponentArt.Silverlight.UI.Input
{
    public class PixelMapAxis : BaseAxis
    {
        #region fields
        /// <summary>
        /// Used both as the minor step counted in list positions and as the pixel grid that
        /// roundResult snaps to.
        /// </summary>
        internal int SmallChange = 1;
        #endregion

        #region Constructor
        public PixelMapAxis():base()
        {
            HorizontalContentAlignment = HorizontalAlignment.Stretch;

        }
        #endregion

        #region Additional methods

        internal override void drawTickMarks()
        {
            if (MainGrid == null || _loadingComplete == false)
                return;
            base.drawTickMarks();

            if (TickMarkPosition == SliderAxisTickMarkPositions.None)
                return;

            // An unset or empty list adds no marks beyond the base drawing.
            if (Tickmarks == null || Tickmarks.Count == 0)
                return;

            int Start = 0;
            int End = Tickmarks.Count;

            // Hiding end marks skips the first and last entries of the list.
            if (ShowEndTickMarks == false)
            {
                Start = 1;
                End --;
            }

            // Each mark's number serves as its value, its pixel position and, through its default
            // string form, its label.
            for (int i = Start; i < End; i++)
                drawSingleTickMark(Tickmarks[i], Tickmarks[i], Tickmarks[i].ToString());
        }

        private double axisSize
        {
            get
            {
                return this.AxisLine.ActualSize;
            }
        }

        private double roundResult(double n)
        {
            // With SmallChange 1 this rounds to the nearest whole pixel, with halves going to
            // even.
            return SmallChange * Math.Round(n / SmallChange);
        }

        #endregion

        #region BaseAxis implementation

        public override object GetAxisValue(double pixel)
        {
            // An unset or empty list gives index -1 and therefore a null value. Otherwise the
            // value is the nearest listed pixel.
            int index = GetNearestTickMarkIndex(pixel);
            if (index < 0)
                return null;
            return Tickmarks[index];
        }

        public override double GetPositionForAxisValue(object o, SliderAxisValueRangeEdges edge)
        {
            if (o == null || Tickmarks == null)
                return double.NaN;
            
            double doublePixel;
            
            // Unparsable strings give NaN. Any other non-null object must be a boxed double for
            // the cast below.
            if (o is String)
            {
               try
                {
                    doublePixel = Double.Parse(o as String);
                }
                catch
                {
                    return double.NaN;
                }
            }
            else
                doublePixel = (Double)o;

            // The input is snapped to whole pixels and must lie between 0 and the axis length,
            // with a 0.01 allowance. The result is the nearest listed mark, not the input itself:
            // 47 with marks 0, 40, 100 returns 40.
            doublePixel = roundResult(doublePixel);

            if (doublePixel > axisSize + 0.01)
                return double.NaN;

            if (doublePixel < 0)
                return double.NaN;

            int index = GetNearestTickMarkIndex(doublePixel);
            if (index > -1)
                return Math.Round(Tickmarks[index]);
            return double.NaN;
        }

        public override object GetAxisValue(object fromObj, SliderTickMarkTraversalDirection direction, SliderTickMarkKind step)
        {
            if (fromObj == null || Tickmarks == null)
                return null;

            int delta = this.SmallChange;

            if (step == SliderTickMarkKind.Major)
                delta = this.LargeChange;

            if (direction == SliderTickMarkTraversalDirection.Previous)
                delta = -delta;


            // fromObj, which must be a boxed double, is first moved to its nearest mark's index
            // and then shifted by SmallChange or LargeChange positions. Stepping off either end of
            // the list gives null.
            int newIndex = GetNearestTickMarkIndex((double)fromObj) + delta;

            if (newIndex < 0 || newIndex > Tickmarks.Count - 1)
                return null;

            return Tickmarks[newIndex];
        }

        public override object GetAxisMinimum()
        {
            return Minimum;
        }

        public override object GetAxisMaximum()
        {
            return Maximum;
        }

        private int GetNearestTickMarkIndex(Double pixel)
        {
            if (Tickmarks == null)
                return -1;

            // Pixels before the first mark snap to index 0.
            if (Tickmarks.Count > 0 && pixel < Tickmarks[0])
                return 0;

            double previousPoint = 0;
            int previousIndex = -1;

            // The scan finds the neighbouring marks that bracket the pixel and picks the closer
            // one, taking the later one on a tie. With marks 0, 40, 100, pixel 70 is 30 from each,
            // so it gives index 2. The comparison with Tickmarks[0] stops the first pass from
            // returning previousIndex -1.
            for (int i = 0; i < Tickmarks.Count; i++)
            {
                double thisPoint = Tickmarks[i];
                if (previousPoint <= pixel && pixel <= thisPoint)
                {
                    if (pixel - previousPoint < thisPoint - pixel)
                    {
                        if (previousPoint < Tickmarks[0])
                            return i;
                        else
                            return previousIndex;
                    }
                    else
                        return i;
                }

                previousPoint = thisPoint;
                previousIndex = i;
            }

            // Reached when the pixel lies beyond the last mark, and also for an empty list, which
            // then yields -1.
            return Tickmarks.Count - 1;
        }
        #endregion

        #region Properties

        [System.ComponentModel.TypeConverter(typeof(ComponentArt.Silverlight.UI.Utils.DoubleCollectionTypeConverter))]

        public ObservableCollection<Double> Tickmarks
        {
            get { return (ObservableCollection<Double>)GetValue(TickmarksProperty); }
            set { SetValue(TickmarksProperty, value); }
        }

        #endregion

        #region Dependency properties
        public static readonly DependencyProperty TickmarksProperty =
        DependencyProperty.Register("Tickmarks", typeof(ObservableCollection<Double>), typeof(PixelMapAxis),
        new PropertyMetadata(OnTickmarksPropertyChanged));

        #endregion

        #region Dependency Property event Methods

        static void OnTickmarksPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PixelMapAxis axis = d as PixelMapAxis;
            
            if (axis!= null)
            {
                // Detaching from the replaced collection stops its later edits from redrawing this
                // axis.
                if (e.OldValue != null)
                {
                    (e.OldValue as ObservableCollection<Double>).CollectionChanged -= new NotifyCollectionChangedEventHandler(axis.Tickmarks_CollectionChanged);
                }
                axis.OnTickmarksChanged();
            }
        }

        void OnTickmarksChanged()
        {
            if (Tickmarks != null)
            {
                // Removing the handler before adding it keeps a single subscription when the same
                // collection is assigned again.
                Tickmarks.CollectionChanged -= new NotifyCollectionChangedEventHandler(Tickmarks_CollectionChanged);
                Tickmarks.CollectionChanged += new NotifyCollectionChangedEventHandler(Tickmarks_CollectionChanged);
            }
            drawTickMarks();
            fireAxisChangedEvent();
        }

        private void Tickmarks_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            drawTickMarks();
            fireAxisChangedEvent();
        }
        #endregion

        #region
        public double Minimum
        {
            get
            {
                // The first mark, or 0 when there is no list or it is empty.
                if (Tickmarks != null && Tickmarks.Count > 0)
                    return Tickmarks[0];
                return 0;
            }
        }

        // pick the greatest point that still falls inside the axis
        // this is trickier than it looks, as the axis is of unknown size
        public double Maximum
        {
            get
            {
                // Scans from the end for the first mark not beyond the axis length. If none fits,
                // or there is no list, the axis length itself is returned. Marks 0, 40, 100 on an
                // 80-pixel axis give 40. The result follows ActualSize, so it can change with
                // layout.
                double max = axisSize;

                if (Tickmarks != null && Tickmarks.Count > 0)
                {
                    for (int i = Tickmarks.Count - 1; i > -1; i--)
                    {
                        if (Tickmarks[i] <= max)
                        {
                            max = Tickmarks[i];
                            break;
                        }
                    }
                }

                return max;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The number of list positions that a major step moves, defaulting to 5.
        /// </summary>
        public Int32 LargeChange
        {
            get { return (Int32)GetValue(LargeChangeProperty); }
            set { SetValue(LargeChangeProperty, value); }
        }

        #endregion

        #region Dependency properties

        public static readonly DependencyProperty LargeChangeProperty =
        DependencyProperty.Register("LargeChange", typeof(Int32), typeof(PixelMapAxis),
        new PropertyMetadata(5, new PropertyChangedCallback(OnMajorTickMarkFrequencyPropertyChanged)));

        #endregion

        #region Dependency Property event Methods

        static void OnMajorTickMarkFrequencyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PixelMapAxis slider = d as PixelMapAxis;
            if (slider != null) slider.OnMajorTickMarkFrequencyChanged();
        }

        void OnMajorTickMarkFrequencyChanged()
        {
            drawTickMarks();
            fireAxisChangedEvent();
        }
        #endregion
    }
}
