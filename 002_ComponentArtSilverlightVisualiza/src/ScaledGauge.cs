/*
 * Base for gauges built from scales: it owns the ScaleCollection, builds the layer canvases the
 * scales draw into, and forwards Value, theme and redraws to the scales. The constructor creates
 * the collection, remembers it in scales0, and lets the derived class add a default scale. The
 * collection-changed handler wires each added scale to the canvas, context and theme and unwires
 * removed ones. It also drops the default scale the first time scales are added before the gauge
 * has a visual parent. Value and the Main convenience properties go to the first scale and its
 * first pointer or range.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ComponentArt.Silverlight.UI;
using System.Collections.Specialized;
using System;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ComponentArt.Silverlight.Visualization.Gauges 
{
    public abstract class ScaledGauge : Gauge
    {
        protected abstract void CreateDefaultScale();
        
        /// <summary>
        /// Registered without metadata, so changes raise no callback. LinearGauge copies this value
        /// into scales that lack their own layout when its template is applied.
        /// </summary>
        public static DependencyProperty ScaleLayoutProperty = 
            DependencyProperty.Register("ScaleLayout", typeof(ScaleLayout), typeof(ScaledGauge), null);
        
        /// <summary>
        /// Layer canvases are created in OnApplyTemplate. They, and the internal accessors below,
        /// are null before then.
        /// </summary>
        protected Canvas canvasStrips;
        protected Canvas canvasTickMarks;
        protected Canvas canvasAnnotations;
        protected Canvas canvasPointers;
        protected Canvas canvasScales;
        protected ScaleCollection scales;
        /// <summary>
        /// The collection that existed when the default scale was added. It differs from scales
        /// once the handler has swapped in a new collection.
        /// </summary>
        protected ScaleCollection scales0;

        private bool templateApplied = false;
        /// <summary>
        /// Becomes true at the end of construction. It is cleared by a Replace or by the first
        /// default-scale swap.
        /// </summary>
        private bool hasDefaultScale = false;

        public ScaledGauge() {
                CreateScalesCollection();
                scales0 = scales;
                // The default scale's Add event runs while hasDefaultScale is still false, so that
                // scale is wired normally; the flag is set only afterwards.
                CreateDefaultScale();
                hasDefaultScale = true;
                
                // Pushes the stored Value property into the first pointer if one exists. Otherwise
                // the setter's fallback writes it back to the property.
                Value = (double)GetValue(Gauge.ValueProperty);
            }

        public override double Value {
            get {
                // Any failure, such as having no scale or no pointer, falls back to the dependency
                // property, so Value stays usable on an empty gauge.
                try {
                    return Scales[0].Pointers[0].Value;
                } catch {
                    return (double)GetValue(Gauge.ValueProperty);
                }
            }

            set {
                try {
                    Scales[0].Pointers[0].Value = value;
                } catch {
                    SetValue(Gauge.ValueProperty, value);
                }
            }
        }

        public ScaleCollection Scales {
            get {
                return scales;
            }
        }
        
        internal Canvas PointerCanvas {
            get {
                return canvasPointers;
            }
        }

        internal Canvas StripCanvas {
            get {
                return canvasStrips;
            }
        }

        internal Canvas TickMarkCanvas {
            get {
                return canvasTickMarks;
            }
        }

        internal Canvas AnnotationCanvas {
            get {
                return canvasAnnotations;
            }
        }
        
        public ScaleLayout ScaleLayout {
            get {
                return (ScaleLayout)GetValue(ScaleLayoutProperty);
            }
            set {
                SetValue(ScaleLayoutProperty, value);
            }
        }

        #region Convenience Properties
        /// <summary>
        /// The getters return null when the index is missing. The setters do not catch, so they
        /// throw on an empty collection.
        /// </summary>
        public Scale MainScale {
            get {
                try {
                    return Scales[0];
                } catch {
                    return null;
                }
            }
            set {
                // Assigning index 0 raises a Replace, which clears hasDefaultScale so the new
                // scale is kept as it is.
                Scales[0] = value;
            }
        }

        public Pointer MainPointer {
            get {
                try {
                    return Scales[0].Pointers[0];
                } catch {
                    return null;
                }
            }

            set {
                Scales[0].Pointers[0] = value;
            }
        }

        public Range MainRange {
            get {
                try {
                    return Scales[0].Ranges[0];
                } catch {
                    return null;
                }
            }

            set {
                Scales[0].Ranges[0] = value;
            }
        }
        #endregion


        #region Overrides
        public override void OnApplyTemplate() {
                base.OnApplyTemplate();

                // create layer canvases
                canvasStrips = new Canvas();
                canvasTickMarks = new Canvas();
                canvasAnnotations = new Canvas();
                canvasPointers = new Canvas();

                // Moves the inner content out of the root into the element canvas, between
                // annotations and pointers. Pointers therefore draw above it, and strips, tick
                // marks and annotations draw below it.
                canvasRoot.Children.Remove(canvasInnerContent);

                canvasElements.Children.Add(canvasStrips);
                canvasElements.Children.Add(canvasTickMarks);
                canvasElements.Children.Add(canvasAnnotations);
                canvasElements.Children.Add(canvasInnerContent);
                canvasElements.Children.Add(canvasPointers);
                
                canvasScales = new Canvas();
                // Inserted at index 0 so scales render beneath everything else in the root.
                canvasRoot.Children.Insert(0, canvasScales);
                
                // add scales
                foreach (Scale scale in Scales) {
                    // Scales added before the template had no canvas to join, so they are placed
                    // on it here.
                    scale.GaugeContext = Context;
                    canvasScales.Children.Add(scale);
                }
                
                templateApplied = true;
            }

        /// <summary>
        /// Passes the gauge's theme, even when it is null, to every scale.
        /// </summary>
        public override void OnApplyTheme() {
                foreach (Scale scale in Scales) {
                    scale.Theme = Theme;
                }
            }

        protected override void Draw() {
            base.Draw();

            if (!templateApplied)
                return;

            // Drawing is delegated: each scale only has its arrange invalidated.
            foreach (Scale scale in Scales) {
                scale.InvalidateArrange();
            }
            
        }
        #endregion
        
        #region Private Methods
        private void CreateScalesCollection() {
                scales = new ScaleCollection();
                scales.CollectionChanged += scales_CollectionChanged;
            }

        /// <summary>
        /// Removals are handled first: a removed scale leaves the canvas and loses its context.
        /// Additions are handled after that.
        /// </summary>
        private void scales_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
                if (e.OldItems != null) {
                    foreach (Scale scale in e.OldItems) {
                        if (canvasScales != null)
                            canvasScales.Children.Remove(scale);

                        scale.GaugeContext = null;
                    }
                }
                
                if (e.NewItems != null) {
                    foreach (Scale scale in e.NewItems) {
                        // A Replace, such as assigning MainScale, ends default-scale mode so the
                        // replacement is not treated as the first user scale.
                        if (e.Action == NotifyCollectionChangedAction.Replace)
                            hasDefaultScale = false;
                        // Trace: default scale D exists and markup adds A while the gauge has no
                        // visual parent, so scales0 holds [D, A]. A new collection is created and
                        // filled from index 1, giving [A]. Those Adds raise this handler on the
                        // new collection and wire A there, while continue skips wiring A on the
                        // old collection. Later additions to the old collection repeat the swap.
                        if (hasDefaultScale || (scales0 != scales && sender == scales0)) {
                            if (VisualTreeHelper.GetParent(this) == null) {
                                hasDefaultScale = false;
                                CreateScalesCollection();
                                for (int i = 1; i < scales0.Count; i++) {
                                    scales.Add(scales0[i]);
                                }
                                continue;
                            }
                        }

                        // Before the template is applied canvasScales is null, so only context and
                        // theme are set here; OnApplyTemplate adds the scale to the canvas later.
                        if (canvasScales != null)
                            canvasScales.Children.Add(scale);

                        scale.GaugeContext = Context;
                        scale.Theme = Theme;
                    }
                }
            }
        #endregion

        #region Semi-Private Events
        public event PointerMouseHandler PointerEnter;

        /// <summary>
        /// Called by pointers to raise PointerEnter with the pointer as the event data. Nothing
        /// happens if there are no subscribers.
        /// </summary>
        internal void OnPointerEnter(Pointer p) {
            if (PointerEnter != null)
                PointerEnter(this, new PointerEventArgs(p));
        }

        public event PointerMouseHandler PointerLeave;

        internal void OnPointerLeave(Pointer p) {
            if (PointerLeave != null)
                PointerLeave(this, new PointerEventArgs(p));
        }
        #endregion
    }
}
