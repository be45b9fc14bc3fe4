using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// TreeMapNodeCollection is a collection of TreeMapNode objects.
    /// </summary>
    public class TreeMapNodeCollection : Collection<TreeMapNode>
    {
    }
}
