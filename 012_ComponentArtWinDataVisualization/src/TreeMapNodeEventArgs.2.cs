using System;
using System.Windows.Input;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Event data of a tree map node event.
    /// </summary>
    public class TreeMapNodeEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TreeMapNodeEventArgs"/> class.
        /// </summary>
        /// <param name="node">Relevant TreeMapNode.</param>
        /// <param name="mouseEventArgs">Mouse event args.</param>
        public TreeMapNodeEventArgs(TreeMapNode node, MouseEventArgs mouseEventArgs)
        {
            // TreeMapNode keeps an internal setter, so library code can retarget the args.
            // MouseEventArgs is fixed here.
            TreeMapNode = node;
            MouseEventArgs = mouseEventArgs;
        }

        /// <summary>
        /// Gets the relevant TreeMapNode.
        /// </summary>
        public TreeMapNode TreeMapNode { get; internal set; }

        /// <summary>
        /// Mouse event arguments.
        /// </summary>
        public MouseEventArgs MouseEventArgs { get; private set; }
    }
}
