/*
 * Event-argument classes that carry a tree node, plus data specific to each event, to handlers. A
 * base type holds the node. A cancellable subtype adds a Cancel flag, and mouse and load-on-demand
 * arguments extend it. Drag and drop arguments rebuild an incoming DragEventArgs and add the node
 * details. The service classes wrap a request, a response or a failure. StrokeDashAttributes
 * captures a Path's dash settings so they can be put back later.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ComponentArt.Silverlight.UI.Utils;

namespace ComponentArt.Silverlight.UI.Navigation
{
  public class TreeViewNodeEventArgs : EventArgs
  {
    public TreeViewNode Node { get; private set; }

    public TreeViewNodeEventArgs(TreeViewNode node)
    {
      Node = node;
    }
  }

  public class TreeViewNodeCancelEventArgs : TreeViewNodeEventArgs
  {
    public bool Cancel { get; set; }

    public TreeViewNodeCancelEventArgs(TreeViewNode node) : base(node)
    {
      Cancel = false;
    }
  }

  public class TreeViewNodeEditEventArgs : TreeViewNodeEventArgs
  {
    public object OldValue { get; private set; }

    public TreeViewNodeEditEventArgs(TreeViewNode node, object oldValue) : base(node)
    {
      this.OldValue = oldValue;
    }
  }

  public class TreeViewNodeImageFailedEventArgs : TreeViewNodeEventArgs
  {
    public ExceptionRoutedEventArgs Args { get; private set; }
    public Image FailedImage { get; private set; }
    public string SourceUri { get; private set; }

    public TreeViewNodeImageFailedEventArgs(TreeViewNode node, Image image, ExceptionRoutedEventArgs exceptionArgs)  : base(node)
    {
      Args = exceptionArgs;
      FailedImage = image;
      // The URI stays empty when Source is not a BitmapImage or has no UriSource, because the
      // resulting exception is swallowed.
      var uri = "";
      try { uri = (FailedImage.Source as System.Windows.Media.Imaging.BitmapImage).UriSource.OriginalString;
      }catch(Exception) {}
      SourceUri = uri;
    }
  }

  public class TreeViewNodeCheckBoxEventArgs : TreeViewNodeEventArgs
  {
    public Nullable<bool> OldValue { get; private set; }

    public Nullable<bool> NewValue { get; private set; }

    public TreeViewNodeCheckBoxEventArgs(TreeViewNode node, Nullable<bool> oldValue) : base(node)
    {
      this.OldValue = oldValue;
      // NewValue is read from the node at construction, so these args must be created after
      // IsChecked has changed. If they are created earlier, NewValue equals the old state.
      NewValue = node.IsChecked;
    }
  }

  public class TreeViewNodeMouseEventArgs : TreeViewNodeCancelEventArgs
  {
    /// <summary>
    /// Typed as EventArgs so the second constructor can take any event args. Only a MouseEventArgs
    /// yields a real position.
    /// </summary>
    private EventArgs _mouseArgs;

    public TreeViewNodeMouseEventArgs(TreeViewNode node, MouseEventArgs e) : base(node)
    {
      _mouseArgs = e;
    }

    public TreeViewNodeMouseEventArgs(TreeViewNode node, EventArgs e) : base(node)
    {
      _mouseArgs = e;
    }

    public Point GetPosition(UIElement relativeTo)
    {
      // Non-mouse args report (0,0) whatever relativeTo is.
      if (this._mouseArgs is MouseEventArgs)
        return (this._mouseArgs as MouseEventArgs).GetPosition(relativeTo);
      else
        return new Point(0, 0);
    }

    public override bool Equals(object obj)
    {
      if (!(obj is TreeViewNodeMouseEventArgs))
        return false;

      var that = (obj as TreeViewNodeMouseEventArgs);
      // When this instance holds mouse args, both the node and the root-relative position
      // (relativeTo null) must match. Otherwise only the nodes are compared.
      if (this._mouseArgs is MouseEventArgs)
        return this.Node == that.Node && (this._mouseArgs as MouseEventArgs).GetPosition(null).Equals(that.GetPosition(null)); 
      else
        return this.Node == that.Node;
    }
    public override int GetHashCode()
    {
      return base.GetHashCode();
    }
  }

  public class TreeViewNodeCancelLoadOnDemandEventArgs : TreeViewNodeCancelEventArgs
  {
    public TreeViewNodeCancelLoadOnDemandEventArgs(TreeViewNode node) : base(node) { }

    /// <summary>
    /// Builds a load request for this node's children from the node's SoaData. When Node is null,
    /// ParentNode keeps the request's default.
    /// </summary>
    public ComponentArt.SOA.UI.SoaTreeViewGetNodesRequest CreateRequest()
    {
      var request = new ComponentArt.SOA.UI.SoaTreeViewGetNodesRequest();
      if (this.Node != null)
      {
        request.ParentNode = this.Node.SoaData;
      }
      return request;
    }
  }

  public class TreeViewNodeDragEventArgs : DragEventArgs
  {
    /// <summary>
    /// Gets or sets the node being dragged
    /// </summary>
    public TreeViewNode SourceNode { get; set; }
    
    /// <summary>
    /// Gets or sets the tree view node over which you are dragging
    /// </summary>
    public TreeViewNode TargetNode { get; set; }
    
    /// <summary>
    /// Gets or sets the position within the target node the source node is being dragged over e.g. over, above, below
    /// </summary>
    internal TreeViewNodePositions TargetNodePosition { get; set; }

    internal bool ExpandParentOnDrop { get; set; }

    /// <summary>
    /// Copies source, target, items, both positions and the drag control from the incoming args.
    /// Handled and Cancel are not copied here.
    /// </summary>
    public TreeViewNodeDragEventArgs(DragEventArgs e) :
      base(e.Source, e.Target, e.Items, e.StartPosition, e.Position, e.DragControl)
    {
      // Defaults: the drop lands on the target itself, and the parent is expanded after the drop.
      TargetNodePosition = TreeViewNodePositions.OnTarget;
      ExpandParentOnDrop = true;
    }
  }

  public class TreeViewNodeDropEventArgs : DragEventArgs
  {
    /// <summary>
    /// Gets or sets the node being dragged
    /// </summary>
    public TreeViewNode SourceNode { get; set; }

    /// <summary>
    /// Gets or sets the tree view node over which the drag is finishing
    /// </summary>
    public TreeViewNode TargetParentNode { get; set; }

    /// <summary>
    /// Starts at 0, the first child slot of TargetParentNode.
    /// </summary>
    public int TargetIndex { get; set; }

    /// <summary>
    /// Gets or sets weather the parent of the node being dragged over (the TargetParentNode) should be expanded after the drop occurs
    /// </summary>
    public bool ExpandParentOnDrop { get; set; }

    public TreeViewNodeDropEventArgs(DragEventArgs e) :
        base(e.Source, e.Target, e.Items, e.StartPosition, e.Position, e.DragControl)
    {
      TargetIndex = 0;
      // Handled and Cancel are carried over so a decision made on the original args survives the
      // wrapping.
      Handled = e.Handled;
      Cancel = e.Cancel;
      ExpandParentOnDrop = true;
    }
  }

  internal class StrokeDashAttributes
  {
    private System.Windows.Media.DoubleCollection StrokeDashArray;
    private double StrokeDashOffset;
    private System.Windows.Media.PenLineCap StrokeDashCap;

    /// <summary>
    /// Takes the dash array, cap and offset. A caller can then make the line solid with
    /// MakeSolidLine and later restore the pattern with ApplyTo.
    /// </summary>
    public StrokeDashAttributes(System.Windows.Shapes.Path line)
    {
      StrokeDashArray = Utils.Tools.duplicate(line.StrokeDashArray);
      StrokeDashCap = line.StrokeDashCap;
      StrokeDashOffset = line.StrokeDashOffset;
    }

    public void ApplyTo(System.Windows.Shapes.Path line)
    {
      line.StrokeDashArray = Utils.Tools.duplicate(StrokeDashArray);
      line.StrokeDashCap = StrokeDashCap;
      line.StrokeDashOffset = StrokeDashOffset;
    }

    public static void MakeSolidLine(System.Windows.Shapes.Path line)
    {
      // An empty dash array draws a continuous stroke, so IsDottedLine returns false afterwards.
      line.StrokeDashArray = new System.Windows.Media.DoubleCollection();
    }

    public static bool IsDottedLine(System.Windows.Shapes.Path line)
    {
      // Any entry in the dash array counts as dotted. An empty array counts as solid.
      return line.StrokeDashArray.Count > 0;
    }
  }
  public class TreeViewSoaRequestCancelEventArgs : System.EventArgs
  {
    public bool Cancel;
    public ComponentArt.SOA.UI.SoaTreeViewRequest Request;
    /// <summary>
    /// Public field that handlers can set alongside Cancel.
    /// </summary>
    public bool IsBusyIndicatorVisible;

    public TreeViewSoaRequestCancelEventArgs(ComponentArt.SOA.UI.SoaTreeViewRequest oRequest)
    {
      Request = oRequest;
    }
  }
  public class TreeViewSoaResponseCancelEventArgs : System.EventArgs
  {
    public bool Cancel { get; set; }
    public ComponentArt.SOA.UI.SoaTreeViewRequest Request;
    public ComponentArt.SOA.UI.SoaTreeViewResponse Response;

    /// <summary>
    /// Internal, so only this assembly creates these args. Cancel starts false.
    /// </summary>
    internal TreeViewSoaResponseCancelEventArgs(ComponentArt.SOA.UI.SoaTreeViewRequest request, ComponentArt.SOA.UI.SoaTreeViewResponse response)
    {
      Response = response;
      Cancel = false;
      Request = request;
    }
  }
  public class TreeViewSoaResponseEventArgs : System.EventArgs
  {
    public TreeViewNode ParentNode { get; private set; }
    public ComponentArt.SOA.UI.SoaTreeViewResponse Response;
    public ComponentArt.SOA.UI.SoaTreeViewRequest Request;
    public System.Collections.Generic.List<TreeViewNode> AffectedNodes { get; set; }

    public TreeViewSoaResponseEventArgs(ComponentArt.SOA.UI.SoaTreeViewRequest request, ComponentArt.SOA.UI.SoaTreeViewResponse response)
    {
      Response = response;
      Request = request;
      // Starts as an empty list rather than null, so handlers can add to it directly.
      AffectedNodes = new System.Collections.Generic.List<TreeViewNode>();
    }
  }
  public class TreeViewSoaRequestFailedEventArgs : System.EventArgs
  {
    public Exception Error { get; private set; }
    public ComponentArt.SOA.UI.SoaTreeViewRequest Request { get; private set; }
    public TreeViewSoaRequestFailedEventArgs(ComponentArt.SOA.UI.SoaTreeViewRequest request, Exception error)
    {
      Error = error;
      Request = request;
    }
  }
  public class TreeViewBeforeTextOverflowToolTipShownCancelEventArgs : EventArgs
  {
    public TreeViewNode Node { get; private set; }
    public bool Cancel { get; set; }
    /// <summary>
    /// The popup that will show the node's overflowing text.
    /// </summary>
    public CommonPopup ToolTipPopup { get; private set; }

    public TreeViewBeforeTextOverflowToolTipShownCancelEventArgs(TreeViewNode node, CommonPopup tooltipPopup)
    {
      Cancel = false;
      Node = node;
      ToolTipPopup = tooltipPopup;
    }
  }
}
