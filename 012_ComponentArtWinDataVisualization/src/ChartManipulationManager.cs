/*
 * Forwards pointer events from the chart's inner grid to the chart, with positions measured
 * relative to that grid. Presses and releases are paired through two flags. A press records
 * whether the left or the right button went down. The next release calls the matching up handlers
 * and then clears both flags. Enter, move and exit are passed straight through.
 */
using System;
using System.Windows;
using ComponentArt.Win.DataVisualization.Input;

namespace ComponentArt.Win.DataVisualization.Charting
{
    internal class ChartManipulationManager : ComponentArt.Win.DataVisualization.Input.ManipulationManager
    {
        bool leftButtonDown = false;
        bool rightButtonDown = false;
        ChartBase chart = null;

        /// <summary>
        /// The chart must be non-null and already have its inner grid, because the base manager is
        /// attached to that grid.
        /// </summary>
        public ChartManipulationManager(ChartBase chart)
            : base(chart.InnerGrid)
        {
            this.chart = chart;
            this.PointerEntered += new EventHandler<PointerEventArgs>(OnPointerEntered);
            this.PointerMoved += new EventHandler<PointerEventArgs>(OnPointerMoved);
            this.PointerExited += new EventHandler<PointerEventArgs>(OnPointerExited);
            this.PointerPressed += new EventHandler<PointerEventArgs>(OnPointerPressed);
            this.PointerReleased += new EventHandler<PointerEventArgs>(OnPointerReleased);
        }

        /// <summary>
        /// A release with neither flag set calls no handler, and both flags are reset in every
        /// case, so each release closes at most one press.
        /// </summary>
        private void OnPointerReleased(object sender, PointerEventArgs e) 
        {
            if (leftButtonDown)
            {
                chart.InnerGrid_MouseLeftButtonUp(chart, Position(e));
                chart.MouseButtonUp(chart, Position(e), true);
            }
            if (rightButtonDown)
            {
                chart.InnerGrid_MouseRightButtonUp(chart, Position(e));
                chart.MouseButtonUp(chart, Position(e), false);
            }
            leftButtonDown = false;
            rightButtonDown = false;
        }
        private void OnPointerPressed(object sender, PointerEventArgs e) 
        {
            // If both buttons read as pressed, the right-button branch runs second. It keeps
            // leftButtonDown set, so the later release reports both a left-button and a right-button up.
            if (IsLeftButtonPressed(e))
            {
                leftButtonDown = true;
                rightButtonDown = false;

                chart.InnerGrid_MouseLeftButtonDown(chart, Position(e));
                chart.MouseButtonDown(chart, Position(e), true);
            }
            if (IsRightButtonPressed(e))
            {
                leftButtonDown = IsLeftButtonPressed(e);
                rightButtonDown = true;

                chart.InnerGrid_MouseRightButtonDown(chart, Position(e));
                chart.MouseButtonDown(chart, Position(e), false);
            }
        }
        private void OnPointerEntered(object sender, PointerEventArgs e) 
        {
            chart.InnerGrid_MouseEnter(chart, Position(e));
        }
        private void OnPointerMoved(object sender, PointerEventArgs e)
        {
            chart.InnerGrid_MouseMove(chart, Position(e));
        }
        private void OnPointerExited(object sender, PointerEventArgs e)
        {
            chart.InnerGrid_MouseLeave(chart, Position(e));
        }

        /// <summary>
        /// Each helper reads the current pointer point against the inner grid, so every coordinate
        /// passed on is in the inner grid's own space.
        /// </summary>
        private System.Windows.Point Position(PointerEventArgs e)
        {
            return e.GetCurrentPoint(chart.InnerGrid).Position;
        }
        private bool IsLeftButtonPressed(PointerEventArgs e)
        {
            return e.GetCurrentPoint(chart.InnerGrid).Properties.IsLeftButtonPressed;
        }
        private bool IsRightButtonPressed(PointerEventArgs e) 
        {
            return e.GetCurrentPoint(chart.InnerGrid).Properties.IsRightButtonPressed;
        }
    }
}
