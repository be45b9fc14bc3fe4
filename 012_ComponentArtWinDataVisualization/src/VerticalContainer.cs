/*
 * Shows one child turned a quarter turn, so a wide horizontal element takes a tall, narrow slot.
 * Measuring swaps the width and height given to the child and swaps its desired size back.
 * Arranging lays the child out in the swapped rectangle and then applies a ±90° RenderTransform
 * chosen by Upwards. The Child property owns the panel's Children collection, which holds at most
 * that one element.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// This panel takes the child panel and position it vertically so that long horizontal labels
    /// can fit into narrow vertical space.
    /// </summary>
    [ContentProperty("Child")]
    public class VerticalContainer : Panel
    {
        /// <summary>
        /// Single child content
        /// </summary>
        public UIElement Child
        {
            get { return (UIElement)GetValue(ChildProperty); }
            set { SetValue(ChildProperty, value); }
        }

        public static readonly DependencyProperty ChildProperty =
            DependencyProperty.Register("Child", typeof(UIElement), typeof(VerticalContainer), new PropertyMetadata(null, OnChildChanged));

        /// <summary>
        /// Any new Child replaces the whole Children collection, so the panel never holds more than
        /// one element. A null value leaves it empty.
        /// </summary>
        private static void OnChildChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            VerticalContainer container = (VerticalContainer)o;
            container.Children.Clear();
            if (e.NewValue != null)
            {
                container.Children.Add(e.NewValue as UIElement);
            }
        }

        /// <summary>
        /// Child orientation rotation from horizontal to vertical.
        /// Upwards means bottom-to-top; "downwards" is the opposite direction.
        /// </summary>
        public bool Upwards
        {
            get { return (bool)GetValue(UpwardsProperty); }
            set { SetValue(UpwardsProperty, value); }
        }

        public static readonly DependencyProperty UpwardsProperty =
            DependencyProperty.Register("Upwards", typeof(bool), typeof(VerticalContainer), new PropertyMetadata(true, OnUpwardsChanged));

        private static void OnUpwardsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            VerticalContainer container = (VerticalContainer)o;
            container.InvalidateArrange();
        }

        /// <summary>
        /// The child is measured with the available height as its width, and its desired size is
        /// swapped back. Example: a label wanting 120×16 asks this panel for 16×120.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            if (Child == null)
            {
                return new Size(0, 0);
            }
            Size s = new Size(availableSize.Height, availableSize.Width);
            Child.Measure(s);
            Size d = Child.DesiredSize;
            Size r = new Size(d.Height, d.Width);
            return r;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (Child == null)
            {
                return new Size(0, 0);
            }
            // The child is arranged unrotated in the swapped rectangle. The rotation centre (c, c)
            // then maps it back onto 0..finalWidth × 0..finalHeight. For -90° a point (x, y) goes
            // to (y, W - x), where c = W/2 and W = finalSize.Height. Example: a 30×200 slot
            // arranges the child as 200×30, rotates it about (100, 100) and lands it in 0..30 ×
            // 0..200.
            Size s = new Size(finalSize.Height, finalSize.Width);
            RotateTransform rt = new RotateTransform();
            if (Upwards)
            {
                rt.Angle = -90;
                rt.CenterX = s.Width / 2;
                rt.CenterY = s.Width / 2;
            }
            else
            {
                rt.Angle = 90;
                rt.CenterX = s.Height / 2;
                rt.CenterY = s.Height / 2;
            }
            Rect r = new Rect(0, 0, s.Width, s.Height);
            Child.Arrange(r);
            Child.RenderTransform = rt;
            return finalSize;
        }
    }
}
