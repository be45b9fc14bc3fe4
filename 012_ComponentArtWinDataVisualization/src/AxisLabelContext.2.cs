namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Context of axis label. Actually** the context defines range of points the label belongs to.
    /// </summary>
    public class AxisLabelContext
    {
        /// <summary>
        /// AxisLabelContext constructor
        /// </summary>
        public AxisLabelContext() { }

        /// <summary>
        /// Gets the first point in the range.
        /// </summary>
        public object RangeStart { get; internal set; }

        /// <summary>
        /// Gets the formatted value of the <see cref="RangeStart"/> property.
        /// </summary>
        public object FormattedStartValue { get; internal set; }

        /// <summary>
        /// Gets the last point in the range.
        /// </summary>
        public object RangeEnd { get; internal set; }

        /// <summary>
        /// Gets the formatted value of the <see cref="RangeEnd"/> property.
        /// </summary>
        public object FormattedEndValue { get; internal set; }

        /// <summary>
        /// Gets the series the <see cref="RangeStart"/> and <see cref="RangeEnd"/> points belong to.
        /// </summary>
        public CompositeSeries Series { get; internal set; }

        /// <summary>
        /// Gets the index of the <see cref="RangeStart"/> point in the <see cref="Series"/>.
        /// </summary>
        public int Index { get; internal set; }

        /// <summary>
        /// Gets the index of the <see cref="RangeEnd"/> point in the <see cref="Series"/>.
        /// </summary>
        public int LastIndex { get; internal set; }
    }

}
