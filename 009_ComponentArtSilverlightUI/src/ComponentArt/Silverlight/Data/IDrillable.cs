using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;

namespace ComponentArt.Silverlight.Data {
    /// <summary>
    /// Specifies an interface that supports a drilling data pattern. This pattern involves progressive navigation within hierarchical data, such as a drilldown <see cref="Menu" /> controls controlled using a <see cref="HierarchicalDataTemplate" />.
    /// </summary>
    public interface IDrillable {
        /// <summary>
        /// Triggers a drilling-down operation with a specified drill target.
        /// </summary>
        /// <param name="drillTarget">A data item that serves as the drill target.</param>
        void BeginDrillDown(object drillTarget);
        /// <summary>
        /// Triggers a single-level drilling-up operation.
        /// </summary>
        void BeginDrillUp();
        /// <summary>
        /// Triggers a multi-level drilling-up operation.
        /// </summary>
        /// <param name="levels">The number of levels to back up in the drilldown</param>
        void BeginDrillUp(int levels);
        /// <summary>
        /// Cancels drilling.
        /// </summary>
        void CancelDrill();
    }
    /// <summary>
    /// Specifies a drilling direction.
    /// </summary>
    public enum DrillDirection {
        /// <summary>
        /// Specifies the drilling direction that goes towards the target.
        /// </summary>
        DrillDown,
        /// <summary>
        /// Specifies the drilling direction that goes towards the root.
        /// </summary>
        BackUp
    }
}
