/*
 * Records a range slider's selection change: the start and end before and after it. All four are
 * set once in the constructor and are read-only afterwards. Their type is object, so they hold
 * whatever values the selection uses.
 */
using System;

namespace ComponentArt.Silverlight.UI.Input
{
    public class RangeSliderSelectionChangedEventArgs : EventArgs
    {
        public Object OldSelectionStart { get; private set; }
        public Object NewSelectionStart { get; private set; }
        public Object OldSelectionEnd { get; private set; }
        public Object NewSelectionEnd { get; private set; }

        public RangeSliderSelectionChangedEventArgs(Object oldSelectionStart, Object newSelectionStart, Object oldSelectionEnd, Object newSelectionEnd)
        {
            this.OldSelectionStart = oldSelectionStart;
            this.NewSelectionStart = newSelectionStart;
            this.OldSelectionEnd = oldSelectionEnd;
            this.NewSelectionEnd = newSelectionEnd;
        }
    }
}
