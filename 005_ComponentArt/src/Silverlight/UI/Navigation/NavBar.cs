using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ComponentArt.Silverlight.UI.Utils;
using System.Windows.Media;
using ComponentArt.SOA.UI;
using System.ServiceModel;
using System.Collections.ObjectModel;

namespace ComponentArt.Silverlight.UI.Navigation
{
    /// <summary>
    /// NavBar is organized in accordion manner. Users can click on a NavBarItem to expand its NavBarItems.
    /// </summary>
    public class NavBar : BaseNavBarItem, IControl, IDisposable
    {
        #region private members
        private ItemsPresenter _itemsPresenter;
        private Panel _layoutRoot;
        private Border _itemsPresenterBorder;
        private Spinner _loadingSpinner;
        #endregion

        /// <summary>
        /// Initializes a new instance of the NavBar class.
        /// </summary>
        public NavBar()
        {
            DefaultStyleKey = typeof(NavBar);
            ExpandSingleGroup = true;
            FullExpand = true; 
        }

        #region event handling
        #region regular events

        /// <summary>
        /// Styles from the NavBar are applied only where the container has no style of its own.
        /// Header styles override whenever they are set.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            NavBarItem nbItem = element as NavBarItem;
            if (nbItem != null)
            {
                if (nbItem.Style == null)
                {
                    nbItem.Style = GroupItemStyle;
                    nbItem.ItemStyle = ItemStyle;
                }
                if (GroupItemHeaderStyle != null)
                {
                    nbItem.HeaderStyle = GroupItemHeaderStyle;
                }
                if (ItemHeaderStyle != null)
                {
                    nbItem.ItemHeaderStyle = ItemHeaderStyle;
                }

                // When the item is its own container nothing more is needed. Otherwise a raw item
                // becomes the header, and a bound item becomes the DataContext so templates can
                // bind to it.
                if (item != element)
                {
                    if (ItemsSource == null)
                    {
                        nbItem.Header = item;
                    }
                    else
                    {
                        nbItem.DataContext = item;
                    }
                }
            }
        }

        /// <summary>
        /// Occurs when an item (including child items) is about to be selected.
        /// </summary>
        public event EventHandler<NavBarItemCancelEventArgs> BeforeItemSelect;
        /// <summary>
        /// Occurs when a group item is about to be expanded.
        /// </summary>
        public event EventHandler<NavBarItemCancelEventArgs> BeforeGroupExpand;
        /// <summary>
        /// Occurs when a group item is expanded.
        /// </summary>
        public event EventHandler<NavBarItemEventArgs> GroupExpanded;
        /// <summary>
        /// Occurs when a group item is about to collapse.
        /// </summary>
        public event EventHandler<NavBarItemCancelEventArgs> BeforeGroupCollapse;
        /// <summary>
        /// Occurs when a group item has collapsed.
        /// </summary>
        public event EventHandler<NavBarItemEventArgs> GroupCollapsed;
        /// <summary>
        /// Occurs when an item (including child items) is selected.
        /// </summary>
        public event EventHandler<NavBarItemEventArgs> ItemSelected;
        /// <summary>
        /// Occurs when an item (including child items) is about to be unselected (losing the selected state).
        /// </summary>
        public event EventHandler<NavBarItemCancelEventArgs> BeforeItemUnselect;
        /// <summary>
        /// Occurs when an item (including child items) is unselected (loses the selected state).
        /// </summary>
        public event EventHandler<NavBarItemEventArgs> ItemUnselected;
        /// <summary>
        /// Occurs when the mouse enters an item (including child items).
        /// </summary>
        public event EventHandler<NavBarItemMouseEventArgs> ItemMouseEnter;
        /// <summary>
        /// Occurs when the mouse leaves an item (including child items).
        /// </summary>
        public event EventHandler<NavBarItemMouseEventArgs> ItemMouseLeave;
        /// <summary>
        /// Occurs when the mouse moves while being over an item (including item components of child items).
        /// </summary>
        public event EventHandler<NavBarItemMouseEventArgs> ItemMouseMove;
        /// <summary>
        /// Occurs when the left mouse button is pressed while the mouse pointer is on an item.
        /// </summary>
        public event EventHandler<NavBarItemMouseEventArgs> ItemMouseLeftButtonDown;
        /// <summary>
        /// Occurs when the left mouse button is released while the mouse pointer is on an item.
        /// </summary>
        public event EventHandler<NavBarItemMouseEventArgs> ItemMouseLeftButtonUp;

        internal void OnBeforeItemSelect(NavBarItemCancelEventArgs e)
        {
            if (BeforeItemSelect != null)
            {
                BeforeItemSelect(this, e);
            }
        }

        internal void OnBeforeItemUnselect(NavBarItemCancelEventArgs e)
        {
            if (BeforeItemUnselect != null)
            {
                BeforeItemUnselect(this, e);
            }
        }

        internal void OnItemSelected(NavBarItemEventArgs e)
        {
            if (ItemSelected != null)
            {
                ItemSelected(this, e);
            }
        }

        internal void OnItemUnselected(NavBarItemEventArgs e)
        {
            if (ItemUnselected != null)
            {
                ItemUnselected(this, e);
            }
        }

        internal void OnBeforeGroupExpand(NavBarItemCancelEventArgs e)
        {
            if (BeforeGroupExpand != null)
            {
                BeforeGroupExpand(this, e);
            }
        }

        internal void OnGroupExpanded(NavBarItemEventArgs e)
        {
            if (GroupExpanded != null)
            {
                GroupExpanded(this, e);
            }
        }

        internal void OnBeforeGroupCollapse(NavBarItemCancelEventArgs e)
        {
            if (BeforeGroupCollapse != null)
            {
                BeforeGroupCollapse(this, e);
            }
        }

        internal void OnGroupCollapsed(NavBarItemEventArgs e)
        {
            if (GroupCollapsed != null)
            {
                GroupCollapsed(this, e);
            }
        }

        internal void OnItemMouseEnter(NavBarItemMouseEventArgs e)
        {
            if (ItemMouseEnter != null)
            {
                ItemMouseEnter(this, e);
            }
        }

        internal void OnItemMouseLeave(NavBarItemMouseEventArgs e)
        {
            if (ItemMouseLeave != null)
            {
                ItemMouseLeave(this, e);
            }
        }

        internal void OnItemMouseMove(NavBarItemMouseEventArgs e)
        {
            if (ItemMouseMove != null)
            {
                ItemMouseMove(this, e);
            }
        }

        internal void OnItemMouseLeftButtonDown(NavBarItemMouseEventArgs e)
        {
            if (ItemMouseLeftButtonDown != null)
            {
                ItemMouseLeftButtonDown(this, e);
            }
        }

        internal void OnItemMouseLeftButtonUp(NavBarItemMouseEventArgs e)
        {
            if (ItemMouseLeftButtonUp != null)
            {
                ItemMouseLeftButtonUp(this, e);
            }
        }

        #endregion

        #region other events
        /// <summary>
        /// Occurs when a connected image property fails to load the image.
        /// </summary>
        public event EventHandler<NavBarImageFailedEventArgs> ImageFailed = delegate { };

        /// <summary>
        /// A subscribed handler takes over the failure. With no handler, the failure is raised as
        /// an exception naming the item, or the NavBar when there is no item.
        /// </summary>
        internal void OnImageLoadFailed(NavBarImageFailedEventArgs e)
        {
            if (ImageFailed != null)
            {
                ImageFailed(this, e);
                return;
            }
            if (e.Item != null)
            {
                throw new InvalidOperationException(string.Format("NavBarItem '{0}' failed to load the image from '{1}'.", e.Item, e.SourceUri), e.Args.ErrorException);
            }
            throw new InvalidOperationException(string.Format("NavBar '{0}' failed to load the image from '{1}'.", this, e.SourceUri), e.Args.ErrorException);
        }

        /// <summary>
        /// Occurs when Xml data loading completed via Xml Data Binding.
        /// </summary>
        public event EventHandler XmlLoaded;
        /// <summary>
        /// Occurs when a SOA request is about to be dispatched.
        /// </summary>
        public event EventHandler<NavBarSoaRequestCancelEventArgs> BeforeSoaRequestSent;
        /// <summary>
        /// Occurs when a SOA response is about to be processed.
        /// </summary>
        public event EventHandler<NavBarSoaResponseCancelEventArgs> BeforeSoaResponseProcessed;
        /// <summary>
        /// Occurs when a SOA response has been processed.
        /// </summary>
        public event EventHandler<NavBarSoaResponseEventArgs> SoaResponseProcessed;
        /// <summary>
        /// Occurs when a SOA request fails.
        /// </summary>
        public event EventHandler<NavBarSoaRequestFailedEventArgs> SoaRequestFailed;
        #endregion
        #endregion

        #region Public properties
        #region property: SelectedNavBarItem
        /// <summary>
        /// Only leaf items can be selected. The previous item is deselected first, and SelectedItem
        /// is kept in step as the data object behind the container.
        /// </summary>
        public NavBarItem SelectedNavBarItem
        {
            get {
                return _selectedNavBarItem; 
            }
            set {
                // Reassigning the same item is a no-op and raises no change notification.
                if (_selectedNavBarItem == value)
                {
                    return;
                }
                
                if (_selectedNavBarItem != null)
                {
                    _selectedNavBarItem.IsSelected = false;
                }
                
                // Clearing the selection returns without raising PropertyChanged.
                if (value == null)
                {
                    // de-select case
                    _selectedItem = null;
                    _selectedNavBarItem = null;
                    return;
                }
                else
                {
                    if (value != null && value.IsGroup)
                    {
                        throw new ArgumentException("Group items cannot be assigned to SelectedNavBarItem property.");
                    }

                    _selectedNavBarItem = value;

                    // selection case
                    _selectedItem = _selectedNavBarItem.ParentBaseItem.ItemContainerMapper.ItemFromContainer(_selectedNavBarItem);
                    _selectedNavBarItem.IsSelected = true;
                }
                OnPropertyChanged("SelectedNavBarItem");
                OnPropertyChanged("SelectedItem");
            }
        }
        #endregion

        #region property: SelectedItem
        /// <summary>
        /// Looks up the data object one level deep, among each group's items. Assigning a group
        /// object, or an object found nowhere, throws after the old selection has already been
        /// cleared.
        /// </summary>
        public object SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                if (_selectedNavBarItem != null)
                {
                    _selectedNavBarItem.IsSelected = false;
                }
                
                if (value == null)
                {
                    _selectedItem = null;
                    _selectedNavBarItem = null;
                }
                else
                {
                    // Search all children items to find the item
                    foreach (NavBarItem kid in this.NavBarItems)
                    {
                        if (kid.Items.Contains(value))
                        {
                            _selectedItem = value;
                            // The container may not be generated yet, in which case only the data
                            // object is recorded.
                            _selectedNavBarItem = kid.ItemContainerMapper.ContainerFromItem(value);
                            if (_selectedNavBarItem != null)
                            {
                                _selectedNavBarItem.IsSelected = true;
                            }

                            OnPropertyChanged("SelectedItem");
                            OnPropertyChanged("SelectedNavBarItem");
                            return; // found and set the new selected item
                        }
                    }

                    // still couldn't find assigned value option 1: the value is group item
                    if (Items.Contains(value))
                    {
                        throw new ArgumentException("Group items cannot be assigned to SelectedItem property.");
                    }

                    // assigned value option 2: the value is undeterminable
                    throw new ArgumentException("Assigned selected item cannot be found within the NavBar");
                }
            }
        }
        #endregion

        #region property: BaseIconSource
        /// <summary>
        /// The base icon source that provides the source for the image at the front of each item, but can be overwritten by its IconExpandedSource and IconOpenSource property.
        /// </summary>
        public Uri BaseIconSource
        {
            get { return (Uri)GetValue(BaseIconSourceProperty); }
            set { SetValue(BaseIconSourceProperty, value); }
        }
        
        private static void OnBaseIconSourcePropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            NavBar sampleNavBar = dpObj as NavBar;
            if (sampleNavBar != null)
            {
                sampleNavBar.OnPropertyChanged("BaseIconSource");
            }
        }
        #endregion

        #region property: XmlBindingSource
        /// <summary>
        /// The helper builds a temporary NavBar. Its items are moved into this control and tagged
        /// as XML items so that a later source change can remove exactly these.
        /// </summary>
        private void xbh_XmlLoaded(object sender, RoutedEventArgs e)
        {
            NavBar myNavBar = (NavBar)((XmlBindingHelper)sender).ConvertXml(null);
            int j = myNavBar.Items.Count;

            for (int i = 0; i < j; i++)
            {
                // Always takes index 0 because each RemoveAt shifts the rest down. An item must be
                // detached from the temporary NavBar before it can be added here.
                NavBarItem newNavBarItem = myNavBar.Items[0] as NavBarItem;
                myNavBar.Items.RemoveAt(0);
                newNavBarItem.SourceType = NavBarItemSourceTypes.XmlBinding;
                Items.Add(newNavBarItem);
            }

            if (XmlLoaded != null)
            {
                XmlLoaded(this, new EventArgs());
            }
        }

        /// <summary>
        /// If this string is not empty, the NavBar bind data from this Xml source. 
        /// When user sets this property, NavBar creates NavBarItems from the specified XML bindingresource, generates an Items collection for each NavBarItem, and configures the Header property of each NavBarItem.
        /// </summary>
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
        public static readonly DependencyProperty XmlBindingSourceProperty = DependencyProperty.Register("XmlBindingSource", typeof(string), typeof(NavBar), new PropertyMetadata(new PropertyChangedCallback(OnXmlBindingSourcePropertyChanged)));

        private static void OnCustomAttributeMappingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NavBar sampleNavBar = d as NavBar;
            if (sampleNavBar != null)
            {
                sampleNavBar.OnPropertyChanged("CustomAttributeMapping");
            }
        }
        public string CustomAttributeMapping
        {
            get { return (string)GetValue(CustomAttributeMappingProperty); }
            set { SetValue(CustomAttributeMappingProperty, value); }
        }
        public static readonly DependencyProperty CustomAttributeMappingProperty = DependencyProperty.Register("CustomAttributeMapping", typeof(string), typeof(NavBar), new PropertyMetadata(new PropertyChangedCallback(OnCustomAttributeMappingPropertyChanged)));

        private static void OnCustomNodeMappingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NavBar sampleNavBar = d as NavBar;
            if (sampleNavBar != null)
            {
                sampleNavBar.OnPropertyChanged("CustomNodeMapping");
            }
        }
        public string CustomNodeMapping
        {
            get { return (string)GetValue(CustomNodeMappingProperty); }
            set { SetValue(CustomNodeMappingProperty, value); }
        }
        public static readonly DependencyProperty CustomNodeMappingProperty = DependencyProperty.Register("CustomNodeMapping", typeof(string), typeof(NavBar), new PropertyMetadata(new PropertyChangedCallback(OnCustomNodeMappingPropertyChanged)));

        private static void OnXmlBindingSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NavBar sampleNavBar = d as NavBar;
            if (sampleNavBar != null)
            {
                sampleNavBar.OnXmlBindingSourceChanged();
            }
        }
        /// <summary>
        /// Runs only after the first layout. Before that, the value is just stored and applied from
        /// _layoutRoot_SizeChanged.
        /// </summary>
        private void OnXmlBindingSourceChanged()
        {
            if (_loadingComplete && XmlBindingSource != null)
            {
                CustomAttributeMappingCollection caMap = null;
                if (CustomAttributeMapping != null)
                {
                    // The mapping names are resource keys in this control's Resources. A key that
                    // resolves to the wrong type throws InvalidCastException.
                    caMap = (CustomAttributeMappingCollection)Resources[CustomAttributeMapping];
                }
                CustomNodeMappingCollection cnMap = null; 
                if (CustomNodeMapping != null)
                {
                    cnMap = (CustomNodeMappingCollection)Resources[CustomNodeMapping];
                }

                // Detaches the previous helper so a load still in flight cannot add its items
                // after the new source is set.
                if (_xmlBinder != null)
                    _xmlBinder.XmlLoaded -= new RoutedEventHandler(xbh_XmlLoaded);

                // Walks backwards so RemoveAt does not shift the items still to be visited. Only
                // XML-created items are removed; items added by other means stay.
                for (int i = NavBarItems.Count - 1; i > -1; i--)
                {
                    if (NavBarItems[i].SourceType == NavBarItemSourceTypes.XmlBinding)
                    {
                        NavBarItems.RemoveAt(i);
                    }
                }

                _xmlBinder = new XmlBindingHelper();
                _xmlBinder.NodeMap = cnMap;
                _xmlBinder.AttrMap = caMap;
                _xmlBinder.XmlLoaded += new RoutedEventHandler(xbh_XmlLoaded);
                _xmlBinder.LoadXmlFile(XmlBindingSource);
            }
            OnPropertyChanged("XmlBindingSource");
        }
        #endregion
        #region property: Load On Demands

        /// <summary>
        /// Occurs when a load on demand is about to be fired.
        /// </summary>
        public event EventHandler<NavBarItemCancelLoadOnDemandEventArgs> LoadOnDemand;
        /// <summary>
        /// Occurs when a load on demand is prematurely cancelled by the server.
        /// </summary>
        public event EventHandler<NavBarItemEventArgs> LoadOnDemandCancelled;
        internal void OnLoadOnDemandCancelled(NavBarItemEventArgs e)
        {
            if (LoadOnDemandCancelled != null)
            {
                LoadOnDemandCancelled(this, e);
            }
        }
        /// <summary>
        /// A load already showing the busy indicator is not started again. An item-level service
        /// URL takes precedence over the control's URL. With neither URL set, the LoadOnDemand
        /// event is raised so the host can supply items itself.
        /// </summary>
        internal void OnLoadOnDemand(NavBarItemCancelLoadOnDemandEventArgs e)
        {
            if (IsBusyIndicatorVisible)
            {
                return;
            }

            if (e.Item != null && !string.IsNullOrEmpty(e.Item.SoaServiceUrl))
            {
                string url = e.Item.SoaServiceUrl;
                //send a soa request of GetItems here
            }
            else if (!string.IsNullOrEmpty(SoaServiceUrl))
            {
                string url = SoaServiceUrl;
                //send a soa request of GetItems here
            }
            else
            {
                if (LoadOnDemand != null)
                {
                    LoadOnDemand(this, e);
                }
                // A cancelled host load clears the item's busy indicator, since no response will
                // arrive to clear it. e.Item must be non-null on this path.
                if (e.Cancel)
                {
                    e.Item.IsBusyIndicatorVisible = false;
                }
                return;
            }
            // A null item means the root level is being loaded, so the request carries only the
            // control's tag.
            if (e.Item != null)
            {
                SendSoaRequest(new SoaNavBarGetItemsRequest()
                {
                    ParentGroup = e.Item.SoaData,
                    Tag = e.Item.SoaRequestTag
                });
            }
            else
            {
                SendSoaRequest(new SoaNavBarGetItemsRequest()
                {
                    Tag = this.SoaRequestTag
                });
            }
        }
        #endregion
        #region property: SoaData

        /// <summary>
        /// A fresh snapshot of the settings is built on each read, so editing the returned object
        /// does not change the control.
        /// </summary>
        public SoaNavBar SoaData
        {
            get
            {
                SoaNavBar soaData = new SoaNavBar();

                if (BaseIconSource != null)
                {
                    soaData.BaseIconSource = BaseIconSource.OriginalString;
                }
                soaData.ExpandSingleGroup = ExpandSingleGroup;
                soaData.Id = (string)GetValue(NameProperty);
                soaData.SoaServiceUrl = SoaServiceUrl;
                soaData.Tag = Tag;
                soaData.FullExpand = FullExpand;

                return soaData;
            }
            set
            {
                // Empty BaseIconSource and Id values leave the current values untouched, while
                // SoaServiceUrl and Tag are always overwritten.
                if (value == null)
                {
                    throw new ArgumentNullException("SoaData", "Parameter cannot be set to NULL");
                }
                if (!string.IsNullOrEmpty(value.BaseIconSource))
                {
                    BaseIconSource = new Uri(value.BaseIconSource, UriKind.RelativeOrAbsolute);
                }
                ExpandSingleGroup = value.ExpandSingleGroup;

                if (!string.IsNullOrEmpty(value.Id))
                {
                    SetValue(NameProperty, value.Id.ToString());
                }

                SoaServiceUrl = value.SoaServiceUrl;
                Tag = value.Tag;
            }
        }
        #endregion
        #region property: SOA propeties

        /// <summary>
        /// Gets or sets an object that contains custom data which is used in server-side event handlers in the Service Oriented Architecture (SOA) with the NavBar UI control. Typically, this property is used to pass information from the client (request) to the server (reply). Setting an object is optional.
        /// </summary>
        public override object SoaRequestTag
        {
            get { return GetValue(SoaRequestTagProperty); }
            set { SetValue(SoaRequestTagProperty, value); }
        }
        /// <summary>
        /// Identifies the SoaRequestTag dependency property.
        /// </summary>
        public static readonly DependencyProperty SoaRequestTagProperty = DependencyProperty.Register("SoaRequestTag", typeof(object), typeof(NavBar), null);

        /// <summary>
        /// Gets or sets a user-defined data object included in the response to the server, from specified client-side event handlers; or in the reply to the client, from the corresponding server-side event handler. This property will return a non-NULL value only for a request-response operation such as load on demand; it is set on the server and returned from the server to the client, to facilitate the request-response sequencing.
        /// </summary>
        public override object SoaResponseTag
        {
            get { return GetValue(SoaResponseTagProperty); }
            set { SetValue(SoaResponseTagProperty, value); }
        }
        /// <summary>
        /// Identifies the SoaResponseTag dependency property.
        /// </summary>
        public static readonly DependencyProperty SoaResponseTagProperty = DependencyProperty.Register("SoaResponseTag", typeof(object), typeof(NavBar), null);

        private bool isSoaServiceUrlValid
        {
            get
            {
                return !(string.IsNullOrEmpty(SoaServiceUrl));
            }
        }
        #endregion
        #region Custom Methods

        /// <summary>
        /// Initiates a Service Oriented Architecture (SOA) transaction from a client-side NavBar, to the server; sends a request to the server from the client.
        /// </summary>
        /// <param name="request">The request object which is to be carried from the client (sender) to the server (receiver) control.</param>
        public void SendSoaRequest(SoaNavBarRequest request)
        {
            // Fails before any network work when no URL is set.
            if (!isSoaServiceUrlValid)
            {
                throw new ArgumentNullException("SoaServiceUrl", "URL to the SOA.UI web service cannot be empty.");
            }
            Uri webServiceUri = new Uri(SoaServiceUrl, UriKind.RelativeOrAbsolute);
            // A relative URL is resolved against the application's source location.
            if (!webServiceUri.IsAbsoluteUri)
            {
                webServiceUri = new Uri(ComponentArt.Silverlight.UI.Utils.Tools.ApplicationSource, SoaServiceUrl);
            }
            NavBarSoaRequestCancelEventArgs ne = new NavBarSoaRequestCancelEventArgs(request);
            // IsBusyIndicatorVisible on the args defaults to true only when a handler exists, so a
            // handler can both cancel the request and suppress the indicator.
            if (BeforeSoaRequestSent != null)
            {
                ne.IsBusyIndicatorVisible = true;
                BeforeSoaRequestSent(this, ne);
                if (ne.Cancel)
                {
                    return;
                }
            }
            BasicHttpBinding soaBinding = new BasicHttpBinding();
            // Transport security is required for https endpoints. Plain http must use None, or the
            // binding rejects the address.
            if (webServiceUri.Scheme.ToLower() == "https")
            {
                soaBinding.Security.Mode = BasicHttpSecurityMode.Transport;
            }
            else
            {
                soaBinding.Security.Mode = BasicHttpSecurityMode.None;
            }
            // int.MaxValue, so large item trees are not rejected by the default message size
            // limit.
            soaBinding.MaxReceivedMessageSize = 2147483647; // 2GB
            // configure the SOA proxy
            EndpointAddress soaEndPointAddress = new EndpointAddress(webServiceUri.AbsoluteUri);
            SoaNavBarServiceClient soaClient = new SoaNavBarServiceClient(soaBinding, soaEndPointAddress);
            if (request is SoaNavBarGetItemsRequest)
            {
                SoaNavBarGetItemsRequest soaRequest = request as SoaNavBarGetItemsRequest;
                // The handler is removed again in soaClient_GetItemsCompleted, so each per-request
                // client holds no lasting reference to this control.
                soaClient.GetItemsCompleted += new EventHandler<GetItemsCompletedEventArgs>(soaClient_GetItemsCompleted);
                NavBarItem parentNavBarItem = soaRequest.ParentGroup != null ? GetItemFromSoaData(soaRequest.ParentGroup) : null;
                // The busy indicator goes on the group being loaded, or on the whole NavBar for a
                // root request.
                if (parentNavBarItem == null)
                {
                    IsBusyIndicatorVisible = ne.IsBusyIndicatorVisible;
                }
                else
                {
                    parentNavBarItem.IsBusyIndicatorVisible = ne.IsBusyIndicatorVisible;
                }
                // The request is passed as user state so the completion handler can find the
                // parent group again.
                soaClient.GetItemsAsync(soaRequest, request);
            }
            else
            {
                throw new NotImplementedException("This SOA.UI request type is currently not supported.");
            }
        }

        /// <summary>
        /// Returns the default item for a SoaNavBarItem.
        /// </summary>
        /// <param name="soaNavBarItem">The SoaNavBarItem for which to return the default item.</param>
        /// <returns>The default NavBarItem for the SoaNavBarItem argument if available.</returns>
        public static NavBarItem GetItemFromSoaData(SoaNavBarItem soaNavBarItem)
        {
            if (soaNavBarItem != null)
            {
                return soaNavBarItem.self;
            }
            return null;
        }

        /// <summary>
        /// Used when responding to a SOA request from the client side; changes are applied to the client-side NavBar control when the response is processed.
        /// </summary>
        /// <param name="response">The response object ready to be sent from the server to the client.</param>
        /// <param name="request">The original request from the client that is being responded to.</param>
        public void ProcessSoaResponse(SoaNavBarResponse response, SoaNavBarRequest request)
        {
            // A null response is ignored. Handlers of BeforeSoaResponseProcessed can cancel, in
            // which case nothing changes and any busy indicator stays on.
            if(response != null)
            {
                NavBarSoaResponseCancelEventArgs cancelArgs = new NavBarSoaResponseCancelEventArgs(request, response);
                if (BeforeSoaResponseProcessed != null)
                {
                    BeforeSoaResponseProcessed(this, cancelArgs);
                }
                if (cancelArgs.Cancel)
                {
                    return;
                }
                SoaResponseTag = response.Tag;

                IsBusyIndicatorVisible = false;

                NavBarSoaResponseEventArgs rargs = new NavBarSoaResponseEventArgs(request, response);
                if (response is SoaNavBarGetItemsResponse)
                {
                    SoaNavBarGetItemsResponse loadOnDemandResponse = response as SoaNavBarGetItemsResponse;
                    SoaNavBarGetItemsRequest loadOnDemandRequest = request as SoaNavBarGetItemsRequest;
                    BaseNavBarItem parentItem;
                    // Items go under the requesting group when it can still be resolved, otherwise
                    // under the NavBar root.
                    if (loadOnDemandRequest.ParentGroup != null && GetItemFromSoaData(loadOnDemandRequest.ParentGroup) != null)
                    {
                        parentItem = GetItemFromSoaData(loadOnDemandRequest.ParentGroup);
                    }
                    else
                    {
                        parentItem = this;
                    }
                    List<NavBarItem> newItems = new List<NavBarItem>();
                    _deserializeNewSoaItems(parentItem, loadOnDemandResponse.Items, newItems);

                    // Setting this true also turns the parent's busy indicator off through the
                    // IsLoadOnDemandCompleted setter.
                    parentItem.IsLoadOnDemandCompleted = true;
                    // Set responseTag 
                    parentItem.SoaResponseTag = response.Tag;
                    // A loaded group is marked selected, which expands it to show the new items.
                    if (parentItem is NavBarItem)
                    {
                        (parentItem as NavBarItem).IsSelected = true;
                    }
                    rargs.AffectedItems = newItems;
                }
                if (SoaResponseProcessed != null)
                {
                    SoaResponseProcessed(this, rargs);
                }
            }
        }
        /// <summary>
        /// On success the response is applied. Otherwise a cancellation or an error is reported
        /// against the parent group taken from the original request, which is null for root loads.
        /// </summary>
        private void soaClient_GetItemsCompleted(object sender, GetItemsCompletedEventArgs e)
        {
            if (sender is SoaNavBarServiceClient)
            {
                (sender as SoaNavBarServiceClient).GetItemsCompleted -= new EventHandler<GetItemsCompletedEventArgs>(soaClient_GetItemsCompleted);
            }
            // All three conditions are needed, because reading Result on a failed call can throw.
            if (!e.Cancelled && e.Error == null && e.Result != null)
            {
                ProcessSoaResponse(e.Result, e.UserState as SoaNavBarRequest);
                return;
            }

            NavBarItem parentGroup = null;
            if (e.UserState is SoaNavBarGetItemsRequest && (e.UserState as SoaNavBarGetItemsRequest).ParentGroup != null)
            {
                parentGroup = GetItemFromSoaData((e.UserState as SoaNavBarGetItemsRequest).ParentGroup);
            }
            if (e.Cancelled && e.UserState is SoaNavBarGetItemsRequest)
            {
                OnLoadOnDemandCancelled(new NavBarItemEventArgs(parentGroup));
            }

            if (e.Error != null)
            {
                OnSoaRequestFailed(e.UserState as SoaNavBarRequest, e.Error, parentGroup);
            }
        }
        /// <summary>
        /// Depth-first copy of the service's item tree. Each item is added to its parent before its
        /// own children are built, and every created item at any depth is collected in
        /// affectedItems.
        /// </summary>
        private void _deserializeNewSoaItems(BaseNavBarItem parentGroup, ObservableCollection<SoaNavBarItem> items, List<NavBarItem> affectedItems)
        {
            NavBarItem newItem;
            foreach (SoaNavBarItem soaType in items)
            {
                newItem = new NavBarItem();
                newItem.SoaData = soaType;

                parentGroup.NavBarItems.Add(newItem);
                if (affectedItems != null)
                {
                    affectedItems.Add(newItem);
                }
                if (soaType.Items != null && soaType.Items.Count > 0)
                {
                    _deserializeNewSoaItems(newItem, soaType.Items, affectedItems);
                }
            }
        }
        /// <summary>
        /// Clears the group's busy indicator, then reports the failure. With no SoaRequestFailed
        /// handler the error is thrown, wrapping the original exception.
        /// </summary>
        private void OnSoaRequestFailed(SoaNavBarRequest request, Exception error, NavBarItem parentGroup)
        {
            if (parentGroup != null)
            {
                parentGroup.IsBusyIndicatorVisible = false;
            }

            if (SoaRequestFailed != null)
            {
                SoaRequestFailed(this, new NavBarSoaRequestFailedEventArgs(request, error));
            }
            else
            {
                string method = "";
                if (request is SoaNavBarGetItemsRequest)
                {
                    method = "GetItems";
                }

                string errorMessage = string.Format("Error invoking a SOA.UI web service {0}, method {1}", SoaServiceUrl, method);
                if (parentGroup != null && !string.IsNullOrEmpty(parentGroup.Text))
                {
                    errorMessage = string.Format("{0} on the node {1}", errorMessage, parentGroup.Text);
                }
                throw new Exception(errorMessage, error);
            }
        }
        #endregion
        #region property: SoaServiceUrl

        /// <summary>
        /// Gets or sets the Uniform Resource Locator (URL) to the web service component that implements the ComponentArt.SOA.UI.SoaNavBarService SOA methods.
        /// </summary>
        public override string SoaServiceUrl
        {
            get { return (string)GetValue(SoaServiceUrlProperty); }
            // Empty or null clears the URL. Any other value must be a well-formed absolute or
            // relative URI.
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    if (!Uri.IsWellFormedUriString(value, UriKind.RelativeOrAbsolute))
                    {
                        throw new ArgumentException(string.Format("\"{0}\" is not a valid URL.", value), "NavBar.SoaServiceUrl");
                    }
                }
                SetValue(SoaServiceUrlProperty, value);
            }
        }

        private static void OnSoaServiceUrlPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NavBar navBar = d as NavBar;
            if (navBar != null)
            {
                navBar.OnSoaServiceUrlChanged();
                navBar.OnPropertyChanged("SoaServiceUrl");
            }
        }

        private void OnSoaServiceUrlChanged()
        {
            if (!string.IsNullOrEmpty(SoaServiceUrl) && !Uri.IsWellFormedUriString(SoaServiceUrl, UriKind.RelativeOrAbsolute))
            {
                throw new ArgumentException(string.Format("\"{0}\" is not a valid URL.", SoaServiceUrl), "SoaServiceUrl");
            }
        }

        /// <summary>
        /// Identifies the SoaServiceUrl dependency property.
        /// </summary>
        public static readonly DependencyProperty SoaServiceUrlProperty = DependencyProperty.Register("SoaServiceUrl", typeof(string), typeof(NavBar), new PropertyMetadata(new PropertyChangedCallback(OnSoaServiceUrlPropertyChanged)));

        /// <summary>
        /// Gets or sets whether the NavBar should invoke load on demand operations for new group children items. Load on demand may send a SOA.UI request.
        /// </summary>
        public override bool IsLoadOnDemandEnabled
        {
            get { return (bool)GetValue(IsLoadOnDemandEnabledProperty); }
            set { SetValue(IsLoadOnDemandEnabledProperty, value); }
        }

        static void OnIsLoadOnDemandEnabledPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs changeArgs)
        {
            NavBar navBar = d as NavBar;
            if (navBar != null)
            {
                navBar.OnIsLoadOnDemandEnabledChanged();
                navBar.OnPropertyChanged("IsLoadOnDemandEnabled");
            }
        }

        /// <summary>
        /// Starts the root load once, after the first layout, when load on demand is switched on. A
        /// host handler that cancels must let the busy indicator be cleared here.
        /// </summary>
        private void OnIsLoadOnDemandEnabledChanged()
        {
            if (IsLoadOnDemandEnabled && _loadingComplete)
            {
                IsBusyIndicatorVisible = true;
                IsLoadOnDemandCompleted = false;
                if (!string.IsNullOrEmpty(SoaServiceUrl))
                {
                    //Send a soa request of GetItems for the root node 
                    SendSoaRequest(new SoaNavBarGetItemsRequest()
                    {
                        Tag = this.SoaRequestTag
                    });
                }
                else
                {
                    NavBarItemCancelLoadOnDemandEventArgs ne = new NavBarItemCancelLoadOnDemandEventArgs(null);
                    if (LoadOnDemand != null)
                    {
                        LoadOnDemand(this, ne);
                    }
                    if (ne.Cancel)
                    {
                        IsBusyIndicatorVisible = false;
                    }
                }
            }
        }

        /// <summary>
        /// The IsLoadOnDemandCompleted property describes whether an individual NavBarItem has been populated with its children. If it returns to be false and the NavBarItem is already expanded, the control will invoke its children NavBarItems' load on demand operation.
        /// </summary>
        public override bool IsLoadOnDemandCompleted
        {
            get { return _loadOnDemandCompleted; }
            // The busy indicator is kept as the inverse of completion: pending loads show it,
            // finished ones hide it.
            set
            {
                IsBusyIndicatorVisible = !value;
                _loadOnDemandCompleted = value;
            }
        }

        /// <summary>
        /// Identifies the IsLoadOnDemandEnabled dependency property.
        /// </summary>
        public static readonly DependencyProperty IsLoadOnDemandEnabledProperty = DependencyProperty.Register("IsLoadOnDemandEnabled", typeof(bool), typeof(NavBar), new PropertyMetadata(false, new PropertyChangedCallback(OnIsLoadOnDemandEnabledPropertyChanged)));

        /// <summary>
        /// Gets or sets whether or not the busy indicator displays.
        /// </summary>
        public override bool IsBusyIndicatorVisible
        {
            get { return (bool)GetValue(IsBusyIndicatorVisibleProperty); }
            set { SetValue(IsBusyIndicatorVisibleProperty, value); }
        }

        static void OnIsBusyIndicatorVisiblePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NavBar navBar = d as NavBar;
            if (navBar != null)
            {
                navBar.OnIsBusyIndicatorVisibleChanged();
                navBar.OnPropertyChanged("IsBusyIndicatorVisible");
            }
        }

        /// <summary>
        /// Without a spinner in the template the flag is forced back to false. The nested callback
        /// then runs with false and stops, so it does not recurse further.
        /// </summary>
        private void OnIsBusyIndicatorVisibleChanged()
        {
            if (_loadingSpinner == null)
            {
                IsBusyIndicatorVisible = false;
            }
            else
            {
                if (IsBusyIndicatorVisible)
                {
                    if (_loadingSpinner != null)
                    {
                        _loadingSpinner.Start();
                    }
                }
                else
                {
                    if (_loadingSpinner != null)
                    {
                        _loadingSpinner.Stop();
                    }
                }
            }
        }

        /// <summary>
        /// Identifies the IsBusyIndicatorVisible dependency property.
        /// </summary>
        public static readonly DependencyProperty IsBusyIndicatorVisibleProperty = DependencyProperty.Register("IsBusyIndicatorVisible", typeof(bool), typeof(NavBar), new PropertyMetadata(false, new PropertyChangedCallback(OnIsBusyIndicatorVisiblePropertyChanged)));

        internal bool FullExpand { get; set; }
        private static void OnFullExpandChangedPropertyCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NavBar sampleNavBar = d as NavBar;
            if (sampleNavBar != null)
            {
                sampleNavBar.OnPropertyChanged("FullExpand");
            }
        }
        
        internal bool ExpandSingleGroup { get; set; }
        private static void OnExpandSingleGroupChangedPropertyCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NavBar sampleNavBar = d as NavBar;
            if (sampleNavBar != null)
            {
                sampleNavBar.OnPropertyChanged("ExpandSingleGroup");
            }
        }
        /// <summary>
        /// When under-licensed, treats the control as if it were un-licensed.
        /// </summary>
        public void TreatAsUnlicensed()
        {
            Licensing.ShowWarning(this);
        }
        #endregion

        #region property: MouseWheelEnabled

        /// <summary>
        /// Identifies the MouseWheelEnabled dependency property.
        /// </summary>
        public static readonly DependencyProperty MouseWheelEnabledProperty = DependencyProperty.Register("MouseWheelEnabled", typeof(bool),
            typeof(NavBar), new PropertyMetadata(true, OnMouseWheelEnabledPropertyChanged));

        private static void OnMouseWheelEnabledPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NavBar scrollview = d as NavBar;
            if (scrollview != null)
            {
                scrollview.OnPropertyChanged("MouseWheelEnabled");
            }
        }

        public bool MouseWheelEnabled
        {
            get { return (bool)GetValue(MouseWheelEnabledProperty); }
            set { SetValue(MouseWheelEnabledProperty, value); }
        }
        #endregion
        #region property: TextImageRelation

        /// <summary>
        /// Identifies the TextImageRelation dependency property.
        /// </summary>
        public static readonly DependencyProperty TextImageRelationProperty = DependencyProperty.Register("TextImageRelation", typeof(NavBarTextImageRelation), typeof(NavBar), new PropertyMetadata(NavBarTextImageRelation.ImageBeforeText, new PropertyChangedCallback(OnTextImageRelationPropertyChanged)));

        private static void OnTextImageRelationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NavBar navBarItem = d as NavBar;
            if (navBarItem != null)
            {
                navBarItem.OnTextImageRelationChanged();
                navBarItem.OnPropertyChanged("TextImageRelation");
            }
        }
        private void OnTextImageRelationChanged()
        {
            foreach (NavBarItem item in NavBarItems)
            {
                item.OnTextImageRelationChanged();
            }
        }

        /// <summary>
        /// This property sets the relationship between the text and image inside an item.
        /// </summary>
        public NavBarTextImageRelation TextImageRelation
        {
            get { return (NavBarTextImageRelation)GetValue(TextImageRelationProperty); }
            set { SetValue(TextImageRelationProperty, value); }
        }

        /// <summary>
        /// Identifies the ExpandAnimationDuration dependency property.
        /// </summary>
        public static readonly DependencyProperty ExpandAnimationDurationProperty = DependencyProperty.Register("ExpandAnimationDuration",
            typeof(int), typeof(NavBar), new PropertyMetadata(600, new PropertyChangedCallback(OnExpandAnimationDurationPropertyChanged)));

        private static void OnExpandAnimationDurationPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var navBar = sender as NavBar;
            if (navBar != null)
            {
                navBar.OnPropertyChanged("ExpandAnimationDuration");
            }
        }

        public int ExpandAnimationDuration
        {
            get { return (int)GetValue(ExpandAnimationDurationProperty); }
            set { SetValue(ExpandAnimationDurationProperty, value); }
        }
        #endregion
        #region property: Header Height
        /// <summary>
        /// Only valid after OnApplyTemplate has found the ItemsPresenter.
        /// </summary>
        internal double panelHeight
        {
            get {
                return _itemsPresenter.ActualHeight;
            }
            set
            {
                _itemsPresenter.Height = value;
            }
        }

        /// <summary>
        /// Gets or sets the height of the header of each group item.
        /// </summary>
        public double GroupItemHeaderHeight
        {
            get { return (double)GetValue(GroupItemHeaderHeightProperty); }
            set { SetValue(GroupItemHeaderHeightProperty, value); }
        }

        private static void OnGroupHeaderHeightPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NavBar navBar = d as NavBar;
            if (navBar != null)
            {
                navBar.OnGroupHeaderHeightChanged();
                navBar.OnPropertyChanged("GroupItemHeaderHeight");
            }
        }
        private void OnGroupHeaderHeightChanged()
        {
            foreach (NavBarItem item in NavBarItems)
            {
                item.OnHeaderHeightChanged();
            }
        }

        /// <summary>
        /// Identifies the GroupItemHeaderHeight dependency property.
        /// </summary>
        public static readonly DependencyProperty GroupItemHeaderHeightProperty = DependencyProperty.Register("GroupItemHeaderHeight", typeof(double), typeof(NavBar), new PropertyMetadata(0.0, new PropertyChangedCallback(OnGroupHeaderHeightPropertyChanged)));

        /// <summary>
        /// Gets or sets the height of the header of each item.
        /// </summary>
        public double ItemHeaderHeight
        {
            get { return (double)GetValue(ItemHeaderHeightProperty); }
            set { SetValue(ItemHeaderHeightProperty, value); }
        }

        private static void OnItemHeaderHeightPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NavBar navBar = d as NavBar;
            if (navBar != null)
            {
                navBar.OnItemHeaderHeightChanged();
                navBar.OnPropertyChanged("ItemHeaderHeight");
            }
        }
        private void OnItemHeaderHeightChanged()
        {
            // Item header heights apply to the children of each group, not to the groups
            // themselves.
            foreach (NavBarItem group in NavBarItems)
            {
                foreach (NavBarItem navBarItem in group.NavBarItems)
                {
                    navBarItem.OnHeaderHeightChanged();
                }
            }
        }

        /// <summary>
        /// Identifies the ItemHeaderHeight dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemHeaderHeightProperty = DependencyProperty.Register("ItemHeaderHeight", typeof(double), typeof(NavBar), new PropertyMetadata(0.0, new PropertyChangedCallback(OnItemHeaderHeightPropertyChanged)));

        /// <summary>
        /// Spreads a height change of one group over the other expanded groups in the opposite
        /// direction, so the total panel height stays the same. This only runs when several groups
        /// may be open (ExpandSingleGroup false) and FullExpand is on. Example: delta 10 with 3
        /// other groups gives a share of 3 and a remainder of 1. Two groups shrink by 3 and one
        /// shrinks by 4, for a total of 10.
        /// </summary>
        internal void itemIsResizing(NavBarItem item, double delta)
        {
            if (!ExpandSingleGroup)
            {
                List<NavBarItem> selectedGroups = NavBarItems.Where(n => n.IsSelected && !(n == item)).ToList();
                int totalSelectedGroups = selectedGroups.Count;

                if (totalSelectedGroups > 0 && FullExpand)
                {
                    // Math.Truncate rounds toward zero, so each group's share never exceeds
                    // delta / count in size, for a positive or a negative delta. The leftover
                    // pixels are then handed out one at a time.
                    double roundedAdjacentDelta = Math.Truncate(delta / totalSelectedGroups);
                    // Number of groups that must take one extra pixel so that the shares add up to
                    // the whole delta.
                    int deltaOffsetRoundedError = Math.Abs(((int)delta) % totalSelectedGroups);
                    int littleChangeIncrement = delta > 0 ? 1 : -1;

                    // The extra pixel goes round-robin. It starts at the group after the one that
                    // last took it, so repeated small drags do not always shrink the same group.
                    // If that group is no longer among the selected ones, it starts again at index
                    // 0.
                    int _lastResizedGroupWithAdjustment = selectedGroups.IndexOf(_lastResizedWithExtraPixel);
                    if (_lastResizedGroupWithAdjustment < 0)
                        _lastResizedGroupWithAdjustment = 0;
                    else
                    {
                        _lastResizedGroupWithAdjustment++;
                        if (_lastResizedGroupWithAdjustment == totalSelectedGroups)
                            _lastResizedGroupWithAdjustment = 0;
                    }

                    // Exclusive end index of the range of groups that take an extra pixel, wrapped
                    // past the end of the list. Example: 4 groups, start 3, remainder 2 gives an
                    // end of 1, so indexes 3 and 0 get the pixel.
                    int _lastGroupWithAdjustment = ((_lastResizedGroupWithAdjustment + deltaOffsetRoundedError) < totalSelectedGroups) ?
                        (_lastResizedGroupWithAdjustment + deltaOffsetRoundedError) :
                        (_lastResizedGroupWithAdjustment + deltaOffsetRoundedError - totalSelectedGroups);

                    for (int i = 0; i < totalSelectedGroups; i++)
                    {
                        NavBarItem group = selectedGroups[i];

                        // When start is below end the range is [start, end). Otherwise it wraps,
                        // taking indexes below end or from start on.
                        if (deltaOffsetRoundedError > 0 && ((_lastResizedGroupWithAdjustment < _lastGroupWithAdjustment) ?
                            (i >= _lastResizedGroupWithAdjustment && i < _lastGroupWithAdjustment) :
                            (i < _lastGroupWithAdjustment || i >= _lastResizedGroupWithAdjustment)))
                        {
                            group.manualResize(-roundedAdjacentDelta - littleChangeIncrement);
                            deltaOffsetRoundedError--;
                            // Remembered so the next resize continues the rotation from the
                            // following group.
                            _lastResizedWithExtraPixel = group;
                        }
                        else
                        {
                            group.manualResize(-roundedAdjacentDelta);
                        }
                    }
                }
            }
        }
        #endregion
        #region resize event handeler stuff
        private bool _loadingComplete = false;
        /// <summary>
        /// The first size change is taken as the point where the template is laid out. XML loading
        /// and the initial load on demand are deferred until then, because both setters ignore
        /// changes while _loadingComplete is false.
        /// </summary>
        private void _layoutRoot_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!_loadingComplete)
            {
                _loadingComplete = true;
                OnXmlBindingSourceChanged();
                OnIsLoadOnDemandEnabledChanged();
            }
            if (_itemsPresenterBorder != null)
            {
                // The clip is rebuilt on every resize so content stays inside the border's current
                // shape.
                _itemsPresenterBorder.Clip = ComponentArt.Silverlight.UI.Utils.Visual.GetGeometry(_itemsPresenterBorder);
            }
            // Keeps the open group filling the new space when FullExpand is on.
            if (FullExpand && selectedGroup != null && selectedGroup.childrenContainer != null)
            {
                selectedGroup.childrenContainer.Height = GetPanelHeight(selectedGroup);
            }
        }

        internal NavBarItem selectedGroup;
        /// <summary>
        /// Computes the height of one group's children panel from the space left after all headers.
        /// With a single open group it takes all the space (FullExpand) or its desired height
        /// capped at that space. With several open groups the space is shared, and a group whose
        /// desired height is under an equal share keeps its desired height.
        /// </summary>
        internal double GetPanelHeight(NavBarItem groupItem)
        {
            double panelHeight = 0;
            double totalleft = resizableSpace;

            if (ExpandSingleGroup)
            {
                if (FullExpand)
                {
                    panelHeight = totalleft;
                }
                else
                {
                    panelHeight = groupItem.itemsDesiredHeight;
                    if (panelHeight > totalleft)
                    {
                        panelHeight = totalleft;
                    }
                }
            }
            else
            {
                // Only selected (expanded) groups compete for space. groupItem is expected to be
                // one of them, because the lookup below throws KeyNotFoundException otherwise.
                Dictionary<NavBarItem, double> selectedItems = new Dictionary<NavBarItem, double>();
                foreach (NavBarItem tempitem in NavBarItems)
                {
                    if (tempitem.IsSelected)
                    {
                        selectedItems.Add(tempitem, tempitem.itemsDesiredHeight);
                    }
                }

                if (selectedItems.Count == 0)
                {
                    // No expanded group means there is nothing to size, and it also avoids
                    // dividing by zero below.
                    return 0;
                }

                // Equal share per open group. Example: 300 px with 3 open groups gives 100.
                double equalDivision = Math.Floor(totalleft / selectedItems.Count);

                Dictionary<NavBarItem, double> selectedBigItems = new Dictionary<NavBarItem, double>();
                Dictionary<NavBarItem, double> selectedSmallItems = new Dictionary<NavBarItem, double>();

                double totalBigItemsHeight = 0;
                double totalSmallItemsHeight = 0;

                bool groupIsBigItem = false;
                foreach (KeyValuePair<NavBarItem, double> tempitem in selectedItems)
                {
                    // Groups wanting more than the equal share are "big". The others are "small"
                    // and can always get their desired height.
                    if (tempitem.Value > equalDivision)
                    {
                        selectedBigItems.Add(tempitem.Key, tempitem.Value);
                        totalBigItemsHeight += tempitem.Value;
                        if (tempitem.Key == groupItem)
                        {
                            groupIsBigItem = true;
                        }
                    }
                    else
                    {
                        selectedSmallItems.Add(tempitem.Key, tempitem.Value);
                        totalSmallItemsHeight += tempitem.Value;
                    }
                }

                double groupItemDesiredHeight = selectedItems[groupItem];

                // Everything fits and FullExpand is on, so the spare space is split evenly on top
                // of each desired height. Example: 300 px for desired heights 50, 80 and 100
                // leaves 70, so each group gets 23 more.
                if (FullExpand && ((totalBigItemsHeight + totalSmallItemsHeight) < totalleft))
                {
                    panelHeight = groupItemDesiredHeight + Math.Floor((totalleft - totalBigItemsHeight - totalSmallItemsHeight) / selectedItems.Count);
                }
                else if ((totalBigItemsHeight + totalSmallItemsHeight) <= totalleft)
                {
                    panelHeight = groupItemDesiredHeight;
                }
                else
                {
                    // The big groups are compromised when their average desired height is below
                    // the equal share.
                    bool otherCompromised = (selectedBigItems.Count > 0) && ((totalBigItemsHeight / selectedBigItems.Count) < equalDivision);

                    if (!groupIsBigItem)
                    {
                        if (!otherCompromised)
                        {
                            panelHeight = groupItemDesiredHeight;
                        }
                        else
                        {
                            // Small groups share what is left after each big group takes the equal
                            // share.
                            double totalSmallSpace = totalleft - equalDivision * selectedBigItems.Count;
                            panelHeight = Math.Floor(totalSmallSpace / selectedSmallItems.Count);
                        }
                    }
                    else
                    {
                        if (otherCompromised)
                        {
                            panelHeight = equalDivision;
                        }
                        else
                        {
                            // Big groups split what the small groups leave. Example: 300 px for
                            // 50, 80 and 250 gives the big group 300 - 130 = 170.
                            panelHeight = Math.Floor((totalleft - totalSmallItemsHeight) / selectedBigItems.Count);
                        }
                    }
                }
            }
            return panelHeight;
        }
        /// <summary>
        /// Height of the items presenter minus every group header, clamped at 0 so that oversized
        /// headers never produce a negative panel height.
        /// </summary>
        internal double resizableSpace
        {
            get
            {
                double totalleft = panelHeight;
                foreach (NavBarItem headeritem in NavBarItems)
                {
                    totalleft -= headeritem.HeaderHeight;
                }
                return (totalleft < 0 ? 0 : totalleft);
            }
        }

        #endregion
        #region Theming

        /// <summary>
        /// Identifies the Theme dependency property.
        /// </summary>
        public static readonly DependencyProperty ThemeProperty = DependencyProperty.Register("Theme", typeof(Theme), typeof(NavBar), new PropertyMetadata(new PropertyChangedCallback(OnThemeChangedPropertyCallback)));

        private static void OnThemeChangedPropertyCallback(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            NavBar sampleNavBar = dpObj as NavBar;
            if(sampleNavBar != null)
            {
                Theme theme = (Theme)change.NewValue;
                // A theme without a Source is ignored, leaving the current styles in place.
                if (theme != null && theme.Source != null)
                {
                    sampleNavBar.Style = (Style)Theming.GetResource(theme, typeof(NavBar));
                    sampleNavBar.ItemStyle = (Style)Theming.GetResource(theme, typeof(NavBarItem));
                    sampleNavBar.OnPropertyChanged("Theme");
                }
            }
        }

        /// <summary>
        /// Gets or sets the Theme for the NavBar. Themes can only be set from Themes defined within ComponentArtSilverlightUIGlobal.xaml.
        /// </summary>
        public Theme Theme
        {
            get {
                return (Theme)GetValue(ThemeProperty);
            }
            set {
                SetValue(ThemeProperty, value);
            }
        }

        private static void OnItemStylePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NavBar sampleNavBar = d as NavBar;
            if (sampleNavBar != null)
            {
                sampleNavBar.OnPropertyChanged("ItemStyle");
            }
        }
        /// <summary>
        /// Gets or sets the style set for the individual items (NavBarItems) in a NavBar.
        /// </summary>
        public Style ItemStyle
        {
            get { return (Style)GetValue(ItemStyleProperty); }
            set { SetValue(ItemStyleProperty, value); }
        }

        private static void OnGroupItemStylePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NavBar sampleNavBar = d as NavBar;
            if (sampleNavBar != null)
            {
                sampleNavBar.OnPropertyChanged("GroupItemStyle");
            }
        }
        /// <summary>
        /// Gets or sets the style set for the individual group items (group NavBarItems) in a NavBar.
        /// </summary>
        public Style GroupItemStyle
        {
            get { return (Style)GetValue(GroupItemStyleProperty); }
            set { SetValue(GroupItemStyleProperty, value); }
        }

        private static void OnGroupItemHeaderStylePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NavBar sampleNavBar = d as NavBar;
            if (sampleNavBar != null)
            {
                sampleNavBar.OnPropertyChanged("GroupItemHeaderStyle");
            }
        }
        /// <summary>
        /// Gets or sets the style set for the individual group item headers (NavBarItems group headers) in a NavBar.
        /// </summary>
        public Style GroupItemHeaderStyle
        {
            get { return (Style)GetValue(GroupItemHeaderStyleProperty); }
            set { SetValue(GroupItemHeaderStyleProperty, value); }
        }

        private static void OnItemHeaderStylePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NavBar sampleNavBar = d as NavBar;
            if (sampleNavBar != null)
            {
                sampleNavBar.OnPropertyChanged("ItemHeaderStyle");
            }
        }
        /// <summary>
        /// Gets or sets the style set for the individual item headers (NavBarItems headers) in a NavBar. 
        /// </summary>
        public Style ItemHeaderStyle
        {
            get { return (Style)GetValue(ItemHeaderStyleProperty); }
            set { SetValue(ItemHeaderStyleProperty, value); }
        }

        /// <summary>
        /// Identifies the ItemStyle dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemStyleProperty = DependencyProperty.Register("ItemStyle", typeof(Style), typeof(NavBar), new PropertyMetadata(new PropertyChangedCallback(OnItemStylePropertyChanged)));

        /// <summary>
        /// Identifies the GroupItemStyle dependency property.
        /// </summary>
        public static readonly DependencyProperty GroupItemStyleProperty = DependencyProperty.Register("GroupItemStyle", typeof(Style), typeof(NavBar), new PropertyMetadata(new PropertyChangedCallback(OnGroupItemStylePropertyChanged)));

        /// <summary>
        /// Identifies the GroupItemHeaderStyle dependency property.
        /// </summary>
        public static readonly DependencyProperty GroupItemHeaderStyleProperty = DependencyProperty.Register("GroupItemHeaderStyle", typeof(Style), typeof(NavBar), new PropertyMetadata(new PropertyChangedCallback(OnGroupItemHeaderStylePropertyChanged)));

        /// <summary>
        /// Identifies the ItemHeaderStyle dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemHeaderStyleProperty = DependencyProperty.Register("ItemHeaderStyle", typeof(Style), typeof(NavBar), new PropertyMetadata(new PropertyChangedCallback(OnItemHeaderStylePropertyChanged)));

        private static void OnCornerRadiusPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NavBar sampleNavBar = d as NavBar;
            if(sampleNavBar != null)
            {
                sampleNavBar.OnPropertyChanged("CornerRadius");
            }
        }
        /// <summary>
        /// Gets or sets the corner radius of the outer edge of the NavBar.
        /// </summary>
        public CornerRadius CornerRadius
        {
            get {
                object res = GetValue(CornerRadiusProperty);
                if (res != null)
                {
                    return (CornerRadius)res;
                }
                return new CornerRadius(0); ;
            }
            set { SetValue(CornerRadiusProperty, value); }
        }

        /// <summary>
        /// Identifies the CornerRadius dependency property.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(NavBar), new PropertyMetadata(new CornerRadius(0), new PropertyChangedCallback(OnCornerRadiusPropertyChanged)));

        private static void OnInnerCornerRadiusPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NavBar sampleNavBar = d as NavBar;
            if (sampleNavBar != null)
            {
                sampleNavBar.OnPropertyChanged("InnerCornerRadius");
            }
        }
        /// <summary>
        /// Gets or sets the corner radius of the edge around the NavBarItem headers.
        /// </summary>
        public CornerRadius InnerCornerRadius
        {
            get
            {
                object res = GetValue(InnerCornerRadiusProperty);
                if (res != null)
                {
                    return (CornerRadius)res;
                }
                return new CornerRadius(0); ;
            }
            set { SetValue(InnerCornerRadiusProperty, value); }
        }

        /// <summary>
        /// Identifies the InnerCornerRadius dependency property.
        /// </summary>
        public static readonly DependencyProperty InnerCornerRadiusProperty = DependencyProperty.Register("InnerCornerRadius", typeof(CornerRadius), typeof(NavBar), new PropertyMetadata(new CornerRadius(0), new PropertyChangedCallback(OnInnerCornerRadiusPropertyChanged)));

        /// <summary>
        /// Gets or sets the padding of the header of each group item.
        /// </summary>
        public Thickness GroupItemHeaderPadding
        {
            get {
                return (Thickness)GetValue(GroupItemHeaderPaddingProperty); 
            }
            set {
                SetValue(GroupItemHeaderPaddingProperty, value); 
            }
        }
        /// <summary>
        /// Identifies the dependency GroupItemHeaderPadding established and maintained by the Navbar and its children.
        /// </summary>
        public static readonly DependencyProperty GroupItemHeaderPaddingProperty =
            DependencyProperty.Register("GroupItemHeaderPadding", typeof(Thickness), typeof(NavBarItem), new PropertyMetadata(new Thickness(2), OnGroupItemHeaderPaddingPropertyChanged));
        private static void OnGroupItemHeaderPaddingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NavBar navBar = d as NavBar;
            if (navBar != null)
            {
                navBar.OnPropertyChanged("GroupItemHeaderPadding");
            }
        }
        
        /// <summary>
        /// Gets or sets the padding of the header of each item.
        /// </summary>
        public Thickness ItemHeaderPadding
        {
            get {
                return (Thickness)GetValue(ItemHeaderPaddingProperty);
            }
            set {
                SetValue(ItemHeaderPaddingProperty, value); 
            }
        }

        /// <summary>
        /// Identifies the dependency ItemHeaderPadding established and maintained by the Navbar and its children.
        /// </summary>
        public static readonly DependencyProperty ItemHeaderPaddingProperty =
            DependencyProperty.Register("ItemHeaderPadding", typeof(Thickness), typeof(NavBar), new PropertyMetadata(new Thickness(2), OnItemHeaderPaddingPropertyChanged));

        private static void OnItemHeaderPaddingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NavBar navBar = d as NavBar;
            if (navBar != null)
            {
                navBar.OnPropertyChanged("ItemHeaderPadding");
            }
        }
        /// <summary>
        /// Gets or sets the horizontal alignment for the group item headers.
        /// </summary>
        public HorizontalAlignment GroupItemHeaderHorizontalAlignment
        {
            get {
                return (HorizontalAlignment)GetValue(GroupItemHeaderHorizontalAlignmentProperty);
            }
            set {
                SetValue(GroupItemHeaderHorizontalAlignmentProperty, value);
            }
        }

        /// <summary>
        /// Identifies the dependency GroupItemHeaderHorizontalAlignment established and maintained by the Navbar and its children.
        /// </summary>
        public static readonly DependencyProperty GroupItemHeaderHorizontalAlignmentProperty =
            DependencyProperty.Register("GroupItemHeaderHorizontalAlignment", typeof(HorizontalAlignment), typeof(NavBar), new PropertyMetadata(HorizontalAlignment.Center, OnGroupItemHeaderHorizontalAlignmentPropertyChanged));
        private static void OnGroupItemHeaderHorizontalAlignmentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NavBar navBar = d as NavBar;
            if (navBar != null)
            {
                navBar.OnItemHeaderHorizontalAlignmentChanged();
                navBar.OnPropertyChanged("GroupItemHeaderHorizontalAlignment");
            }
        }

        /// <summary>
        /// Gets or sets the horizontal alignment for the item headers.
        /// </summary>
        public HorizontalAlignment ItemHeaderHorizontalAlignment
        {
            get
            {
                return (HorizontalAlignment)GetValue(ItemHeaderHorizontalAlignmentProperty);
            }
            set
            {
                SetValue(ItemHeaderHorizontalAlignmentProperty, value);
            }
        }

        /// <summary>
        /// Identifies the dependency ItemHeaderHorizontalAlignment established and maintained by the Navbar and its children.
        /// </summary>
        public static readonly DependencyProperty ItemHeaderHorizontalAlignmentProperty =
            DependencyProperty.Register("ItemHeaderHorizontalAlignment", typeof(HorizontalAlignment), typeof(NavBar), new PropertyMetadata(HorizontalAlignment.Center, OnItemHeaderHorizontalAlignmentPropertyChanged));
        private static void OnItemHeaderHorizontalAlignmentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NavBar navBar = d as NavBar;
            if (navBar != null)
            {
                navBar.OnItemHeaderHorizontalAlignmentChanged();
                navBar.OnPropertyChanged("ItemHeaderHorizontalAlignment");
            }
        }
        
        private void OnItemHeaderHorizontalAlignmentChanged()
        {
            foreach (NavBarItem item in NavBarItems)
            {
                item.OnHeaderHorizontalAlignmentChanged();
            }
        }
        /// <summary>
        /// Gets or sets the style for the up chevron when scrolling.
        /// </summary>
        public Style ScrollUpChevronStyle
        {
            get { return (Style)GetValue(ScrollUpChevronStyleProperty); }
            set { SetValue(ScrollUpChevronStyleProperty, value); }
        }

        private static void OnScrollUpChevronStylePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NavBar sampleNavBar = d as NavBar;
            if (sampleNavBar != null)
            {
                sampleNavBar.OnScrollUpChevronStyleChanged();
                sampleNavBar.OnPropertyChanged("ScrollUpChevronStyle");
            }
        }

        /// <summary>
        /// Identifies the ScrollUpChevronStyle dependency property.
        /// </summary>
        public static readonly DependencyProperty ScrollUpChevronStyleProperty =
            DependencyProperty.Register("ScrollUpChevronStyle", typeof(Style), typeof(NavBar), new PropertyMetadata(OnScrollUpChevronStylePropertyChanged));
        private void OnScrollUpChevronStyleChanged()
        {
            foreach (NavBarItem item in NavBarItems)
            {
                item.OnScrollUpChevronStyleChanged();
            }
        }
        
        /// <summary>
        /// Gets or sets the style for the down chevron when scrolling.
        /// </summary>
        public Style ScrollDownChevronStyle
        {
            get { return (Style)GetValue(ScrollDownChevronStyleProperty); }
            set { SetValue(ScrollDownChevronStyleProperty, value); }
        }

        private static void OnScrollDownChevronStylePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NavBar sampleNavBar = d as NavBar;
            if (sampleNavBar != null)
            {
                sampleNavBar.OnScrollDownChevronStyleChanged();
                sampleNavBar.OnPropertyChanged("ScrollDownChevronStyle");
            }
        }
        /// <summary>
        /// Identifies the ScrollDownChevronStyle dependency property.
        /// </summary>
        public static readonly DependencyProperty ScrollDownChevronStyleProperty =
            DependencyProperty.Register("ScrollDownChevronStyle", typeof(Style), typeof(NavBar), new PropertyMetadata(OnScrollDownChevronStylePropertyChanged));

        private void OnScrollDownChevronStyleChanged()
        {
            foreach (NavBarItem item in NavBarItems)
            {
                item.OnScrollDownChevronStyleChanged();
            }
        }
        #endregion

        #endregion

        #region Overrides

        /// <summary>
        /// Disposes of the resources (other than memory) used by the NavBar.
        /// </summary>
        public override void Dispose()
        {
            ItemsSource = null;
        }
        public static readonly DependencyProperty BaseIconSourceProperty = DependencyProperty.Register("BaseIconSource", typeof(Uri), typeof(NavBar), new PropertyMetadata(new PropertyChangedCallback(OnBaseIconSourcePropertyChanged)));

        /// <summary>
        /// Invoked whenever application code or internal processes (e.g. rendering) call System.Windows.Control.OnApplyTemplate().
        /// In simplest terms, this means the method is called just before a UI element displays in an application. 
        /// </summary>
        public override void OnApplyTemplate()
        {
            // LayoutRoot and ItemsPresenter are required template parts, and a missing one throws.
            // The border and spinner are optional.
            base.OnApplyTemplate();

            Licensing.VerifyLicense(this);

            if (Application.Current != null)
            {
                Utils.MouseWheel.EnableIScrollableOnly(Application.Current.RootVisual);
            }
            _layoutRoot = (Panel)GetTemplateChild("LayoutRoot");
            if (_layoutRoot == null)
            {
                throw new MissingTemplateException("NavBar.LayoutRoot");
            }
            _layoutRoot.SizeChanged += new SizeChangedEventHandler(_layoutRoot_SizeChanged);
            _layoutRoot.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(NavBar_MouseLeftButtonUp);
            
            _itemsPresenter = (ItemsPresenter)GetTemplateChild("ItemsPresenter");
            if (_itemsPresenter == null)
            {
                throw new MissingTemplateException("NavBar.ItemsPresenter");
            }
            _itemsPresenterBorder = (Border)GetTemplateChild("ItemsPresenterBorder");
            _loadingSpinner = (Spinner)GetTemplateChild("LoadOnDemandSpinner");
            // Pushes the current settings to items that already exist, since the change callbacks
            // may have fired before the template was present.
            OnTextImageRelationChanged();
            OnItemHeaderHorizontalAlignmentChanged();
        }

        private void NavBar_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }
        #endregion

        #region private members
        private NavBarItem _selectedNavBarItem;
        private object _selectedItem;
        private XmlBindingHelper _xmlBinder;
        private bool _loadOnDemandCompleted = false;
        private NavBarItem _lastResizedWithExtraPixel;
        #endregion
    }
}
