/*
 * Lays out a single Child sideways in a panel. Measure hands the child the offered size with width
 * and height swapped and reports the child's desired size swapped back. Arrange lays the child out
 * in the swapped rectangle and turns it 90 degrees, either way according to Upwards, so that the
 * rotated child fills the panel's own box. Setting Child replaces the panel's Children, and
 * changing Upwards only re-runs arrange.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Windows.Markup;
using System;
using Microsoft.Win32;
using System.Windows.Controls.Primitives;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// XAML content placed inside the element is assigned to Child.
    /// </summary>
    [ContentProperty("Child")]
    public class VerticalContainer : Panel
    {
        #region Data members
        public static readonly DependencyProperty ChildProperty = DependencyProperty.Register(
                    "Child", typeof(UIElement), typeof(VerticalContainer),
                    new PropertyMetadata(OnChildChanged));
        public UIElement Child
        {
            get { return (UIElement)GetValue(ChildProperty); }
            set { SetValue(ChildProperty, value); }
        }
        private static void OnChildChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var vc = (VerticalContainer)o;
            // Clearing first keeps Children to at most the current Child and takes a replaced
            // child out of the panel.
            vc.Children.Clear();
            if (e.NewValue != null)
            {
                vc.Children.Add(e.NewValue as UIElement);
            }
        }

        public static readonly DependencyProperty UpwardsProperty = DependencyProperty.Register(
                    "Upwards", typeof(Boolean), typeof(VerticalContainer),
                    new PropertyMetadata(true, OnUpwardsChanged));
        public bool Upwards
        {
            get { return (bool)GetValue(UpwardsProperty); }
            set { SetValue(UpwardsProperty, value); }
        }
        private static void OnUpwardsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            VerticalContainer vc = (VerticalContainer) o;
            vc.InvalidateArrange();
        }

        #endregion

        protected override Size MeasureOverride(Size availableSize)
        {
            if (Child == null)
            {
                return new Size(0, 0);
            }
            // Example: offered 300 wide and unbounded tall, the child is offered unbounded width
            // and 300 height; a desired size of 120x20 is reported as 20x120.
            Size flippedSize = new Size(availableSize.Height, availableSize.Width);
            Child.Measure(flippedSize);
            Size size = Child.DesiredSize;
            return new Size(size.Height, size.Width);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (Child == null)
            {
                return new Size(0, 0);
            }
            Size flippedSize = new Size(finalSize.Height, finalSize.Width);
            RotateTransform rot = new RotateTransform();
            // With a final size of fw x fh the child sits in an fh-wide, fw-tall rectangle.
            // Turning it -90 degrees about (fh/2, fh/2) maps (0,0) to (0,fh) and (fh,fw) to
            // (fw,0). Turning it +90 degrees about (fw/2, fw/2) maps (0,0) to (fw,0) and (fh,fw)
            // to (0,fh). Either way the rotated child covers exactly the fw x fh panel.
            if (Upwards)
            {
                rot.Angle = -90;
                rot.CenterX = flippedSize.Width / 2.0;
                rot.CenterY = flippedSize.Width / 2.0;
            }
            else
            {
                rot.Angle = 90;
                rot.CenterX = flippedSize.Height / 2.0;
                rot.CenterY = flippedSize.Height / 2.0;
            }
            Rect r = new Rect(0, 0, flippedSize.Width, flippedSize.Height);
            Child.Arrange(r);
            // RenderTransform does not affect layout, so the child keeps its swapped layout slot
            // and only its rendering is turned; any transform the child already had is replaced on
            // every arrange.
            Child.RenderTransform = rot;
            return finalSize;
        }

    }

}
