/*
 * Data for the start of a manipulation; everything except Handled is fixed at construction.
 * Cumulative begins as an identity delta whose members remain settable, because only the reference
 * is read-only.
 */
using System;
using System.Windows;



namespace ComponentArt.Win.DataVisualization.Input
{
    public class ManipulationStartedEventArgs : EventArgs
    {
        internal ManipulationStartedEventArgs(object originalSource, UIElement container, Point position, PointerDeviceType pointerDeviceType)
        {
          OriginalSource = originalSource;
          Container = container;
          Position = position;
          PointerDeviceType = pointerDeviceType;
          this.Cumulative = new ManipulationDelta();
        }

        public object OriginalSource { get; private set; }

        public UIElement Container { get; private set; }

        public bool Handled { get; set; }

        public ManipulationDelta Cumulative { get; private set; }

        public PointerDeviceType PointerDeviceType { get; private set; }

        public Point Position { get; private set; }

        /// <summary>
        /// Only sets the internal IsCompleted flag, which code in this assembly can read after
        /// raising the event; nothing clears it.
        /// </summary>
        public void Complete()
        {
          this.IsCompleted = true;
        }

        internal bool IsCompleted { get; private set; }
    }
}
