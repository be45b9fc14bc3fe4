/*
 * Builds small WPF views for values. Format(object) shows the object's ToString text in a padded
 * TextBox, so obj must not be null. Arguments statically typed as Exception bind to the second
 * overload.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace ComponentArt.Win.DataVisualization.Parts
{
    public static class VisualFormatter
    {
        public static FrameworkElement Format(object obj)
        {
            TextBox tb = new TextBox()
            {
                Text = obj.ToString(),
                Padding = new Thickness(3, 0, 0, 3)
            };
            return tb;
        }

        public static FrameworkElement Format(Exception ex)
        {
            TextBox tb = new TextBox()
            {
                Padding = new Thickness(3, 0, 0, 3)
            };
            return tb;
        }
    }
}
