/*
 * Holds the three brushes used for node popups and headers. Each gets a default in the constructor
 * and can be replaced afterwards. TreeMapNodeContext reads them through the owning tree map's
 * Appearance, which makes them available to elements built from a level's header template.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using ComponentArt.Win.DataVisualization.Common;


namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Defines the appearance of nodes in the TreeMap.
    /// </summary>
    public class TreeMapAppearance
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TreeMapAppearance"/> class. 
        /// </summary>
        public TreeMapAppearance()
        {
            // Each instance creates its own brush objects, so changing a brush on one appearance
            // never affects another's.
            TreeNodePopupIndexBrush = new SolidColorBrush(Colors.Black);
            TreeNodePopupValueBrush = new SolidColorBrush(Color.FromArgb(255, 64, 64, 64));
            TreeNodeHeaderBrush = new SolidColorBrush(Color.FromArgb(255, 255, 0, 0));
        }
        /// <summary>
        /// Gets or sets the brush of the popup values.
        /// </summary>
        /// <value>The popup value brush.</value>
        public Brush TreeNodePopupValueBrush { get; set; }

        /// <summary>
        /// Gets or sets the brush of the popup indices.
        /// </summary>
        /// <value>The popup index brush.</value>
        public Brush TreeNodePopupIndexBrush { get; set; }

        /// <summary>
        /// Gets or sets the brush of the header.
        /// Note that the header is only visible if the HeaderTemplate is used.
        /// </summary>
        /// <value>The tree node header brush.</value>
        public Brush TreeNodeHeaderBrush { get; set; }
    }
}
