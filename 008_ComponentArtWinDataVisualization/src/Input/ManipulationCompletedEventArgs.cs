/*
 * Data for the end of a manipulation. Source, container, final position and device are fixed at
 * construction. Cumulative starts as an identity delta, and its members can still be set even
 * though the reference can't be replaced.
 */
using System;
using System.Windows;



namespace ComponentArt.Win.DataVisualization.Input
{
    public class ManipulationCompletedEventArgs : EventArgs
    {
        internal ManipulationCompletedEventArgs(object originalSource, UIElement container, Point position, PointerDeviceType pointerDeviceType)
        {
          OriginalSource = originalSource;
          Container = container;
          Position = position;
          PointerDeviceType = pointerDeviceType;
          this.Cumulative = new ManipulationDelta();
        }

        public object OriginalSource { get; private set; }

        public UIElement Container { get; private set; }

        public ManipulationDelta Cumulative { get; private set; }

        public bool Handled { get; set; }

        public PointerDeviceType PointerDeviceType { get; private set; }

        public Point Position { get; private set; }
    }
}
