/*
 * Wraps a node to serve as the data context of header elements. It exposes the node plus the popup
 * index, popup value and header brushes from its tree map's Appearance, and reads each brush again
 * on every property access.
 */
using System.Windows.Media;
using System.Windows;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Serves as data context for elements inside nodes.
    /// </summary>
    public class TreeMapNodeContext
    {
        /// <summary>
        /// Gets or sets the associated data node.
        /// </summary>
        /// <value>TreeMapNode node</value>
        public TreeMapNode Node { get; set; }

        /// <summary>
        /// Gets the brush of the popup indices.
        /// </summary>
        /// <value>The popup index brush.</value>
        public Brush PopupIndexBrush
        {
            get 
            {
                // Node must be set before any brush is read; a node not yet attached to a tree map
                // yields null brushes rather than defaults.
                if (Node.TreeMap != null)
                {
                    return Node.TreeMap.Appearance.TreeNodePopupIndexBrush;
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the brush of the popup values.
        /// </summary>
        /// <value>The popup value brush.</value>
        public Brush PopupValueBrush
        {
            get
            {
                if (Node.TreeMap != null)
                {
                    return Node.TreeMap.Appearance.TreeNodePopupValueBrush;
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the brush of the header.
        /// Note that the header is only visible if the HeaderTemplate is used.
        /// </summary>
        /// <value>The tree node header brush.</value>
        public Brush HeaderBrush
        {
            get
            {
                // The header brush is shown only by elements built from a level's header template,
                // since only those get this context.
                if (Node.TreeMap != null)
                {
                    return Node.TreeMap.Appearance.TreeNodeHeaderBrush;
                }
                return null;
            }
        }
    }
}
