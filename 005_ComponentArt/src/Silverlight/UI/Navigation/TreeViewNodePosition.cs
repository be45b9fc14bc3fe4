/*
 * Pairs a tree node with a TreeViewNodePositions value and gives the pair value semantics. Two
 * instances naming the same node and position are equal and hash alike.
 */
using System;

namespace ComponentArt.Silverlight.UI.Navigation
{
  // Support helper class
  internal class TreeViewNodePosition
  {
    public TreeViewNode Node { get; set; }
    public TreeViewNodePositions NodePosition { get; set; }

    public TreeViewNodePosition(TreeViewNode node, TreeViewNodePositions nodePosition)
    {
      this.Node = node;
      this.NodePosition = nodePosition;
    }

    public override bool Equals(object obj)
    {
      Boolean result = false;
      // Both the node and the position must match. A null or foreign object is never equal.
      if (obj != null && obj is TreeViewNodePosition && (obj as TreeViewNodePosition).Node == this.Node &&
          (obj as TreeViewNodePosition).NodePosition == this.NodePosition)
      {
        result = true;
      }
      return result;
    }

    /// <summary>
    /// Hash combines node and position, consistent with Equals.
    /// </summary>
    public override int GetHashCode()
    {
      // A null node contributes 0, and its hash is XOR-ed with the position's hash. For example,
      // null with position hash 2 gives 2.
      return (this.Node == null ? 0 : this.Node.GetHashCode()) ^ this.NodePosition.GetHashCode();
    }

    public override string ToString()
    {
      return string.Format("{0}; {1}", this.Node, this.NodePosition);
    }
  }
}
