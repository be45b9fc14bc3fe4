using System;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ComponentArt.Silverlight.UI.Utils
{
    public class DoubleAnimator : PropertyAnimator
    {
        #region public override Timeline GetTimeline()
        public override Timeline GetTimeline()
        {
            DoubleAnimation result = new DoubleAnimation();
            if (this.From != null)
            {
                result.From = Convert.ToDouble(this.From);
            }
            if (To != null)
            {
                result.To = Convert.ToDouble(this.To);
            }
            if (By != null)
            {
                result.By = Convert.ToDouble(this.By);
            }
            // Null leaves the animation's own easing in place; the Animator constructor sets a
            // QuarticEase by default.
            if (EasingFunction != null)
            {
                result.EasingFunction = EasingFunction;
            }
            return result;
        }
        #endregion
    }

    public class ColorAnimator : PropertyAnimator
    {
        #region public override Timeline GetTimeline()
        public override Timeline GetTimeline()
        {
            ColorAnimation result = new ColorAnimation();
            if (this.From != null)
            {
                // Unboxing cast: From must hold a Color, otherwise InvalidCastException is thrown.
                result.From = (Color)this.From;
            }
            if (To != null)
            {
                result.To = (Color)this.To;
            }
            if (By != null)
            {
                result.By = (Color)this.By;
            }
            if (EasingFunction != null)
            {
                result.EasingFunction = EasingFunction;
            }
            return result;
        }
        #endregion
    }

    public class PointAnimator : PropertyAnimator
    {
        #region public override Timeline GetTimeline()
        public override Timeline GetTimeline()
        {
            PointAnimation result = new PointAnimation();
            if (this.From != null)
            {
                // Unboxing cast: From must hold a Point, otherwise InvalidCastException is thrown.
                result.From = (System.Windows.Point)this.From;
            }
            if (To != null)
            {
                result.To = (System.Windows.Point)this.To;
            }
            if (By != null)
            {
                result.By = (System.Windows.Point)this.By;
            }
            if (EasingFunction != null)
            {
                result.EasingFunction = EasingFunction;
            }
            return result;
        }
        #endregion
    }

    /// <summary>
    /// Animates its own Color dependency property and, on every change, sets a new
    /// SolidColorBrush of that color on the target property.
    /// </summary>
    public class BrushAnimator : PropertyAnimator
    {
        #region ctor BrushAnimator()
        public BrushAnimator()
        {
        }
        #endregion

        #region public override Timeline
        /// <summary>
        /// Built the same way as in ColorAnimator, but the animation is aimed at this animator's
        /// own Color property and TargetIsSet is set to true. The colour reaches the target only
        /// through OnColorChanged.
        /// </summary>
        public override Timeline GetTimeline()
        {
            ColorAnimation result = new ColorAnimation();
            if (this.From != null)
            {
                result.From = (Color)this.From;
            }
            if (To != null)
            {
                result.To = (Color)this.To;
            }
            if (By != null)
            {
                result.By = (Color)this.By;
            }
            if (EasingFunction != null)
            {
                result.EasingFunction = EasingFunction;
            }
            Storyboard.SetTarget(result, this);
            Storyboard.SetTargetProperty(result, new System.Windows.PropertyPath("Color"));
            TargetIsSet = true;
            return result;
        }
        #endregion

        #region public Color Color
        public System.Windows.Media.Color Color
        {
            get { return (System.Windows.Media.Color) GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public static readonly System.Windows.DependencyProperty ColorProperty =
            System.Windows.DependencyProperty.Register("Color", typeof(System.Windows.Media.Color), typeof(BrushAnimator),
                new System.Windows.PropertyMetadata(new System.Windows.PropertyChangedCallback(OnColorChanged)));

        /// <summary>
        /// Runs at each animated colour change and passes the new colour on as a brush.
        /// </summary>
        private static void OnColorChanged(System.Windows.DependencyObject o, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            BrushAnimator animator = (BrushAnimator)o;
            if (e.NewValue != null)
            {
                animator.SetBrush((Color)e.NewValue);
            }
        }

        /// <summary>
        /// Creates a new brush for every colour value and writes it into Property on TargetObject
        /// with the three-argument SetValue.
        /// </summary>
        void SetBrush(System.Windows.Media.Color color)
        {
            this.Property.SetValue(this.TargetObject, new System.Windows.Media.SolidColorBrush(color), null);
        }
        #endregion
    }
}
