/*
 * Makes a control a draggable pivot field that can be dropped onto any PivotGrid. As the mouse
 * moves, a popup from the template follows the pointer. The PivotGrid under the pointer, found by
 * hit-testing in root coordinates, is told about the drag, with the control's DataContext as the
 * dragged node. On left-button release, that grid receives the node through OnNodeDrop.
 */
using System.Windows;
using System.Windows.Controls;
using ComponentArt.Win.DataVisualization.Common;
using ComponentArt.Win.DataVisualization.Utils;
using System.Windows.Input;
using System.Collections.Generic;

namespace ComponentArt.Win.DataVisualization.DataGrids
{
    /// <summary>
    /// Enables UI Controls to function as draggable Pivot nodes, which can be dropped on PivotGrids to modify their pivot configurations.
    /// </summary>
    public class PivotNodeDrag : Control
    {
        /// <summary>
        /// Template part named DragPopup; it may be absent, so every use checks for null.
        /// </summary>
        private ComponentArt.Win.DataVisualization.Common.CommonPopup _dragPopup;
        /// <summary>
        /// Indicates whether the grid is currently engaged in a drag operation.
        /// </summary>
        public bool IsDragging
        {
            get { return (bool)GetValue(IsDraggingProperty); }
            // Any assignment, true or false, hides the popup until the next mouse move shows it.
            // Setting the dependency property directly skips this setter.
            set { if (_dragPopup != null) _dragPopup.Opacity = 0; SetValue(IsDraggingProperty, value); }
        }

        public static readonly DependencyProperty IsDraggingProperty = DependencyProperty.Register("IsDragging", typeof(bool), typeof(PivotNodeDrag), new PropertyMetadata(false, null));

        /// <summary>
        /// Creates a new instance of a Pivot Node Drag
        /// </summary>
        public PivotNodeDrag()
        {
            DefaultStyleKey = typeof(PivotNodeDrag);
        }

        /// <summary>
        /// Called when a  PivotNodeDrag's ControlTemplate is applied, which typically happens when you launch an application
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _dragPopup = GetTemplateChild("DragPopup") as CommonPopup;
            if (_dragPopup != null) _dragPopup.Opacity = 0;
        }

        /// <summary>
        /// Ends a drag operation and drops the node on the pivot grid under the mouse.
        /// </summary>
        /// <param name="e">The event data from the stopping of a left mouse button click</param>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            IsDragging = false;
            ReleaseMouseCapture();

            Point point = e.GetPosition(null);
            PivotGrid pg = GetPivotGridAt(point);
            if(pg != null) pg.OnNodeDrop(DataContext);
            // Clearing the remembered grid stops the leave notifications below until the pointer
            // reaches a grid again.
            _lastDraggedOverPivotGrid = null;
        }
        PivotGrid _lastDraggedOverPivotGrid = null;
        /// <summary>
        /// Moves the drag popup with the mouse and notifies the pivot grid under the mouse.
        /// </summary>
        /// <param name="e">The event data from the mouse move event</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (IsDragging && _dragPopup != null && _dragPopup.Child is FrameworkElement)
            {
                Point point = e.GetPosition(this);
                // Centres the popup horizontally on the pointer, with its bottom edge at the
                // pointer. For a 100 by 30 child with the pointer at (200, 80), the offsets are
                // 150 and 50.
                _dragPopup.HorizontalOffset = point.X - (_dragPopup.Child as FrameworkElement).ActualWidth / 2;
                _dragPopup.VerticalOffset = point.Y - (_dragPopup.Child as FrameworkElement).ActualHeight;
                // Stays invisible until the child has been laid out and has a width, so it does
                // not appear at a wrong position.
                _dragPopup.Opacity = ((_dragPopup.Child as FrameworkElement).ActualWidth > 0 ? 1 : 0);

                PivotGrid pg = GetPivotGridAt(e.GetPosition(null));
                if (pg != null)
                {
                    _lastDraggedOverPivotGrid = pg;
                    pg.OnNodeDragging(e, DataContext); 
                }
                else if (_lastDraggedOverPivotGrid != null)
                {
                    // Null event data tells the last grid that the pointer is over no grid; this
                    // repeats on every move until a grid is entered again or the button is
                    // released.
                    _lastDraggedOverPivotGrid.OnNodeDragging(null, DataContext);
                }
            }
        }

        private PivotGrid GetPivotGridAt(Point p)
        {
            // Returns the first PivotGrid in the hit-test results for the point, or null when
            // there is none.
            IEnumerable<UIElement> list = Visual.FindElementsInHostCoordinates<UIElement>(p, Visual.RootVisual(this));
            foreach (UIElement u in list)
            {
                if (u is PivotGrid) return u as PivotGrid;
            }
            return null;
        }

    }
}
