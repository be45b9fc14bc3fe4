using System.Windows;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Represents a series, which is drawn in the manner of a StockExchangeSeries, with databinding and no categories.
    /// This config-class of a StockExchangeSeries can be either be OHLC or Candlestick.
    /// </summary>
    /// <remarks>StockExchangeSeries can be either be OHLC or Candlestick. </remarks>
    public class StockExchangeSeries:Series, IXYMainChartAreaMember
    {
        #region FINANCIAL PROPS
        /// <summary>
        /// Gets or sets the path to the open value.
        /// </summary>
        public string OpenPath
        {
            get { return (string)GetValue(OpenPathProperty); }
            set { SetValue(OpenPathProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for the OpenPath property.
        /// </summary>
        public static readonly DependencyProperty OpenPathProperty =
            DependencyProperty.Register("OpenPath", typeof(string), typeof(StockExchangeSeries), new PropertyMetadata(OnOpenPathChanged));
        /// <summary>
        /// Each of the four OHLC paths updates its own internal field and triggers a full data
        /// refresh; the others are left as they are.
        /// </summary>
        private static void OnOpenPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            StockExchangeSeries stock = (StockExchangeSeries)o;

            stock.OpenPathInternal = stock.OpenPath;
            stock.UpdateSeriesAndVisual();

        }

        /// <summary>
        /// Gets or sets the path to the high value.
        /// </summary>
        public string HighPath
        {
            get { return (string)GetValue(HighPathProperty); }
            set { SetValue(HighPathProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for the HighPath property.
        /// </summary>
        public static readonly DependencyProperty HighPathProperty =
            DependencyProperty.Register("HighPath", typeof(string), typeof(StockExchangeSeries), new PropertyMetadata(OnHighPathChanged));
        private static void OnHighPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            StockExchangeSeries stock = (StockExchangeSeries)o;

            stock.HighPathInternal = stock.HighPath;
            stock.UpdateSeriesAndVisual();

        }

        /// <summary>
        /// Gets or sets the path to the low value.
        /// </summary>
        public string LowPath
        {
            get { return (string)GetValue(LowPathProperty); }
            set { SetValue(LowPathProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for the LowPath property.
        /// </summary>
        public static readonly DependencyProperty LowPathProperty =
            DependencyProperty.Register("LowPath", typeof(string), typeof(StockExchangeSeries), new PropertyMetadata(OnLowPathChanged));
        private static void OnLowPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            StockExchangeSeries stock = (StockExchangeSeries)o;

            stock.LowPathInternal = stock.LowPath;
            stock.UpdateSeriesAndVisual();

        }

        /// <summary>
        /// Gets or sets the path to the close value.
        /// </summary>
        public string ClosePath
        {
            get { return (string)GetValue(ClosePathProperty); }
            set { SetValue(ClosePathProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for the ClosePath property.
        /// </summary>
        public static readonly DependencyProperty ClosePathProperty =
            DependencyProperty.Register("ClosePath", typeof(string), typeof(StockExchangeSeries), new PropertyMetadata(OnClosePathChanged));
        /// <summary>
        /// Close, like the other three paths, causes the data to be reread rather than only
        /// redrawn.
        /// </summary>
        private static void OnClosePathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            StockExchangeSeries stock = (StockExchangeSeries)o;

            stock.ClosePathInternal = stock.ClosePath;
            stock.UpdateSeriesAndVisual();

        }


        /// <summary>
        /// Gets or sets the maximum width of one data point.
        /// </summary>
        /// <remarks>The actual width on the screen for one data-point will be dependent on the number of data points in the series and the width of the axes.</remarks>
        public double DataPointWidth
        {
            get { return (double)GetValue(DataPointWidthProperty); }
            set { SetValue(DataPointWidthProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for the DataPointWidth property.
        /// </summary>
        public static readonly DependencyProperty DataPointWidthProperty =
            DependencyProperty.Register("DataPointWidth", typeof(double), typeof(StockExchangeSeries), new PropertyMetadata((double)6.0, OnDataPointWidthChanged));
        /// <summary>
        /// The default of 6.0 is not pushed to FinancialDataPointWidth, because this callback runs
        /// only on a change.
        /// </summary>
        private static void OnDataPointWidthChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            StockExchangeSeries art = (StockExchangeSeries)o;
            art.FinancialDataPointWidth = art.DataPointWidth;

            art.UpdateChartVisual();
        }
        #endregion

        #region ANIMATOR PROPS
        /// <summary>
        /// Gets or sets the type of animation and which aspects of it to animate.
        /// </summary>
        public OHLCSeriesAnimator Animator
        {
            get { return (OHLCSeriesAnimator)GetValue(AnimatorProperty); }
            set { SetValue(AnimatorProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for the Animator property.
        /// </summary>
        public static readonly DependencyProperty AnimatorProperty =
            DependencyProperty.Register("Animator", typeof(OHLCSeriesAnimator), typeof(StockExchangeSeries), new PropertyMetadata(OnAnimatorChanged));
        /// <summary>
        /// A non-null animator is linked to this series; null leaves the old link untouched.
        /// </summary>
        private static void OnAnimatorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            StockExchangeSeries s = (StockExchangeSeries)o;
            if (e.NewValue != null)
                (e.NewValue as OHLCSeriesAnimator).Series = s;
        }

        private OHLCSeriesAnimator createdAnimator = null;
        /// <summary>
        /// Provides a default animator to animate series data depending on the rules provided by the animator.
        /// </summary>
        public override Utils.Animator DefaultAnimator()
        {
            if (Animator == null)
            {
                createdAnimator = new OHLCSeriesAnimator() { Series = this, DataPointAnimation = DataPointAnimationKind.FadeIn };
                return createdAnimator;
            }
            else return Animator;
        }
        #endregion
    }

}
