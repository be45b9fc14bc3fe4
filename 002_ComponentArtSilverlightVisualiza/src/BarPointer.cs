/*
 * A pointer variant that adds an Offset value and looks up its template's Canvas named LayoutRoot.
 * A change to Offset goes through the same callback as the base pointer's properties, so it
 * invalidates arrangement and leads to a redraw.
 */
using System.Windows;
using System.Windows.Controls;
namespace ComponentArt.Silverlight.Visualization.Gauges {
    [TemplatePart(Name = "LayoutRoot", Type = typeof(Canvas))]
    public class BarPointer : Pointer {
        #region Dependency properties
        public static DependencyProperty OffsetProperty = DependencyProperty.Register("Offset", typeof(double), typeof(BarPointer), new PropertyMetadata(0.0, new PropertyChangedCallback(Pointer.OnPropertyChanged)));
        #endregion
        #region Protected fields
        protected Canvas layoutRoot;
        #endregion
        public BarPointer()
            : base() {
        }

        #region Properties
        public double Offset {
            get { return (double)GetValue(OffsetProperty); }
            set { SetValue(OffsetProperty, value); }
        }
        #endregion

        public override void OnApplyTemplate() {
            // The base setup runs first, which installs the default animator and marks the
            // template as applied.
            base.OnApplyTemplate();

            this.layoutRoot = this.GetTemplateChild("LayoutRoot") as Canvas;
        }
    }
}
