using System.Windows;
using System.Windows.Controls;

namespace ComponentArt.Silverlight.Visualization.Gauges {

    /// <summary>
    /// The base for tick marks in gauges.
    /// </summary>
    public abstract class TickMark : Control {

        public TickMark() {
        }
    }

    /// <summary>
    /// Represents a major tick mark in gauges.
    /// </summary>
    public class MajorTickMark : TickMark {
        /// <summary>
        /// Each tick mark kind has its own style key, so major and minor marks can be styled apart.
        /// </summary>
        public MajorTickMark() {
            DefaultStyleKey = typeof(MajorTickMark);
        }
    }

    /// <summary>
    /// Represents a minor tick mark in gauges.
    /// </summary>
    public class MinorTickMark : TickMark {
        public MinorTickMark() {
            DefaultStyleKey = typeof(MinorTickMark);
        }
    }
}
