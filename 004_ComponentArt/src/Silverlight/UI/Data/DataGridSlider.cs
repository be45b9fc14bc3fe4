// Part 004: the DataGrid's page slider ("PageSlider"): a Slider that reports the start and end of
// a thumb drag, so the grid changes page only on release.
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ComponentArt.Silverlight.UI.Data
{
    /// <summary>
    /// A slider that raises ThumbDragStarted and ThumbDragCompleted around a drag of its thumb.
    /// </summary>
    public class DataGridSlider : Slider
    {
        public event EventHandler<EventArgs> ThumbDragStarted;

        public event EventHandler<EventArgs> ThumbDragCompleted;

        protected override void OnThumbDragStarted(DragStartedEventArgs e)
        {
            base.OnThumbDragStarted(e);
            if (ThumbDragStarted != null)
                ThumbDragStarted(this, EventArgs.Empty);
        }

        protected override void OnThumbDragCompleted(DragCompletedEventArgs e)
        {
            base.OnThumbDragCompleted(e);
            if (ThumbDragCompleted != null)
                ThumbDragCompleted(this, EventArgs.Empty);
        }
    }
}
