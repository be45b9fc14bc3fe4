/*
 * Sets up a CalcEngine instance and attaches its inputs and error display when the control
 * template is applied. The constructor creates the Inputs collection, hides the control outside
 * design mode and binds _DataContext to DataContext so data context changes reach Refresh;
 * OnApplyTemplate then finds the template parts, shows or hides the error and places the inputs in
 * the template.
 */
using ComponentArt.Win.DataVisualization.Utils;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
namespace ComponentArt.Win.DataVisualization.CalcEngine
{
    /// <summary>
    /// Construction and template handling of the CalcEngine.
    /// </summary>
    public partial class CalcEngine : Control
    {

        /// <summary>
        /// Creates a calc engine with an empty input collection.
        /// </summary>
        public CalcEngine()
        {
            this.DefaultStyleKey = typeof(CalcEngine);
            // Each instance gets its own collection, and the CollectionChanged subscription below
            // is made on this collection.
            this.SetValue(InputsProperty, new ObservableCollection<CalcEngineInput>());
            if (!FrameworkElementExt.IsInDesignMode(this))
            {
                this.Opacity = 0;
            }
            System.Windows.Data.BindingOperations.SetBinding(this, CalcEngine._DataContextProperty, new System.Windows.Data.Binding()
            {
                Path = new System.Windows.PropertyPath("DataContext"),
                Source = this
            });

            this.Inputs.CollectionChanged += new NotifyCollectionChangedEventHandler(Inputs_CollectionChanged);
        }

        private void CalcEngine_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// Refreshes the template for the control.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // When Inputs is not empty, the template must contain a Grid with this name, or adding
            // the inputs below fails.
            Grid layoutRoot = this.GetTemplateChild("CalcEngine_DesignTemplate_LayoutRoot") as Grid;

            MessageTextBlock = this.GetTemplateChild("MessageTextBlock") as TextBlock;
            RegisterError();

            foreach (CalcEngineInput input in this.Inputs)
            {
                layoutRoot.Children.Add(input);
            }

            if (!FrameworkElementExt.IsInDesignMode(this))
            {
                // Outside design mode the control is collapsed here; RegisterError makes it
                // visible again when a later error occurs.
                this.Visibility = Visibility.Collapsed;
            }

        }
    }
}
