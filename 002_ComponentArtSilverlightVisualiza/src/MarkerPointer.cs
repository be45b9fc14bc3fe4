using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using ComponentArt.Silverlight.UI;
using System.Windows.Ink;


namespace ComponentArt.Silverlight.Visualization.Gauges 
{
    /// <summary>
    /// Pointer whose visual comes from a template Canvas part named "MarkerPointer".
    /// </summary>
    public abstract class MarkerPointer : Pointer
    {
        #region Fields (3) 

        public static DependencyProperty IsReversedProperty =
            DependencyProperty.Register(
                "IsReversed",
                typeof(bool),
                typeof(MarkerPointer), 
                new PropertyMetadata(false, OnPropertyChanged)); 

        protected Canvas canvasPointer;
        protected Canvas canvasShadow;
        public double Offset;
        public bool OnTop = true;

        #endregion Fields 

        #region Constructors (1) 

        public MarkerPointer() {
            // Subclasses share the MarkerPointer default style unless they set their own key.
            DefaultStyleKey = typeof(MarkerPointer);
        }
        #endregion Constructors 

        #region Properties (1) 

        public bool IsReversed {
            get {
                return (bool)GetValue(IsReversedProperty);
            }
            set {
                SetValue(IsReversedProperty, value);
            }
        }

        #endregion Properties 

        #region Methods (2) 

        #region Public Overriden Methods (1) 

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application 
        /// code or internal processes (such as a rebuilding layout pass) call 
        /// System.Windows.Controls.Control.ApplyTemplate(). In simplest terms,
        /// this means the method is called just before a UI element displays
        /// in an application.
        /// </summary>
        public override void OnApplyTemplate() {
                base.OnApplyTemplate();
                // This is null when the template has no Canvas named "MarkerPointer", so users of
                // canvasPointer must check for null.
                canvasPointer = GetTemplateChild("MarkerPointer") as Canvas;
            }

        #endregion Public Overriden Methods 
        #endregion Methods 
    }
}
