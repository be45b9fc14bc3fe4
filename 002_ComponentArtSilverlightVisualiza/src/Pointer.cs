/*
 * Base for gauge pointers: a templated control that shows its value through its foreground colour
 * and can animate value changes. Every registered property shares one callback that invalidates
 * arrangement, and ArrangeOverride then calls Draw. As a result, a change in size, value, colours,
 * transition or animator leads to a redraw. Draw and the animated Value path wait until the
 * template is applied. Both read through ScaleContext, so it has to be set by then.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System;
using ComponentArt.Silverlight.UI;

namespace ComponentArt.Silverlight.Visualization.Gauges {
    public abstract class Pointer : Control, IThemeable {
        #region Dependency properties
        public static DependencyProperty SizeProperty = DependencyProperty.Register("Size", typeof(double), typeof(Pointer), new PropertyMetadata((double)1, new PropertyChangedCallback(OnPropertyChanged)));
        public static DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(Pointer), new PropertyMetadata(new PropertyChangedCallback(OnPropertyChanged)));
        public static DependencyProperty AnimatorProperty = DependencyProperty.Register("Animator", typeof(Animator), typeof(Pointer), new PropertyMetadata((Animator)null, new PropertyChangedCallback(OnPropertyChanged)));
        public static DependencyProperty ColorsProperty = DependencyProperty.Register("Colors", typeof(ColorStopCollection), typeof(Pointer), new PropertyMetadata(new PropertyChangedCallback(OnPropertyChanged)));
        public static DependencyProperty TransitionProperty = DependencyProperty.Register("Transition", typeof(ColorStopTransition), typeof(Pointer), new PropertyMetadata(ColorStopTransition.Gradient, new PropertyChangedCallback(OnPropertyChanged)));
        #endregion
        #region Private fields
        private ScaleContext scaleContext;
        private Theme theme;
        private bool templateApplied = false;
        private bool animate = true;
        private bool firstDraw = true;
        #endregion

        public Pointer()
            : base() {
            // Gives each pointer its own collection; a reference-type default in the metadata
            // would be shared by all instances.
            this.SetValue(ColorsProperty, new ColorStopCollection());
            this.Loaded += new RoutedEventHandler(Pointer_Loaded);
        }

        /// <summary>
        /// An empty local collection is cleared so that a Colors value from a style can take
        /// effect, since a local value outranks a style. If nothing supplies one, a fresh empty
        /// collection is set again.
        /// </summary>
        void Pointer_Loaded(object sender, RoutedEventArgs e) {
            if (this.Colors.Count == 0)
            {
                this.ClearValue(Pointer.ColorsProperty);
            }
            if (this.Colors == null)
            {
                this.SetValue(ColorsProperty, new ColorStopCollection());
            }
        }

        public Animator Animator {
            get { return (Animator)GetValue(AnimatorProperty); }
            set { SetValue(AnimatorProperty, value); }
        }
        public ColorStopCollection Colors {
            get {
                return (ColorStopCollection)GetValue(ColorsProperty);
            }
            set { SetValue(ColorsProperty, value); }
        }
        public ColorStopTransition Transition {
            get { return (ColorStopTransition)GetValue(TransitionProperty); }
            set { SetValue(TransitionProperty, value); }
        }

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();

            // Each template application replaces any Animator set earlier with a 500 ms double
            // animator.
            this.Animator = new DoubleAnimator();
            this.Animator.DesiredDurationMs = 500;

            this.templateApplied = true;
        }

        #region Arrangement
        protected override Size ArrangeOverride(Size finalSize) {
            finalSize = base.ArrangeOverride(finalSize);
            // Drawing happens on every arrange pass, which is where property changes end up after
            // InvalidateArrange.
            this.Draw();
            return finalSize;
        }
        #endregion

        #region Properties
        public bool Animate {
            get { return this.animate; }
            set { this.animate = value; }
        }

        public static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            Pointer pointer = d as Pointer;
            if (pointer != null) {
                pointer.InvalidateArrange();
            }
        }

        public PointerContext Context {
            get { return new PointerContext(this); }
        }
        internal ScaleContext ScaleContext {
            get { return scaleContext; }
            set { scaleContext = value; }
        }
        #endregion
        #region Dependency Properties
        public double Size {
            get { return (double)GetValue(SizeProperty); }
            set { SetValue(SizeProperty, value); }
        }
        public double Value {
            get { return (double)GetValue(ValueProperty); }
            // While animating, the new value is handed to the animator as its target, so the
            // property changes over time rather than at once. To is cleared after Animate is
            // called so the next change sets it afresh. This setter only runs from code, since
            // XAML and bindings set the dependency property directly.
            set {
                double oldValue = this.Value;
                

                if (this.Animator != null && this.Animate && this.templateApplied) {
                    PropertyAnimator propertyAnimator = this.Animator as PropertyAnimator;
                    propertyAnimator.To = value;
                    propertyAnimator.TargetObject = this;
                    propertyAnimator.TargetProperty = "Value";

                    ComponentArt.Silverlight.Visualization.Gauges.Animator.Animate(this.Animator, new TimeSpan(0, 0, 0, 0, (int)propertyAnimator.DesiredDurationMs));
                    propertyAnimator.To = null;
                }
                else
                {
                    SetValue(ValueProperty, value);
                }

                // Notifies the gauge only when the template is applied and the requested value
                // differs from the one read before the call.
                if (oldValue != value && this.templateApplied)
                {
                    this.ScaleContext.Gauge.OnValueChanged(this);
                }
            }
        }
        #endregion

        /// <summary>
        /// Without a scale context, the range falls back to 0 to 100.
        /// </summary>
        internal double MinValue {
            get {
                if (this.ScaleContext != null) {
                    return this.ScaleContext.Scale.MinValue;
                }
                return 0;
            }
        }
        internal double MaxValue {
            get {
                if (this.ScaleContext != null) {
                    return this.ScaleContext.Scale.MaxValue;
                }
                return 100;
            }
        }

        #region Tooltips/Mouse effects
        /// <summary>
        /// Hover is reported to the gauge through its ScaledGauge type.
        /// </summary>
        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e) {
            base.OnMouseEnter(e);
            (this.ScaleContext.Gauge as ScaledGauge).OnPointerEnter(this);
        }
        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e) {
            base.OnMouseLeave(e);
            (this.ScaleContext.Gauge as ScaledGauge).OnPointerLeave(this);
        }
        protected void Pointer_MouseEnter(object sender, EventArgs e) {
            (this.ScaleContext.Gauge as ScaledGauge).OnPointerEnter(sender as Pointer);
        }
        protected void Pointer_MouseLeave(object sender, EventArgs e) {
            (this.ScaleContext.Gauge as ScaledGauge).OnPointerLeave(sender as Pointer);
        }
        #endregion

        #region Virtual methods
        protected virtual void Draw() {
            ColorStopCollection colors = this.Colors;
            // Nothing is drawn before the template exists or when there are no colour stops;
            // Foreground is left as it was.
            if (!this.templateApplied || colors.Count == 0) {
                return;
            }

            Scale scale = this.ScaleContext.Scale;
            // Maps Value to its share of the scale's range. On a 0 to 200 scale, a Value of 50
            // gives 0.25, which picks the colour at offset 0.25.
            double progress = (this.Value - scale.MinValue) / (scale.MaxValue - scale.MinValue);
            
            this.Foreground = new SolidColorBrush(colors.GetColor(progress, this.Transition));
        }
        #endregion
        #region Themes
        public Theme Theme {
            get { return this.theme; }
            // With a theme, the style stored under this control's DefaultStyleKey type is applied.
            // OnApplyTheme runs even when the theme is cleared, so subclasses can react to both
            // cases.
            set {
                this.theme = value;
                if (this.theme != null) {
                    this.Style = Theming.GetResource(this.theme, (Type)this.DefaultStyleKey) as Style;
                }

                this.OnApplyTheme();
            }
        }
        public virtual void OnApplyTheme() {
        }
        #endregion
    }
}
