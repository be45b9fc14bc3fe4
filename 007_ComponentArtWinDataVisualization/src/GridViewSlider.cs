/*
 * A slider that reports mouse presses and releases on it as ThumbDragStarted and
 * ThumbDragCompleted events. OnApplyTemplate hooks the tunnelling PreviewMouseDown and
 * PreviewMouseUp events. As a result, a press anywhere on the slider, not only on the thumb,
 * counts as a drag start, and the events fire before the slider's own handling.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace ComponentArt.Win.DataVisualization.DataGrids
{
    /// <summary>
    /// Handles methods to trigger operations for the Grids' splitter.
    /// </summary>
    public class GridViewSlider : Slider
    {
        /// <summary>
        /// Instantiates the splitter on the Grid.
        /// </summary>
        public GridViewSlider()
        {
            // Uses the standard Slider style key, so the control looks like a plain Slider without
            // needing a style of its own.
            DefaultStyleKey = typeof(Slider);
        }

        /// <summary>
        /// Registered event handler to recognize thumb drag movements.
        /// </summary>
        public event EventHandler<EventArgs> ThumbDragStarted;

        /// <summary>
        /// Registered event handler to recognize thumb drag movements.
        /// </summary>
        public event EventHandler<EventArgs> ThumbDragCompleted;

        /// <summary>
        /// Applies the control template and hooks up the mouse handlers.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Hook up the event handlers
            this.PreviewMouseDown -= thumb_DragStarted;
            // Removing each handler before adding it keeps a single subscription when the template
            // is applied more than once.
            this.PreviewMouseDown += thumb_DragStarted;
            this.PreviewMouseUp -= thumb_DragCompleted;
            this.PreviewMouseUp += thumb_DragCompleted;
        }

        /// <summary>
        /// The event handler for the thumb drag completed operation.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Event data for the event.</param>
        void thumb_DragCompleted(object sender, EventArgs e)
        {
            // A fresh EventArgs is passed, so listeners do not receive the original mouse event
            // data.
            this.OnThumbDragCompleted(this, new EventArgs());
        }

        /// <summary>
        /// The event handler for the thumb drag started operation.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Event data for the event.</param>
        void thumb_DragStarted(object sender, EventArgs e)
        {
            this.OnThumbDragStarted(this, new EventArgs());
        }

        /// <summary>
        /// An event which serves as a thumb drag started notification class.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Event data for the event.</param>
        public virtual void OnThumbDragStarted(object sender, EventArgs e)
        {
            // Raised with the slider as sender. This method is public and virtual, so callers can
            // raise the start notification and subclasses can extend it; the completion
            // counterpart is protected.
            if (ThumbDragStarted != null)
                ThumbDragStarted(sender, e);
        }

        /// <summary>
        /// An event handler which serves as a thumb drag completed notification class.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Event data for the event.</param>
        protected virtual void OnThumbDragCompleted(object sender, EventArgs e)
        {
            if (ThumbDragCompleted != null)
                ThumbDragCompleted(sender, e);
        }
    }
}
