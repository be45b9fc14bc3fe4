/*
 * Delegate signature taking a sender, a DependencyObject target and a MethodInfo.
 */
using System.Windows;
using System.Reflection;

namespace ComponentArt.Win.DataVisualization.Utils
{
    public delegate void EventAttacher(object sender, DependencyObject target, MethodInfo method);
}
