/*
 * Holds the state that fill and size rules share: a binding for the item value, an event that
 * tells listeners to refresh every item, and a clock for staggering item animations. Derived rules
 * call InvokeRuleChanged when a setting, or the range of values they have seen, changes.
 */
using System;
using System.Windows.Data;

namespace ComponentArt.Win.DataVisualization.Mapping
{
    /// <summary>
    /// Base class shared by MapLayerFillRule and MapLayerSizeRule, which control
    /// aspects of automatically created items for MapLayers.
    /// </summary>
    public class MapLayerRule
    {
        DateTime _nextStaggerTime = DateTime.MinValue;

        /// <summary>
        /// Specifies the property path to use to data-bind the fill color or bubble size to.
        /// </summary>
        public System.Windows.Data.Binding Binding { get; set; }

        /// <summary>
        /// Extension point for derived classes to notify the MapLayer that something about the
        /// rule has changed and therefore all its items should be updated.
        /// </summary>
        protected void InvokeRuleChanged()
        {
            if (RuleChanged != null)
                RuleChanged(this, EventArgs.Empty);
        }

        public event EventHandler<EventArgs> RuleChanged;

        /// <summary>
        /// Each call books the next start slot staggerDelay ms after the previous slot, or after
        /// now if that slot has passed, and returns the wait from now. With 100, three quick calls
        /// return about 100, 200 and 300 ms.
        /// </summary>
        internal TimeSpan GetStaggeredBeginTime(int staggerDelay)
        {
            if (_nextStaggerTime < DateTime.Now)
                _nextStaggerTime = DateTime.Now.AddMilliseconds(staggerDelay);
            else
                _nextStaggerTime = _nextStaggerTime.AddMilliseconds(staggerDelay);

            return _nextStaggerTime.Subtract(DateTime.Now);
        }
    }
}
