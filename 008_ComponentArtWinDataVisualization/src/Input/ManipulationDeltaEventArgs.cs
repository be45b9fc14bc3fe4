/*
 * Data for one manipulation step. Delta holds the change since the previous step and Cumulative
 * the running total; both start as identity deltas whose members can be set, though the references
 * can't be replaced. IsMultiPoint and the device type are fixed at construction.
 */
using System;
using System.Windows;



namespace ComponentArt.Win.DataVisualization.Input
{
    public class ManipulationDeltaEventArgs : EventArgs
    {
        internal ManipulationDeltaEventArgs(object originalSource, UIElement container, Point position, PointerDeviceType pointerDeviceType, bool isMultiPoint)
        {
          OriginalSource = originalSource;
          Container = container;
          Position = position;
          this.PointerDeviceType = pointerDeviceType;
          IsMultiPoint = isMultiPoint;
          this.Cumulative = new ManipulationDelta();
          this.Delta = new ManipulationDelta();
        }

        public object OriginalSource { get; private set; }

        public UIElement Container { get; private set; }

        public ManipulationDelta Cumulative { get; private set; }

        public ManipulationDelta Delta { get; private set; }

        public bool Handled { get; set; }

        public bool IsMultiPoint { get; private set; }

        public PointerDeviceType PointerDeviceType { get; private set; }

        public Point Position { get; private set; }

        /// <summary>
        /// Only sets the internal IsCompleted flag; no other state changes and nothing in the class
        /// clears it.
        /// </summary>
        public void Complete()
        {
          this.IsCompleted = true;
        }

        internal bool IsCompleted { get; private set; }
    }
}
