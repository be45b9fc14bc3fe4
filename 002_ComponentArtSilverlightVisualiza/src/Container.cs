/*
 * Base for template-driven controls that lay out content on a Canvas named LayoutRoot. All
 * subclasses share the default style keyed to this type. LayoutRoot is null until the template is
 * applied, or when the template lacks such a Canvas.
 */
using System.Windows;
using System.Windows.Controls;

namespace ComponentArt.Silverlight.Visualization.Gauges {
    [TemplatePart(Name = "LayoutRoot", Type = typeof(Canvas))]
    public abstract class Container : Control {
        private Canvas layoutRoot;

        public Container() : base() {
            this.DefaultStyleKey = typeof(Container);
        }

        protected Canvas LayoutRoot
        {
            get
            {
                return this.layoutRoot;
            }
        }

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();

            this.layoutRoot = this.GetTemplateChild("LayoutRoot") as Canvas;
        }
    }
}
