/*
 * Base for chart area members bound to one axis. The axis is chosen by id, which falls back to the
 * default axis of the member's AxisStackPanel. It is resolved through the chart's
 * ChartAreasManager each time it is read, and the axis mapping is taken from that axis, so both
 * are null until the member has a chart and a resolvable id.
 */
namespace ComponentArt.Win.DataVisualization.Charting
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Effects;
    using System.Windows.Threading;

    /// <summary>
    /// Member of chart that takes over some rangle of axis values and is being visualized along the extent of that value range 
    /// </summary>
    public abstract class AxisChartAreaMember : ChartAreaMember
    {
        private string axisId;

        /// <summary>
        /// Used to associate the instance of this type with specified axis. If value isn't specified defaut axis value for specified AxisStackPanel is assumed; if both values are not resolved, default axis is assumed.
        /// </summary>
        public CoordinateAxisStackPanel AxisStackPanel
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets/Sets the axis id to which this annotation is associated to.
        /// </summary>
        public string AxisId
        {
            get
            {
                // An explicit non-empty id wins; an empty string counts as unset.
                if (!string.IsNullOrEmpty(axisId))
                {
                    return axisId;
                }
                if (AxisStackPanel != null)
                {
                    return AxisStackPanel.DefaultAxis.Id;
                }
                return null;
            }
            set
            {
                axisId = value;
            }
        }

        internal Axis Axis
        {
            get
            {
                if (!string.IsNullOrEmpty(AxisId) && Chart != null)
                {
                    // The axis is looked up anew on every access, so changes to AxisId take effect
                    // without any cached value.
                    return Chart.ChartAreasManager.GetAxis(AxisId);
                }

                return null;
            }
        }

        internal AxisCoordinatesMapping AxisMapping
        {
            get
            {
                if (Axis != null)
                    return Axis.AxisMapping;

                return null;
            }
        }

    }
}
