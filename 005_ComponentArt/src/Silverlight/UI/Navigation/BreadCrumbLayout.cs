using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using ComponentArt.Silverlight.UI.Utils;
using System.Collections.Generic;
using System.Windows.Media;

namespace ComponentArt.Silverlight.UI.Navigation
{
    /// <summary>
    /// Singleton that holds the flyout direction and scroll state from the most recent layout pass.
    /// Callers must read them before the next pass overwrites them.
    /// </summary>
    internal class BreadcrumbLayout
    {
        private static readonly BreadcrumbLayout _instance = new BreadcrumbLayout();

        internal HorizontalFlyOut hfo;
        internal VerticalFlyOut vfo;
        internal enum HorizontalFlyOut : int
        {
            Left,
            Right
        }
        internal enum VerticalFlyOut : int
        {
            Up,
            Down
        }

        internal double availablePopupHeight;
        internal bool willScroll = false;
        internal enum Direction : int
        {
            Expand,
            Collapse
        }

        /// <summary>
        /// Gets the Singleton instance of this class.
        /// </summary>
        public static BreadcrumbLayout Instance
        {
            get
            {
                return _instance;
            }
        }


        /// <summary>
        /// Private constructor.
        /// </summary>
        private BreadcrumbLayout()
        {
        }

        /// <summary>
        /// Configures the single spline key frame of daukf and positions the item's popup. A
        /// collapse reuses the last point recorded in collapseRect.
        /// </summary>
        internal void CalculateClipAnimation(
            BreadCrumbItem item,
            Direction direction,
            Orientation orientation,
            double verticalOverlap,
            double horizontalOverlap,
            DoubleAnimationUsingKeyFrames daukf,
            Point spline1,
            Point spline2,
            long duration,
            List<Point> collapseRect)
        {
            double aheight, awidth; // Absolute width and height of 'window'/application surface
            TimeSpan ts;

            // When the control has a clip, its bounds are the visible area; otherwise the whole
            // plug-in content area is used.
            if (item._breadcrumbControl.Clip != null)
            {
                aheight = item._breadcrumbControl.Clip.Bounds.Height;
                awidth = item._breadcrumbControl.Clip.Bounds.Width;
            }
            else
            {
                aheight = Application.Current.Host.Content.ActualHeight;
                awidth = Application.Current.Host.Content.ActualWidth;
            }

            // Cleared here because CalculatePopupOrigin only ever sets it to true.
            willScroll = false;

            // Any of these operations must occur regardless of whether the item will scroll or not
            ts = new TimeSpan(duration);

            // Finish and apply animation
            ((SplineDoubleKeyFrame)daukf.KeyFrames[0]).KeySpline.ControlPoint1 = spline1;
            ((SplineDoubleKeyFrame)daukf.KeyFrames[0]).KeySpline.ControlPoint2 = spline2;
            // duration is in ticks, so 10,000,000 gives a one-second animation.
            daukf.Duration = new Duration(ts);
            ((SplineDoubleKeyFrame)daukf.KeyFrames[0]).KeyTime = ts;

            // If the item has already expanded, and is being told to 'collapse', it will take on pre-calculated clip rectangle logic.
            // The purpose of this is to contract on the same bounding box that was expanded to, so as not to leave 
            // any artifacts where the clip bouding boxes are physically different.
            if (collapseRect != null && collapseRect.Count > 0)
            {
                // Only the last recorded point is used, so the collapse ends on the same bounds
                // the expand started from.
                if (orientation == Orientation.Horizontal)
                    ((SplineDoubleKeyFrame)daukf.KeyFrames[0]).Value = collapseRect[collapseRect.Count - 1].Y;
                else
                    ((SplineDoubleKeyFrame)daukf.KeyFrames[0]).Value = collapseRect[collapseRect.Count - 1].X;

                // Timing and splines are already applied above; the popup position is left
                // unchanged.
                return;
            }

            // With no recorded expand point there is nothing to contract to, so a collapse stops
            // after the timing setup.
            if (direction == Direction.Collapse)
            {
                return;
            }

            // These must be hidden before any overflow is calculated, because
            // CalculateBreadcrumbClipOverflow adds the scroll button heights only while the up
            // button is visible.
            item._scrollDownButton.Visibility = Visibility.Collapsed;
            item._scrollUpButton.Visibility = Visibility.Collapsed;

            // Element 0 is the popup origin, and the Y of element 1 is the popup height after any
            // scrolling limit.
            Point[] poa = CalculatePopupOrigin(item, item._popupWidth, item._popupHeight, verticalOverlap, horizontalOverlap, aheight, awidth);
            Point origin = poa[0];
            double availablePopupHeight = Math.Floor(poa[1].Y);

            // Expected to be already calculated from above code
            if (willScroll)
            {
                item._scrollDownButton.Visibility = Visibility.Visible;
                item._scrollUpButton.Visibility = Visibility.Visible;
                // The available height has to hold the borders, padding, shadow and scroll
                // buttons, so those are subtracted to leave the viewer height.
                double height = availablePopupHeight - CalculateBreadcrumbClipOverflow(item)[1];
                // A result below -1 is clamped to 0 for the viewer, but _popupHeight below still
                // receives the unclamped value.
                item._itemsScrollViewer.Height = (height > -1) ? height : 0;
                item._popupHeight = height;
            }

            double collapseX = 0;
            double collapseY = 0;

            double collapseOC = 0;

            // Calculate rectangular clip boundaries
            double[] clipOverflow = CalculateBreadcrumbClipOverflow(item);

            // The clip is sized from the content size plus overflow, before the popup sizes are
            // grown by the same overflow.
            item._itemsGridClipRect.Rect = new Rect(0, 0, item._popupWidth + clipOverflow[0], item._popupHeight + clipOverflow[1]);

            item._popupHeight = item._popupHeight + clipOverflow[1];
            item._popupWidth = item._popupWidth + clipOverflow[0];

            collapseX = origin.X + horizontalOverlap;

            // For example, a 30-high item with a 200-high popup gives -170. The border then sits
            // fully above the popup origin and slides down into view as the clip opens.
            collapseY = item.ActualHeight - item._popupHeight;
            collapseOC = item.ActualHeight;

            // Clip will either be subtracted to give the negative of the width and height, meaning that
            // it will cleanly clip-off the area that should be hidden behind the underlying container.
            item._itemsPopup.HorizontalOffset = collapseX;
            // The popup is placed just below the item, shifted up by horizontalOverlap.
            item._itemsPopup.VerticalOffset = collapseOC - horizontalOverlap;
            item._itemsBorderTranslate.Y = collapseY;
            item._itemsBorderTranslate.X = 0;

            ((SplineDoubleKeyFrame)daukf.KeyFrames[0]).Value = 0;
            // Recorded so that a later collapse can contract to this same point.
            collapseRect.Add(new Point(collapseX, collapseY));
        }

        /// <summary>
        /// Returns the popup origin relative to the item, plus the usable popup height. This also
        /// sets hfo, vfo state and willScroll.
        /// </summary>
        internal Point[] CalculatePopupOrigin(
            BreadCrumbItem item,
            double popupWidth,
            double popupHeight,
            double verticalOverlap,
            double horizontalOverlap,
            double aheight,
            double awidth)
        {
            Point origin = new Point();
            Point levelOrigin = new Point();
            Point itemTextOrigin = new Point();

            BreadCrumbItem root = item;

            // Transforms throw while the item is not in the visual tree. Both origins then stay at
            // (0, 0).
            try
            {
                if (item._breadcrumbControl.Clip == null)
                {
                    levelOrigin = item.TransformToVisual(Tools.GetRootVisual()).Transform(new Point(0, 0));
                    itemTextOrigin = root._itemGrid.TransformToVisual(root).Transform(new Point(0, 0));
                }
                else
                {
                    levelOrigin = item.TransformToVisual(item._breadcrumbControl).Transform(new Point(0, 0));
                    itemTextOrigin = root._itemGrid.TransformToVisual(root).Transform(new Point(0, 0));
                }
            }
            catch (Exception)
            {
            }

            // Horizontal

            // Calculate horizontal fly-out direction (left or right)

            /*****************************
             * STANDARD HORIZONTAL FLYOUT
             *****************************/

            double totalTriangleBaseLocation = levelOrigin.X + item.ActualWidth + popupWidth + horizontalOverlap;

            // The popup goes past the right edge for a nested item or a context-menu item. In that
            // case it flips left if there is more room on that side.
            if (totalTriangleBaseLocation > awidth && (!item.IsTopLevel || item._parentContainer is ContextMenu))
            {
                if (levelOrigin.X - popupWidth > awidth - totalTriangleBaseLocation)
                {
                    // If even the left side does not fit, the popup is pinned to the left edge of
                    // the surface.
                    if (levelOrigin.X - popupWidth < 0)
                    {
                        origin.X = -levelOrigin.X + horizontalOverlap;
                    }
                    else
                    {
                        origin.X = (0 - popupWidth) - horizontalOverlap + item.ShadowOffsetHorizontal + item._presenterBorder.BorderThickness.Right + 1;
                    }
                    hfo = HorizontalFlyOut.Left;
                }
                else
                {
                    // Shifts the popup left by exactly the amount it would overflow on the right.
                    origin.X = item.ActualWidth - (totalTriangleBaseLocation - awidth);
                    hfo = HorizontalFlyOut.Right;
                }
            }
            else
            {
                if (item.IsTopLevel)
                {
                    // Top-level items open below the item, not beside it, so the item width is
                    // left out here.
                    totalTriangleBaseLocation = levelOrigin.X + popupWidth + horizontalOverlap;
                    if (totalTriangleBaseLocation > awidth)
                    {
                        origin.X = awidth - totalTriangleBaseLocation - horizontalOverlap;
                    }
                    else
                    {
                        origin.X = 0 - horizontalOverlap;
                    }
                    hfo = HorizontalFlyOut.Right;
                }
                else
                {
                    origin.X = item.ActualWidth;
                    hfo = HorizontalFlyOut.Right;
                }
            }
            /***********************************
             * END OF STANDARD HORIZONTAL FLYOUT
             ***********************************/

            /*********************************
             * STANDARD VERTICAL POPUP LIST IS
             *********************************/
            // Eg. Item location + height of current popup
            // Will be off screen? Bottom of item location + height of hypothetical popup
            double totalBottomLocation = levelOrigin.Y + popupHeight;

            // Popup list is off-screen.
            if (totalBottomLocation > aheight && !item._breadcrumbControl.EnableScrolling)
            {
                // Location means that the origin point of the popup is constrained to be vertically within the form.
                origin.Y = aheight - totalBottomLocation - verticalOverlap;

                // The surface constrained position does not fit (just the visible portion of the list) onto the application surface.
                if (levelOrigin.Y + origin.Y < 0)
                {
                    // Extend the popup as far possible, which is the same as extending it to the full size of the application.
                    origin.Y = levelOrigin.Y - aheight;
                }
            }
            else
            {


                // Is scrolling enabled?
                if (!item._breadcrumbControl.EnableScrolling || totalBottomLocation < aheight)
                {
                    // Calculate vertical fly-out direction (top or bottom)

                    // Does the popup need to go as high as the top of the screen?
                    if (item.Parent == null)
                    {
                        // The 'level' is at 0, then padding does not need to be considered.
                        origin.Y = 0 + verticalOverlap;
                    }
                    else
                    {
                        // Padding is subtracted so the list lines up with the parent presenter's
                        // content.
                        origin.Y = 0 + verticalOverlap - item._presenterBorder.Padding.Top;

                    }
                }
                else if (item._breadcrumbControl.EnableScrolling)
                {

                    // If an explicit DropDownHeight is set, it caps the popup. The assignment
                    // changes both popupHeight and aheight.
                    if (aheight >= levelOrigin.Y + item.ActualHeight + item.DropDownHeight && item.DropDownHeight > 0)
                    {
                        popupHeight = (aheight = item.DropDownHeight);
                        origin.Y = item.ActualHeight;
                        willScroll = true;
                    }
                    else
                    if ((aheight - (levelOrigin.Y + item.ActualHeight) < popupHeight) && (popupHeight < aheight))
                    {
                        // Shrinks the drop-down to the space left below the item. This writes back
                        // to the item's DropDownHeight, which later passes then treat as an
                        // explicit height.
                        item.DropDownHeight = aheight - (levelOrigin.Y + item.ActualHeight);
                        popupHeight = (aheight = item.DropDownHeight);
                        origin.Y = item.ActualHeight;
                        willScroll = true;
                    }
                    else
                    {
                        if (aheight < totalBottomLocation)
                        {
                            item.DropDownHeight = aheight - (levelOrigin.Y + item.ActualHeight);
                            popupHeight = (aheight = item.DropDownHeight);
                            origin.Y = 0;
                            // For example, aheight 150 after shrinking and totalBottomLocation 400
                            // give an origin Y of 250.
                            origin.Y = 0 - (aheight - totalBottomLocation);
                            willScroll = true;
                        }
                    }
                }
            }

            // Only non-root items receive the control's PopupHorizontalOffset.
            if (item.isRootItem == true)
            {
                origin.X += itemTextOrigin.X;
            }
            else
            {
                origin.X += (itemTextOrigin.X + root._breadcrumbControl.PopupHorizontalOffset);
            }

            return new Point[] { origin, new Point(0, popupHeight) };
        }

        /// <summary>
        /// Returns extra width in element 0 and extra height in element 1. These are the space
        /// taken by shadow position and offset, borders and padding around the item list.
        /// </summary>
        internal double[] CalculateBreadcrumbClipOverflow(BreadCrumbItem bi)
        {
            double[] calculatedOverflow = new double[2];


            // Width
            calculatedOverflow[0] = (double)bi._shadowBorder.GetValue(Canvas.LeftProperty);
            calculatedOverflow[0] += bi._presenterBorder.BorderThickness.Left + bi._presenterBorder.BorderThickness.Right;
            calculatedOverflow[0] += bi._shadowBorder.BorderThickness.Left + bi._shadowBorder.BorderThickness.Right;
            calculatedOverflow[0] += bi._shadowBorder.Padding.Left + bi._shadowBorder.Padding.Right;
            calculatedOverflow[0] += bi.ShadowOffsetHorizontal;
            calculatedOverflow[0] += bi._presenterBorder.Padding.Left + bi._presenterBorder.Padding.Right;

            // Height

            calculatedOverflow[1] = (double)bi._shadowBorder.GetValue(Canvas.TopProperty);
            calculatedOverflow[1] += bi._presenterBorder.BorderThickness.Top + bi._presenterBorder.BorderThickness.Bottom;
            calculatedOverflow[1] += bi._shadowBorder.BorderThickness.Top + bi._shadowBorder.BorderThickness.Bottom;
            calculatedOverflow[1] += bi._shadowBorder.Padding.Top + bi._shadowBorder.Padding.Bottom;
            calculatedOverflow[1] += bi._presenterBorder.Padding.Top + bi._presenterBorder.Padding.Bottom;
            calculatedOverflow[1] += bi.ShadowOffsetVertical;

            if (bi._scrollUpButton.Visibility == Visibility.Visible)
            {
                calculatedOverflow[1] += bi._scrollDownHeight;
                calculatedOverflow[1] += bi._scrollUpHeight;

                // A scroll-down height under 1 means it has not been measured yet, so a fixed 22
                // is added instead.
                if (bi._scrollDownHeight < 1)
                {
                    calculatedOverflow[1] += 22;
                }
            }

            return calculatedOverflow;
        }
    }
}
