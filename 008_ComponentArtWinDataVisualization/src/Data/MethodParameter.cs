/*
 * A parameter of a data provider's method call that can be set in XAML or bound: Value holds it,
 * and Type, when set, names the type the method expects, to which GetTypedValue converts the value
 * (text through the type's converter, other values through Convert.ChangeType).
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;

namespace ComponentArt.Win.DataVisualization.Data
{
    public class MethodParameter : DependencyObject
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(MethodParameter), new PropertyMetadata(null));

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public Type Type { get; set; }

        public object GetTypedValue()
        {
            object value = Value;
            if (Type == null || value == null || Type.IsInstanceOfType(value))
                return value;
            if (value is string)
                return TypeDescriptor.GetConverter(Type).ConvertFrom(null, CultureInfo.InvariantCulture, value);
            return Convert.ChangeType(value, Type, CultureInfo.InvariantCulture);
        }
    }
}
