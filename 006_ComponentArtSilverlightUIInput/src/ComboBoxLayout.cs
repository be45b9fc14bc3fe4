using System;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using System.Windows;

namespace ComponentArt.Silverlight.UI.Input
{
    /// <summary>
    /// Creates layout coordinates for the popup, as well as vertical flyouts.
    /// </summary>
    internal class ComboBoxLayout
    {
        /// <summary>
        /// Determines the direction in which the popup flyouts.
        /// </summary>
        internal enum VerticalFlyOut { Up, Down };
       
        /// <summary>
        /// The direction of the vertical flyout.
        /// </summary>
        internal VerticalFlyOut vfo;
        
        /// <summary>
        /// Determines the direction to which the popup animates.
        /// </summary>
        internal enum Direction { Expand, Collapse };

        /// <summary>
        /// The available screen space to render the popup. This
        /// value is calculated relative to the root screen.
        /// </summary>
        internal double availablePopupHeight = 0;

        /// <summary>
        /// The coordinate target for the popup.
        /// </summary>
        internal Point coordinates = new Point(0,0);

        /// <summary>
        /// The pixel location target for the popup.
        /// </summary>
        internal Point origin = new Point(0,0);

        /// <summary>
        /// Calculates the animation response for the selected direction.
        /// </summary>
        /// <param name="item">The ComboBox object animating its popup.</param>
        /// <param name="direction">The direction of the animation.</param>
        /// <param name="daukf">Animation object.</param>
        /// <param name="spline1">Spline value.</param>
        /// <param name="spline2">Spline value.</param>
        /// <param name="duration">Duration value.</param>
        /// <param name="collapseRect">Used to define the final rendering position of the animating popup.</param>
        internal void CalculateClipAnimation(ComboBox item, Direction direction, DoubleAnimationUsingKeyFrames daukf, 
                                             Point spline1, Point spline2, long duration, List<Point> collapseRect)
        {
            // The root content size bounds the flyout; its height decides in CalculatePopupOrigin
            // whether the popup opens up or down.
            double availableScreenHeight = Application.Current.Host.Content.ActualHeight;
            double availableScreenWidth = Application.Current.Host.Content.ActualWidth;

            // TimeSpan(long) takes ticks of 100 ns, so a duration of 2,000,000 gives 0.2 seconds.
            TimeSpan time = new TimeSpan(duration);

            // Assign animation values
            ((SplineDoubleKeyFrame)daukf.KeyFrames[0]).KeySpline.ControlPoint1 = spline1;
            ((SplineDoubleKeyFrame)daukf.KeyFrames[0]).KeySpline.ControlPoint2 = spline2;
            // The animation duration and the single key frame's KeyTime use the same span, so the
            // spline finishes exactly when the animation ends.
            daukf.Duration = new Duration(time);
            ((SplineDoubleKeyFrame)daukf.KeyFrames[0]).KeyTime = time;

            // Determine if animation is rendering a popup we already know where it is going
            if ((collapseRect != null) && (collapseRect.Count > 0)) // Reuse values
            {
                ((SplineDoubleKeyFrame)daukf.KeyFrames[0]).Value = collapseRect[collapseRect.Count - 1].Y;
            }
            else
            {
                // Determine clip direction
                origin = CalculatePopupOrigin(item, item._popupWidth, item._popupHeight, availableScreenHeight, availableScreenWidth);

                // Clip properties
                double originX = 0;
                double originY = 0;
                double translate = 0;
                double spacer = 4;
                if (item._resizer != null) spacer += item._resizer.ActualHeight;

                // Clip Rect cover entire popup.
                double[] overflow = CalculateClipOverflow(item);
                // The clip covers the popup plus its chrome plus 10 px on each axis; a 200x150
                // popup with overflow {17, 30} gets a 227x190 clip.
                item._itemsGridClipRect.Rect = new Rect(0, 0, item._popupWidth + overflow[0] + 10, item._popupHeight + overflow[1] + 10);

                // vfo was just set by CalculatePopupOrigin above, so that call must come first.
                if (vfo == VerticalFlyOut.Down) 
                {
                    originX = origin.X;
                    // Downward: the border starts shifted up by its full height, so it slides out
                    // from under the box; box 24, popup 150, overflow 30 gives -156.
                    translate = item.ActualHeight - (item._popupHeight + CalculateClipOverflow(item)[1]);
                    originY = item.ActualHeight;

                    item._itemsPopup.HorizontalOffset = originX;
                    item._itemsPopup.VerticalOffset = originY;
                    item._itemsBorderTranslate.Y = translate;
                    item._itemsBorderTranslate.X = 0;
                    ((SplineDoubleKeyFrame)daukf.KeyFrames[0]).Value = 0;
                    // A later call passing this list reuses the last Y as the key frame value
                    // instead of recomputing the layout.
                    collapseRect.Add(new Point(originX, translate)); // 0 height but accurate position
                }
                else
                {
                    originX = origin.X;
                    // Upward: the border starts shifted down by its full height, so it grows out
                    // of the top of the box.
                    translate = item._popupHeight + CalculateClipOverflow(item)[1];
                    originY = origin.Y;

                    item._itemsPopup.HorizontalOffset = originX;
                    item._itemsPopup.VerticalOffset = originY;
                    item._itemsBorderTranslate.Y = translate;
                    item._itemsBorderTranslate.X = 0;
                    ((SplineDoubleKeyFrame)daukf.KeyFrames[0]).Value = 0;
                    collapseRect.Add(new Point(originX, translate)); // 0 height but accurate position
                }
            }
        }

        /// <summary>
        /// Measures TemplateParts and provides space for clip overflow.
        /// </summary>
        internal double[] CalculateClipOverflow(ComboBox cb)
        {
            // Index 0 is the extra width and index 1 the extra height.
            double[] result = new double[] { 0, 0 };

            if (cb._itemsPopupHeader != null)
                result[1] += cb._itemsPopupHeader.ActualHeight;

            if (cb._itemsPopupFooter != null)
                result[1] += cb._itemsPopupFooter.ActualHeight;

            // The resizer only counts when the box is resizable.
            if (cb._resizer != null && cb.IsResizable)
                result[1] += cb._resizer.ActualHeight;

            if (cb._itemsShadowBorder != null)
            {
                result[0] += cb._itemsShadowBorder.Margin.Left + cb._itemsShadowBorder.Margin.Right;
                result[1] += cb._itemsShadowBorder.Margin.Top + cb._itemsShadowBorder.Margin.Bottom;
            }

            // The scroll bar width is always reserved, and _verticalScrollBar is required here,
            // unlike the parts checked above.
            result[0] += cb._verticalScrollBar.ActualWidth;

            return result;
        }
   
        /// <summary>
        /// Calculate vertical flyouts.
        /// </summary>
        /// <param name="item">The ComboBox object animating its popup.</param>
        /// <param name="popupWidth">The width of the popup.</param>
        /// <param name="popupHeight">The height of the popup.</param>
        /// <param name="aheight">The height of the root visual.</param>
        /// <param name="awidth">The width of the root visual.</param>
        internal Point CalculatePopupOrigin(ComboBox item, double popupWidth, double popupHeight, double aheight, double awidth)
        {
            Point origin = new Point(); // base X, Y anchor for control

            try
            {
                // This is the box position relative to the root visual; if the transform throws,
                // the previous coordinates stay in use.
                coordinates = item.TransformToVisual(Utils.Tools.GetRootVisual()).Transform(new Point(0, 0));
            }
            catch(Exception)
            {

            }

            // We want to keep a uniform placement of the Popup relative to the parent control
            // For vertical flyouts, we need to determine which quadrant the control resides
            if ((coordinates.Y + item.ActualHeight + popupHeight) > aheight)
            {
                // Use top quadrant if there is room above the control to render
                if ((coordinates.Y - popupHeight) > 0)
                {
                    // normalize the popup before flyout
                    origin.Y = ( 0 - item._popupHeight + (CalculateClipOverflow(item)[1]/2)); 

                    // There is room above at full height, so the popup is raised by its height,
                    // less half the chrome height.
                    vfo = VerticalFlyOut.Up;
                }
                // use the top or bottom of the control
                else if (aheight - coordinates.Y > coordinates.Y)
                {
                    origin.Y = item.ActualHeight; 
                    item._itemsScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
                    // Neither side fits and more space lies below, so the height shrinks to the
                    // space under the box; screen 600, box top 350, box 24 gives 226.
                    item._popupHeight = aheight - coordinates.Y - item.ActualHeight;
                    vfo = VerticalFlyOut.Down;
                }
                else
                {
                    // Neither side fits and more space lies above, so the height becomes the
                    // distance to the root top and the popup ends at the box top.
                    item._popupHeight = coordinates.Y;
                    origin.Y = 0 - item._popupHeight;
              
                    item._itemsScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
                   
                    vfo = VerticalFlyOut.Up;
                }

                // Only the first computed height is kept; any later non-zero value is never
                // overwritten.
                if(availablePopupHeight == 0)
                    availablePopupHeight = item._popupHeight;
            }
            else 
            {
                // The full popup fits below, so no scroll bar is needed.
                item._itemsScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;

                vfo = VerticalFlyOut.Down;

                // Without a parent, the popup is placed at the box's top edge.
                if (item.Parent == null) origin.Y = 0;
                else
                    origin.Y = 0 + item.ActualHeight; // relative to where the popup is rendered


                if (availablePopupHeight == 0)
                    availablePopupHeight = popupHeight;
            }

            return origin;
        }
    }
}
