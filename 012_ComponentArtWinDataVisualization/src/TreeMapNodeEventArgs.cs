/*
 * Carries the node involved in a mouse event together with the original mouse arguments, so a
 * handler can read both the tree map node and pointer details such as position.
 */
using System;
using System.Windows.Input;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// The EventArgs class used in TreeMap Node events.
    /// </summary>
    public class TreeMapNodeEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TreeMapNodeEventArgs"/> class.    
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="mouseEventArgs">The mouse event args.</param>
        public TreeMapNodeEventArgs(TreeMapNode node, MouseEventArgs mouseEventArgs)
        {
            // Both values are stored as given, with no null checks; MouseEventArgs can be set only
            // here, while TreeMapNode can also be reassigned from inside the assembly.
            TreeMapNode = node;
            MouseEventArgs = mouseEventArgs;
        }
        /// <summary>
        /// The node in which the Node event occured.
        /// </summary>
        /// <value>The tree map node.</value>
        public TreeMapNode TreeMapNode { get; internal set; }
        /// <summary>
        /// The MouseEventArgs coresponding to the event.
        /// </summary>
        /// <value>The mouse event args.</value>
        public MouseEventArgs MouseEventArgs { get; private set; }
    }
}
