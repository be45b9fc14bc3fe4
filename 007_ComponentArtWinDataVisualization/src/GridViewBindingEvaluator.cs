/*
 * Evaluates a WPF Binding on demand, so a binding defined for a column can be resolved in code for
 * a given item. Each read of Value clears the private ValueProperty, reapplies the stored binding
 * and returns what the binding produced. A binding without its own source resolves against this
 * element's DataContext, so callers set DataContext to the item first.
 */
using System.Windows;
using System.Windows.Data;

namespace ComponentArt.Win.DataVisualization.DataGrids
{
    public class GridViewBindingEvaluator : FrameworkElement
    {
        /// <summary>
        /// Registered privately only so SetBinding has a target property to bind.
        /// </summary>
        private static readonly System.Windows.DependencyProperty ValueProperty = DependencyProperty.Register("Value",
                                                                                                               typeof(
                                                                                                                   object),
                                                                                                               typeof(
                                                                                                                   GridViewBindingEvaluator),
                                                                                                               null);

        private Binding _binding;

        public GridViewBindingEvaluator(Binding binding)
        {
            _binding = binding;
        }

        public object Value
        {
            get
            {
                // Reapplying the binding on every read makes the result follow the current
                // DataContext rather than a value fixed when the binding was first set.
                Value = DependencyProperty.UnsetValue;
                SetBinding(ValueProperty, _binding);
                return GetValue(ValueProperty);
            }
            private set { SetValue(ValueProperty, value); }
        }
    }
}
