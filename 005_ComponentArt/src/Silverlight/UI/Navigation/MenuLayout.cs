/*
 * Positions and animates menu popups. CalculateClipAnimation first works out the available area.
 * It then gets an origin relative to the item from CalculatePopupOrigin or
 * CalculateContextMenuOrigin, and turns it into popup offsets, a starting translation for the
 * items border and a spline keyframe. The origin methods set the hfo field to the side the popup
 * opens on, and CalculateClipAnimation branches on it right afterwards, so the origin call must
 * come before that branch. The class is a singleton, so hfo is shared by every menu item and holds
 * only the last computed side.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ComponentArt.Silverlight.UI.Utils;
namespace ComponentArt.Silverlight.UI.Navigation
{
    internal class MenuLayout
    {
        /// <summary>
        /// Passed to CalculateClipAnimation. Collapse with a null or empty collapseRect returns
        /// without changing the keyframe value.
        /// </summary>
        internal enum Direction
        {
            Expand,
            Collapse
        }
        /// <summary>
        /// The side a popup opens on, relative to its item. The origin methods choose it and the
        /// four expand branches of CalculateClipAnimation read it.
        /// </summary>
        internal enum HorizontalFlyOut
        {
            Left,
            Right
        }
        private const int EDGE_BUFFER = 6;
        /// <summary>
        /// The constructor is private, so every caller goes through Instance and shares the same
        /// hfo state.
        /// </summary>
        private static readonly MenuLayout _instance = new MenuLayout();
        public static MenuLayout Instance
        {
            get
            {
                return _instance;
            }
        }

        private MenuLayout()
        {

        }

        private HorizontalFlyOut hfo;//Gets or sets a HorizontalFlyOut

        /// <summary>
        /// Configures daukf's first keyframe, which must be a SplineDoubleKeyFrame or the casts
        /// throw InvalidCastException. duration is in ticks of 100 ns, so 2,000,000 gives 0.2 s. If
        /// collapseRect already holds points, the call collapses whatever direction says. Otherwise
        /// an expansion positions the popup and appends its start offset, so collapseRect must be
        /// non-null when expanding.
        /// </summary>
        internal void CalculateClipAnimation(MenuItem item, Direction direction, Orientation orientation, double verticalOverlap, double horizontalOverlap, DoubleAnimationUsingKeyFrames daukf, Point spline1, Point spline2, long duration, List<Point> collapseRect)
        {
            double h;
            double w;
            // The available area is the menu control's clip bounds when it is clipped, otherwise
            // the whole plug-in content. The origin methods keep the popup inside this area.
            if (item._menuControl.Clip != null)
            {
                h = item._menuControl.Clip.Bounds.Height;
                w = item._menuControl.Clip.Bounds.Width;
            }
            else
            {
                h = Application.Current.Host.Content.ActualHeight;
                w = Application.Current.Host.Content.ActualWidth;
            }

            TimeSpan timeSpan = new TimeSpan(duration);
            //Set the Spline points;
            ((SplineDoubleKeyFrame)daukf.KeyFrames[0]).KeySpline.ControlPoint1 = spline1;
            ((SplineDoubleKeyFrame)daukf.KeyFrames[0]).KeySpline.ControlPoint2 = spline2;
            daukf.Duration = new Duration(timeSpan);
            daukf.KeyFrames[0].KeyTime = timeSpan;

            // Animation Collapse
            if (collapseRect != null && collapseRect.Count > 0)
            {
                // Collapse targets the last recorded offset: Y for horizontal menus and X for
                // vertical ones. Earlier points in the list are not read.
                if (orientation == Orientation.Horizontal)
                {
                    daukf.KeyFrames[0].Value = (collapseRect[collapseRect.Count - 1].Y);
                }
                else
                {
                    daukf.KeyFrames[0].Value = (collapseRect[collapseRect.Count - 1].X);
                }

                return;
            }
            // animation expand 
            else if (direction == Direction.Collapse)
            {
                // A collapse with nothing recorded has no start offset to return to, so the
                // keyframe keeps its previous value.
                return;
            }
            else
            {
                // Calculate the position of the Custom Pop;
                Point itempt;
                // The context menu holder is placed from its stored click point rather than from
                // its layout position.
                if (item.Id == "caContextMenuHolder")
                {
                    itempt = CalculateContextMenuOrigin(item, item._popupWidth, item._popupHeight, verticalOverlap, horizontalOverlap, h, w);
                }
                else
                {
                    itempt = CalculatePopupOrigin(item, item._popupWidth, item._popupHeight, verticalOverlap, horizontalOverlap, h, w);
                }

                double inittX = 0;
                double inittY = 0;
                double animt = 0;

                // osd holds the extra width and height taken by borders, paddings and the shadow
                // offset. The clip rect is the popup size plus these, with 10 more in height.
                var osd = this.CalculateMenuClipOverflow(item._presenterBorder, item._shadowBorder);
                item._itemsGridClipRect.Rect = new Rect(0, 0, item._popupWidth + osd[0], item._popupHeight + osd[1] + 10);

                // Horizontal menus open downward. The items border starts shifted by item height
                // minus popupHeight, and the keyframe ends at 0, the unshifted position. For
                // example, an item 24 high with a popup 200 high gives Y = -176.
                if (hfo == HorizontalFlyOut.Right && orientation == Orientation.Horizontal)
                {
                    inittX = itempt.X + horizontalOverlap;
                    inittY = item.ActualHeight - item._popupHeight;
                    animt = item.ActualHeight;

                    item._itemsPopup.HorizontalOffset = inittX;
                    item._itemsPopup.VerticalOffset = animt - horizontalOverlap;
                    item._itemsBorderTranslate.Y = inittY;
                    item._itemsBorderTranslate.X = 0;

                    daukf.KeyFrames[0].Value = 0;
                    // The start offset is recorded so that a later collapse call can return the
                    // border to this same position.
                    collapseRect.Add(new Point(inittX, inittY));
                }
                else if (hfo == HorizontalFlyOut.Left && orientation == Orientation.Horizontal)
                {

                    // The left fly-out uses the origin X without adding horizontalOverlap.
                    // Otherwise it matches the right case.
                    inittX = itempt.X;
                    inittY = item.ActualHeight - item._popupHeight;
                    animt = item.ActualHeight;
                    item._itemsPopup.HorizontalOffset = inittX;
                    item._itemsPopup.VerticalOffset = animt - horizontalOverlap;

                    item._itemsBorderTranslate.Y = inittY;
                    item._itemsBorderTranslate.X = 0;

                    daukf.KeyFrames[0].Value = 0;
                    collapseRect.Add(new Point(inittX, inittY));
                }
                else if (hfo == HorizontalFlyOut.Right && orientation == Orientation.Vertical)
                {
                    // Vertical menus open sideways. Opening right, the border starts a full
                    // popupWidth to the left (a popup 150 wide gives X = -150), and the popup's
                    // horizontal offset is the origin X minus horizontalOverlap.
                    inittX = -(item._popupWidth);
                    inittY = itempt.Y + verticalOverlap;
                    animt = itempt.X - horizontalOverlap;
                    item._itemsPopup.HorizontalOffset = animt;
                    item._itemsPopup.VerticalOffset = inittY;

                    item._itemsBorderTranslate.X = inittX;
                    item._itemsBorderTranslate.Y = 0;

                    daukf.KeyFrames[0].Value = 0;
                    // Only X is recorded, because vertical menus collapse along X.
                    collapseRect.Add(new Point(inittX, 0));
                }
                else if (hfo == HorizontalFlyOut.Left && orientation == Orientation.Vertical)
                {
                    // Mirrors the right case: the border starts popupWidth to the right, and
                    // horizontalOverlap is added to the origin X.
                    inittX = item._popupWidth;
                    inittY = itempt.Y + verticalOverlap;
                    animt = itempt.X + horizontalOverlap;
                    item._itemsPopup.HorizontalOffset = animt;
                    item._itemsPopup.VerticalOffset = inittY;

                    item._itemsBorderTranslate.X = inittX;
                    item._itemsBorderTranslate.Y = 0;

                    daukf.KeyFrames[0].Value = 0;
                    collapseRect.Add(new Point(inittX, 0));
                }
            }
        }

        /// <summary>
        /// Returns the popup origin relative to the item's top-left corner and sets hfo. aheight
        /// and awidth are the available area. If the item's position cannot be transformed, the
        /// exception is swallowed and (0, 0) is used.
        /// </summary>
        internal Point CalculatePopupOrigin(MenuItem item, double popupWidth, double popupHeight, double verticalOverlap, double horizontalOverlap, double aheight, double awidth)
        {
            // get the topleft corner of the Item's rectangle
            Point itemRectTopLeftPt = new Point();
            Point popupLoc = new Point();
            try
            {
                // Without a clip, the item is located in root-visual coordinates, matching the
                // plug-in-sized area. With a clip, it is located relative to the menu control,
                // matching the clip bounds.
                if (item._menuControl.Clip == null)
                {
                    itemRectTopLeftPt = item.TransformToVisual(Application.Current.RootVisual).Transform(new Point(0, 0));
                }
                else
                {

                    itemRectTopLeftPt = ((FrameworkElement)item).TransformToVisual(item._menuControl).Transform(new Point(0, 0));
                }
            }
            catch (Exception e) { }

            // If it's not already set, then this is the first time the pop is being displayed
            // there is no need to use a translation because everything is relative to 0, 0
            // We just need to adjust the popup origin to take into account things like overlap and
            // adjust boundries to make sure the menu is not be truncated off screen.
            Rect layoutSlot = LayoutInformation.GetLayoutSlot(item);
            // check left
            double x = itemRectTopLeftPt.X + layoutSlot.Width + popupWidth + horizontalOverlap;
            // x is the right edge of a popup opened beside the item's layout slot. For example, an
            // item at 700 with a slot 100 wide, a popup 150 wide and no overlap gives x = 950,
            // which overflows an area 800 wide by 150.
            if (x > awidth)
            {
                if (!item.IsTopLevel || item._parentContainer is ContextMenu)
                {
                    // Submenus and context-menu items flip left when the room left of the item
                    // (its X minus popupWidth) exceeds awidth - x, which is negative here. In the
                    // example, 550 > -150, so the popup flips left. Otherwise it stays right and
                    // is pulled back by the overflow.
                    if ((itemRectTopLeftPt.X - popupWidth) > (awidth - x))
                    {
                        // If flipping left would cross the area's left edge, the popup is pinned
                        // to that edge. Otherwise it sits a full popupWidth to the left, adjusted
                        // by the overlap, the shadow offset and the presenter border's right
                        // thickness plus 1.
                        if ((itemRectTopLeftPt.X - popupWidth) < 0)
                        {
                            popupLoc.X = -(itemRectTopLeftPt.X) + horizontalOverlap;
                        }
                        else
                        {
                            popupLoc.X = 0 - popupWidth - horizontalOverlap + item.ShadowOffsetHorizontal + item._presenterBorder.BorderThickness.Right + 1;
                        }
                        hfo = HorizontalFlyOut.Left;
                    }
                    else
                    {
                        popupLoc.X = ((FrameworkElement)item).ActualWidth - (x - awidth);
                        hfo = HorizontalFlyOut.Right;
                    }
                }
                else
                {
                    // if pop is off the right
                    if (item.IsTopLevel && item._menuControl.Orientation != Orientation.Horizontal)
                    {
                        // Top-level items in a vertical menu are tested from the item's left edge,
                        // without the slot width. If the popup overflows, it is shifted back by
                        // the excess plus horizontalOverlap.
                        x = itemRectTopLeftPt.X + popupWidth + horizontalOverlap;
                        if (x > awidth)
                        {
                            popupLoc.X = awidth - x - horizontalOverlap;
                            hfo = HorizontalFlyOut.Left;
                        }
                        else
                        {
                            popupLoc.X = 0 - horizontalOverlap;
                            hfo = HorizontalFlyOut.Right;
                        }
                    }
                    else if (item.IsTopLevel)
                    {
                        // Top-level items of a horizontal menu outside a context menu open right,
                        // offset by the item width plus the overlap.
                        popupLoc.X = ((FrameworkElement)item).ActualWidth + horizontalOverlap; ;
                        hfo = HorizontalFlyOut.Right;
                    }
                    else
                    {
                        popupLoc.X = ((FrameworkElement)item).ActualWidth;
                        hfo = HorizontalFlyOut.Right;
                    }

                }

            }
            else
            {
                // If the Item !IsTopLevel and ContextMenu then calculate differenly (Screen relative)
                if (item.IsTopLevel && item._menuControl.Orientation != Orientation.Horizontal)
                {
                    // Even when the slot-based test passes, top-level items of a vertical menu are
                    // re-tested from their left edge and may still be set to Left.
                    x = itemRectTopLeftPt.X + popupWidth + horizontalOverlap;
                    if (x > awidth)
                    {
                        popupLoc.X = awidth - x - horizontalOverlap;
                        hfo = HorizontalFlyOut.Left;
                    }
                    else
                    {
                        popupLoc.X = 0 - (horizontalOverlap);
                        hfo = HorizontalFlyOut.Right;
                    }
                }
                else if (item.IsTopLevel)
                {
                    popupLoc.X = ((FrameworkElement)item).ActualWidth + horizontalOverlap;
                    hfo = HorizontalFlyOut.Right;
                }
                else
                {
                    // Submenus that fit open flush against the item's right edge, with no overlap.
                    popupLoc.X = ((FrameworkElement)item).ActualWidth;
                    hfo = HorizontalFlyOut.Right;
                }
            }

            // check the bottom boundry
            double y = itemRectTopLeftPt.Y + popupHeight;
            // If the popup would pass the bottom edge, it is lifted by the excess plus
            // verticalOverlap. For example, an area 600 high, an item top of 500 and a popup 200
            // high give Y = -100 - verticalOverlap. If that lifts it above the area top, it is
            // clamped so its top meets the area's top.
            if (y > aheight)
            {
                // position the popup visible and pull it back up.
                popupLoc.Y = aheight - y - verticalOverlap;
                //if pull up puts the item offscreen the top, set to relative top minus 0
                if (itemRectTopLeftPt.Y + popupLoc.Y < 0)
                {
                    popupLoc.Y = -itemRectTopLeftPt.Y;
                }
            }
            else
            {
                // When the popup fits, its top is the item's top shifted by verticalOverlap. Items
                // with a parent also subtract the presenter border's top padding.
                if (((FrameworkElement)item).Parent == null)
                {
                    popupLoc.Y = (0 + verticalOverlap);
                }
                else
                {
                    popupLoc.Y = (0 + verticalOverlap) - item._presenterBorder.Padding.Top;
                }
            }


            return popupLoc;
        }

        /// <summary>
        /// Returns {width, height}: the shadow's Canvas.Left or Canvas.Top offset plus the border
        /// thicknesses and paddings on both sides of the shadow and presenter borders. For example,
        /// a shadow Left of 4 and presenter borders of 1 on each side, with no padding, give a
        /// width of 6. The casts need both attached values to be doubles.
        /// </summary>
        internal double[] CalculateMenuClipOverflow(Border presenterBorder, Border shadowBorder)
        {
            double[] a = { 0, 0 };

            a[0] = (double)shadowBorder.GetValue(Canvas.LeftProperty);
            a[0] = a[0] + presenterBorder.BorderThickness.Left + presenterBorder.BorderThickness.Right;
            a[0] = a[0] + shadowBorder.BorderThickness.Left + shadowBorder.BorderThickness.Right;
            a[0] = a[0] + shadowBorder.Padding.Left + shadowBorder.Padding.Right;
            a[0] = a[0] + presenterBorder.Padding.Left + presenterBorder.Padding.Right;

            a[1] = (double)shadowBorder.GetValue(Canvas.TopProperty);
            a[1] = a[1] + presenterBorder.BorderThickness.Top + presenterBorder.BorderThickness.Bottom;
            a[1] = a[1] + shadowBorder.BorderThickness.Top + shadowBorder.BorderThickness.Bottom;
            a[1] = a[1] + shadowBorder.Padding.Top + shadowBorder.Padding.Bottom;
            a[1] = a[1] + presenterBorder.Padding.Top + presenterBorder.Padding.Bottom;
            return a;
        }

        /// <summary>
        /// Context-menu version of CalculatePopupOrigin. It starts from item._contextStartPoint,
        /// the stored click point, instead of a transformed layout position, and it also sets hfo.
        /// </summary>
        internal Point CalculateContextMenuOrigin(MenuItem item, double popupWidth, double popupHeight, double verticalOverlap, double horizontalOverlap, double aheight, double awidth)
        {
            // get the topleft corner of the Item's rectangle
            Point itemRectTopLeftPt = new Point();
            Point popupLoc = new Point();

            try
            {
                //get the point that is was initialy clicked
                itemRectTopLeftPt = item._contextStartPoint;
            }
            catch (Exception e) { }

            // If it's not already set, then this is the first time the pop is being displayed
            // there is no need to use a translation because everything is relative to 0, 0
            // We just need to adjust the popup origin to take into account things like overlap and
            // adjust boundries to make sure the menu is not be truncated off screen.

            // check left
            double x = itemRectTopLeftPt.X + ((FrameworkElement)item).ActualWidth + popupWidth;
            // Overflow is handled only for non-top-level items, and x here leaves out
            // horizontalOverlap. The flip-left test matches CalculatePopupOrigin, but both left
            // positions subtract the overlap and add no shadow or border terms.
            if (x > awidth && !item.IsTopLevel)
            {
                if ((itemRectTopLeftPt.X - popupWidth) > (awidth - x))
                {
                    if ((itemRectTopLeftPt.X - popupWidth) < 0)
                    {
                        popupLoc.X = -(itemRectTopLeftPt.X) - (horizontalOverlap);
                    }
                    else
                    {
                        popupLoc.X = 0 - popupWidth - horizontalOverlap + 1;
                    }
                    hfo = HorizontalFlyOut.Left;
                }
                else
                {
                    popupLoc.X = ((FrameworkElement)item).ActualWidth - (x - awidth);
                    hfo = HorizontalFlyOut.Right;
                }
            }
            else
            {
                // If the Item !IsTopLevel and ContextMenu then calculate differenly (Screen relative)
                if (item.IsTopLevel && item._menuControl.Orientation != Orientation.Horizontal)
                {
                    // A vertical top-level context menu that overflows is pulled back by the
                    // excess, yet hfo is Right in both cases.
                    x = itemRectTopLeftPt.X + popupWidth + horizontalOverlap;
                    if (x > awidth)
                    {
                        popupLoc.X = awidth - x;
                    }
                    else
                    {
                        popupLoc.X = 0;
                    }
                    hfo = HorizontalFlyOut.Right;
                }
                else if (item.IsTopLevel)
                {
                    // Unlike CalculatePopupOrigin, top-level items here get no overlap, while
                    // submenus do.
                    popupLoc.X = ((FrameworkElement)item).ActualWidth;
                    hfo = HorizontalFlyOut.Right;
                }
                else
                {
                    popupLoc.X = ((FrameworkElement)item).ActualWidth + horizontalOverlap;
                    hfo = HorizontalFlyOut.Right;
                }
            }


            // check the bottom boundry
            double y = itemRectTopLeftPt.Y + popupHeight;
            // Uses the same bottom-edge lift and top clamp as CalculatePopupOrigin, measured from
            // the click point.
            if (y > aheight)
            {
                // position the popup visible and pull it back up.
                popupLoc.Y = aheight - y - verticalOverlap;
                //if pull up puts the item offscreen the top, set to relative top minus 0
                if (itemRectTopLeftPt.Y + popupLoc.Y < 0)
                {
                    popupLoc.Y = -itemRectTopLeftPt.Y;
                }
            }
            else
            {
                // Both branches use verticalOverlap alone, and no padding is subtracted here.
                if (((FrameworkElement)item).Parent == null)
                {
                    //this may be used incase the top level contextmenu goes off the top of the screen
                    popupLoc.Y = (0 + verticalOverlap);
                }
                else
                {
                    popupLoc.Y = (0 + verticalOverlap);
                }
            }
            return popupLoc;
        }
    }
}
