/*
 * Plain data carriers for drill-down: a depth paired with a target object, and event arguments
 * that carry an X coordinate fixed at construction.
 */
using System;
using System.Windows;

namespace ComponentArt.Win.DataVisualization.Charting {
    public class DrillDownState {
        public int Depth { get; set; }
        public object Target { get; set; }
    }

    public class DrillDownEventArgs : EventArgs {
            private object xCoordinate;

            public DrillDownEventArgs(object xCoord) {
                this.xCoordinate = xCoord;
            }

            public object XCoordinate {
                get { return this.xCoordinate; }
            }
    }
}
