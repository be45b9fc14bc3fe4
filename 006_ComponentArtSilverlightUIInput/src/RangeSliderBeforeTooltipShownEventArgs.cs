/*
 * Carries the data for a range slider's before-tooltip notification. Handlers can change the
 * tooltip's content, template and position, or set Cancel, which starts false. The mouse position
 * and the dragged point are fixed at construction.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ComponentArt.Silverlight.UI.Input
{
    public class RangeSliderBeforeTooltipShownEventArgs:EventArgs
    {
        public Point Position { get; set; }
        public Point MousePosition { get; private set; }
        public Object TooltipContent { get; set; }
        public bool Cancel { get; set; }
        public RangeSliderDragPoint DragPoint { get; private set; }
        public DataTemplate TooltipTemplate { get; set; }

        public RangeSliderBeforeTooltipShownEventArgs(Object content, Point position, Point mousePosition, RangeSliderDragPoint dragPoint)
            : base()
        {
            this.Cancel = false;
            this.TooltipContent = content;
            this.Position = position;
            this.MousePosition = mousePosition;
            this.DragPoint = dragPoint;
        }
    }
}
