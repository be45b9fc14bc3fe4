/*
 * Connects the tree view to a remote node service, and also handles selection, tree lines, drag
 * and drop, the text overflow tooltip, XML loading and template wiring. SendSoaRequest builds a
 * fresh service client for each request, shows a busy indicator and passes a SoaRequestUserState
 * through the asynchronous call. Each completion handler unsubscribes itself and hands the result
 * either to ProcessSoaResponse, which applies loaded nodes or undoes a local add, delete, edit or
 * move the service refused, or to OnSoaRequestFailed. Dragging starts on the first mouse move
 * after a press in OnMouseMove; the IDropTarget callbacks map the pointer to a
 * TreeViewNodePosition with DropTargetAtPoint and keep it in DropTargetNode to draw the caret.
 * OnDrop then rearranges the nodes and sends one move request per node. The _loadingComplete flag,
 * set on the first layout size change, gates load on demand, tree line drawing and the tooltip.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WriteableBitmap = global::Silverlight.WriteableBitmap;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Windows.Threading;
using System;
using ComponentArt.Silverlight.UI.Utils;
using System.Windows.Browser;

namespace ComponentArt.Silverlight.UI.Navigation
{
    public partial class TreeView
    {
        /// <summary>
        /// Carries per-call state through the asynchronous service call as its user state. The
        /// completion handlers read Request to process or report the call, and ParentNode to clear
        /// a busy indicator on failure. Every constructor overload chains into the two-argument
        /// form, so ParentNode receives whichever node argument that base form is given.
        /// </summary>
        private class SoaRequestUserState
        {
            /// <summary>
            /// The request that was sent; ProcessSoaResponse needs it to pair the response with the
            /// nodes the request named.
            /// </summary>
            public ComponentArt.SOA.UI.SoaTreeViewRequest Request;
            public TreeViewNode ParentNode;
            public TreeViewNode Node;
            public int OldIndex;
            /// <summary>
            /// Whether the busy indicator was shown for this call, as decided after
            /// BeforeSoaRequestSent handlers ran.
            /// </summary>
            public bool IsLoadingSpinnerVisible;

            /// <summary>
            /// Base of every overload: stores the request and the node whose busy indicator a
            /// failure handler should clear.
            /// </summary>
            public SoaRequestUserState(ComponentArt.SOA.UI.SoaTreeViewRequest request, TreeViewNode parentNode)
            {
                this.ParentNode = parentNode;
                this.Request = request;
            }
            /// <summary>
            /// With a single node argument, that node becomes ParentNode, so for add, edit and move
            /// calls the failure path clears the indicator on the affected node itself.
            /// </summary>
            public SoaRequestUserState(ComponentArt.SOA.UI.SoaTreeViewRequest request, TreeViewNode node,  bool showSpinner) : this(request, node)
            {
                this.IsLoadingSpinnerVisible = showSpinner;
            }
            /// <summary>
            /// Stores the node as ParentNode, plus the index it held before the operation.
            /// </summary>
            public SoaRequestUserState(ComponentArt.SOA.UI.SoaTreeViewRequest request, TreeViewNode node, int oldIndex) : this(request, node)
            {
                this.OldIndex = oldIndex;
            }
            /// <summary>
            /// Argument order is node, then parent. The parent reaches ParentNode through the base
            /// form and the node goes into Node, as used for deletes.
            /// </summary>
            public SoaRequestUserState(ComponentArt.SOA.UI.SoaTreeViewRequest request, TreeViewNode node, TreeViewNode parentNode) : this(request, parentNode)
            {
                this.Node = node;
            }
            public SoaRequestUserState(ComponentArt.SOA.UI.SoaTreeViewRequest request, TreeViewNode node, TreeViewNode parentNode, bool showSpinner) : this(request, parentNode)
            {
                this.IsLoadingSpinnerVisible = showSpinner;
            }
            /// <summary>
            /// Chains through the node-and-parent form, so Node, ParentNode and OldIndex are all
            /// set.
            /// </summary>
            public SoaRequestUserState(ComponentArt.SOA.UI.SoaTreeViewRequest request, TreeViewNode node, TreeViewNode parentNode, int oldIndex) : this(request, node, parentNode)
            {
                this.OldIndex = oldIndex;
            }
        }
        #region SOA

        /// <summary>
        /// Raised before any connection is made. Handlers can cancel the send or change
        /// IsBusyIndicatorVisible on the arguments, and that value is then applied to the affected
        /// node or the tree.
        /// </summary>
        public event EventHandler<TreeViewSoaRequestCancelEventArgs> BeforeSoaRequestSent;
        /// <summary>
        /// Raised first in ProcessSoaResponse; cancelling it skips all processing, leaves busy
        /// indicators as they are and suppresses SoaResponseProcessed.
        /// </summary>
        public event EventHandler<TreeViewSoaResponseCancelEventArgs> BeforeSoaResponseProcessed;
        /// <summary>
        /// Raised last in ProcessSoaResponse; for node loads its AffectedNodes lists every node
        /// created from the response.
        /// </summary>
        public event EventHandler<TreeViewSoaResponseEventArgs> SoaResponseProcessed;

        /// <summary>
        /// Converts between the tree's own settings and the service's tree descriptor. The getter
        /// builds a new descriptor on every read, and the setter applies a descriptor back onto
        /// this control.
        /// </summary>
        internal ComponentArt.SOA.UI.SoaTreeView SoaData
        {
            get
            {
                // When serializing a TreeView class to a SoaTreeView, only the tree's own properties are used:
                // name (id), multiselect, allowDrag, allowDrop, allowNodeEditing,
                // baseIconSource, collapseNodeOnSelect, expanderClosedIconSource, expanderLoadOnDemandIconSource,
                // expanderOpenIconSource, expandNodeOnSelect, expandSinglePath, headerText, headerVisibility, soaServiceUrl, tag
                // NodeStyle and ItemTemplate object references do not carry any value for the SOA client and therefore not serialized

                ComponentArt.SOA.UI.SoaTreeView result = new ComponentArt.SOA.UI.SoaTreeView();
                // The control's Name becomes the descriptor Id; the setter writes the Id back as
                // Name only when it is non-empty.
                result.Id = (string)GetValue(FrameworkElement.NameProperty);
                // The multi-select enum is converted by numeric value in both directions, so the
                // two enums must keep matching member values.
                result.MultiSelect = (ComponentArt.SOA.UI.SoaTreeViewMultiSelectModes)this.MultiSelect;
                result.AllowDrag = this.AllowDrag;
                result.AllowDrop = this.AllowDrop;
                result.AllowNodeEditing = this.AllowNodeEditing;
                // OriginalString keeps the URI as written, relative or absolute, so the setter can
                // rebuild it with UriKind.RelativeOrAbsolute.
                if (this.BaseIconSource != null)
                    result.BaseIconSource = this.BaseIconSource.OriginalString;
                result.CollapseNodeOnSelect = this.CollapseNodeOnSelect;

                // Expander icons are image sources, so Tools.UriSource obtains their URI first; a
                // null icon leaves the descriptor field at its default.
                if (this.ExpanderClosedIconSource != null)
                    result.ExpanderClosedIconSource = Tools.UriSource(this.ExpanderClosedIconSource).OriginalString;
                if (this.ExpanderLoadOnDemandIconSource != null)
                    result.ExpanderLoadOnDemandIconSource = Tools.UriSource(this.ExpanderLoadOnDemandIconSource).OriginalString;
                if (this.ExpanderOpenIconSource != null)
                    result.ExpanderOpenIconSource = Tools.UriSource(this.ExpanderOpenIconSource).OriginalString;

                result.ExpandNodeOnSelect = this.ExpandNodeOnSelect;
                result.ExpandSinglePath = this.ExpandSinglePath;

                // Any header object is sent as its ToString text, so header content that is not a
                // string does not round-trip.
                if (this.Header != null)
                    result.HeaderText = this.Header.ToString();

                // Only Visible maps to true; the setter maps false back to Collapsed.
                result.HeaderVisibility = (this.HeaderVisibility == Visibility.Visible);

                result.SoaServiceUrl = this.SoaServiceUrl;
                result.Tag = this.Tag;

                return result;
            }
            set
            {
                // A null descriptor is rejected before any property is touched, so the tree is not
                // left half-updated.
                if (value == null)
                    throw new ArgumentNullException("SoaData", "Parameter cannot be set to NULL");

                // An empty Id keeps the current Name.
                if (!string.IsNullOrEmpty(value.Id))
                    this.SetValue(FrameworkElement.NameProperty, value.Id.ToString());

                this.MultiSelect = (TreeViewMultiSelectModes)value.MultiSelect;
                this.AllowDrag = value.AllowDrag;
                this.AllowDrop = value.AllowDrop;
                this.AllowNodeEditing = value.AllowNodeEditing;

                // An empty icon string keeps the current icon. The strings are read through
                // Length, so the descriptor must carry non-null strings here.
                if (value.BaseIconSource.Length > 0)
                    this.BaseIconSource = new Uri(value.BaseIconSource, UriKind.RelativeOrAbsolute);

                this.CollapseNodeOnSelect = value.CollapseNodeOnSelect;

                // Each expander icon is wrapped in a BitmapImage, the counterpart of reading the
                // URI through Tools.UriSource in the getter.
                if (value.ExpanderClosedIconSource.Length > 0)
                    this.ExpanderClosedIconSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(value.ExpanderClosedIconSource, UriKind.RelativeOrAbsolute));
                if (value.ExpanderLoadOnDemandIconSource.Length > 0)
                    this.ExpanderLoadOnDemandIconSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(value.ExpanderLoadOnDemandIconSource, UriKind.RelativeOrAbsolute));
                if (value.ExpanderOpenIconSource.Length > 0)
                    this.ExpanderOpenIconSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(value.ExpanderOpenIconSource, UriKind.RelativeOrAbsolute));

                this.ExpandNodeOnSelect = value.ExpandNodeOnSelect;
                this.ExpandSinglePath = value.ExpandSinglePath;

                // An empty header text keeps the current Header.
                if (!(string.IsNullOrEmpty(value.HeaderText)))
                    this.Header = value.HeaderText;

                this.HeaderVisibility = (value.HeaderVisibility == true) ? Visibility.Visible : Visibility.Collapsed;

                // Goes through the SoaServiceUrl setter, which throws ArgumentException for a
                // malformed URL.
                this.SoaServiceUrl = value.SoaServiceUrl;

                this.Tag = value.Tag;
            }
        }

        #region SoaRequestTag
        /// <summary>
        /// Tag attached to the root-level node requests that the tree issues itself from
        /// OnIsLoadOnDemandEnabledChanged and OnLoadOnDemand.
        /// </summary>
        public override object SoaRequestTag
        {
            get { return GetValue(SoaRequestTagProperty); }
            set { SetValue(SoaRequestTagProperty, value); }
        }
        public static readonly DependencyProperty SoaRequestTagProperty = DependencyProperty.Register("SoaRequestTag", typeof(object), typeof(TreeView), new PropertyMetadata((object)null));
        #endregion

        #region SoaResponseTag
        /// <summary>
        /// Updated from response.Tag each time ProcessSoaResponse gets past its cancellation check.
        /// </summary>
        public override object SoaResponseTag
        {
            get { return GetValue(SoaResponseTagProperty); }
            set { SetValue(SoaResponseTagProperty, value); }
        }

        public static readonly DependencyProperty SoaResponseTagProperty = DependencyProperty.Register("SoaResponseTag", typeof(object), typeof(TreeView), new PropertyMetadata((object)null));
        #endregion

        /// <summary>
        /// Only checks that a URL is present; well-formedness is enforced when SoaServiceUrl is
        /// set.
        /// </summary>
        private bool isSoaServiceUrlValid
        {
            get
            {
                return (!string.IsNullOrEmpty(this.SoaServiceUrl));
            }
        }

        /// <summary>
        /// Sends one request to the service at SoaServiceUrl and returns at once; the outcome
        /// arrives later in the completion handler for that request type. The busy indicator shown
        /// here is cleared by ProcessSoaResponse or by OnSoaRequestFailed.
        /// </summary>
        public void SendSoaRequest(ComponentArt.SOA.UI.SoaTreeViewRequest request)
        {
            // An empty URL throws before any event is raised or any indicator is shown.
            if (!this.isSoaServiceUrlValid)
                throw new ArgumentNullException("SoaServiceUrl", "URL to the SOA.UI web service cannot be empty.");

            // A relative URL is resolved against the application's source URI by standard Uri
            // rules, so a bare file name replaces the last segment of that URI.
            Uri soaServiceUrl = new Uri(this.SoaServiceUrl, UriKind.RelativeOrAbsolute);
            if (!soaServiceUrl.IsAbsoluteUri)
                soaServiceUrl = new Uri(Tools.ApplicationSource, this.SoaServiceUrl);

            var eventArgs = new TreeViewSoaRequestCancelEventArgs(request);

            // The indicator defaults to on only for node loads; add, delete, edit and move
            // requests show it only if a BeforeSoaRequestSent handler turns it on.
            eventArgs.IsBusyIndicatorVisible = (request is ComponentArt.SOA.UI.SoaTreeViewGetNodesRequest);
            if ((this.BeforeSoaRequestSent != null))
            {
                // Cancelling returns before a client is created, so no indicator changes and no
                // completion handler will run.
                this.BeforeSoaRequestSent(this, eventArgs);
                if ((eventArgs.Cancel == true))
                {
                    return;
                }
            }

            // Prepare the service connection
            BasicHttpBinding binding = new BasicHttpBinding();
            // HTTPS endpoints need transport security on the binding; any other scheme is sent
            // without security.
            if (soaServiceUrl.Scheme.ToLower() == "https")
                binding.Security.Mode = BasicHttpSecurityMode.Transport;
            else
                binding.Security.Mode = BasicHttpSecurityMode.None;

            // Raises the receive limit from the binding's 64 KB default to Int32.MaxValue, so
            // large node lists are not rejected.
            binding.MaxReceivedMessageSize = System.Int32.MaxValue;
            EndpointAddress endPoint = new EndpointAddress(soaServiceUrl.AbsoluteUri);

            // A new client is created for each request. Each completion handler removes itself
            // from the client that raised it, so clients are not reused.
            ComponentArt.SOA.UI.SoaTreeViewServiceClient soaClient = new ComponentArt.SOA.UI.SoaTreeViewServiceClient(binding, endPoint);

            // Call the service and await response
            if (request is ComponentArt.SOA.UI.SoaTreeViewGetNodesRequest)
            {
                ComponentArt.SOA.UI.SoaTreeViewGetNodesRequest soaRequest = request as ComponentArt.SOA.UI.SoaTreeViewGetNodesRequest;
                soaClient.GetNodesCompleted += new System.EventHandler<ComponentArt.SOA.UI.GetNodesCompletedEventArgs>(this.soaClient_GetNodesCompleted);

                // self links the request's node data back to the live TreeViewNode. A null parent
                // means a root-level load, which shows the tree's own indicator.
                var parentNode = soaRequest.ParentNode != null ? soaRequest.ParentNode.self : null;
                if (parentNode == null)
                    IsBusyIndicatorVisible = eventArgs.IsBusyIndicatorVisible;
                else
                    parentNode.IsBusyIndicatorVisible = eventArgs.IsBusyIndicatorVisible;

                // ParentNode in the user state is null for a root load; the completion handler
                // passes it on to LoadOnDemandCancelled and OnSoaRequestFailed.
                soaClient.GetNodesAsync(soaRequest, new SoaRequestUserState(request, parentNode, eventArgs.IsBusyIndicatorVisible));
            }
            else if (request is ComponentArt.SOA.UI.SoaTreeViewAddRequest)
            {
                ComponentArt.SOA.UI.SoaTreeViewAddRequest soaRequest = request as ComponentArt.SOA.UI.SoaTreeViewAddRequest;

                // Before an add is sent, SoaAddChildrenSoaNodes is called on the live node when it
                // has children and its node data's Items is null or holds a different count. For
                // example, three live children with three data items skip the call, while three
                // live children with none make it.
                if (soaRequest.Node != null)
                {

                    if (soaRequest.Node.self != null)
                    {
                        if (soaRequest.Node.self.Items.Count > 0)
                        {
                            if ((soaRequest.Node.Items == null) || (soaRequest.Node.Items.Count != soaRequest.Node.self.Items.Count))
                            {
                                soaRequest.Node.self.SoaAddChildrenSoaNodes(soaRequest.Node);
                            }

                        }
                    }

                }

                soaClient.AddNodeCompleted += new System.EventHandler<ComponentArt.SOA.UI.AddNodeCompletedEventArgs>(this.soaClient_AddNodeCompleted);

                // The indicator goes on the added node. The same node is ParentNode in the user
                // state, so a failure clears it.
                TreeViewNode addnode = soaRequest.Node != null ? soaRequest.Node.self : null;
                if (addnode != null)
                    addnode.IsBusyIndicatorVisible = eventArgs.IsBusyIndicatorVisible;
                soaClient.AddNodeAsync(soaRequest, new SoaRequestUserState(request, addnode, eventArgs.IsBusyIndicatorVisible));
            }
            else if (request is ComponentArt.SOA.UI.SoaTreeViewDeleteRequest)
            {
                ComponentArt.SOA.UI.SoaTreeViewDeleteRequest soaRequest = request as ComponentArt.SOA.UI.SoaTreeViewDeleteRequest;
                soaClient.DeleteNodeCompleted += new System.EventHandler<ComponentArt.SOA.UI.DeleteNodeCompletedEventArgs>(this.soaClient_DeleteNodeCompleted);

                // The deleted node may already be out of the tree, so the indicator is shown on
                // its parent instead, or on the tree for a root-level node.
                TreeViewNode node = soaRequest.Node != null ? soaRequest.Node.self : null;

                TreeViewNode parentNode = (soaRequest.Node != null && soaRequest.Node.ParentNode != null) ? soaRequest.Node.ParentNode.self : null;
                if (parentNode != null)
                    parentNode.IsBusyIndicatorVisible = eventArgs.IsBusyIndicatorVisible;
                else
                    IsBusyIndicatorVisible = eventArgs.IsBusyIndicatorVisible;

                // The user state gets both the node and its parent, so OnSoaRequestFailed clears
                // the parent's indicator.
                soaClient.DeleteNodeAsync(soaRequest, new SoaRequestUserState(request, node, parentNode, eventArgs.IsBusyIndicatorVisible));
            }
            else if (request is ComponentArt.SOA.UI.SoaTreeViewEditRequest)
            {
                ComponentArt.SOA.UI.SoaTreeViewEditRequest soaRequest = request as ComponentArt.SOA.UI.SoaTreeViewEditRequest;
                soaClient.EditNodeCompleted += new System.EventHandler<ComponentArt.SOA.UI.EditNodeCompletedEventArgs>(this.soaClient_EditNodeCompleted);

                // The indicator goes on the edited node; ProcessSoaResponse clears it and puts the
                // old text back if the service refuses.
                TreeViewNode node = soaRequest.EditedNode != null ? soaRequest.EditedNode.self : null;
                if (node != null)
                    node.IsBusyIndicatorVisible = eventArgs.IsBusyIndicatorVisible;

                soaClient.EditNodeAsync(soaRequest, new SoaRequestUserState(request, node, eventArgs.IsBusyIndicatorVisible));
            }
            else if (request is ComponentArt.SOA.UI.SoaTreeViewMoveRequest)
            {
                ComponentArt.SOA.UI.SoaTreeViewMoveRequest soaRequest = request as ComponentArt.SOA.UI.SoaTreeViewMoveRequest;
                soaClient.MoveNodeCompleted += new System.EventHandler<ComponentArt.SOA.UI.MoveNodeCompletedEventArgs>(this.soaClient_MoveNodeCompleted);

                TreeViewNode node = soaRequest.MovedNode != null ? soaRequest.MovedNode.self : null;
                // The moved node goes into the user state so a failure handler clears its
                // indicator; the move itself is undone from the request data in ProcessSoaResponse.
                TreeViewNode oldParentNode = soaRequest.OldParentNode != null ? soaRequest.OldParentNode.self : null;
                if (node != null)
                    node.IsBusyIndicatorVisible = eventArgs.IsBusyIndicatorVisible;

                soaClient.MoveNodeAsync(soaRequest, new SoaRequestUserState(request, node, eventArgs.IsBusyIndicatorVisible));
            }
            else
            {
                // Any other request type throws after BeforeSoaRequestSent has already been
                // raised.
                throw new NotImplementedException("This SOA.UI request type is currently not supported.");
            }
        }

        /// <summary>
        /// Maps a service node back to its live TreeViewNode through self; a null input gives null.
        /// </summary>
        public static TreeViewNode GetNodeFromSoaData(ComponentArt.SOA.UI.SoaTreeViewNode soaNode)
        {
            if (soaNode != null)
            {
                return soaNode.self;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Applies a service response to the tree. The completion handlers call it, and callers can
        /// also call it directly with a response and the request that produced it. The request must
        /// be of the type matching the response, since each branch casts it and reads its members.
        /// </summary>
        public void ProcessSoaResponse(ComponentArt.SOA.UI.SoaTreeViewResponse response, ComponentArt.SOA.UI.SoaTreeViewRequest request)
        {
            // A null response does nothing and raises no event.
            if (response == null)
                return;

            TreeViewSoaResponseCancelEventArgs BeforeSoaResponseProcessedEventArgs = new TreeViewSoaResponseCancelEventArgs(request, response);
            if (this.BeforeSoaResponseProcessed != null)
                this.BeforeSoaResponseProcessed(this, BeforeSoaResponseProcessedEventArgs);

            if (BeforeSoaResponseProcessedEventArgs.Cancel == true)
                return;

            // The tree's tag and indicator are reset for every response type before the
            // type-specific work.
            this.SoaResponseTag = response.Tag;
            IsBusyIndicatorVisible = false;

            TreeViewSoaResponseEventArgs e = new TreeViewSoaResponseEventArgs(request, response);
            if (response is ComponentArt.SOA.UI.SoaTreeViewGetNodesResponse)
            {
                ComponentArt.SOA.UI.SoaTreeViewGetNodesResponse soaResponse = response as ComponentArt.SOA.UI.SoaTreeViewGetNodesResponse;
                ComponentArt.SOA.UI.SoaTreeViewGetNodesRequest soaRequest = request as ComponentArt.SOA.UI.SoaTreeViewGetNodesRequest;
                BaseTreeViewNode parentNode;
                // A load without a parent, or whose parent no longer has a live node, fills the
                // tree's root.
                if (soaRequest.ParentNode == null || soaRequest.ParentNode.self == null)
                {
                    parentNode = this;
                }
                else
                {
                    parentNode = soaRequest.ParentNode.self;
                }

                List<TreeViewNode> affectedNodes = new List<TreeViewNode>();
                // Creates the nodes depth-first under the parent and records each one in
                // affectedNodes.
                this._deserializeNewSoaNodes(parentNode, soaResponse.Nodes, affectedNodes);
                // Marks the parent as loaded; on the tree itself this setter also hides the busy
                // indicator.
                parentNode.IsLoadOnDemandCompleted = true;
                parentNode.SoaResponseTag = response.Tag;

                // Only a real node is expanded to show the loaded children; the tree root has no
                // expanded state.
                if ((parentNode is TreeViewNode))
                {
                    ((TreeViewNode)parentNode).IsExpanded = true;
                }
                e.AffectedNodes = affectedNodes;
            }
            else if (response is ComponentArt.SOA.UI.SoaTreeViewDeleteResponse)
            {
                ComponentArt.SOA.UI.SoaTreeViewDeleteResponse soaResponse = response as ComponentArt.SOA.UI.SoaTreeViewDeleteResponse;
                ComponentArt.SOA.UI.SoaTreeViewDeleteRequest soaRequest = request as ComponentArt.SOA.UI.SoaTreeViewDeleteRequest;

                // A delete response whose request has no node returns early, so
                // SoaResponseProcessed is not raised for it.
                if (soaRequest.Node == null)
                    return;

                //if delete failed, need to restore treeviewnode
                if (soaResponse.Cancel)
                {
                    // Index from the node data is the node's position when the request was built,
                    // and is used to put the node back in place.
                    int oldIndex = soaRequest.Node.Index;
                    TreeViewNode currentNode = soaRequest.Node.self;
                    // If no live node is linked, a new one is rebuilt from the node data.
                    if (currentNode == null)
                    {
                        currentNode = new TreeViewNode();
                        currentNode.SoaData = soaRequest.Node;
                    }

                    BaseTreeViewNode parentNode;
                    // A null data parent means a root-level node. A data parent without a live
                    // node yields null, and the restore is skipped.
                    if (soaRequest.Node.ParentNode == null)
                        parentNode = this;
                    else
                        parentNode = soaRequest.Node.ParentNode.self;

                    if (parentNode != null)
                    {
                        parentNode.IsBusyIndicatorVisible = false;
                        this.IsBusyIndicatorVisible = false;
                        parentNode.SoaResponseTag = response.Tag;

                        // The Contains check keeps the node from being inserted twice if it was
                        // never removed.
                        if (!(parentNode.Items.Contains(currentNode)))
                        {
                            // For example, oldIndex 2 with five siblings inserts at 2, while
                            // oldIndex 5 with three siblings appends.
                            if (oldIndex < parentNode.Items.Count)
                            {
                                parentNode.Items.Insert(oldIndex, currentNode);
                            }
                            else
                            {
                                parentNode.Items.Add(currentNode);
                            }
                        }
                    }
                }
            }
            else if (response is ComponentArt.SOA.UI.SoaTreeViewEditResponse)
            {
                ComponentArt.SOA.UI.SoaTreeViewEditResponse soaResponse = response as ComponentArt.SOA.UI.SoaTreeViewEditResponse;
                ComponentArt.SOA.UI.SoaTreeViewEditRequest soaRequest = request as ComponentArt.SOA.UI.SoaTreeViewEditRequest;

                if (soaRequest.EditedNode != null && soaRequest.EditedNode.self != null)
                {
                    soaRequest.EditedNode.self.IsBusyIndicatorVisible = false;
                    // A refused edit puts back OldValue, the text OnNodeEdit captured, which is an
                    // empty string when the old value was null.
                    if (soaResponse.Cancel)
                    {
                        soaRequest.EditedNode.self.Text = soaRequest.OldValue;
                    }
                }
            }
            else if (response is ComponentArt.SOA.UI.SoaTreeViewMoveResponse)
            {
                ComponentArt.SOA.UI.SoaTreeViewMoveResponse soaResponse = response as ComponentArt.SOA.UI.SoaTreeViewMoveResponse;
                ComponentArt.SOA.UI.SoaTreeViewMoveRequest soaRequest = request as ComponentArt.SOA.UI.SoaTreeViewMoveRequest;

                if (soaRequest.MovedNode != null && soaRequest.MovedNode.self != null)
                {
                    TreeViewNode movedNode = soaRequest.MovedNode.self;
                    movedNode.IsBusyIndicatorVisible = false;
                    // A refused move puts the node back under its old parent at OldItemsIndex;
                    // OnDrop captured both before the move.
                    if (soaResponse.Cancel)
                    {
                        BaseTreeViewNode oldParentNode;
                        // A null old parent means the node came from the root. An old parent
                        // without a live node ends processing without raising
                        // SoaResponseProcessed.
                        if (soaRequest.OldParentNode == null)
                        {
                            oldParentNode = this;
                        }
                        else if (soaRequest.OldParentNode.self != null)
                        {
                            oldParentNode = soaRequest.OldParentNode.self;
                        }
                        else
                            return;

                        // Detached first, so the node is free to be reinserted wherever it now
                        // sits.
                        movedNode.Detach();
                        // Trace with OldItemsIndex 1 and four siblings after detaching: the node
                        // is inserted at 1 unless it is already there. With OldItemsIndex 4 and
                        // four siblings it is appended. With a larger index it is appended only if
                        // it is not already present.
                        if (oldParentNode.Items.Count > soaRequest.OldItemsIndex)
                        {
                            if (oldParentNode.Items[soaRequest.OldItemsIndex] != movedNode)
                                oldParentNode.Items.Insert(soaRequest.OldItemsIndex, movedNode);
                        }
                        else if (!(oldParentNode.Items.Contains(movedNode))
                        || soaRequest.OldItemsIndex == oldParentNode.Items.Count)
                        {
                            oldParentNode.Items.Add(movedNode);
                        }
                    }
                }
            }
            else if (response is ComponentArt.SOA.UI.SoaTreeViewAddResponse)
            {
                ComponentArt.SOA.UI.SoaTreeViewAddResponse soaResponse = response as ComponentArt.SOA.UI.SoaTreeViewAddResponse;
                ComponentArt.SOA.UI.SoaTreeViewAddRequest soaRequest = request as ComponentArt.SOA.UI.SoaTreeViewAddRequest;

                if (soaRequest.Node != null && soaRequest.Node.self != null)
                {
                    soaRequest.Node.self.IsBusyIndicatorVisible = false;
                    // A refused add removes the node that was already added locally.
                    if (soaResponse.Cancel)
                    {
                        soaRequest.Node.self.Detach();
                    }
                }
            }


            // Reached by every branch that did not return early.
            if (this.SoaResponseProcessed != null)
                this.SoaResponseProcessed(this, e);
        }

        /// <summary>
        /// When true and a service URL is set, node edits and drops inside this tree send edit and
        /// move requests.
        /// </summary>
        public override bool IsSoaEditingEnabled
        {
            get
            {
                return (bool)GetValue(IsSoaEditingEnabledProperty);
            }
            set
            {
                SetValue(IsSoaEditingEnabledProperty, value);
            }
        }

        /// <summary>
        /// Defaults to false, so edits and drops send nothing to the service unless this is
        /// enabled.
        /// </summary>
        public static readonly DependencyProperty IsSoaEditingEnabledProperty = DependencyProperty.Register("IsSoaEditingEnabled", typeof(bool), typeof(TreeView), new PropertyMetadata(false, OnIsSoaEditingEnabledPropertyChanged));

        private static void OnIsSoaEditingEnabledPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TreeView tv = d as TreeView;

            if (tv != null)
            {

                tv.OnIsSoaEditingEnabledChanged();

                tv.OnPropertyChanged("IsSoaEditingEnabled");
            }
        }

        private void OnIsSoaEditingEnabledChanged()
        {
        }


        /// <summary>
        /// The unsubscribe uses a new delegate for the same method and target, which delegate
        /// equality treats as the one added in SendSoaRequest.
        /// </summary>
        private void soaClient_GetNodesCompleted(object sender, ComponentArt.SOA.UI.GetNodesCompletedEventArgs e)
        {
            if (sender is ComponentArt.SOA.UI.SoaTreeViewServiceClient)
            {
                (sender as ComponentArt.SOA.UI.SoaTreeViewServiceClient).GetNodesCompleted -= new System.EventHandler<ComponentArt.SOA.UI.GetNodesCompletedEventArgs>(this.soaClient_GetNodesCompleted);
            }

            // The result is processed only when present, not cancelled and free of errors. A
            // cancelled request raises LoadOnDemandCancelled, and an error goes to
            // OnSoaRequestFailed.
            if (!(e.Cancelled) && e.Error == null && e.Result != null)
            {
                // The user state built by SendSoaRequest carries the original request that the
                // response is paired with.
                ProcessSoaResponse(e.Result, (e.UserState as SoaRequestUserState).Request);
            }
            else
            {
                if (e.Cancelled)
                    OnLoadOnDemandCancelled(new TreeViewNodeEventArgs((e.UserState as SoaRequestUserState).ParentNode));
                if (e.Error != null)
                    this.OnSoaRequestFailed((e.UserState as SoaRequestUserState).Request, e.Error, (e.UserState as SoaRequestUserState).ParentNode);
            }
        }

        /// <summary>
        /// Builds live nodes from service nodes. Each node gets its SoaData, is appended under
        /// parentNode and is then recursed into for its own Items. For A with children A1 and A2,
        /// followed by B, the creation and affectedNodes order is A, A1, A2, B. affectedNodes may
        /// be null; nodes must not be.
        /// </summary>
        private void _deserializeNewSoaNodes(BaseTreeViewNode parentNode, ObservableCollection<ComponentArt.SOA.UI.SoaTreeViewNode> nodes, List<TreeViewNode> affectedNodes)
        {

            foreach (ComponentArt.SOA.UI.SoaTreeViewNode l_node in nodes)
            {
                TreeViewNode newNode = new TreeViewNode();
                newNode.SoaData = l_node;
                parentNode.Items.Add(newNode);

                if (affectedNodes != null)
                    affectedNodes.Add(newNode);

                if (l_node.Items != null && l_node.Items.Count > 0)
                    _deserializeNewSoaNodes(newNode, l_node.Items, affectedNodes);
            }
        }

        /// <summary>
        /// Unlike node loads, a cancelled move without an error raises no event here.
        /// </summary>
        private void soaClient_MoveNodeCompleted(object sender, ComponentArt.SOA.UI.MoveNodeCompletedEventArgs e)
        {
            if (sender is ComponentArt.SOA.UI.SoaTreeViewServiceClient)
            {
                (sender as ComponentArt.SOA.UI.SoaTreeViewServiceClient).MoveNodeCompleted -= new System.EventHandler<ComponentArt.SOA.UI.MoveNodeCompletedEventArgs>(this.soaClient_MoveNodeCompleted);
            }

            if (!(e.Cancelled) && e.Error == null && e.Result != null)
            {
                ProcessSoaResponse(e.Result, (e.UserState as SoaRequestUserState).Request);
            }
            else
            {
                if (e.Error != null)
                    this.OnSoaRequestFailed((e.UserState as SoaRequestUserState).Request, e.Error, (e.UserState as SoaRequestUserState).ParentNode);
            }
        }

        /// <summary>
        /// Handles the return event from the edit process on a Soa connected Treeview node.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event args.</param>
        private void soaClient_EditNodeCompleted(object sender, ComponentArt.SOA.UI.EditNodeCompletedEventArgs e)
        {
            if (sender is ComponentArt.SOA.UI.SoaTreeViewServiceClient)
            {
                (sender as ComponentArt.SOA.UI.SoaTreeViewServiceClient).EditNodeCompleted -= new System.EventHandler<ComponentArt.SOA.UI.EditNodeCompletedEventArgs>(this.soaClient_EditNodeCompleted);
            }

            if (!(e.Cancelled) && e.Error == null && e.Result != null)
            {
                ProcessSoaResponse(e.Result, (e.UserState as SoaRequestUserState).Request);
            }
            else
            {
                if (e.Error != null)
                    this.OnSoaRequestFailed((e.UserState as SoaRequestUserState).Request, e.Error, (e.UserState as SoaRequestUserState).ParentNode);
            }

        }

        /// <summary>
        /// Handles returned event from the delete call to an external server. If the user has authorization to delete the node, then
        /// the deleted node is commited to the server. if the user does not have permission, the deleted node is restored to the treeview.
        /// </summary>
        /// <param name="sender">the event sender</param>
        /// <param name="e">the event arguments</param>
        private void soaClient_DeleteNodeCompleted(object sender, ComponentArt.SOA.UI.DeleteNodeCompletedEventArgs e)
        {
            if (sender is ComponentArt.SOA.UI.SoaTreeViewServiceClient)
            {
                (sender as ComponentArt.SOA.UI.SoaTreeViewServiceClient).DeleteNodeCompleted -= new System.EventHandler<ComponentArt.SOA.UI.DeleteNodeCompletedEventArgs>(this.soaClient_DeleteNodeCompleted);
            }

            if (!(e.Cancelled) && e.Error == null && e.Result != null)
            {
                ProcessSoaResponse(e.Result, (e.UserState as SoaRequestUserState).Request);
            }
            else
            {
                if (e.Error != null)
                    this.OnSoaRequestFailed((e.UserState as SoaRequestUserState).Request, e.Error, (e.UserState as SoaRequestUserState).ParentNode);
            }
        }


        /// <summary>
        /// Handles returned event from the add node call to an external server. If the user has authorization to add the node, then
        /// stays, otherwise it's removed.
        /// </summary>
        /// <param name="sender">the event sender</param>
        /// <param name="e">the event arguments</param>
        private void soaClient_AddNodeCompleted(object sender, ComponentArt.SOA.UI.AddNodeCompletedEventArgs e)
        {
            if (sender is ComponentArt.SOA.UI.SoaTreeViewServiceClient)
            {
                (sender as ComponentArt.SOA.UI.SoaTreeViewServiceClient).AddNodeCompleted -= new System.EventHandler<ComponentArt.SOA.UI.AddNodeCompletedEventArgs>(this.soaClient_AddNodeCompleted);
            }

            if (!(e.Cancelled) && e.Error == null && e.Result != null)
            {
                ProcessSoaResponse(e.Result, (e.UserState as SoaRequestUserState).Request);
            }
            else
            {
                if (e.Error != null)
                    this.OnSoaRequestFailed((e.UserState as SoaRequestUserState).Request, e.Error, (e.UserState as SoaRequestUserState).ParentNode);
            }
        }


        /// <summary>
        /// Occurs when the remote method execution failed.
        /// </summary>
        public event EventHandler<TreeViewSoaRequestFailedEventArgs> SoaRequestFailed;

        /// <summary>
        /// Reports a failed call. It clears the given node's busy indicator, then either raises
        /// SoaRequestFailed or, with no subscriber, throws an Exception that wraps the service
        /// error. Subscribing is the way to keep failures from surfacing as exceptions out of the
        /// completion handler.
        /// </summary>
        private void OnSoaRequestFailed(ComponentArt.SOA.UI.SoaTreeViewRequest request, Exception error, TreeViewNode parentNode)
        {
            if (parentNode != null)
            {
                parentNode.IsBusyIndicatorVisible = false;
            }
            if (this.SoaRequestFailed != null)
            {

                this.SoaRequestFailed(this, new TreeViewSoaRequestFailedEventArgs(request, error));
                return;
            }
            else
            {
                // Names the service method for the message; an unrecognised request type leaves
                // the name empty.
                string destinationRequest = "";
                if (request is ComponentArt.SOA.UI.SoaTreeViewGetNodesRequest)
                    destinationRequest = "GetNodes";
                if (request is ComponentArt.SOA.UI.SoaTreeViewAddRequest)
                    destinationRequest = "AddNode";
                if (request is ComponentArt.SOA.UI.SoaTreeViewDeleteRequest)
                    destinationRequest = "DeleteNode";
                if (request is ComponentArt.SOA.UI.SoaTreeViewEditRequest)
                    destinationRequest = "EditNode";
                if (request is ComponentArt.SOA.UI.SoaTreeViewMoveRequest)
                    destinationRequest = "MoveNode";

                string errorMessage = string.Format("Error invoking a SOA.UI web service {0}, method {1}", this.SoaServiceUrl, destinationRequest);
                // For example, a failed delete whose parent's text is Documents gives a message
                // ending in method DeleteNode on the node Documents.
                if (parentNode != null && !(string.IsNullOrEmpty(parentNode.Text)))
                    errorMessage = string.Format("{0} on the node {1}", errorMessage, parentNode.Text);

                throw new Exception(errorMessage, error);
            }
        }
        #region SoaServiceUrl

        /// <summary>
        /// The setter rejects malformed URLs; null or empty clears the URL, which disables service
        /// calls.
        /// </summary>
        public override string SoaServiceUrl
        {
            get
            {
                return (string)GetValue(SoaServiceUrlProperty);
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                    if (!Uri.IsWellFormedUriString(value, UriKind.RelativeOrAbsolute))
                        throw new ArgumentException(string.Format("\"{0}\" is not a valid URL.", value), "TreeView.SoaServiceUrl");

                SetValue(SoaServiceUrlProperty, value);
            }
        }

        /// <summary>
        /// No default is given, so the URL starts out null until it is set.
        /// </summary>
        public static readonly DependencyProperty SoaServiceUrlProperty = DependencyProperty.Register("SoaServiceUrl", typeof(string), typeof(TreeView), new PropertyMetadata(OnSoaServiceUrlPropertyChanged));

        private static void OnSoaServiceUrlPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TreeView tv = d as TreeView;
            if (tv != null)
            {
                tv.OnSoaServiceUrlChanged();
                tv.OnPropertyChanged("SoaServiceUrl");
            }
        }

        /// <summary>
        /// Repeats the setter's check because XAML and bindings call SetValue directly and bypass
        /// the setter. Here the value is already stored when the exception is thrown.
        /// </summary>
        private void OnSoaServiceUrlChanged()
        {
            if (!string.IsNullOrEmpty(SoaServiceUrl) && !Uri.IsWellFormedUriString(SoaServiceUrl, UriKind.RelativeOrAbsolute))
                throw new ArgumentException(string.Format("\"{0}\" is not a valid URL.", SoaServiceUrl), "SoaServiceUrl");

        }
        #endregion SoaServiceUrl

        #endregion SOA

        #region IsLoadOnDemandEnabled

        /// <summary>
        /// Turning this on starts a root-level load once layout has completed; turning it off does
        /// nothing further.
        /// </summary>
        public override bool IsLoadOnDemandEnabled
        {
            get { return (bool)GetValue(IsLoadOnDemandEnabledProperty); }
            set { SetValue(IsLoadOnDemandEnabledProperty, value); }
        }

        public static readonly DependencyProperty IsLoadOnDemandEnabledProperty = DependencyProperty.Register("IsLoadOnDemandEnabled", typeof(bool), typeof(TreeView), new PropertyMetadata(false, OnIsLoadOnDemandEnabledPropertyChanged));

        private static void OnIsLoadOnDemandEnabledPropertyChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs changeArgs)
        {
            TreeView tv = d as TreeView;
            if (tv != null)
            {
                tv.OnIsLoadOnDemandEnabledChanged();
                tv.OnPropertyChanged("IsLoadOnDemandEnabled");
            }
        }

        /// <summary>
        /// Runs from the property callback and again from the first layout size change, so a value
        /// set before layout takes effect then. With a URL, a root node request is sent; otherwise
        /// LoadOnDemand is raised with a null node, and a handler can cancel to hide the indicator.
        /// </summary>
        private void OnIsLoadOnDemandEnabledChanged()
        {
            if (IsLoadOnDemandEnabled == true && _loadingComplete)
            {

                // Shown before either path, so the tree looks busy while nodes are fetched or
                // supplied by a handler.
                IsBusyIndicatorVisible = true;
                IsLoadOnDemandCompleted = false;

                if (!string.IsNullOrEmpty(SoaServiceUrl))
                    this.SendSoaRequest(new ComponentArt.SOA.UI.SoaTreeViewGetNodesRequest { Tag = SoaRequestTag });
                else
                {
                    TreeViewNodeCancelLoadOnDemandEventArgs e = new TreeViewNodeCancelLoadOnDemandEventArgs(null);
                    if (LoadOnDemand != null)
                        LoadOnDemand(this, e);
                    if (e.Cancel)
                        IsBusyIndicatorVisible = false;
                }
            }
        }

        #endregion IsLoadOnDemandEnabled

        #region IsLoadOnDemandCompleted

        /// <summary>
        /// A plain field rather than a dependency property. Setting it also drives the indicator:
        /// true hides it and false shows it.
        /// </summary>
        public override bool IsLoadOnDemandCompleted
        {
            get
            {
                return _loadOnDemandCompleted;
            }
            set
            {
                IsBusyIndicatorVisible = !value;
                _loadOnDemandCompleted = value;
            }
        }


        #endregion IsLoadOnDemandCompleted

        #region IsBusyIndicatorVisible

        public override bool IsBusyIndicatorVisible
        {
            get { return (bool)GetValue(IsBusyIndicatorVisibleProperty); }
            set { SetValue(IsBusyIndicatorVisibleProperty, value); }
        }

        public static readonly DependencyProperty IsBusyIndicatorVisibleProperty = DependencyProperty.Register("IsBusyIndicatorVisible", typeof(bool), typeof(TreeView), new PropertyMetadata(false, OnIsBusyIndicatorVisiblePropertyChanged));


        private static void OnIsBusyIndicatorVisiblePropertyChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
        {
            TreeView tv = d as TreeView;

            if (tv != null)
            {

                tv.OnIsBusyIndicatorVisibleChanged();
                tv.OnPropertyChanged("IsBusyIndicatorVisible");
            }
        }


        /// <summary>
        /// Starts or stops the spinner template part. Without that part, any attempt to show the
        /// indicator is reset to false, so the property does not stay true before the template is
        /// applied.
        /// </summary>
        private void OnIsBusyIndicatorVisibleChanged()
        {
            if (_loadingSpinner == null)
            {
                IsBusyIndicatorVisible = false;
                return;
            }
            if (IsBusyIndicatorVisible == true)
            {
                if (_loadingSpinner != null)
                    _loadingSpinner.Start();
            }
            else
            {
                if (_loadingSpinner != null)
                    _loadingSpinner.Stop();
            }
        }
        #endregion IsBusyIndicatorVisible
        #region SelectedNode

        /// <summary>
        /// Gets a collection that contains all the nodes that are selected.
        /// </summary>
        public ObservableCollection<TreeViewNode> SelectedNodes
        {
            // The first entry is what SelectedNode returns.
            get { return _selection; }
        }

        /// <summary>
        /// Adds a node to the selection. In single-select mode, or in ControlClick mode when
        /// Control is not held, the other selected nodes are cleared first. Nodes belonging to this
        /// tree are deselected through IsSelected; nodes no longer in this tree are dropped from
        /// the list directly.
        /// </summary>
        internal void _selectionAdd(TreeViewNode node)
        {
            if (_selection == null)
                _selection = new ObservableCollection<TreeViewNode>();

            if (MultiSelect == TreeViewMultiSelectModes.None
            || (MultiSelect == TreeViewMultiSelectModes.ControlClick
                && (Keyboard.Modifiers & ModifierKeys.Control) == 0))
            {
                // The loop walks a copy, so changes made to _selection while deselecting do not
                // disturb it.
                TreeViewNode[] selectedNodesToRemove = _selection.ToArray();
                foreach (TreeViewNode tmpNode in selectedNodesToRemove)
                {
                    if (tmpNode.ParentTreeView == this)
                        tmpNode.IsSelected = false;
                    else
                        _selection.Remove(tmpNode);
                }
            }
            // A node already present is not added twice.
            if (node != null)
                if (!_selection.Contains(node))
                    _selection.Add(node);

        }
        /// <summary>
        /// Removing a node that is not in the selection does nothing.
        /// </summary>
        internal void _selectionRemove(TreeViewNode node)
        {
            if (node != null)
                if (_selection.Contains(node))
                    _selection.Remove(node);
        }

        /// <summary>
        /// The first selected node that is still in this tree; entries from other trees at the
        /// front are removed as they are found.
        /// </summary>
        public TreeViewNode SelectedNode
        {
            get
            {
                TreeViewNode ret = null;
                if (SelectedNodes.Count > 0)
                {
                    ret = SelectedNodes[0];
                    // For a list holding X from another tree and then Y, X is removed and the
                    // recursive call returns Y; a list emptied this way returns null.
                    if (ret.ParentTreeView != this)
                    {
                        _selection.Remove(ret);
                        ret = SelectedNode;
                    }
                }

                return ret;
            }
            set
            {
                // Null deselects only the current first node, not every selected node.
                if (value == null)
                {
                    if (SelectedNode != null)
                        SelectedNode.IsSelected = false;
                    return;
                }
                if (!value.IsSelected)
                    value.IsSelected = true;

                // In a multi-select mode, the chosen node is moved to the front so SelectedNode
                // returns it: with A then B selected, setting B gives B then A.
                if (MultiSelect != TreeViewMultiSelectModes.None
                && SelectedNodes.Count > 0 && value != SelectedNodes[0])
                {
                    SelectedNodes.Remove(value);
                    SelectedNodes.Insert(0, value);
                }
            }
        }

        #endregion SelectedNode

        #region AllowNodeEditing

        /// <summary>
        /// Exported with SoaData; otherwise it only raises a property change here.
        /// </summary>
        public bool AllowNodeEditing
        {
            get { return (bool)GetValue(AllowNodeEditingProperty); }
            set { SetValue(AllowNodeEditingProperty, value); }
        }

        public static readonly DependencyProperty AllowNodeEditingProperty = DependencyProperty.Register("AllowNodeEditing", typeof(bool), typeof(TreeView), new PropertyMetadata(false, OnAllowNodeEditingPropertyChanged));

        private static void OnAllowNodeEditingPropertyChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
        {
            TreeView tv = d as TreeView;
            if (tv != null)
                tv.OnPropertyChanged("AllowNodeEditing");
        }

        #endregion AllowNodeEditing
        #region SelectedNodes Collection

        /// <summary>
        /// A plain field; setting it reruns OnShowTreeLinesChanged even when the value is
        /// unchanged.
        /// </summary>
        internal override bool ShowTreeLines
        {
            get
            {
                return _showTreeLines;
            }
            set
            {
                _showTreeLines = value;
                this.OnShowTreeLinesChanged();
            }
        }

        private bool _showTreeLines = false;
        #endregion
        /// <summary>
        /// Turning lines on styles the vertical line, draws the children's lines and passes the
        /// value to each direct child. Turning them off removes the lines only after the first
        /// layout. With no items, nothing happens either way.
        /// </summary>
        private void OnShowTreeLinesChanged()
        {
            if (this.Items != null && this.Items.Count > 0)
                if (this.ShowTreeLines == true)
                {
                    this._setVerticalTreeLineStyle(TreeLineStyle);

                    drawChildrenLines();

                    // THIS CODE BELOW IS NECESSARY BECAUSE OF THE TREELINE INHERITANCE CHAIN
                    foreach (TreeViewNode node in this.Items)
                    {
                        // A child already holding the same value has its line style refreshed
                        // directly; any other child receives the new value.
                        if (node.ShowTreeLines == this.ShowTreeLines)
                        {
                            node.OnTreeLineStyleChanged();
                        }
                        else
                        {
                            node.ShowTreeLines = this.ShowTreeLines;
                        }
                    }
                }
                else
                    if (_loadingComplete == true)
                    {
                        removeChildrenLines();

                        foreach (TreeViewNode node in this.Items)
                        {
                            node.ShowTreeLines = this.ShowTreeLines;
                        }
                    }
        }

        /// <summary>
        /// Sizes and places the vertical line that joins this tree's root-level nodes. It runs only
        /// after the first layout, with two or more items and a measured content area.
        /// </summary>
        internal override void drawChildrenVerticalLine() // helper method that draws the vertical line for joining children nodes
        {
            if (this._loadingComplete == true && this.Items != null && this.Items.Count > 1 && _vTreeLine != null && _contentPresenter != null && _contentPresenter.ActualHeight > 0) // loading complete
            {
                TreeViewNode _firstChild = this.Items[0] as TreeViewNode;
                TreeViewNode _lastChild = this.Items[this.Items.Count - 1] as TreeViewNode;
                if (_firstChild._hTreeLine != null)
                {
                    UIElement relativeTo = _vTreeLine.Parent as UIElement;

                    // The first child's horizontal line gives the top. A position of (0,0) means
                    // it has not been placed yet, so half the header height is used instead.
                    Point _mar = _firstChild._hTreeLine.PositionRelativeTo(relativeTo);
                    if (_mar.X == 0 && _mar.Y == 0)
                        _mar = new Point(0, Math.Floor(_firstChild.HeaderHeight / 2)); // default position

                    Point _headerControlPosition = _firstChild.nodeLayoutRoot.PositionRelativeTo(relativeTo);

                    // The X is replaced by the centre of the first child's first column, so the
                    // line runs under the expanders.
                    _mar.X = _headerControlPosition.X + _getColumnWidth(_firstChild.nodeLayoutRoot.ColumnDefinitions[0]) / 2;

                    double _hgt = 0;
                    // Height runs from the first to the last child's horizontal line, plus one
                    // pixel. A result below 1 means the last line is not yet measured, so 70000 is
                    // used and the clamp below cuts it to the content height.
                    if (_lastChild._hTreeLine != null)
                    {
                        _hgt = (_lastChild._hTreeLine.PositionRelativeTo(_firstChild._hTreeLine)).Y + 1;
                    }
                    if (_hgt < 1)
                        _hgt = 70000;

                    double _cph = _contentPresenter.ActualHeight;

                    if (_cph < _mar.Y)
                        _vTreeLine.Visibility = Visibility.Collapsed;
                    else
                    {
                        // Trace: top 10, height 70000 and content height 300 give a height of 290.
                        // Content shorter than the top hides the line instead.
                        if (_cph < _mar.Y + _hgt)
                            _hgt = _cph - _mar.Y;

                        // Margin and Height are assigned only when they differ, which avoids a new
                        // layout pass for the same values.
                        if ((_vTreeLine.Margin.Left != _mar.X || _vTreeLine.Margin.Top != _mar.Y || _vTreeLine.Height != _hgt))
                        {
                            _vTreeLine.Margin = new Thickness(_mar.X, _mar.Y, 0, 0);
                            _vTreeLine.Height = _hgt;
                        }
                        // The line is shown again only once it has real height.
                        if (_hgt > 1 && _vTreeLine.Visibility == Visibility.Collapsed)
                        {
                            _vTreeLine.Visibility = Visibility.Visible;
                        }


                    }


                }
            }

            else if (this._vTreeLine != null)// loading not complete
            {
                // Before loading completes, the line is hidden for fewer than two items or a
                // zero-height content area, and left as it is otherwise.
                if ((this.Items != null && this.Items.Count < 2) || (_contentPresenter != null && _contentPresenter.ActualHeight == 0))
                    this._vTreeLine.Visibility = Visibility.Collapsed;
            }

        }

        #region TreeLineSroke

        /// <summary>
        /// Brush for every tree line; changes are pushed to the existing lines and to the
        /// root-level nodes.
        /// </summary>
        public Brush TreeLineStroke
        {
            get { return (Brush)GetValue(TreeLineStrokeProperty); }
            set { SetValue(TreeLineStrokeProperty, value); }
        }

        internal static Color _defaultTreeLineColor = Colors.Black;
        /// <summary>
        /// The default brush is a single instance created at registration and shared by every tree
        /// that uses the default.
        /// </summary>
        public static readonly DependencyProperty TreeLineStrokeProperty = DependencyProperty.Register("TreeLineStroke", typeof(Brush), typeof(TreeView), new PropertyMetadata(new SolidColorBrush(_defaultTreeLineColor)
        , OnTreeLineStrokeChangedPropertyCallback));


        private static void OnTreeLineStrokeChangedPropertyCallback(DependencyObject d, DependencyPropertyChangedEventArgs changeArgs)
        {
            TreeView tv = d as TreeView;

            if (tv != null)
            {

                tv.OnTreeLineStrokeChanged();

                tv.OnPropertyChanged("TreeLineStroke");
            }
        }

        /// <summary>
        /// Updates the stroke of all current lines and sets the property for future lines
        /// </summary>
        internal void OnTreeLineStrokeChanged()
        {
            if (TreeLineStroke != null)
            {
                if (this._vTreeLine != null)
                    this._vTreeLine.Stroke = this.TreeLineStroke;

                // Only direct children are updated here; each child's own TreeLineStroke carries
                // the value further down.
                foreach (TreeViewNode child in Items)
                {
                    if (child._hTreeLine != null)
                        child._hTreeLine.Stroke = this.TreeLineStroke;
                    child.TreeLineStroke = this.TreeLineStroke;
                }
            }
            else
            {
                this.TreeLineStyle = TreeViewLineStyles.None;
                TreeLineStroke = new SolidColorBrush(_defaultTreeLineColor);
            }
        }
        #endregion TreeLineStroke
        #region TreeLineStrokeThickness

        public double TreeLineStrokeThickness
        {
            get { return (double)GetValue(TreeLineStrokeThicknessProperty); }
            set { SetValue(TreeLineStrokeThicknessProperty, value); }
        }

        public static readonly DependencyProperty TreeLineStrokeThicknessProperty = DependencyProperty.Register("TreeLineStrokeThickness", typeof(double), typeof(TreeView)
        , new PropertyMetadata((double)1, OnTreeLineStrokeThicknessChangedPropertyCallback));


        /// <summary>
        /// Pushes a new thickness to each root-level node; with no items, nothing is pushed and no
        /// property change is raised.
        /// </summary>
        private static void OnTreeLineStrokeThicknessChangedPropertyCallback(DependencyObject d, DependencyPropertyChangedEventArgs changeArgs)
        {
            TreeView tv = d as TreeView;

            if (tv != null && tv.Items != null && tv.Items.Count > 0 && changeArgs.NewValue != null)
            {
                double newValue = (double)changeArgs.NewValue;
                foreach (TreeViewNode node in tv.Items)  //effects inheritance from the parent as well as children
                {
                    node.TreeLineStrokeThickness = newValue;
                }
                tv.OnPropertyChanged("TreeLineStrokeThickness");
            }
        }
        #endregion TreeLineStrokeThickness
        private DoubleCollection _treeLineStrokeDashArray;

        internal DoubleCollection TreeLineStrokeDashArray
        {
            get
            {
                return this._treeLineStrokeDashArray.duplicate(); ;
            }
            set
            {
                this._treeLineStrokeDashArray = value.duplicate();
            }
        }



        /// <summary>
        /// Nodes lying within the scroll viewer's visible area, found by hit-testing a rectangle in
        /// root coordinates; the template must already be applied.
        /// </summary>
        public ReadOnlyCollection<TreeViewNode> VisibleNodes
        {
            get
            {
                // The inner ScrollContentPresenter gives the exact top-left of the content; the
                // scroll viewer itself is used if none is found.
                UIElement contentPresenter = _scrollViewer.WalkVisualTreeBreadthFirst().FirstOrDefault(x => x is ScrollContentPresenter);
                if (contentPresenter == null)
                    contentPresenter = _scrollViewer;

                Rect viewPort = new Rect(contentPresenter.PositionRelativeTo(null),
                    new Size(_scrollViewer.ViewportWidth, _scrollViewer.ViewportHeight));

                return new ReadOnlyCollection<TreeViewNode>(viewPort.FindElementsInHostCoordinates<TreeViewNode>(contentPresenter).ToList<TreeViewNode>());


            }
        }
        #region IsMouseDown

        /// <summary>
        /// Set on a left press and cleared on release or by the first mouse move, which uses it to
        /// start a drag; while it is set, the overflow tooltip does not open.
        /// </summary>
        internal bool isMouseDown;

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {

            base.OnMouseLeftButtonDown(e);
            isMouseDown = true;
        }

        #endregion IsMouseDown

        #region Node Mouse event handlers

        /// <summary>
        /// Raised with the node that sent the event; the tree's own leave handling is not called.
        /// </summary>
        internal void OnNodeMouseLeave(object sender, MouseEventArgs e)
        {
            if (this.NodeMouseLeave != null)
                this.NodeMouseLeave(this, new TreeViewNodeMouseEventArgs(sender as TreeViewNode, e));
        }

        internal void OnNodeMouseEnter(object sender, MouseEventArgs e)
        {
            if (this.NodeMouseEnter != null)
                this.NodeMouseEnter(this, new TreeViewNodeMouseEventArgs(sender as TreeViewNode, e));
        }

        /// <summary>
        /// Node moves are fed to the tree's own OnMouseMove, so dragging can start from a node.
        /// </summary>
        internal void OnNodeMouseMove(object sender, MouseEventArgs e)
        {
            if (this.NodeMouseMove != null)
                this.NodeMouseMove(this, new TreeViewNodeMouseEventArgs(sender as TreeViewNode, e));

            OnMouseMove(e);
        }

        /// <summary>
        /// The node press is replayed on the tree, which sets isMouseDown for the drag check.
        /// </summary>
        internal void OnNodeMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (NodeMouseLeftButtonDown != null)
                this.NodeMouseLeftButtonDown(this, new TreeViewNodeMouseEventArgs(sender as TreeViewNode, e));

            OnMouseLeftButtonDown(e);
        }

        /// <summary>
        /// The release is replayed on the tree, which ends edit mode on the selected nodes and
        /// clears isMouseDown.
        /// </summary>
        internal void OnNodeMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.NodeMouseLeftButtonUp != null)
                this.NodeMouseLeftButtonUp(this, new TreeViewNodeMouseEventArgs(sender as TreeViewNode, e));

            OnMouseLeftButtonUp(e);

        }

        /// <summary>
        /// Relays node selection to the tree-level event; only the arguments are passed on, not the
        /// sender.
        /// </summary>
        internal void OnNodeSelected(TreeViewNode sender, TreeViewNodeMouseEventArgs e)
        {
            if (NodeSelected != null)
                NodeSelected(this, e);
        }

        /// <summary>
        /// Relays to BeforeNodeSelect, with the same arguments object the caller holds.
        /// </summary>
        internal void OnBeforeNodeSelected(TreeViewNode sender, TreeViewNodeMouseEventArgs e)
        {
            if (BeforeNodeSelect != null)
                BeforeNodeSelect(this, e);
        }


        /// <summary>
        /// Closes the overflow tooltip once the pointer leaves its node. On the first move after a
        /// press, it turns the selected nodes into a drag.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {

            base.OnMouseMove(e);

            // close the tool tip when user moves mouse to a different node

            if (_toolTippedNode != null && NodeAtPoint(e.GetPosition(Tools.GetRootVisual())) != _toolTippedNode)
            {
                CloseTextOverflowToolTip();
                _toolTippedNode = null;
            }

            if (isMouseDown)
            {
                // Cleared first, so a drag is started once per press and not on every move.
                isMouseDown = false; // so that not repeatedly run this code

                // The node under the pointer is selected before SelectedNodes is read.
                TreeViewNode currentNode = NodeAtPoint(e.GetPosition(Tools.GetRootVisual()));
                if (currentNode != null)
                {
                    if (!currentNode.IsSelected)
                        currentNode.IsSelected = true;
                }

                if (SelectedNodes.Count > 0)
                {

                    CloseTextOverflowToolTip(); // hide the tool tip when dragging
                    DragDrop dd = new DragDrop(this, e.GetPosition(Tools.GetRootVisual()));

                    foreach (TreeViewNode tvn in SelectedNodes)
                    {
                        // Each selected node is offered through BeforeNodeDrag with Handled preset
                        // to the node's AllowDrag, and a handler can flip Handled or set Cancel.
                        // For node A that allows dragging and node B that does not, only A is
                        // dragged unless a handler changes that.
                        TreeViewNodeDragEventArgs temp = new TreeViewNodeDragEventArgs(dd.EventArgsFactory(null));
                        temp.Handled = tvn.AllowDrag;
                        temp.SourceNode = tvn;
                        if (BeforeNodeDrag != null)
                            BeforeNodeDrag(this, temp);
                        if (temp.Handled && !temp.Cancel)
                        {
                            // The drag visual is a fresh node whose header is a snapshot image of
                            // the real one.
                            TreeViewNode newTVN = new TreeViewNode();

                            newTVN.Header = this.generateDragImage(tvn);
                            dd.Add(tvn, newTVN);
                        }
                    }
                    // Nothing is shown if every node was refused. Otherwise DragStarted is raised
                    // after showing, and cancelling it cancels the drag.
                    if (dd.Items.Count > 0)
                    {
                        dd.Show();
                        DragEventArgs args = dd.EventArgsFactory(null);
                        OnDragStarted(args);
                        if (args.Cancel) { dd.CancelDrag(); }
                    }
                }

            }


        }


        /// <summary>
        /// creates image that will be made visible on dragging
        /// </summary>
        /// <param name="tvn">node in the tree of nodes that are currently selected</param>
        private Image generateDragImage(TreeViewNode tvn)
        {

            // Renders the node with its current transform into a bitmap, and sizes the image to
            // the node's actual size.
            var wb = new WriteableBitmap(tvn, tvn.RenderTransform);
            return new Image { Source = wb, Height = tvn.ActualHeight, Width = tvn.ActualWidth };
        }
        #region Dragging Support
        /// <summary>
        /// Returns the first visible node whose header spans p.Y, for a point in root coordinates.
        /// X only has to fall within the viewport, which also allows 3 extra pixels on the right
        /// and bottom. A point outside returns null.
        /// </summary>
        public TreeViewNode NodeAtPoint(Point p)
        {
            Point topLeft = _scrollViewer.PositionRelativeTo(null);
            if (p.X < topLeft.X || p.X > topLeft.X + _scrollViewer.ViewportWidth + 3
            || p.Y < topLeft.Y || p.Y > topLeft.Y + _scrollViewer.ViewportHeight + 3)
            {
                return null;
            }
            foreach (TreeViewNode node in VisibleNodes)
            {
                Rect range = node.headerRect; // there is an issue with determinig the headerRect in the treenode if we attempt to access this immediately.
                if (p.Y >= range.Y && p.Y <= range.Y + range.Height)
                {
                    return node;
                }
            }

            return null;
        }

        /// <summary>
        /// Default gutter; half of it, 3 pixels, at the top and at the bottom of a header counts as
        /// a drop between nodes.
        /// </summary>
        private static double DefaultDropCaretGutter = 6;

        /// <summary>
        /// How much height should a hover over the upper or lower portion of a
        /// node count as a drop "above" or "below" the node listed?
        /// </summary>
        protected double DropCaretGutter { get; set; }

        /// <summary>
        /// Turns a point into a node and a position. The top or bottom gutter of a header means a
        /// drop between nodes; the rest of a header means a drop onto the node. AboveTarget anchors
        /// on the node above the drop line, and BelowTarget on the node below it. A null anchor
        /// means a drop onto the tree root.
        /// </summary>
        internal TreeViewNodePosition DropTargetAtPoint(Point p)
        {
            TreeViewNodePositions navigationOption = TreeViewNodePositions.OnTarget;
            TreeViewNode node = NodeAtPoint(p);
            TreeViewNode anchorNode = null;
            if (node != null) // the drop is directly OnTarget nodes collection
            {
                Rect range = node.headerRect;
                // Trace with header Top 100, Height 20 and gutter 6: Y 101 falls in the top zone,
                // Y 118.5 in the bottom zone, and Y 110 onto the node.
                if ((p.Y - range.Top) < DropCaretGutter / 2)
                {

                    // The top zone of a first child has no sibling above, so that node itself
                    // becomes the anchor with BelowTarget; otherwise the node above the point is
                    // the anchor.
                    if (node.Index == 0) // first among the siblings
                    {
                        navigationOption = TreeViewNodePositions.BelowTarget;
                        anchorNode = node;
                    }
                    else
                    {
                        navigationOption = TreeViewNodePositions.AboveTarget;
                        anchorNode = NodeAbovePoint(p);
                    }
                }
                else if (((range.Top + range.Height) - p.Y) < DropCaretGutter / 2)
                {
                    navigationOption = TreeViewNodePositions.AboveTarget;
                    anchorNode = node;
                }
                else
                {
                    navigationOption = TreeViewNodePositions.OnTarget;
                    anchorNode = node;
                }
            }
            else
            {
                // Off any header, the drop goes below the nearest node above the point; when no
                // node lies above it, the drop goes before the first root item.
                navigationOption = TreeViewNodePositions.AboveTarget;
                anchorNode = NodeAbovePoint(p);
                if (anchorNode == null && this.Items.Count > 0)
                {
                    anchorNode = this.Items[0] as TreeViewNode;
                    navigationOption = TreeViewNodePositions.BelowTarget;
                }
            }
            if (anchorNode == null)
                navigationOption = TreeViewNodePositions.OnTarget;
            return new TreeViewNodePosition(anchorNode, navigationOption);
        }

        /// <summary>
        /// We know where the user has dropped, which node is above the drop point?
        /// </summary>
        public TreeViewNode NodeAbovePoint(Point p)
        {

            // Left, right and top bounds are checked but not the bottom, so a point below the
            // viewport still finds the last visible node above it.
            Point topLeft = _scrollViewer.PositionRelativeTo(null);
            if (p.X < topLeft.X || p.X > topLeft.X + _scrollViewer.ViewportWidth ||
            p.Y < topLeft.Y)
            {
                return null;
            }
            // Keeps the visible node whose header bottom is lowest while still at or above p.Y.
            // With header bottoms 120, 140 and 160 and p.Y 150, the node ending at 140 wins.
            TreeViewNode candidate = null;
            Rect candidateRange = new Rect(0, 0, 0, 0);
            foreach (TreeViewNode node in VisibleNodes)
            {
                Rect range = node.headerRect;
                if ((range.Y + range.Height) <= p.Y &&
                (range.Y + range.Height) > (candidateRange.Y + candidateRange.Height))
                {
                    candidate = node;
                    candidateRange = range;
                }
            }
            return candidate;
        }

        #endregion Dragging Support

        #region IDragSourceControl Members

        #region DropTargetNode & DropCaret

        /// <summary>
        /// The current caret position, kept separately from the hover bookkeeping below.
        /// </summary>
        TreeViewNodePosition _dropTargetNode;

        /// <summary>
        /// Setting it hides the caret on the old target before drawing it on the new one; null just
        /// hides it.
        /// </summary>
        internal TreeViewNodePosition DropTargetNode
        {
            get { return _dropTargetNode; }
            set
            {
                hideDropCaret();
                _dropTargetNode = value;
                if (_dropTargetNode != null && _dropTargetNode.Node != null)
                    _dropTargetNode.Node.drawDropCaret(DropCaret, _dropTargetNode.NodePosition);
            }
        }

        private void hideDropCaret()
        {
            if (_dropTargetNode != null && _dropTargetNode.Node != null)
                _dropTargetNode.Node.hideDropCaret();
        }

        FrameworkElement _dropCaret;
        /// <summary>
        /// Target and arguments captured when the hover timer started, so a tick can check that the
        /// pointer stayed on the same target.
        /// </summary>
        TreeViewNodePosition _lastDragTargetNode;
        TreeViewNodeDragEventArgs _lastDragEventArgs;
        DispatcherTimer _hoverTimer;
        internal FrameworkElement DropCaret
        {
            // Without a custom caret, each read creates a new default rectangle.
            get { return _dropCaret == null ? DefaultDropCaret() : _dropCaret; }
            set { _dropCaret = value; }
        }

        internal static FrameworkElement DefaultDropCaret()
        {
            var line = new Rectangle()
            {
                Height = 2,
                HorizontalAlignment = HorizontalAlignment.Left,
                Fill = new SolidColorBrush(Colors.Black),
                Stroke = new SolidColorBrush(Colors.Black),
                StrokeThickness = 0.0
            };

            return line;
        }
        #endregion DropTargetNode & DropCaret
        #region TreeView Methods

        /// <summary>
        /// Insert a new node after a given node but before its next sibling.
        /// </summary>
        public bool InsertNodeAfter(TreeViewNode newNode, TreeViewNode nodeAbove)
        {
            // Returns false without change for a null node, for inserting a node after itself, or
            // when the node already sits right after the anchor.
            if (newNode == null)
                return false;
            if (newNode == nodeAbove)
                return false;
            if (newNode == nodeAbove.NextSibling)
                return false;
            // The anchor must have a parent, which is then used as a tree node collection.
            if (nodeAbove.Parent == null && !(nodeAbove.Parent is BaseTreeViewNode))
                return false;

            // if newNode is used within a Tree already, remove it before inserting.
            newNode.Detach();

            if ((nodeAbove) != null)
            {
                BaseTreeViewNode par = nodeAbove.Parent as BaseTreeViewNode;
                // The index is taken after Detach, so moving a sibling from before the anchor
                // still lands right after it: inserting A after B in A, B, C gives B, A, C.
                par.Items.Insert(par.Items.IndexOf(nodeAbove) + 1, newNode);
            }
            else
            {
                this.Items.Add(newNode);
            }
            return true;
        }
        /// <summary>
        /// Insert a new node before a given node or at the beginning
        /// of its siblings.
        /// </summary>
        public bool InsertNodeBefore(TreeViewNode newNode, TreeViewNode nodeBelow)
        {

            // Same refusals as InsertNodeAfter, checked against the previous sibling instead.
            if (newNode == null)
                return false;
            if (newNode == nodeBelow)
                return false;
            if (newNode == nodeBelow.PreviousSibling)
                return false;
            if (nodeBelow.Parent == null && !(nodeBelow.Parent is BaseTreeViewNode))
                return false;

            // if newNode is used within a Tree already, remove it before inserting.
            if (newNode.Parent != null && newNode.Parent is BaseTreeViewNode)
                (newNode.Parent as BaseTreeViewNode).Items.Remove(newNode);

            if ((nodeBelow) != null)
            {
                BaseTreeViewNode par = nodeBelow.Parent as BaseTreeViewNode;
                // Removal goes through the old parent's Items rather than Detach. The index is
                // again taken afterwards, so inserting C before A in A, B, C gives C, A, B.
                par.Items.Insert(par.Items.IndexOf(nodeBelow), newNode);
            }
            else
            {
                this.Items.Add(newNode);
            }
            return true;
        }
        #endregion TreeView methods

        #region Node Drop handling

        /// <summary>
        /// Sets target index on ourself and on the target node.
        /// Let the target node have first refusal.
        /// </summary>
        private void OnNodeDropReal(object sender, TreeViewNodeDragEventArgs e)
        {
            // basic event
            TreeViewNodeDropEventArgs dropArgs = this._getDropIndex(e);
            // NodeDrop is raised with the drop index computed by _getDropIndex. The handler's
            // Cancel, Handled and ExpandParentOnDrop are copied back so that OnDrop sees them.
            if (NodeDrop != null)
                NodeDrop(this, dropArgs);
            // drag event
            e.Cancel = dropArgs.Cancel;
            e.Handled = dropArgs.Handled;
            e.ExpandParentOnDrop = dropArgs.ExpandParentOnDrop;
        }

        /// <summary>
        /// Let all of the nodes know how they want to deal with this drop.
        /// </summary>
        private void OnNodeBeforeDropReal(object sender, TreeViewNodeDragEventArgs e)
        {
            // basic event
            TreeViewNodeDropEventArgs dropArgs = this._getDropIndex(e);
            // Same as OnNodeDropReal but for BeforeNodeDrop, which runs before any node has moved,
            // so a handler can still refuse the drop.
            if (BeforeNodeDrop != null)
                BeforeNodeDrop(this, dropArgs);
            // drag event
            e.Cancel = dropArgs.Cancel;
            e.Handled = dropArgs.Handled;
            e.ExpandParentOnDrop = dropArgs.ExpandParentOnDrop;
        }

        /// <summary>
        /// Converts a drag target into a parent and a child index. With no target, the index is the
        /// root's item count. AboveTarget on a node at index 2 gives 3 in its parent, BelowTarget
        /// gives 2, and OnTarget makes the node the parent with the index after its last child. A
        /// parent that is the tree, or no parent, is reported as a null TargetParentNode.
        /// </summary>
        private TreeViewNodeDropEventArgs _getDropIndex(TreeViewNodeDragEventArgs e)
        {
            int index = 0;
            BaseTreeViewNode parent = null;
            if (e.TargetNode == null) // if there is no target, it means that the item is insert beyond the last TreeViewNode in the nodes collection
            {
                index = this.Items.Count;
            }
            else   // there is a valid target
            {
                parent = e.TargetNode.ParentNode;
                switch (e.TargetNodePosition)
                {
                    case TreeViewNodePositions.AboveTarget:
                        index = e.TargetNode.Index + 1;
                        break;
                    case TreeViewNodePositions.BelowTarget:
                        index = e.TargetNode.Index;
                        break;
                    case TreeViewNodePositions.OnTarget:
                        parent = e.TargetNode; index = e.TargetNode.Items.Count;
                        break;
                }
            }
            TreeViewNodeDropEventArgs result = new TreeViewNodeDropEventArgs(e);
            result.TargetIndex = index;

            result.Handled = e.Handled;
            result.Cancel = e.Cancel;
            result.ExpandParentOnDrop = e.ExpandParentOnDrop;
            if ((parent as TreeView) != null)
            {
                result.TargetParentNode = null;
            }
            else
            {
                result.TargetParentNode = parent as TreeViewNode;
            }
            return result;


        }

        #endregion Node Drop handling

        /// <summary>
        /// Drag and Drop support - drag and drop finished.
        /// </summary>
        void IDropTarget.OnDrop(object sender, DragEventArgs e)
        {
            // Performs the drop. BeforeDrop can veto it, then the target is recomputed from the
            // drop point, and the nodes are either reordered among siblings or appended to a node.
            // With service editing on, a move request is sent for each node. Each exit after this
            // check clears DropTargetNode so the caret is removed.
            if (e == null)
                return;
            // Handled is preset from AllowDrop, so a tree that disallows drops refuses unless a
            // BeforeDrop handler sets Handled.
            e.Handled = this.AllowDrop;
            if (this.BeforeDrop != null)
            {
                BeforeDrop(this, e);
            }
            if (!e.Handled || e.Cancel)
            {
                this.DropTargetNode = null;
                return;
            }

            TreeViewNodePosition target = DropTargetAtPoint(e.Position);
            // A null target node means a drop onto the root and skips verification; any other
            // target must pass _verifyDropTarget.
            if (target == null || (target.Node != null && !this._verifyDropTarget(e.Items, target))) // if a target is null and is not a result of a BelowTarget operation, do not drop.
            {
                e.Cancel = true;
                this.DropTargetNode = null;
                return;
            }

            this.DropTargetNode = target;
            // A root target is always treated as a drop into the root's collection.
            if (this.DropTargetNode.Node == null && this.DropTargetNode.NodePosition != TreeViewNodePositions.OnTarget) // if best location for a drop is at the top, make sure to set OnTarget
            {
                this.DropTargetNode.NodePosition = TreeViewNodePositions.OnTarget;
            }

            TreeViewNodeDragEventArgs droppedEventArgs = new TreeViewNodeDragEventArgs(e);
            droppedEventArgs.TargetNode = DropTargetNode.Node;
            droppedEventArgs.TargetNodePosition = DropTargetNode.NodePosition;
            // Handled starts true, so the private before-handlers, which raise the public events,
            // refuse only if a subscriber clears it or sets Cancel.
            droppedEventArgs.Handled = true;
            // Between-node drops insert next to the anchor; OnTarget drops append to a node or to
            // the root.
            if (this.DropTargetNode.NodePosition != TreeViewNodePositions.OnTarget) // reorder
            {
                if (this.NodeBeforeDropBetweenNodes != null)
                {
                    NodeBeforeDropBetweenNodes(this, droppedEventArgs);
                }
                if (!droppedEventArgs.Handled || droppedEventArgs.Cancel)
                {
                    e.Handled = droppedEventArgs.Handled;
                    e.Cancel = droppedEventArgs.Cancel;
                    this.DropTargetNode = null;
                    return;
                }
                // remove items from old parents, insert in index sequence in new parent
                if (this.DropTargetNode.NodePosition == TreeViewNodePositions.AboveTarget) // insert after target
                {
                    // curNode advances to each inserted node, so several dragged nodes keep their
                    // order: dragging X and Y after A gives A, X, Y.
                    TreeViewNode curNode = this.DropTargetNode.Node;
                    foreach (Object o in ((sender as DragDrop).Items))
                    {
                        if (o is TreeViewNode && o != curNode && o != curNode.NextSibling)
                        {
                            // Old parent and index are captured before the node moves, since
                            // ProcessSoaResponse needs them to undo a refused move.
                            ComponentArt.SOA.UI.SoaTreeViewMoveRequest soaMoveRequest = new ComponentArt.SOA.UI.SoaTreeViewMoveRequest();
                            soaMoveRequest.OldParentNode = ((o as TreeViewNode).ParentNode != null) ? (o as TreeViewNode).ParentNode.SoaData : null;
                            soaMoveRequest.OldItemsIndex = (o as TreeViewNode).Index;
                            this.InsertNodeAfter((o as TreeViewNode), curNode);
                            curNode = o as TreeViewNode; // for the next iteration if multiple nodes are dragged and dropped
                            if (this.IsSoaEditingEnabled && this.isSoaServiceUrlValid)
                            {
                                // A request is sent only for nodes that ended up in this tree.
                                if ((o as TreeViewNode).ParentTreeView == this)
                                {
                                    soaMoveRequest.MovedNode = (o as TreeViewNode).SoaData;
                                    this.SendSoaRequest(soaMoveRequest);
                                }
                            }
                        }
                    }
                }
                else // insert before target
                {
                    // Each node is inserted before the same anchor, which also keeps drag order: X
                    // and Y before T gives X, Y, T.
                    int index = this.DropTargetNode.Node.Index;
                    if (index > -1)
                    {
                        foreach (Object o in ((sender as DragDrop).Items))
                        {
                            if (o is TreeViewNode && o != this.DropTargetNode && o != this.DropTargetNode.Node.PreviousSibling)
                            {
                                ComponentArt.SOA.UI.SoaTreeViewMoveRequest soaMoveRequest = new ComponentArt.SOA.UI.SoaTreeViewMoveRequest();
                                soaMoveRequest.OldParentNode = ((o as TreeViewNode).ParentNode != null) ? (o as TreeViewNode).ParentNode.SoaData : null;
                                soaMoveRequest.OldItemsIndex = (o as TreeViewNode).Index;
                                this.InsertNodeBefore((o as TreeViewNode), this.DropTargetNode.Node);
                                if (this.IsSoaEditingEnabled && this.isSoaServiceUrlValid)
                                {
                                    if ((o as TreeViewNode).ParentTreeView == this)
                                    {
                                        soaMoveRequest.MovedNode = (o as TreeViewNode).SoaData;
                                        this.SendSoaRequest(soaMoveRequest);
                                    }
                                }
                            }
                        }
                    }
                }

                if (this.NodeDropBetweenNodes != null)
                {
                    NodeDropBetweenNodes(this, droppedEventArgs);
                }

            }
            else // putting items into another node's collection
            {
                if (this.NodeBeforeDropReal != null)
                {
                    NodeBeforeDropReal(this, droppedEventArgs);
                }
                if (!droppedEventArgs.Handled || droppedEventArgs.Cancel)
                {
                    e.Handled = droppedEventArgs.Handled;
                    e.Cancel = droppedEventArgs.Cancel;
                    this.DropTargetNode = null;
                    return;
                }

                BaseTreeViewNode parent;
                // A null target node means the root collection.
                if (this.DropTargetNode == null || this.DropTargetNode.Node == null)
                {
                    parent = this;
                }
                else
                {
                    parent = this.DropTargetNode.Node;
                }

                // remove items from old parents, insert in index sequence in new parent
                foreach (Object o in ((sender as DragDrop).Items))
                {
                    // Nodes that are ancestors of the new parent are skipped, since moving them
                    // would put a node inside its own subtree.
                    if (o is TreeViewNode && !(_isParent((o as FrameworkElement), parent)))
                    {
                        ComponentArt.SOA.UI.SoaTreeViewMoveRequest soaMoveRequest = new ComponentArt.SOA.UI.SoaTreeViewMoveRequest();
                        soaMoveRequest.OldParentNode = ((o as TreeViewNode).ParentNode != null) ? (o as TreeViewNode).ParentNode.SoaData : null;
                        soaMoveRequest.OldItemsIndex = (o as TreeViewNode).Index;
                        (o as TreeViewNode).Detach();
                        parent.Items.Add(o);
                        if (this.IsSoaEditingEnabled && this.isSoaServiceUrlValid)
                        {
                            if ((o as TreeViewNode).ParentTreeView == this)
                            {
                                soaMoveRequest.MovedNode = (o as TreeViewNode).SoaData;
                                this.SendSoaRequest(soaMoveRequest);
                            }
                        }
                    }
                }

                // Expands the receiving node if the before-drop handlers asked for it.
                if ((parent is TreeViewNode) && (droppedEventArgs.ExpandParentOnDrop == true))
                {
                    ((parent as TreeViewNode).IsExpanded) = true;
                }
                if (this.NodeDropReal != null)
                {
                    NodeDropReal(this, droppedEventArgs);
                }
            }

            if (this.Drop != null)
            {
                Drop(this, e);
            }
            // The caret is cleared and the tree lines are redrawn for the new layout.
            this.DropTargetNode = null;
            OnTreeLineStyleChanged(); // just to refresh the tree lines
        }
        /// <summary>
        /// Sets and moves the caret to follow the drop point as designated by e.Position
        /// </summary>
        private void _setDropAnimationCoordinates(DragEventArgs e)
        {
            // Sets the drag visual's OutOfTarget animation values so it moves toward the target. X
            // is the node's left edge less the popup offset, and Y depends on the position. Trace
            // with node top 200, header height 20 and popup offset 150: OnTarget gives 50,
            // AboveTarget 60 and BelowTarget 40.
            if (DropTargetNode != null && DropTargetNode.Node != null && e.DragControl.VisualControl != null)
            {
                e.DragControl.VisualControl.SetVSMStateDoubleAnimationValue(DragDropVisualStates.OutOfTarget, "DropTranslateX", DropTargetNode.Node.PositionRelativeTo(null).X - e.DragControl.DragPopup.HorizontalOffset);

                double verticalOffset = 0;
                if (DropTargetNode.NodePosition == TreeViewNodePositions.OnTarget)
                {
                    Point nodePosition = DropTargetNode.Node.PositionRelativeTo(null);
                    verticalOffset = nodePosition.Y;
                }
                else if (DropTargetNode.NodePosition == TreeViewNodePositions.AboveTarget)
                {
                    Point nodePosition = DropTargetNode.Node.PositionRelativeTo(null);
                    verticalOffset = nodePosition.Y + DropTargetNode.Node.HeaderHeight / 2;
                }
                else
                {
                    verticalOffset = DropTargetNode.Node.PositionRelativeTo(null).Y - DropTargetNode.Node.HeaderHeight / 2;
                }
                e.DragControl.VisualControl.SetVSMStateDoubleAnimationValue(DragDropVisualStates.OutOfTarget, "DropTranslateY", verticalOffset - e.DragControl.DragPopup.VerticalOffset);
            }
        }
        /// <summary>
        /// Walks up the Parent chain from child and returns true when it reaches parent, including
        /// when both are the same element; a walk that runs off the top returns false.
        /// </summary>
        private bool _isParent(FrameworkElement parent, FrameworkElement child) // helper method, check if the item currently dragged is an ancestor of the drop target, don't allow dropping items into their own children
        {
            FrameworkElement temp = child;
            while (temp != null && temp != parent)
            {
                temp = temp.Parent as FrameworkElement;
            }
            return (temp == null) ? false : true;
        }

        void IDropTarget.OnDragEnter(object sender, DragEventArgs e)
        {
            if (e == null)
                return;
            // Only presets Handled from AllowDrop and raises DragEnter; target tracking happens in
            // OnDragOver.
            e.Handled = this.AllowDrop;
            if (this.DragEnter != null)
            {
                DragEnter(this, e);
            }
        }

        void IDropTarget.OnDragLeave(object sender, DragEventArgs e)
        {
            if (e == null)
                return;
            e.Handled = this.AllowDrop;
            if (this.DragLeave != null)
            {
                DragLeave(this, e);
            }
            // Leaving the tree hides the caret.
            this.DropTargetNode = null;
        }

        /// <summary>
        /// Tracks the target under the pointer while dragging. The same target as last time raises
        /// NodeDragOver. A new target raises NodeDragLeave for the old one and NodeDragEnter for
        /// the new one, and if accepted, the new target becomes the caret target and the hover
        /// timer restarts. The drag visual's animation target is updated at the end.
        /// </summary>
        void IDropTarget.OnDragOver(object sender, DragEventArgs e)
        {
            if (e == null)
                return;
            e.Handled = this.AllowDrop;
            if (this.DragOver != null) // by default allow drag
            {
                DragOver(this, e);
            }
            if (!e.Handled || e.Cancel)
            {
                return;
            }

            TreeViewNodePosition target = DropTargetAtPoint(e.Position);
            // An invalid target clears the caret. Here a target without a node counts as invalid,
            // unlike in OnDrop.
            if (!this._verifyDropTarget(e.Items, target)) // if a target is null and is not a result of a BelowTarget operation, do not drop.
            {
                this.DropTargetNode = null;
                return;
            }
            TreeViewNodeDragEventArgs nodeDragArgs = new TreeViewNodeDragEventArgs(e);
            nodeDragArgs.TargetNode = target.Node;
            nodeDragArgs.TargetNodePosition = target.NodePosition;
            if (this.DropTargetNode != null && this.DropTargetNode.Equals(target))
            {
                TreeViewNode realNode = nodeDragArgs.TargetNode;
                // Handlers see the drop's parent node in TargetNode; the anchor node is put back
                // right after.
                nodeDragArgs.TargetNode = this._getDropIndex(nodeDragArgs).TargetParentNode;
                if (this.NodeDragOver != null) // by default allow drag
                {
                    NodeDragOver(this, nodeDragArgs);
                }
                nodeDragArgs.TargetNode = realNode;
                _lastDragTargetNode = this.DropTargetNode;
                _lastDragEventArgs = nodeDragArgs;
            }
            else
            {
                if (this.DropTargetNode != null)
                {
                    nodeDragArgs.TargetNode = this.DropTargetNode.Node;
                    nodeDragArgs.TargetNodePosition = this.DropTargetNode.NodePosition;
                    this.OnNodeDragLeave(nodeDragArgs);
                }
                nodeDragArgs.TargetNode = target.Node;
                nodeDragArgs.TargetNodePosition = target.NodePosition;

                if (_hoverTimer != null)
                    _hoverTimer.Stop();
                _lastDragTargetNode = null;

                this.OnNodeDragEnter(nodeDragArgs);
                // NodeDragEnter starts with Handled true, so a target is accepted unless a handler
                // clears it.
                if (nodeDragArgs.Handled)
                {
                    this.DropTargetNode = target;
                    _lastDragTargetNode = this.DropTargetNode;
                    _lastDragEventArgs = nodeDragArgs;
                    // The hover delay comes from the DragDrop that raised the event.
                    startHoverTimer((sender as DragDrop).HoverDelay);
                }
                else
                {
                    this.DropTargetNode = null;
                }
            }

            this._setDropAnimationCoordinates(e);

        }

        /// <summary>
        /// verifies if the current drop target is not the node that is being dragged and if the node that is being dragged is not an ancestor of the current drop target node
        /// </summary>
        /// <param name="draggedItems"> list of nodes that is currently being dragged</param>
        /// <param name="target">the node over which the mouse currently hovers</param>
        /// <returns></returns>
        private bool _verifyDropTarget(System.Collections.IList draggedItems, TreeViewNodePosition target)
        {
            // Refuses an empty drag and a target without a node.
            if (draggedItems == null || draggedItems.Count == 0)
                return false;
            if (target == null || target.Node == null)
                return false;

            TreeViewNode nextChild = target.Node.NextSibling;
            // Dropping after a node whose next sibling is being dragged would leave that sibling
            // where it already is, so the target is refused.
            if (target.NodePosition == TreeViewNodePositions.AboveTarget && nextChild != null && draggedItems.Contains(nextChild))
            {
                return false;
            }

            // A dragged node can be neither the target nor an ancestor of it.
            foreach (Object o in draggedItems)
            {
                if (o == target.Node || _isParent((o as FrameworkElement), target.Node))
                    return false;
            }
            return true;
        }

        private void startHoverTimer(int hoverDelay)
        {
            // reset the timer if it is currently running
            if (_hoverTimer != null)
            {
                // One timer is created and then reused; stopping and starting it again starts the
                // countdown from zero.
                _hoverTimer.Stop();
            }
            else
            {
                _hoverTimer = new DispatcherTimer();
                _hoverTimer.Tick += hoverTimerOnTick;
            }

            // Set interval on Timer, since DispatcherTimer doesn't have a delay in constructor as WinForms Timer.
            _hoverTimer.Interval = TimeSpan.FromMilliseconds(hoverDelay);
            // Now that everything is set, kick off the Timer.
            _hoverTimer.Start();
        }

        /// <summary>
        /// Fires once per hover: it raises the hover only if the target has not changed since the
        /// timer started, then stops.
        /// </summary>
        private void hoverTimerOnTick(Object sender, EventArgs args)
        {
            if (this.DropTargetNode != null && _lastDragTargetNode != null && this.DropTargetNode.Equals(_lastDragTargetNode))
            {
                OnNodeDragHover(_lastDragEventArgs);
            }
            _hoverTimer.Stop();
        }

        private void OnNodeDragHover(TreeViewNodeDragEventArgs e)
        {
            // basic event
            if (e == null || e.TargetNode == null)
                return;
            // Handled is preset from both the tree's and the target node's AllowDrop.
            e.Handled = this.AllowDrop && e.TargetNode != null && e.TargetNode.AllowDrop;
            TreeViewNode indexHolder = e.TargetNode;
            // Handlers see the drop parent in TargetNode; the anchor is restored afterwards.
            e.TargetNode = this._getDropIndex(e).TargetParentNode;
            if (NodeDragHover != null) // by default allow drag
            {
                NodeDragHover(this, e);
            }
            e.TargetNode = indexHolder;
            if (!e.Handled || e.Cancel)
            {
                return;
            }

            // Hovering over a collapsed node that has children opens it, so the user can drop into
            // the subtree.
            if (e.TargetNodePosition == TreeViewNodePositions.OnTarget && e.TargetNode.Items.Count > 0 && !e.TargetNode.IsExpanded)
            {
                e.TargetNode.IsExpanded = true; // expands the node to allow the drop
            }




        }

        private void OnNodeDragEnter(TreeViewNodeDragEventArgs e)
        {
            // Handled is preset to true, so entering is accepted unless a NodeDragEnter handler
            // refuses.
            e.Handled = true;
            TreeViewNode targetHolder = e.TargetNode;
            e.TargetNode = this._getDropIndex(e).TargetParentNode;
            if (this.NodeDragEnter != null)
            {
                NodeDragEnter(this, e);
            }
            e.TargetNode = targetHolder;
        }

        private void OnNodeDragLeave(TreeViewNodeDragEventArgs e)
        {
            // Same parent swap as OnNodeDragEnter; the caller does not read Handled afterwards.
            e.Handled = true;
            TreeViewNode targetHolder = e.TargetNode;
            e.TargetNode = this._getDropIndex(e).TargetParentNode;
            if (this.NodeDragLeave != null)
            {
                NodeDragLeave(this, e);
            }
            e.TargetNode = targetHolder;
        }


        void IDropTarget.OnDragHover(object sender, DragEventArgs e)
        {
            if (e == null)
                return;
            // Raises DragHover with Handled preset from AllowDrop; node-level hover comes from the
            // hover timer instead.
            e.Handled = this.AllowDrop;
            if (this.DragHover != null)
            {
                DragHover(this, e);
            }
        }

        #endregion IDropTargetControl Members

        #region IDraggableSourceControl Members

        /// <summary>
        /// Occurs when a drag causes this control to initiate a drag operation.
        /// </summary>
        private void OnDragStarted(DragEventArgs e)
        {
            // Raised by OnMouseMove after the drag visual is shown; setting Cancel makes
            // OnMouseMove cancel the drag.
            if (e == null)
                return;
            if (this.DragStarted != null)
            {
                DragStarted(this, e);
            }
        }

        #endregion IDraggableSourceControl Members

        #region Events

        #region BeforeDrop event handlers

        /// <summary>
        /// Raised first in OnDrop with Handled preset to AllowDrop; clearing Handled or setting
        /// Cancel aborts the drop.
        /// </summary>
        public event EventHandler<DragEventArgs> BeforeDrop;

        #endregion BeforeDrop event handlers

        #region Drop event handlers

        /// <summary>
        /// Raised at the end of a completed drop, after the nodes have moved.
        /// </summary>
        public event EventHandler<DragEventArgs> Drop;

        #endregion Drop event handlers

        #region DragEnter event handlers

        /// <summary>
        /// Raised when a drag enters the tree, with Handled preset from AllowDrop.
        /// </summary>
        public event EventHandler<DragEventArgs> DragEnter;

        #endregion DragEnter event handlers

        #region DragLeave event handlers

        /// <summary>
        /// Raised when a drag leaves the tree, after which the caret is hidden.
        /// </summary>
        public event EventHandler<DragEventArgs> DragLeave;

        #endregion DragLeave event handlers

        #region DragOver event handlers

        /// <summary>
        /// Raised on each drag move over the tree before the target is worked out; clearing Handled
        /// or setting Cancel stops target tracking for that move.
        /// </summary>
        public event EventHandler<DragEventArgs> DragOver;

        #endregion DragOver event handlers

        #region DragHover event handlers

        /// <summary>
        /// Tree-level hover from the drag helper; the node-level counterpart is NodeDragHover.
        /// </summary>
        public event EventHandler<DragEventArgs> DragHover;

        #endregion DragHover event handlers

        #region NodeDragOver event handlers

        /// <summary>
        /// Raised while the pointer stays on the same target; TargetNode holds the drop parent,
        /// which is null for the root.
        /// </summary>
        public event EventHandler<TreeViewNodeDragEventArgs> NodeDragOver;

        #endregion NodeDragOver event handlers

        #region NodeDragEnter event handlers

        /// <summary>
        /// Raised when the pointer reaches a new target; clearing Handled refuses it, so no caret
        /// or hover follows.
        /// </summary>
        public event EventHandler<TreeViewNodeDragEventArgs> NodeDragEnter;

        #endregion NodeDragEnter event handlers

        #region NodeDragLeave event handlers

        /// <summary>
        /// Raised for the previous target when the pointer moves to a different one.
        /// </summary>
        public event EventHandler<TreeViewNodeDragEventArgs> NodeDragLeave;

        #endregion NodeDragLeave event handlers

        #region NodeDragHover event handlers

        /// <summary>
        /// Raised by the hover timer after the pointer has stayed on one target for the drag's
        /// hover delay.
        /// </summary>
        public event EventHandler<TreeViewNodeDragEventArgs> NodeDragHover;

        #endregion NodeDragHover event handlers

        #region BeforeNodeDrop event handlers

        /// <summary>
        /// Raised before nodes move, for both kinds of drop, with the target parent and index;
        /// Cancel or clearing Handled refuses the drop.
        /// </summary>
        public event EventHandler<TreeViewNodeDropEventArgs> BeforeNodeDrop;

        #endregion BeforeNodeDrop event handlers

        #region NodeDrop event handlers

        /// <summary>
        /// Raised after the nodes have moved, for both kinds of drop.
        /// </summary>
        public event EventHandler<TreeViewNodeDropEventArgs> NodeDrop;

        #endregion NodeDrop event handlers

        #region BeforeNodeDrag event handlers

        /// <summary>
        /// Raised once per selected node when a drag starts; Handled starts as the node's
        /// AllowDrag.
        /// </summary>
        public event EventHandler<DragEventArgs> BeforeNodeDrag;

        #endregion BeforeNodeDrag event handlers

        #region DragStarted event handlers

        public event EventHandler<DragEventArgs> DragStarted;

        #endregion DragStarted event handlers

        #region NodeBeforeDropReal event handlers

        /// <summary>
        /// Private relay wired in the constructor to OnNodeBeforeDropReal, which raises
        /// BeforeNodeDrop.
        /// </summary>
        private event EventHandler<TreeViewNodeDragEventArgs> NodeBeforeDropReal;

        #endregion NodeBeforeDropReal event handlers

        #region NodeDropReal event handlers

        /// <summary>
        /// Private relay wired to OnNodeDropReal, which raises NodeDrop.
        /// </summary>
        private event EventHandler<TreeViewNodeDragEventArgs> NodeDropReal;

        #endregion NodeDropReal event handlers

        #region NodeBeforeDropBetweenNodes event handlers

        /// <summary>
        /// Wired to the same handler as NodeBeforeDropReal, so between-node drops raise
        /// BeforeNodeDrop too.
        /// </summary>
        private event EventHandler<TreeViewNodeDragEventArgs> NodeBeforeDropBetweenNodes;

        #endregion NodeBeforeDropBetweenNodes event handlers

        #region NodeDropBetweenNodes event handlers

        /// <summary>
        /// Wired to the same handler as NodeDropReal, so between-node drops raise NodeDrop too.
        /// </summary>
        private event EventHandler<TreeViewNodeDragEventArgs> NodeDropBetweenNodes;

        #endregion NodeDropBetweenNodes event handlers

        #endregion Events

        #endregion IDragSourceControl Members

        #region IControl Members

        void IControl.TreatAsUnlicensed()
        {
            Licensing.ShowWarning(this);
        }


        #endregion IControl Members


        #region IDisposable Members

        /// <summary>
        /// Disposal only clears the selection list.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (SelectedNodes != null)
                SelectedNodes.Clear();
        }

        #endregion IDisposable Members

        /// <summary>
        /// Reclips the viewport to the border's rounded shape on every size change; the
        /// ViewPortBorder part must be a Border for getBorderGeometry to work.
        /// </summary>
        void content_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_viewPortBorder != null)
                _viewPortBorder.Clip = getBorderGeometry(_viewPortBorder as Border);
        }

        /// <summary>
        /// Lines are redrawn when the content size changes, since their length depends on it.
        /// </summary>
        void _contentPresenter_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.ShowTreeLines || this.TreeLineStyle != TreeViewLineStyles.None)
                drawChildrenLines();

        }
        /// <summary>
        /// Set on the first size change of the layout root; it gates load on demand, tree line
        /// removal, line drawing and the tooltip.
        /// </summary>
        internal bool _loadingComplete;
        /// <summary>
        /// Set when the finished-loading timer fires, 1000 milliseconds after _loadingComplete.
        /// </summary>
        internal bool _finishedLoading;
        DispatcherTimer _finishedLoadingTimer;
        static int _finishedLoadingWait = 1000;

        internal event EventHandler FinishedLoading;

        /// <summary>
        /// The first call marks loading complete, starts the finished-loading timer and replays the
        /// load-on-demand and busy-indicator handlers that were waiting for layout. Every call
        /// refreshes the tree lines.
        /// </summary>
        void _nodeLayoutRoot_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // only the loading is complete when the layout is completely done - this will allow the new nodes to be added without flickering
            if (!_loadingComplete)
            {
                _loadingComplete = true;
                if (_finishedLoadingTimer == null)
                {
                    _finishedLoadingTimer = new DispatcherTimer();
                    _finishedLoadingTimer.Tick += _finishedLoadingTimer_Tick;
                }
                _finishedLoadingTimer.Interval = TimeSpan.FromMilliseconds(_finishedLoadingWait);
                _finishedLoadingTimer.Start();
                OnIsLoadOnDemandEnabledChanged();
                OnIsBusyIndicatorVisibleChanged();
            }
            OnTreeLineStyleChanged();
        }

        /// <summary>
        /// One-shot: the timer is stopped, unhooked and dropped before FinishedLoading is raised.
        /// </summary>
        void _finishedLoadingTimer_Tick(object sender, EventArgs e)
        {

            _finishedLoadingTimer.Stop();
            _finishedLoadingTimer.Tick -= _finishedLoadingTimer_Tick;
            _finishedLoadingTimer = null;
            OnFinishedLoading();
        }

        private void OnFinishedLoading()
        {
            _finishedLoading = true;
            if (FinishedLoading != null)
                FinishedLoading(this, new EventArgs());
        }

        /// <summary>
        /// Builds a closed clockwise outline matching the border's corner radii, or returns null
        /// when the border has no size yet. For 100 by 50 with radius 5 on every corner, the path
        /// runs from (5,0) to (95,0), arcs to (100,5), goes down to (100,45), arcs to (95,50), runs
        /// along to (5,50), arcs to (0,45), goes up to (0,5) and arcs back to (5,0).
        /// </summary>
        Geometry getBorderGeometry(Border myBorder)
        {
            double w = myBorder.ActualWidth;
            double h = myBorder.ActualHeight;
            if (w > 0 && h > 0)
            {
                PathFigure pathFigure = new PathFigure { IsClosed = true, StartPoint = new Point(myBorder.CornerRadius.TopLeft, 0) };
                pathFigure.Segments.Add(new LineSegment { Point = new Point(w - myBorder.CornerRadius.TopRight, 0) });
                pathFigure.Segments.Add(new ArcSegment { Point = new Point(w, myBorder.CornerRadius.TopRight), Size = new Size(myBorder.CornerRadius.TopRight, myBorder.CornerRadius.TopRight), SweepDirection = SweepDirection.Clockwise });

                pathFigure.Segments.Add(new LineSegment { Point = new Point(w, h - myBorder.CornerRadius.BottomRight) });
                pathFigure.Segments.Add(new ArcSegment { Point = new Point(w - myBorder.CornerRadius.BottomRight, h), Size = new Size(myBorder.CornerRadius.BottomRight, myBorder.CornerRadius.BottomRight), SweepDirection = SweepDirection.Clockwise });

                pathFigure.Segments.Add(new LineSegment { Point = new Point(myBorder.CornerRadius.BottomLeft, h) });
                pathFigure.Segments.Add(new ArcSegment { Point = new Point(0, h - myBorder.CornerRadius.BottomLeft), Size = new Size(myBorder.CornerRadius.BottomLeft, myBorder.CornerRadius.BottomLeft), SweepDirection = SweepDirection.Clockwise });

                pathFigure.Segments.Add(new LineSegment { Point = new Point(0, myBorder.CornerRadius.TopLeft) });
                pathFigure.Segments.Add(new ArcSegment { Point = new Point(myBorder.CornerRadius.TopLeft, 0), Size = new Size(myBorder.CornerRadius.TopLeft, myBorder.CornerRadius.TopLeft), SweepDirection = SweepDirection.Clockwise });

                PathGeometry geo = new PathGeometry();
                geo.Figures.Add(pathFigure);

                return geo;
            }
            return null;
        }

        #region CornerRadius

        private static void OnInnerCornerRadiusPropertyChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
        {

            TreeView tv = d as TreeView;

            if (tv != null)
                tv.OnPropertyChanged("InnerCornerRadius");
        }

        public static readonly DependencyProperty InnerCornerRadiusProperty = DependencyProperty.Register("InnerCornerRadius", typeof(CornerRadius), typeof(TreeView), new PropertyMetadata(new PropertyChangedCallback(OnInnerCornerRadiusPropertyChanged)));

        /// <summary>
        /// Reads as a zero radius when GetValue returns null.
        /// </summary>
        public CornerRadius InnerCornerRadius
        {
            get
            {
                object r = GetValue(InnerCornerRadiusProperty);
                if (r != null)
                    return (CornerRadius)r;
                return new CornerRadius(0);
            }
            set
            {
                SetValue(InnerCornerRadiusProperty, value);
            }
        }

        private static void OnCornerRadiusPropertyChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
        {

            TreeView tv = d as TreeView;

            if (tv != null)
                tv.OnPropertyChanged("CornerRadius");
        }

        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(TreeView), new PropertyMetadata(new PropertyChangedCallback(OnCornerRadiusPropertyChanged)));

        /// <summary>
        /// Reads as a zero radius when GetValue returns null.
        /// </summary>
        public CornerRadius CornerRadius
        {
            get
            {
                object r = GetValue(CornerRadiusProperty);
                if (r != null)
                    return (CornerRadius)r;
                return new CornerRadius(0);
            }
            set
            {
                SetValue(CornerRadiusProperty, value);
            }
        }
        #endregion
        #region BorderThickness

        /// <summary>
        /// Defaults to 1 on every side.
        /// </summary>
        public Thickness BorderThickness
        {
            get { return (Thickness)GetValue(BorderThicknessProperty); }
            set { SetValue(BorderThicknessProperty, value); }
        }

        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness", typeof(Thickness), typeof(TreeView), new PropertyMetadata(new Thickness(1), OnBorderThicknessPropertyChanged));

        private static void OnBorderThicknessPropertyChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
        {
            // protect against setting the BorderThickness to a value that is not supported yet
            TreeView tv = d as TreeView;
            Thickness bt = ((Thickness)(e.NewValue));
            // Has an effect only once the template has supplied the root border.
            if (tv != null && tv._rootBorder != null)
            {
                Thickness supported = new Thickness();

                bool issue = false;
                if (bt.Bottom < 1.0)
                {
                    supported.Bottom = bt.Bottom;
                    issue = true;
                }
                else
                    supported.Bottom = 1.0;
                if (bt.Top < 1.0)
                {
                    supported.Top = bt.Top;
                    issue = true;
                }
                else
                    supported.Top = 1.0;
                if (bt.Left < 1.0)
                {
                    supported.Left = bt.Left;
                    issue = true;
                }
                else
                    supported.Left = 1.0;
                if (bt.Right < 1.0)
                {
                    supported.Right = bt.Right;
                    issue = true;
                }
                else
                    supported.Right = 1.0;
                if (issue)
                {
                    tv._rootBorder.BorderThickness = ((Thickness)(e.NewValue));
                    tv.OnPropertyChanged("BorderThickness");
                }
            }
        }


        #region HeaderBackground

        private static void OnHeaderBackgroundPropertyChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
        {

            TreeView tv = d as TreeView;

            if (tv != null)
                tv.OnPropertyChanged("HeaderBackground");
        }

        public static readonly DependencyProperty HeaderBackgroundProperty = DependencyProperty.Register("HeaderBackground", typeof(Brush), typeof(TreeView), new PropertyMetadata(new PropertyChangedCallback(OnHeaderBackgroundPropertyChanged)));

        /// <summary>
        /// Reads as a new black brush when no value is set.
        /// </summary>
        public Brush HeaderBackground
        {
            get
            {
                object r = GetValue(HeaderBackgroundProperty);
                if (r != null)
                    return (Brush)r;
                return new SolidColorBrush(Colors.Black);
            }
            set
            {
                SetValue(HeaderBackgroundProperty, value);
            }
        }
        #endregion
        #endregion
        #region HeaderVisibility


        private static void OnHeaderVisibilityPropertyChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
        {

            TreeView tv = d as TreeView;

            if (tv != null)
                tv.OnPropertyChanged("HeaderVisibility");
        }

        public static readonly DependencyProperty HeaderVisibilityProperty = DependencyProperty.Register("HeaderVisibility", typeof(Visibility), typeof(TreeView), new PropertyMetadata(new PropertyChangedCallback(OnHeaderVisibilityPropertyChanged)));

        /// <summary>
        /// Reads as Collapsed when no value is set; SoaData maps it to and from a boolean.
        /// </summary>
        public Visibility HeaderVisibility
        {
            get
            {
                object r = GetValue(HeaderVisibilityProperty);
                if (r != null)
                    return (Visibility)r;
                return Visibility.Collapsed;
            }
            set
            {
                SetValue(HeaderVisibilityProperty, value);
            }
        }

        #endregion HeaderVisibility

        #region NodeExpanded event handlers

        /// <summary>
        /// Raises NodeExpanded. With ExpandSinglePath on, it then collapses every expanded sibling
        /// of each node in the expanded node's nodeAncestry, so only one path stays open;
        /// root-level siblings are found through the tree.
        /// </summary>
        internal void OnNodeExpanded(TreeViewNodeEventArgs e)
        {
            if (this.NodeExpanded != null)
                this.NodeExpanded(this, e);

            // Only an expansion that actually left the node expanded triggers the collapse.
            if (this.ExpandSinglePath && e.Node.IsExpanded)
            {
                BaseTreeViewNode parent;

                foreach (TreeViewNode ancestor in e.Node.nodeAncestry)
                {
                    parent = ancestor.ParentNode;

                    if (parent == null)
                        parent = ancestor.ParentTreeView;

                    if (parent != null)
                    {
                        foreach (TreeViewNode sibling in parent.Items)
                        {
                            if (sibling != ancestor && sibling.IsExpanded == true)
                            {
                                sibling.IsExpanded = false;
                            }
                        }
                    }
                }
            }
        }

        #endregion NodeExpand event handlers

        #region NodeCollapsed event handlers

        internal void OnNodeCollapsed(TreeViewNodeEventArgs e)
        {
            if (this.NodeCollapsed != null)
                this.NodeCollapsed(this, e);
        }

        #endregion NodeCollapsed event handlers

        #region BeforeNodeExpanded event Handlers

        internal void OnBeforeNodeExpanded(TreeViewNodeCancelEventArgs e)
        {
            if (this.BeforeNodeExpand != null)
                this.BeforeNodeExpand(this, e);
        }

        #endregion BeforeNodeExpanded event Handlers

        #region BeforeNodeCollapsed event Handlers

        internal void OnBeforeNodeCollapsed(TreeViewNodeCancelEventArgs e)
        {
            if (this.BeforeNodeCollapsed != null)
                this.BeforeNodeCollapsed(this, e);
        }

        #endregion BeforeNodeCollapsed event Handlers

        #region XML
        /// <summary>
        /// Occurs when the XML into the TreeView has changed.
        /// </summary>
        public event EventHandler XmlLoaded;

        /// <summary>
        /// Moves the converted nodes from the helper's root into this tree. The loop always takes
        /// index 0 because each removal shifts the rest down, and the count is read beforehand.
        /// Each node is marked as XML-bound so a later source change can remove exactly these
        /// nodes.
        /// </summary>
        private void xbh_XmlLoaded(object sender, RoutedEventArgs e)
        {
            BaseTreeViewNode bt = (BaseTreeViewNode)((XmlBindingHelper)sender).ConvertXml(null);
            var c = bt.Items.Count;
            for (int i = 0; i < c; i++)
            {
                var btn = bt.Items[0];
                bt.Items.RemoveAt(0);
                if (btn is TreeViewNode)
                    (btn as TreeViewNode).SourceType = TreeViewNodeSourceTypes.XmlBinding;
                this.Items.Add(btn);
            }
            // Layout is updated before XmlLoaded, so handlers see the new nodes already laid out.
            this.UpdateLayout();


            if (XmlLoaded != null)
                XmlLoaded(this, new EventArgs());
        }

        /// <summary>
        /// The current loader, replaced on every source change.
        /// </summary>
        private XmlBindingHelper _xmlBinder;

        public string XmlBindingSource
        {
            get
            {
                return GetValue(XmlBindingSourceProperty) as string;
            }
            set
            {
                SetValue(XmlBindingSourceProperty, value);
            }
        }

        /// <summary>
        /// Changing the source reloads the XML nodes through OnXmlBindingSourceChanged.
        /// </summary>
        public static readonly DependencyProperty XmlBindingSourceProperty = DependencyProperty.Register("XmlBindingSource", typeof(string), typeof(TreeView), new PropertyMetadata(OnXmlBindingSourcePropertyChanged));

        #region CustomAttributeMapping

        private static void OnCustomAttributeMappingPropertyChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
        {
            TreeView tv = d as TreeView;

            if (tv != null)
                tv.OnPropertyChanged("CustomAttributeMapping");
        }

        /// <summary>
        /// Resource key of a CustomAttributeMappingCollection in this control's Resources, read
        /// when XML is loaded.
        /// </summary>
        public string CustomAttributeMapping
        {
            get { return (string)GetValue(CustomAttributeMappingProperty); }
            set { SetValue(CustomAttributeMappingProperty, value); }
        }

        public static readonly DependencyProperty CustomAttributeMappingProperty = DependencyProperty.Register("CustomAttributeMapping", typeof(string), typeof(TreeView), new PropertyMetadata(OnCustomAttributeMappingPropertyChanged));

        #endregion CustomAttributeMapping
        #region CustomNodeMapping

        private static void OnCustomNodeMappingPropertyChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
        {
            TreeView tv = d as TreeView;

            if (tv != null)
                tv.OnPropertyChanged("CustomNodeMapping");
        }

        /// <summary>
        /// Resource key of a CustomNodeMappingCollection in this control's Resources, read when XML
        /// is loaded.
        /// </summary>
        public string CustomNodeMapping
        {
            get { return (string)GetValue(CustomNodeMappingProperty); }
            set { SetValue(CustomNodeMappingProperty, value); }
        }

        public static readonly DependencyProperty CustomNodeMappingProperty = DependencyProperty.Register("CustomNodeMapping", typeof(string), typeof(TreeView), new PropertyMetadata(OnCustomNodeMappingPropertyChanged));

        #endregion CustomNodeMapping



        private static void OnXmlBindingSourcePropertyChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
        {
            TreeView tv = d as TreeView;

            if (tv != null)
            {
                tv.OnXmlBindingSourceChanged();
                tv.OnPropertyChanged("XmlBindingSource");
            }
        }

        /// <summary>
        /// Reloads nodes from XmlBindingSource. It does nothing before the template is applied,
        /// since OnApplyTemplate calls it again then. Mapping names are resource keys in this
        /// control's Resources.
        /// </summary>
        private void OnXmlBindingSourceChanged()
        {
            if (XmlBindingSource != null && _nodeLayoutRoot != null)
            {
                CustomAttributeMappingCollection attrMap = null;
                if (CustomAttributeMapping != null)
                    attrMap = (CustomAttributeMappingCollection)Resources[CustomAttributeMapping];

                CustomNodeMappingCollection nodeMap = null;
                if (CustomNodeMapping != null)
                    nodeMap = (CustomNodeMappingCollection)Resources[CustomNodeMapping];
                // Unhooking the old loader keeps a load still running on it from adding its nodes.
                if (_xmlBinder != null)
                {
                    _xmlBinder.XmlLoaded -= new RoutedEventHandler(xbh_XmlLoaded);
                }

                // Walks backward so that detaching does not shift items not yet visited. Only
                // nodes from earlier XML loads are removed, and every item must be a TreeViewNode.
                for (int i = this.Items.Count - 1; i > -1; i--)
                {
                    if ((this.Items[i] as TreeViewNode).SourceType == TreeViewNodeSourceTypes.XmlBinding)
                    {
                        (this.Items[i] as TreeViewNode).Detach();
                    }
                }
                _xmlBinder = new XmlBindingHelper();
                _xmlBinder.NodeMap = nodeMap;
                _xmlBinder.AttrMap = attrMap;
                _xmlBinder.XmlLoaded -= new RoutedEventHandler(xbh_XmlLoaded);
                _xmlBinder.XmlLoaded += new RoutedEventHandler(xbh_XmlLoaded);

                _xmlBinder.LoadXmlFile(XmlBindingSource);

            }
        }

        #endregion XML


        /// <summary>
        /// The node whose tooltip is open; OnMouseMove closes the tooltip once the pointer leaves
        /// it.
        /// </summary>
        TreeViewNode _toolTippedNode;

        /// <summary>
        /// Opens the tooltip over a node's header only after layout, with no button held, outside
        /// edit mode, and when it is not already open for that node.
        /// </summary>
        internal void OpenTextOverflowToolTip(TreeViewNode node)
        {
            if (this.ShowTextOverflowToolTip && _loadingComplete == true && isMouseDown == false
            && _toolTipPopup != null && (_toolTipPopup.Child as ContentControl != null)
            && !node.IsInEditMode && _toolTippedNode != node)
            {
                try
                {
                    Point headerPosition = (node._HeaderControl as FrameworkElement).PositionRelativeTo(_nodeLayoutRoot);

                    (_toolTipPopup.Child as ContentControl).Content = node.Text;
                    (_toolTipPopup.Child as ContentControl).UpdateLayout();
                    // Centres the tooltip on the header, less an 11-pixel offset: header top 40,
                    // header height 20 and tooltip height 18 give floor(40 + 10 - 9 - 3 - 8) = 30.
                    // An unmeasured tooltip sits 3 pixels above the header top.
                    if ((_toolTipPopup.Child as ContentControl).ActualHeight > 0)
                        _toolTipPopup.VerticalOffset = Math.Floor(headerPosition.Y + (node._HeaderControl as FrameworkElement).ActualHeight / 2
                                - (_toolTipPopup.Child as ContentControl).ActualHeight / 2
                                - 3
                                - 8);
                    else
                        _toolTipPopup.VerticalOffset = headerPosition.Y - 3;
                    _toolTipPopup.HorizontalOffset = headerPosition.X - 2;
                    var e = new TreeViewBeforeTextOverflowToolTipShownCancelEventArgs(node, _toolTipPopup);
                    // Cancel starts true for headers that are not plain strings; a
                    // BeforeTextOverflowToolTipShown handler can change it either way.
                    e.Cancel = !(node.Header is string);

                    if (this.BeforeTextOverflowToolTipShown != null)
                        this.BeforeTextOverflowToolTipShown(this, e);

                    if (e.Cancel == true)
                        return;

                    _toolTipPopup.IsOpen = true;
                    _toolTippedNode = node;
                    // Each handler is removed before being added, so repeated openings do not
                    // stack subscriptions.
                    Utils.MouseWheel.Moved -= new EventHandler<Utils.MouseWheelEventArgs>(MouseWheel_Moved);
                    Utils.MouseWheel.Moved += new EventHandler<Utils.MouseWheelEventArgs>(MouseWheel_Moved);

                    (_toolTipPopup.Child as FrameworkElement).MouseMove -= new MouseEventHandler(toolTip_MouseMove);
                    (_toolTipPopup.Child as FrameworkElement).MouseMove += new MouseEventHandler(toolTip_MouseMove);

                    (_toolTipPopup.Child as FrameworkElement).MouseLeftButtonDown -= new MouseButtonEventHandler(toolTip_MouseLeftButtonDown);
                    (_toolTipPopup.Child as FrameworkElement).MouseLeftButtonDown += new MouseButtonEventHandler(toolTip_MouseLeftButtonDown);

                }
                catch { }
            }
        }

        private void MouseWheel_Moved(object sender, Utils.MouseWheelEventArgs e)
        {
            CloseTextOverflowToolTip();
        }

        /// <summary>
        /// The wheel handler is unhooked only when a tooltip was open.
        /// </summary>
        internal void CloseTextOverflowToolTip()
        {
            if (_toolTipPopup != null)
            {
                if (_toolTipPopup.IsOpen)
                {
                    _toolTipPopup.IsOpen = false;
                    Utils.MouseWheel.Moved -= new EventHandler<Utils.MouseWheelEventArgs>(MouseWheel_Moved);
                }
            }
        }


        /// <summary>
        /// Defaults to true.
        /// </summary>
        public bool ShowTextOverflowToolTip
        {
            get { return (bool)GetValue(ShowTextOverflowToolTipProperty); }
            set { SetValue(ShowTextOverflowToolTipProperty, value); }
        }

        public static readonly DependencyProperty ShowTextOverflowToolTipProperty = DependencyProperty.Register("ShowTextOverflowToolTip", typeof(bool), typeof(TreeView), new PropertyMetadata(true, OnShowTextOverflowToolTipPropertyChanged));

        private static void OnShowTextOverflowToolTipPropertyChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
        {
            TreeView tv = d as TreeView;
            if (tv != null)
                tv.OnPropertyChanged("ShowTextOverflowToolTip");
        }

        /// <summary>
        /// BeforeTextOverflowToolTipShown event fires when the node and tool tip need to be prepared for diplay.
        /// </summary>
        public event EventHandler<TreeViewBeforeTextOverflowToolTipShownCancelEventArgs> BeforeTextOverflowToolTipShown;


        /// <summary>
        /// A press on the tooltip is passed to the node's header handler, so the node beneath can
        /// be selected or dragged; the tooltip closes first.
        /// </summary>
        void toolTip_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) // handler for dragging from tooltip
        {

            CloseTextOverflowToolTip();
            if (_toolTippedNode != null)
            {

                _toolTippedNode.headerContent_OnMouseLeftButtonDown(sender, e);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Moves over the tooltip go to the tree, so a drag begun on the tooltip still starts.
        /// </summary>
        void toolTip_MouseMove(object sender, MouseEventArgs e)
        {
            OnMouseMove(e);
        }

        /// <summary>
        /// Keeps the selection in step with the items: removed nodes that were selected leave it,
        /// and added nodes that are already selected join it. Tree lines are refreshed for the new
        /// items.
        /// </summary>
        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (e.OldItems != null)
            {
                foreach (object item in e.OldItems)
                {
                    if (item != null && item is TreeViewNode && ((TreeViewNode)item).IsSelected == true)
                    {
                        _selectionRemove(item as TreeViewNode);
                    }
                }

            }
            if (e.NewItems != null)
            {
                foreach (object item in e.NewItems)
                {
                    if (item != null && item is TreeViewNode && ((TreeViewNode)item).IsSelected == true)
                    {
                        _selectionAdd(item as TreeViewNode);
                    }
                }
            }
            OnTreeLineStyleChanged();
        }

        /// <summary>
        /// Collects the template parts and wires their events. A missing RootElement ends setup
        /// early. ContentPresenter and ViewPort are required and throw MissingTemplateException if
        /// absent. ViewPortBorder is used without a check, while LoadingSpinner, VerticalLine and
        /// ToolTipPopup are optional.
        /// </summary>
        public override void OnApplyTemplate()
        {

            base.OnApplyTemplate();

            _nodeLayoutRoot = this.GetTemplateChild("RootElement") as Grid;
            if (_nodeLayoutRoot == null)
                return;

            // Removing before adding keeps a reapplied template from subscribing twice.
            _nodeLayoutRoot.SizeChanged -= new SizeChangedEventHandler(_nodeLayoutRoot_SizeChanged);
            _nodeLayoutRoot.SizeChanged += new SizeChangedEventHandler(_nodeLayoutRoot_SizeChanged);

            // Register for scrollable, the function checks whether or not this is performed
            if ((Utils.Tools.GetRootVisual()) != null)
                Utils.MouseWheel.EnableIScrollableOnly(Utils.Tools.GetRootVisual());

            Licensing.VerifyLicense(this);

            _rootBorder = this.GetTemplateChild("RootBorder") as Border;

            _contentPresenter = (this.GetTemplateChild("ContentPresenter") as ItemsPresenter);

            if (_contentPresenter == null)
                throw new Utils.MissingTemplateException("ContentPresenter");

            _contentPresenter.SizeChanged -= new SizeChangedEventHandler(_contentPresenter_SizeChanged);
            _contentPresenter.SizeChanged += new SizeChangedEventHandler(_contentPresenter_SizeChanged);

            _header = GetTemplateChild("TreeViewHeader") as ContentControl;
            if (_header != null)
                _header.Content = Header;

            _scrollViewer = this.GetTemplateChild("ViewPort") as ScrollViewer;


            if (_scrollViewer == null)
                throw new Utils.MissingTemplateException("ViewPort");
            _contentPresenter.SizeChanged -= new SizeChangedEventHandler(content_SizeChanged);
            _contentPresenter.SizeChanged += new SizeChangedEventHandler(content_SizeChanged);

            _viewPortBorder = this.GetTemplateChild("ViewPortBorder") as FrameworkElement;

            _viewPortBorder.SizeChanged -= new SizeChangedEventHandler(content_SizeChanged);
            _viewPortBorder.SizeChanged += new SizeChangedEventHandler(content_SizeChanged);

            // Without a spinner, the busy indicator cannot be shown.
            _loadingSpinner = this.GetTemplateChild("LoadingSpinner") as Spinner;

            //get vertical line. no need to draw children lines here, will do that at _nodeLayoutRoot_SizeChanged
            _vTreeLine = this.GetTemplateChild("VerticalLine") as Path;
            // get stroke dash attributes
            if (_vTreeLine != null)
                _defaultDottedVerticalLine = new StrokeDashAttributes(_vTreeLine);

            // Tree line style and stroke are applied to the new parts, and an XML source set
            // earlier is loaded now that the layout root exists.
            this.OnTreeLineStyleChanged();
            this.OnTreeLineStrokeChanged();

            this.OnXmlBindingSourceChanged();
            _toolTipPopup = this.GetTemplateChild("ToolTipPopup") as CommonPopup;
        }
    }
}
