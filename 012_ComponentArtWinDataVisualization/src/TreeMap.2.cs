/*
 * Holds the brushes for tree node popups, black for the index and opaque dark grey for the value
 * by default, and exposes them to a node's context.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Charting
{
    public class TreeMapAppearance
    {
        public TreeMapAppearance()
        {
            TreeNodePopupIndexBrush = new SolidColorBrush(Colors.Black);
            TreeNodePopupValueBrush = new SolidColorBrush(Color.FromArgb(255, 64, 64, 64));
        }

        public Brush TreeNodePopupValueBrush { get; set; }
        public Brush TreeNodePopupIndexBrush { get; set; }
    }

    public class TreeMapNodeContext
    {
        public TreeMapNode Node { get; set; }

        /// <summary>
        /// Both getters read through Node.TreeMap.Appearance on every call, so changes to
        /// Appearance show on the next read.
        /// </summary>
        public Brush PopupIndexBrush
        {
            get
            {
                return Node.TreeMap.Appearance.TreeNodePopupIndexBrush;
            }
        }

        public Brush PopupValueBrush
        {
            get
            {
                return Node.TreeMap.Appearance.TreeNodePopupValueBrush;
            }
        }
    }
}
