/*
 * Maps a numeric range from Minimum to Maximum onto the pixel length of the axis line and back.
 * Values are snapped to multiples of SmallChange and rounded to DecimalRounding decimal places.
 * GetPositionForAxisValue and GetAxisValue(double) are inverse conversions that share the
 * pixelRatio scale. drawTickMarks walks the range in TickMarkInterval steps and uses that same
 * conversion to place each mark. Stepping adds SmallChange or LargeChange and rejects any result
 * outside the range. Property changes redraw the axis or its marks, and range and SmallChange
 * changes also raise the axis-changed event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


namespace ComponentArt.Silverlight.UI.Input
{
    public class NumericAxis : BaseAxis
    {
        #region Constructors

        public NumericAxis()
            : base()
        {
           
        }
        #endregion
        #region Additional methods
        internal override void drawTickMarks()
        {
            // Drawing needs the template grid and a finished load. Without both, the method
            // returns before anything is drawn, including the base drawing.
            if (MainGrid == null || _loadingComplete == false)
                return;

            base.drawTickMarks();

            if (TickMarkPosition == SliderAxisTickMarkPositions.None)
                return;
            Int32 Start = 0;

            // End is the number of whole intervals across the range. For example, 0..100 with
            // TickMarkInterval 10 gives End 10, so marks go at 0, 10, … 100. An interval that
            // doesn't divide the range is rounded: 100/35 = 2.857 gives 3.
            Int32 End = (int)Math.Round((Maximum-Minimum) / TickMarkInterval);

            // Hiding end marks drops the first and last index, so the 0..100 example draws only 10
            // to 90.
            if (ShowEndTickMarks == false)
            {
                Start = 1;
                End --;
            }

            for (int i = Start; i <= End; i++)
            {
                double ActualTickValue = i * TickMarkInterval + Minimum;

                // A value past Maximum, or within SmallChange of it, counts as the end. With end
                // marks hidden the loop stops there; otherwise the mark is drawn exactly at
                // Maximum. For example, 0..100 with interval 35 reaches 105 at i = 3, and that
                // mark is drawn at 100.
                if (Math.Abs(Maximum - ActualTickValue) < SmallChange || ActualTickValue > Maximum)
                {
                    if (ShowEndTickMarks == false)
                    {
                        break;
                    }
                    else
                    {
                        ActualTickValue = Maximum;
                    }

                }

                // The label is the double's default string form, with no DecimalRounding applied
                // to it.
                drawSingleTickMark(ActualTickValue, GetPositionForAxisValue(ActualTickValue, SliderAxisValueRangeEdges.Center), ActualTickValue.ToString());

            }
        }

        /// <summary>
        /// Pixels per unit of value. For example, a 200-pixel axis over 0..100 gives 2. Equal
        /// Minimum and Maximum make the divisor zero, so the ratio becomes infinite or NaN.
        /// </summary>
        private double pixelRatio
        {
            get
            {
                return axisSize / (Maximum - Minimum);
            }
        }
       
        private double axisSize
        {
            get
            {
                return this.AxisLine.ActualSize;
            }
        }

        /// <summary>
        /// Snaps to the nearest multiple of SmallChange, so SmallChange 0.5 turns 3.3 into 3.5.
        /// Halfway cases follow Math.Round's default round-to-even rule.
        /// </summary>
        private double roundResult(double n)
        {
            return SmallChange * Math.Round(n / SmallChange);
        }
        #endregion

        #region IAxis implementation
        //Round to SmallChange
        
        public override object GetAxisValue(double pixel)
        {
            // Rounding first means the conversion always starts from a whole pixel.
            pixel = Math.Round(pixel);

            // Inside the axis the pixel is turned into value units, snapped to SmallChange
            // relative to Minimum, offset by Minimum, then rounded to DecimalRounding places. For
            // example, a 200-pixel axis over 10..110 with SmallChange 1: pixel 51 gives 25.5,
            // which rounds to even 26, plus 10 gives 36.
            if (pixel <= axisSize && pixel >= 0)
                return roundDataPoint(roundResult(pixel / pixelRatio) + Minimum);
            
            // Pixels past the end clamp to Maximum, but a negative pixel gives null rather than
            // Minimum.
            if (pixel > axisSize)
                return Maximum;

            return null;
        }

        private double roundDataPoint(double dp)
        {
            // Int32.MaxValue turns decimal rounding off. Any other value is passed to Math.Round
            // as the digit count, which Math.Round accepts only from 0 to 15.
            if (this.DecimalRounding < Int32.MaxValue)
                return System.Math.Round(dp, this.DecimalRounding);
            else
                return dp;
        }

        public override double GetPositionForAxisValue(object o, SliderAxisValueRangeEdges edge)
        {
           
            // Null and unparsable strings give NaN, the same result as a value off the axis. Any
            // other object must be a boxed double for the cast below.
            if (o == null )
                return Double.NaN;

            double pixel;
            if (o is String)
            {
                try
                {
                    pixel = Double.Parse(o as String) - Minimum;
                }
                catch
                {
                    return Double.NaN;
                }
            }
            else
                pixel = ((Double)o) - Minimum;

            // The offset from Minimum is snapped to SmallChange before scaling, so a position
            // agrees with what GetAxisValue returns for it. For example, value 36 over 10..110 on
            // 200 pixels gives offset 26 and pixel 52.
            pixel = pixelRatio * roundResult(pixel);

            // The 0.01-pixel allowance keeps Maximum itself on the axis despite floating-point
            // error. Anything further out, or below Minimum, gives NaN.
            if (pixel > axisSize + 0.01)
                return Double.NaN;
            if (pixel < 0)
                return Double.NaN;
            
            return Math.Round(pixel);
        }

        public override object GetAxisValue(object fromObj, SliderTickMarkTraversalDirection direction, SliderTickMarkKind step)
        {
            if (fromObj == null)
                return null;

            // Minor steps move by SmallChange, major steps by LargeChange, and Previous negates
            // the step. The result is rounded to DecimalRounding and returned only inside
            // Minimum..Maximum, so 98 plus 5 on 0..100 gives null rather than 100. fromObj must be
            // a boxed double.
            double delta = SmallChange;

            if (step == SliderTickMarkKind.Major)
                delta = LargeChange;

            if (direction == SliderTickMarkTraversalDirection.Previous)
                delta = -delta;

            double newValue = roundDataPoint((Double)fromObj  + delta);

            if (Minimum > newValue || newValue > Maximum)
                return null;
            return newValue;

        }

        public override object GetAxisMinimum()
        {
            return Minimum;
        }

        public override object GetAxisMaximum()
        {
            return Maximum;
        }

        #endregion

        #region Dependency properties
        /// <summary>
        /// Together the defaults give a 0..100 range, SmallChange 1, LargeChange 5, tick marks
        /// every 10 and two decimal places.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty =
        DependencyProperty.Register("Minimum", typeof(Double), typeof(NumericAxis),
        new PropertyMetadata(0.0, OnMinimumPropertyChanged));

        public static readonly DependencyProperty MaximumProperty =
        DependencyProperty.Register("Maximum", typeof(Double), typeof(NumericAxis),
        new PropertyMetadata(100.0, OnMaximumPropertyChanged));

        /// <summary>
        /// A LargeChange change only redraws the axis and raises no axis-changed event.
        /// </summary>
        public static readonly DependencyProperty LargeChangeProperty =
        DependencyProperty.Register("LargeChange", typeof(Double), typeof(NumericAxis),
        new PropertyMetadata((Double)5, OnMajorTickMarkFrequencyPropertyChanged));

        public static readonly DependencyProperty SmallChangeProperty =
        DependencyProperty.Register("SmallChange", typeof(Double), typeof(NumericAxis),
        new PropertyMetadata(1.0, OnSmallChangePropertyChanged));

       public static readonly DependencyProperty DecimalRoundingProperty =
        DependencyProperty.Register("DecimalRounding", typeof(Int32), typeof(NumericAxis),
        new PropertyMetadata(2, OnDecimalRoundingPropertyChanged));

        public static readonly DependencyProperty TickMarkIntervalProperty =
        DependencyProperty.Register("TickMarkInterval", typeof(Double), typeof(NumericAxis),
        new PropertyMetadata(10.0, OnTickMarkIntervalPropertyChanged));

        #endregion

        #region Dependency Property event Methods

        static void OnMinimumPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NumericAxis slider = d as NumericAxis;
            if (slider != null) slider.OnMinimumChanged();
        }

        /// <summary>
        /// A change to either end of the range moves every position, so the whole axis is redrawn
        /// and listeners are notified.
        /// </summary>
        void OnMinimumChanged()
        {
                drawAxis();

            fireAxisChangedEvent();
        }

        static void OnMaximumPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NumericAxis slider = d as NumericAxis;
            if (slider != null) slider.OnMaximumChanged();
        }

        void OnMaximumChanged()
        {
            drawAxis();
            fireAxisChangedEvent();
        }

        static void OnMajorTickMarkFrequencyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NumericAxis slider = d as NumericAxis;
            if (slider != null) slider.OnMajorTickMarkFrequencyChanged();
        }

        void OnMajorTickMarkFrequencyChanged()
        {
            drawAxis();
        }

        static void OnSmallChangePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NumericAxis slider = d as NumericAxis;
            if (slider != null) slider.OnSmallChangeChanged();
        }

        void OnSmallChangeChanged()
        {
             // Only the SmallChange handler checks for the template grid. It neither redraws nor
             // notifies until that grid exists.
             if (MainGrid != null)
            {
                drawAxis();
                fireAxisChangedEvent();
            }
        }

        static void OnDecimalRoundingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NumericAxis slider = d as NumericAxis;
            if (slider != null) slider.OnDecimalRoundingChanged();
        }

        void OnDecimalRoundingChanged()
        {
            // DecimalRounding and TickMarkInterval changes redraw only the tick marks, without
            // raising the axis-changed event.
            drawTickMarks();
        }

        static void OnTickMarkIntervalPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NumericAxis slider = d as NumericAxis;
            if (slider != null) slider.OnTickMarkIntervalChanged();
        }

        void OnTickMarkIntervalChanged()
        {
            drawTickMarks();
        }
        #endregion


        #region Properties
        /// <summary>
        /// Gets or sets the minimum range of values of the slider.
        /// </summary>
        public Double Minimum
        {
            get { return (Double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }


        /// <summary>
        /// Gets or sets the maximum range of values of the Slider.
        /// </summary>
        public Double Maximum
        {
            get { return (Double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public Double LargeChange
        {
            get { return (Double)GetValue(LargeChangeProperty); }
            set { SetValue(LargeChangeProperty, value); }
        }

        public Double SmallChange
        {
            get { return (Double)GetValue(SmallChangeProperty); }
            set { SetValue(SmallChangeProperty, value); }
        }


        public Int32 DecimalRounding
        {
            get { return (Int32)GetValue(DecimalRoundingProperty); }
            set { SetValue(DecimalRoundingProperty, value); }
        }

        public Double TickMarkInterval
        {
            get { return (Double)GetValue(TickMarkIntervalProperty); }
            set { SetValue(TickMarkIntervalProperty, value); }
        }
        #endregion
    }
}
