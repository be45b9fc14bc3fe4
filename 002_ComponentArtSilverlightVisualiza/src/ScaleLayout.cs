using System.Windows;

namespace ComponentArt.Silverlight.Visualization.Gauges {
    /// <summary>
    /// Layout shared by the scales of a gauge (ScaledGauge.ScaleLayout). A scale reads a layout
    /// property only where it has no local value of its own; the subclasses hold the properties.
    /// </summary>
    public abstract class ScaleLayout : DependencyObject {
    }
}
