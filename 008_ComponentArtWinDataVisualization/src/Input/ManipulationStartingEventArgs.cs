/*
 * Data raised before a manipulation begins. Source and container are fixed by code in this
 * assembly, while handlers may set Handled and choose the Mode.
 */
using System;
using System.Windows;



namespace ComponentArt.Win.DataVisualization.Input
{
    public class ManipulationStartingEventArgs : EventArgs
    {
        internal ManipulationStartingEventArgs(object originalSource, UIElement container)
        {
          OriginalSource = originalSource;
          Container = container;
        }

        public object OriginalSource { get; private set; }

        public UIElement Container { get; private set; }

        public bool Handled { get; set; }

        public ManipulationModes Mode { get; set; }
    }
}
