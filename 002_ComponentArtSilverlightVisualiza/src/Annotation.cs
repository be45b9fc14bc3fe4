using System.Windows;
using System.Windows.Controls;

namespace ComponentArt.Silverlight.Visualization.Gauges
{
    /// <summary>
    /// A label on a scale. The annotation groups make one per labelled value and set its Text;
    /// in a range's CustomAnnotations the user gives Value and Text. TextStyle styles the text of
    /// the default template.
    /// </summary>
    public class Annotation : Control
    {
        public static DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(Annotation), new PropertyMetadata(0.0));
        public static DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(Annotation), new PropertyMetadata(null));
        public static DependencyProperty TextStyleProperty = DependencyProperty.Register("TextStyle", typeof(Style), typeof(Annotation), new PropertyMetadata(null));

        public Annotation()
        {
            this.DefaultStyleKey = typeof(Annotation);
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Style TextStyle
        {
            get { return (Style)GetValue(TextStyleProperty); }
            set { SetValue(TextStyleProperty, value); }
        }
    }
}
