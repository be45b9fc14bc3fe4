/*
 * Draws a loading spinner: applying the template lays sixteen black dots of falling opacity in a
 * circle on the template's canvas, and Start and Stop begin or halt the template's "Rotation"
 * storyboard, which turns it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

using Colors = System.Windows.Media.Colors;
using Path = System.IO.Path;

namespace ComponentArt.Silverlight.UI.Data
{
    public class DataGridSpinner : Control
    {
        public DataGridSpinner()
        {
            this.DefaultStyleKey = typeof(DataGridSpinner);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Grid rootElement = (Grid)GetTemplateChild("RootElement");
            Canvas rotatingCanvas = (Canvas)GetTemplateChild("RotatingCanvas");

            // The root is twice the canvas size, leaving room for the ring.
            rootElement.Height = rotatingCanvas.Height * 2;
            rootElement.Width = rotatingCanvas.Width * 2;

            // Keeps the 7-pixel dots inside the canvas; a 40-pixel-high canvas gives radius 13.
            double radius = rotatingCanvas.Height / 2 - 7;
            double divisor = 16;
            double opacity = 1;
            for (double x = 0; x < 2 * Math.PI; x += 2 * Math.PI / divisor)
            {
                double left = radius * Math.Sin(x);
                double top = radius * Math.Cos(x);
                Ellipse e = new Ellipse();
                e.Fill = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
                e.Height = 7;
                e.Width = 7;
                e.Opacity = opacity;
                // Shifting by 3 centres the 7-pixel dot near the computed point.
                e.SetValue(Canvas.LeftProperty, left - 3);
                e.SetValue(Canvas.TopProperty, top - 3);
                rotatingCanvas.Children.Add(e);
                // Each dot is a sixteenth fainter: 1, 15/16, down to 1/16.
                opacity -= 1 / divisor;
            }
        }

        public void Start()
        {
            // Looked up each call; nothing happens if the template lacks it.
            Storyboard rotation = (Storyboard)GetTemplateChild("Rotation");
            if (rotation != null)
            {
                rotation.Begin();
            }
        }

        public void Stop()
        {
            Storyboard rotation = (Storyboard)GetTemplateChild("Rotation");
            if (rotation != null)
            {
                rotation.Stop();
            }
        }
    }
}
