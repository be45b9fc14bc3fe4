/*
 * Searches an element tree for an element with a given name and returns the first match, or null
 * if there is none. It first asks the element's own name scope. Then it uses reflection to walk
 * any Children collection depth-first, and then it walks the visual tree depth-first.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Collections;
using System.Reflection;

namespace ComponentArt.Silverlight.UI.Navigation
{
    internal static class ControlHelper
    {
        public static FrameworkElement FindName(FrameworkElement objectElement, string controlName)
        {
            // FindName looks only within the element's XAML name scope, and a hit ends the search
            // at once.
            FrameworkElement rootElement = (FrameworkElement)objectElement.FindName(controlName);
            
            if (rootElement != null)
                return rootElement;

            // Reflection lets any type with a Children property be searched without knowing the
            // type, but the property's value must implement IList.
            if (objectElement.GetType().GetProperty("Children") != null)
            {
                var childrenProperty = objectElement.GetType().GetProperty("Children");
                IList objectList = (IList)(childrenProperty.GetValue(objectElement, null));

                for (int i = 0; i < objectList.Count; i++)
                {
                    // Each child is cast to FrameworkElement, so a child of any other type throws
                    // InvalidCastException.
                    rootElement = (FrameworkElement)objectList[i];

                    if (rootElement.Name == controlName)
                        return rootElement;

                    // Recursing before moving to the next sibling means a match deep inside an
                    // earlier child wins over a later sibling.
                    rootElement = FindName(rootElement, controlName);
                    if (rootElement != null) return rootElement; 
                }
            }

            // This pass reaches elements, such as template parts, that are in the visual tree but
            // not in any Children property.
            int objectChildCount = VisualTreeHelper.GetChildrenCount(objectElement); for (int i = 0; i < objectChildCount; i++)
            {
                rootElement = (FrameworkElement)VisualTreeHelper.GetChild(objectElement, i);

                if (rootElement.Name == controlName)
                    return rootElement;
                
                int count = VisualTreeHelper.GetChildrenCount(rootElement);

                if (count > 0)
                {
                    rootElement = FindName(rootElement, controlName);
                    if (rootElement != null) return rootElement;
                }
            }
            return null;
        }
    }
}
