/*
 * Defines a content control that stretches in both directions by default and carries a minimum and
 * maximum aspect ratio. It also defines event arguments that pair an old FormFactor with a new one
 * so a change can be reported.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ComponentArt.Win.DataVisualization;

namespace ComponentArt.Win.DataVisualization.Common
{
    public class FormFactor : ContentControl
    {
        public double MinAspectRatio { get; set; }
        public double MaxAspectRatio { get; set; }

        public FormFactor()
        {
            // Stretch by default
            this.HorizontalAlignment = HorizontalAlignment.Stretch;
            this.VerticalAlignment = VerticalAlignment.Stretch;
        }
    }

    public class FormFactorChangedEventArgs : EventArgs
    {
        public FormFactor OldFormFactor { get; set; }
        public FormFactor NewFormFactor { get; set; }

        public FormFactorChangedEventArgs(FormFactor oldFF, FormFactor newFF)
        {
            OldFormFactor = oldFF;
            NewFormFactor = newFF;
        }
    }
}
