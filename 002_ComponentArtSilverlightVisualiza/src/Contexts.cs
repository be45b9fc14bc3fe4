/*
 * Small wrappers that let code reach the gauge, scale and range or pointer related to an item.
 * Each property walks the chain on every call: from the item's ScaleContext to its Scale, and
 * through the scale's GaugeContext to the Gauge. Nothing is cached, and a missing link in the
 * chain raises a NullReferenceException when the property is read.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ComponentArt.Silverlight.Visualization.Gauges {
    public class GaugeContext {
        private Gauge gauge;

        public GaugeContext(Gauge gauge) {
            this.gauge = gauge;
        }
        public Gauge Gauge {
            get { return this.gauge; }
        }
    }
    public class ScaleContext {
        private Scale scale;

        public ScaleContext(Scale scale) {
            this.scale = scale;
        }
        public Scale Scale {
            get { return this.scale; }
        }
        public Gauge Gauge {
            get { return this.scale.GaugeContext.Gauge; }
        }
    }
    public class RangeContext {
        private Range range;

        public RangeContext(Range range) {
            this.range = range;
        }
        public Range Range {
            get { return this.range; }
        }
        public Scale Scale {
            get { return this.range.ScaleContext.Scale; }
        }
        public Gauge Gauge {
            // Goes through the scale context, so it reflects whatever gauge the scale is attached
            // to at the moment it is read.
            get { return this.range.ScaleContext.Gauge; }
        }
    }
    public class PointerContext {
        private Pointer pointer;

        public PointerContext(Pointer pointer) {
            this.pointer = pointer;
        }
        public Pointer Pointer {
            get { return this.pointer; }
        }
        public Scale Scale {
            get { return this.pointer.ScaleContext.Scale; }
        }
        public Gauge Gauge {
            get { return this.pointer.ScaleContext.Gauge; }
        }
    }
}
