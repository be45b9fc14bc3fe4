/*
 * Animators that each build a single timeline for one property type: doubles, colours, points or
 * brushes. Each copies its optional From, To and By values and the easing function into a matching
 * animation, leaving unset ones at the animation's defaults. The brush animator works differently:
 * it animates its own Color property and, on each change, puts a new solid brush holding that
 * colour into the target's property.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ComponentArt.Silverlight.Visualization.Gauges {
    public abstract partial class PropertyAnimator : Animator {
        public PropertyAnimator() {
        }

        /// <summary>
        /// Held as object so one base serves every value type; each subclass converts them when
        /// building its timeline.
        /// </summary>
        public object From { get; set; }
        public object To { get; set; }
        public object By { get; set; }
    }

    public class DoubleAnimator : PropertyAnimator {
        public DoubleAnimator()
            : base() {
        }

        public override Timeline GetTimeline() {
            DoubleAnimation timeline = new DoubleAnimation();

            if (this.From != null)
            {
                timeline.From = Convert.ToDouble(this.From);
            }
            if (this.To != null)
            {
                timeline.To = Convert.ToDouble(this.To);                
            }
            if (this.By != null)
            {
                timeline.By = Convert.ToDouble(this.By);
            }

            if (this.EasingFunction != null)
            {
                timeline.EasingFunction = this.EasingFunction;
            }

            return timeline;
        }
    }

    public class ColorAnimator : PropertyAnimator {
        public ColorAnimator()
            : base() {
        }

        public override Timeline GetTimeline() {
            ColorAnimation timeline = new ColorAnimation();
            
            if (this.From != null)
            {
                // These are unboxing casts, so From, To and By must hold boxed Color values; a
                // string or any other type throws InvalidCastException.
                timeline.From = (Color)this.From;
            }
            if (this.To != null)
            {
                timeline.To = (Color)this.To;
            }
            if (this.By != null)
            {
                timeline.By = (Color)this.By;
            }

            if (this.EasingFunction != null)
            {
                timeline.EasingFunction = this.EasingFunction;
            }

            return timeline;
        }
    }

    public class PointAnimator : PropertyAnimator {
        public PointAnimator()
            : base() {
        }

        public override Timeline GetTimeline() {
            PointAnimation timeline = new PointAnimation();
            
            if (this.From != null)
            {
                // As with colours, only boxed Point values are accepted.
                timeline.From = (Point)this.From;
            }
            if (this.To != null)
            {
                timeline.To = (Point)this.To;
            }
            if (this.By != null)
            {
                timeline.By = (Point)this.By;
            }

            if (this.EasingFunction != null)
            {
                timeline.EasingFunction = this.EasingFunction;
            }

            return timeline;
        }
    }

    public class BrushAnimator : PropertyAnimator {
        #region Dependency properties
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(BrushAnimator), new PropertyMetadata(new PropertyChangedCallback(OnColorChanged)));
        #endregion

        public Color Color {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }
    
        private static void OnColorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            BrushAnimator animator = (BrushAnimator)o;
            if (e.NewValue != null)
            {
                animator.SetBrush((Color)e.NewValue);
            }
        }
    
        /// <summary>
        /// Writes through the inherited Property member, creating a new brush for each intermediate
        /// colour rather than changing an existing brush.
        /// </summary>
        private void SetBrush(Color color) {
            this.Property.SetValue(this.TargetObject, new SolidColorBrush(color), null);
        }
    
        public BrushAnimator()
            : base() {
        }

        public override Timeline GetTimeline()
        {
            ColorAnimation timeline = new ColorAnimation();

            if (this.From != null) {
                timeline.From = (Color)this.From;
            }
            if (this.To != null) {
                timeline.To = (Color)this.To;
            }
            if (this.By != null) {
                timeline.By = (Color)this.By;
            }

            if (this.EasingFunction != null) {
                timeline.EasingFunction = this.EasingFunction;
            }

            // The timeline targets this animator's own Color rather than the target object, and
            // TargetIsSet is raised afterwards.
            Storyboard.SetTarget(timeline, this);
            Storyboard.SetTargetProperty(timeline, new PropertyPath("Color"));
            TargetIsSet = true;

            return timeline;
        }
    }
}
