/*
 * Builds plain views of objects for error reports (part 008). View shows an exception as text
 * blocks: its type and message, an ExceptionWithContext's context and description/value pairs,
 * the stack trace, then each inner exception the same way; any other object is shown through
 * ViewProperties. ViewProperties lists the public readable properties that the given type
 * declares or inherits, one "Name = value" line each, and reports a getter's failure in place of
 * its value.
 */
using System;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace ComponentArt.Win.DataVisualization.Common
{
    public static class ObjectViewBuilder
    {
        public static FrameworkElement View(object obj)
        {
            StackPanel panel = new StackPanel();
            Exception ex = obj as Exception;
            if (ex == null)
            {
                panel.Children.Add(new TextBlock() { Text = obj == null ? "null" : ViewProperties(obj, obj.GetType()) });
                return panel;
            }
            for (; ex != null; ex = ex.InnerException)
            {
                panel.Children.Add(new TextBlock() { Text = ex.GetType().Name + ": " + ex.Message, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap });
                ExceptionWithContext exc = ex as ExceptionWithContext;
                if (exc != null)
                {
                    if (exc.ExceptionContext != null)
                        panel.Children.Add(new TextBlock() { Text = exc.ExceptionContext.ToString(), TextWrapping = TextWrapping.Wrap });
                    for (int i = 0; i < exc.NumberOfParameters; i++)
                        panel.Children.Add(new TextBlock() { Text = exc.ParameterDescription(i) + ": " + exc.Parameter(i), TextWrapping = TextWrapping.Wrap });
                }
                if (ex.StackTrace != null)
                    panel.Children.Add(new TextBlock() { Text = ex.StackTrace, Margin = new Thickness(0, 0, 0, 5) });
            }
            return panel;
        }

        public static string ViewProperties(object obj, Type type)
        {
            StringBuilder text = new StringBuilder(type.Name);
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!property.CanRead || property.GetIndexParameters().Length > 0)
                    continue;
                object value;
                try
                {
                    value = property.GetValue(obj, null);
                }
                catch (Exception e)
                {
                    value = "(" + (e.InnerException ?? e).Message + ")";
                }
                text.AppendLine().Append(property.Name).Append(" = ").Append(value == null ? "null" : value.ToString());
            }
            return text.ToString();
        }
    }
}
