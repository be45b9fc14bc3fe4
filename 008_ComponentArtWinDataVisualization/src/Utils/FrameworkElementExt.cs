/*
 * Reports whether the element is being shown in a visual designer rather than at run time.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace ComponentArt.Win.DataVisualization.Utils
{
    public static class FrameworkElementExt
    {
        public static Boolean IsInDesignMode(this FrameworkElement obj)
        {
            return DesignerProperties.GetIsInDesignMode(obj);
        }
    }
}
