/*
 * Event data carrying one pointer, set by the constructor and still writable through the public
 * setter.
 */
using System.Windows;
using System;

namespace ComponentArt.Silverlight.Visualization.Gauges
{
    public class PointerEventArgs : EventArgs
    {
        public Pointer Pointer
        {
            get;
            set;
        }

        public PointerEventArgs(Pointer p)
            :base()
        {
            this.Pointer = p;
        }
    }
}
