using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;
using ComponentArt.Win.DataVisualization.Utils;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Base class for type and axis members of a grid chart.
    /// </summary>
    public abstract class ChartAreaMember : FrameworkElement, ComponentArt.Win.DataVisualization.Utils.IAnimationProvider
    {
        #region construt / destructor

        /// <summary>
        /// Visuals are keyed by name; only visuals stored here receive the transform set by
        /// SetRenderTransform.
        /// </summary>
        protected Dictionary<string, FrameworkElement> visuals = new Dictionary<string, FrameworkElement>(); // list of created visuals

        internal ChartAreaMember()
        {
            // A coordinate axis stack panel replaces the panel when it takes the member's built
            // visual as its own child; otherwise this panel lives for the member's whole life.
            Visual = new Grid(); // default panel

            // Records the visibility at construction; a new FrameworkElement starts out Visible,
            // so this starts as true.
            VisibleShadowProperty = this.Visible;
        }

        #endregion

        #region create visual

        /// <summary>
        /// Creates the visualization of this chart area.
        /// </summary>
        /// <param name="context">The context in which this chart member will render.</param>
        public abstract void CreateVisual(object context);

        #endregion

        #region Private visual

        /// <summary>
        /// The visual of this chart area member
        /// </summary>
        public Panel Visual { get; internal set; }

        #endregion

        /// <summary>
        /// Gets or sets the identification string of this chart area member.
        /// </summary>
        public virtual string Id    { get; set; }

        #region scrolling

        /// <summary>
        /// Scrolls the view on the chart area.
        /// </summary>
        /// <param name="amountPixel">the number of pixels to scroll by</param>
        internal virtual void Scroll(double amountPixel)
        {
            // by default, this function does nothing
        }

        #endregion

        /// <summary>
        /// Detach this chart area member from the chart area.
        /// </summary>
        internal virtual void DetachAreaMember()
        {
            // Removing the children drops the rendered output, and clearing the chart makes
            // UpdateVisual skip building and Visible skip range invalidation until the member is
            // attached again.
            Visual.Children.Clear();
            this.InternalySetChart = null;
        }

        #region visibility

        /// <summary>
        /// Internal method that sets render transform methods to all visuals.
        /// </summary>
        internal void SetRenderTransform(Transform transform)
        {
            // Every visual gets the same transform instance, so a later change to that transform
            // moves all of them together.
            foreach (FrameworkElement p in visuals.Values)
            {
                p.RenderTransform = transform;
            }
        }

        /// <summary>
        /// Update the visual of the ChartAreaMember when the visibility has changed
        /// </summary> 
        internal virtual void UpdateVisual()
        {
            // Building needs an attached chart with a layout root; while detached or before
            // layout, the call does nothing.
            if (Chart != null && Chart.LayoutRoot != null)
            {
                BuildVisual();
            }
        }

        /// <summary>
        /// DependencyProperty that sets/gets wether the visibility is true or false.
        /// </summary>
        public static readonly DependencyProperty VisibilityProperty =
                DependencyProperty.Register(
                    "Visibility",
                     typeof(Visibility),
                    typeof(ChartAreaMember),
                    new PropertyMetadata(OnVisibilityChanged));

        /// <summary>
        /// Gets or sets controls the visible property of the ChartAreaMember.
        /// </summary>
        public new Visibility Visibility
        {
            get { return (Visibility)GetValue(VisibilityProperty); }
            set { SetValue(VisibilityProperty, value); }
        }

        /// <summary>
        /// Forces the element to behave as if Visiblity property has been changed.
        /// </summary>
        /// <param name="o">This element</param>
        /// <param name="e">Event argument that contains old and new value.</param>
        private static void OnVisibilityChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // The property is registered on ChartAreaMember, so the sender is always of this type.
            ChartAreaMember chartAreaMember = (ChartAreaMember)o;
            // Only Visible counts as shown; Hidden and Collapsed both become false, and the base
            // element is then Collapsed, so Hidden never keeps its layout space.
            chartAreaMember.Visible = (Visibility)e.NewValue == Visibility.Visible;
        }

        /// <summary>
        /// internal property that sets/gets wether the series is visible or not.
        /// </summary>
        internal bool Visible
        {
            // Reads the inherited FrameworkElement property, not the Visibility dependency
            // property that this class hides with new.
            get { return base.Visibility == Visibility.Visible; }

            set
            {
                // Acts only on a real change, so setting the same value twice does not call
                // OnVisibleChanged or invalidate the ranges again.
                if ((base.Visibility == Visibility.Visible) != value)
                {
                    base.Visibility = value ? Visibility.Visible : Visibility.Collapsed;

                    // Runs after the base visibility is updated, so overrides already see the new
                    // state.
                    this.OnVisibleChanged(value);

                    if (Chart != null)
                    {
                        // Showing or hiding a member can change which values the axes must cover,
                        // so the chart recomputes its coordinate ranges; the message names the
                        // member's type.
                        Chart.InvalidateCoordinateRanges("Visibility of a(n) '" + this.GetType().Name + "' changed ");
                    }
                }
            }
        }

        /// <summary>
        /// Callback used to update the Visible property when the Visibility has changed 
        /// and update the Visual.Visibility property
        /// </summary>
        /// <param name="visible">gets a value indicating wether the ChartAreaMember should be visible.</param>
        public virtual void OnVisibleChanged(bool visible)
        {
            // Overrides that do not call this leave the Visual panel's visibility unchanged.
            Visual.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion

        /// <summary>
        /// Gets the chart in which the ChartAreaMember is contained.
        /// </summary>
        public virtual ChartBase Chart
        {
            get { return this.InternalySetChart; }
        }

        #region internal stuff

        /// <summary>
        /// gets/sets the VisibleShadowProperty
        /// </summary>
        internal virtual bool VisibleShadowProperty { get; set; }

        /// <summary>
        /// hack for supporting the InternaleySetChart property
        /// </summary>
        internal ChartBase InternalySetChart { get; set; }

        #endregion

        #region animation

        /// <summary>
        /// Returns the animator for this element.
        /// </summary>
        public virtual ComponentArt.Win.DataVisualization.Utils.Animator ActualAnimator
        {
            get
            {
                // Returns whatever Animator holds, which is null when none was assigned.
                return this.Animator;
            }
        }

        /// <summary>
        /// Gets or sets an animator on a chart element
        /// </summary>
        public virtual ComponentArt.Win.DataVisualization.Utils.Animator Animator { get; set; }

        /// <summary>
        /// Enables animations on the element
        /// </summary>
        public virtual bool EnableAnimation { get; set; }

        /// <summary>
        /// Force animation based on the Animator specified with the Animator property
        /// </summary>
        /// <param name="duration">The duration of the animation</param>
        public virtual void Animate(TimeSpan duration)
        {
        }
        #endregion

        internal abstract void BuildVisual();
    }
}
