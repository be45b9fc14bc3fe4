/*
 * Implements a Silverlight ItemsControl whose items are MenuItem containers, filled directly, from
 * XML (inline text or a file loaded through XmlBindingHelper) or from a SOA web service;
 * OnApplyTemplate picks the source and raises Initialized once items are in place. Open submenus
 * are found by walking IsOpened down the item tree, and closing goes through ClearEverything or
 * ClearChildrenExcept, which act on the deepest open item of a branch. Mouse tracking runs through
 * ChildHasMouse, which restarts one shared _closeDelayTimer for CollapseDelay milliseconds, and
 * CheckChildHasMouse, which closes submenus on the tick if no item has reclaimed the mouse. Root
 * clicks outside the menu, mouse-wheel moves and lost mouse capture also close open submenus. Most
 * dependency properties in the partial sections only raise PropertyChanged, while changing
 * XmlBindingSource or SoaServiceUrl after Initialized re-runs OnApplyTemplate to reload items.
 */
using System; 
using System.Collections; 
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Windows; 
using System.Windows.Automation; 
using System.Windows.Controls; 
using System.Windows.Input; 
using System.Windows.Interop;
using System.Windows.Media; 
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;

using ComponentArt.Silverlight.UI.Utils;
using Visual = ComponentArt.Silverlight.UI.Utils.Visual;

using MouseWheelEventArgs = ComponentArt.Silverlight.UI.Utils.MouseWheelEventArgs;


namespace ComponentArt.Silverlight.UI.Navigation
{
	/// <summary>
	///   Represents a menu control displaying items and subitems and responding to user events.
	/// </summary>
	[TemplateVisualState(Name = Menu.NormalState,  GroupName = Menu.GroupName)]
	[TemplateVisualState(Name = Menu.ClosedState,  GroupName = Menu.GroupName)]
	[TemplatePart(Name = Menu.Part_LayoutRoot, Type = typeof(Panel))]
	[TemplatePart(Name = Menu.Part_ItemsRoot,  Type = typeof(ItemsPresenter))]
	[TemplatePart(Name = Menu.Part_Border,     Type = typeof(Border))]
	[TemplatePart(Name = Menu.Part_Presenter,  Type = typeof(ItemsPresenter))]
	public partial class Menu : ItemsControl, INotifyPropertyChanged, IControl, IDisposable
    {

		internal const int    Popup_RenderOffset = -1000;
		internal const long   NSPerMS = 10000;

		/// <summary>
		/// These names must match the visual states and x:Name parts declared in the control
		/// template; OnApplyTemplate looks the parts up by these strings, and a missing
		/// MenuItemsRoot part ends template setup early.
		/// </summary>
		internal const string NormalState  = "Normal";
		internal const string ClosedState  = "Closed";
		internal const string GroupName    = "ControlStates";
		internal const string Part_LayoutRoot = "LayoutRoot";
        internal const string Part_ItemsRoot  = "MenuItemsRoot";
        internal const string Part_Border     = "MenuBorder";
        internal const string Part_Presenter  = "Presenter";

	    /// <summary>
	    /// _layoutRoot, _itemsRoot and _menuBorder are looked up in OnApplyTemplate and stay null
	    /// until a template has been applied; _itemsPanel is filled later by
	    /// SetItemsPanelProperties, after the presenter's first layout pass.
	    /// </summary>
	    internal Panel          _layoutRoot = null;
        internal StackPanel _itemsPanel = null;
        internal Border _menuBorder = null;
		internal ItemsPresenter _itemsRoot = null;
		internal Dictionary<string, object> _attributeCache = null;


		/// <summary>
		/// Written by ChildHasMouse and read when the close countdown fires; Root_LeftButtonDown
		/// also sets it to false. _currentChildWithMouse changes only when an item reports that it
		/// has the mouse, so it keeps the last such item after the mouse leaves.
		/// </summary>
		internal bool    _childHasMouse = false;
		internal MenuItem _currentChildWithMouse = null;
		/// <summary>
		/// One timer shared by every ChildHasMouse call; each call stops and restarts it, so only
		/// the latest mouse report decides whether submenus close.
		/// </summary>
		internal DispatcherTimer _closeDelayTimer = null;
		internal Stack<MenuItem> _openedChildren = null;     // keeps track of which comps are opened


		/// <summary>
		/// Becomes true in RaiseEvent the first time Initialized is raised and is never reset here;
		/// XmlBindingSource and SoaServiceUrl changes reload items only once it is true, so values
		/// set during XAML setup don't start extra loads.
		/// </summary>
		private bool		_initialized = false;
		/// <summary>
		/// Set by Close just before it collapses the deepest open item.
		/// </summary>
		internal bool	   _itemClickCloseWaiting = false;

        /// <summary>
        /// Backing field for SoaClient; OnSoaServiceUrlPropertyChanged sets it back to null so the
        /// next request builds a client for the new address.
        /// </summary>
        private ComponentArt.SOA.UI.SoaMenuServiceClient _soaClient = null;

        /// <summary>
        /// The client is built on first use and then kept. A later change to SoaServiceUrl discards
        /// it, so the next request builds a client for the new endpoint.
        /// </summary>
        internal ComponentArt.SOA.UI.SoaMenuServiceClient SoaClient
        {
            get
            {
                if (_soaClient == null)
                {
                    // A null or empty URL fails here, before any binding or endpoint is built;
                    // _soaClient stays null, so every later access checks the URL again.
                    if (SoaServiceUrl == null || SoaServiceUrl == "")
                    {
                        throw new Exception("SoaServiceUrl property is not set.");
                    }
                
                    System.ServiceModel.Channels.Binding binding = new System.ServiceModel.BasicHttpBinding();
                    System.Uri url = new System.Uri(SoaServiceUrl, System.UriKind.RelativeOrAbsolute);
                    // A relative address is resolved against the URI the application package was
                    // loaded from, the way a relative link resolves against its page.
                    if (!url.IsAbsoluteUri)
                    {
                        url = new System.Uri(System.Windows.Application.Current.Host.Source, SoaServiceUrl);
                    }
                    System.ServiceModel.EndpointAddress endpoint = new System.ServiceModel.EndpointAddress(url);

                    _soaClient = new ComponentArt.SOA.UI.SoaMenuServiceClient(binding, endpoint);
                    // The completion handler is attached once, when the client is created, so each
                    // client built has exactly one subscription.
                    _soaClient.GetItemsCompleted += new EventHandler<ComponentArt.SOA.UI.MenuGetItemsCompletedEventArgs>(_soaClient_SelectCompleted);
                }
                return _soaClient;
            }
        }

        /// <summary>
        /// Only GetItems requests are sent; any other SoaMenuRequest subtype is ignored without an
        /// error. The Menu itself is passed as the async user state, and the reply arrives in
        /// _soaClient_SelectCompleted.
        /// </summary>
        public void SendSoaRequest(ComponentArt.SOA.UI.SoaMenuRequest request)
        {
            if (request is ComponentArt.SOA.UI.SoaMenuGetItemsRequest)
            {
                SoaClient.GetItemsAsync(request as ComponentArt.SOA.UI.SoaMenuGetItemsRequest, this);
            }
        }

        void _soaClient_SelectCompleted(object sender, ComponentArt.SOA.UI.MenuGetItemsCompletedEventArgs e)
        {
            // This runs before the error check, so the first reply raises Initialized even when it
            // failed or was cancelled; later replies don't raise it again because RaiseEvent has
            // set _initialized.
            if (!_initialized)
            {
                RaiseEvent(Initialized, new RoutedEventArgs());
            } 
            
            // A failed or cancelled call leaves the current Items untouched.
            if (e.Error != null || e.Cancelled)
            {
                return;
            }
            this.ProcessSoaResponse(e.Result);
        }

        

        /// <summary>
        /// Public so a caller can pass in a response obtained elsewhere; a null value or anything
        /// that is not a GetItems response is ignored and leaves Items as they are.
        /// </summary>
        public void ProcessSoaResponse(object response)
        {
            if (response != null && response is ComponentArt.SOA.UI.SoaMenuGetItemsResponse)
            {
                // Existing items are cleared first, so a response replaces the whole menu rather
                // than adding to it, and a response with no items leaves the menu empty.
                this.Items.Clear();
                ObservableCollection<MenuItem> items = new ObservableCollection<MenuItem>();
                items = this.ConvertSoaMenuItemsToMenuItems(((ComponentArt.SOA.UI.SoaMenuGetItemsResponse)response).Items);
                
                foreach (MenuItem item in items)
                {
                    Items.Add(item);
                }
            }
        }

        /// <summary>
        /// Converts depth first: each SOA item becomes a MenuItem, its own list is converted by a
        /// recursive call, and the results are appended to that MenuItem's Items. For example,
        /// [File[Open, Save], Help] yields File holding Open and Save, then Help with no children.
        /// The list passed in must not be null; nested lists are converted only when non-null.
        /// </summary>
        private ObservableCollection<MenuItem> ConvertSoaMenuItemsToMenuItems(ObservableCollection<ComponentArt.SOA.UI.SoaMenuItem> observableCollection)
        {
            ObservableCollection<MenuItem> menuItems = new ObservableCollection<MenuItem>();
            
            MenuItem main;
            ObservableCollection<MenuItem> subItems;

            foreach (ComponentArt.SOA.UI.SoaMenuItem smi in observableCollection)
            {
                main = this.ConvertSoaMenuItem(smi);
                if (smi.Items != null)
                {
                    subItems = new ObservableCollection<MenuItem>();
                    subItems = ConvertSoaMenuItemsToMenuItems(smi.Items);
                    foreach (MenuItem subItem in subItems)
                    {
                        main.Items.Add(subItem);
                    }
                }
                menuItems.Add(main);
            }
            return menuItems;
        }

        private MenuItem ConvertSoaMenuItem(ComponentArt.SOA.UI.SoaMenuItem smi)
        {
            MenuItem mi = new MenuItem();
            mi.Id = smi.Id;
            mi.IsSeparator = smi.IsSeparator;
            mi.NavigateUrl = smi.NavigateUrl;
            mi.Text = smi.Text;
            // The single-argument Uri constructor accepts only absolute addresses, so a non-empty
            // IconSource must be absolute or the conversion throws UriFormatException; a null or
            // empty IconSource leaves the item without an icon.
            if (smi.IconSource != null && smi.IconSource != "")
            {
                BitmapImage img = new BitmapImage();
                img.UriSource = new System.Uri(smi.IconSource);
                mi.IconSource = img;
            }
            return mi;
        }




        #region Events

        public event PropertyChangedEventHandler PropertyChanged;
 		internal virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local before the null check means a handler removed
            // between the check and the call cannot leave the invoked reference null; every raiser
            // below follows the same pattern.
            PropertyChangedEventHandler h = PropertyChanged;
            if (h != null)
            {
                h(this, new PropertyChangedEventArgs(propertyName));
            }
        }





        public delegate void BeforeItemHideEventHandler(object sender, MenuCancelEventArgs mcea);
        public event BeforeItemHideEventHandler BeforeItemHide;
        /// <summary>
        /// Handlers receive the caller's own MenuCancelEventArgs, so whatever a handler sets on it
        /// is visible to the caller once this returns.
        /// </summary>
        internal virtual void OnBeforeItemHide(MenuCancelEventArgs mcea)
        {
            BeforeItemHideEventHandler h = this.BeforeItemHide;
            if (h != null)
            {
                h(this, mcea);    
            }

        }

      
        public delegate void ItemHideEventHandler(object sender, MenuCommandEventArgs mce);
        public event ItemHideEventHandler ItemHide;
        internal virtual void OnItemHide(MenuItem mi)
        {
            ItemHideEventHandler h = this.ItemHide;
            // The args are built even when nobody is subscribed; the command string is what tells
            // apart hide, show, click, checked, unchecked, enter and leave, since several of these
            // events share the MenuCommandEventArgs type.
            MenuCommandEventArgs mce = new MenuCommandEventArgs(mi, "hide");
            if (h != null)
            {
               h(this, mce);
            }
        }





        public delegate void BeforeItemShowEventHandler(object sender, MenuCancelEventArgs mcea);
        public event BeforeItemShowEventHandler BeforeItemShow;
        internal virtual void OnBeforeItemShow(MenuCancelEventArgs mcea)
        {
            BeforeItemShowEventHandler h = this.BeforeItemShow;
            if (h != null)
            {
                h(this, mcea);
            }

        }


        public delegate void ItemShowEventHandler(object sender, MenuCommandEventArgs mce);
        public event ItemShowEventHandler ItemShow;
        internal virtual void OnItemShow(MenuItem mi)
        {
            ItemShowEventHandler h = this.ItemShow;
            MenuCommandEventArgs mce = new MenuCommandEventArgs(mi, "show");
            if (h != null)
            {
                h(this, mce);
            }
        }



        public delegate void MenuClickEventHandler(object sender, MenuCommandEventArgs mce);
        public event MenuClickEventHandler MenuClick;
        /// <summary>
        /// Handlers run before any navigation, so they see the click even when the URL is bad or
        /// navigation replaces the page.
        /// </summary>
        internal virtual void OnItemClick(MenuItem mi)
        {
            MenuClickEventHandler h = this.MenuClick;
            MenuCommandEventArgs mce = new MenuCommandEventArgs(mi, "click");
            if (h != null)
            {
                h(this, mce);
            }
            // NavigateUrl must be an absolute URI, because the single-argument Uri constructor
            // throws on relative text; that exception, like any thrown by the browser navigation,
            // is caught and shown in a message box instead of propagating to the caller.
            if (mi.NavigateUrl != "" && mi.NavigateUrl != null)
            {
                try
                {
                    System.Uri uri = new System.Uri(mi.NavigateUrl);
                    System.Windows.Browser.HtmlPage.Window.Navigate(uri);
                }
                catch (Exception)
                {
                    MessageBox.Show("bad URI: " + mi.NavigateUrl);
                }
            }
        }




        public delegate void ItemCheckedChangedEventHandler(object sender, MenuCommandEventArgs mce);
        public event ItemCheckedChangedEventHandler ItemCheckedChanged;
        /// <summary>
        /// The command string follows IsChecked as read at call time, so this must be called after
        /// the checked state has changed: true gives "checked" and false gives "unchecked".
        /// </summary>
        internal virtual void OnItemCheckedChanged(MenuItem mi)
        {
            ItemCheckedChangedEventHandler h = this.ItemCheckedChanged;

            MenuCommandEventArgs mce;
            if (mi.IsChecked)
            {
                mce = new MenuCommandEventArgs(mi, "checked");
            }
            else
            {
                mce = new MenuCommandEventArgs(mi, "unchecked");
            }
            if (h != null)
            {
                h(this, mce);
            }
        }




        public delegate void ItemMouseEnterEventHandler(object sender, MenuCommandEventArgs mce);
        public event ItemMouseEnterEventHandler ItemMouseEnter;
        /// <summary>
        /// A null item raises nothing, whereas the show, hide and click raisers build their args
        /// without checking the item.
        /// </summary>
        internal virtual void OnItemMouseEnter(MenuItem mi)
        {
            if (mi != null)
            {
                ItemMouseEnterEventHandler h = this.ItemMouseEnter;
                MenuCommandEventArgs mce = new MenuCommandEventArgs(mi, "enter");
                if (h != null)
                {
                    h(this, mce);
                }
            }
        }


       
        public delegate void ItemMouseLeaveEventHandler(object sender, MenuCommandEventArgs mce);
        public event ItemMouseLeaveEventHandler ItemMouseLeave;
        internal virtual void OnItemMouseLeave(MenuItem mi)
        {
            if (mi != null)
            {
                ItemMouseLeaveEventHandler h = this.ItemMouseLeave;
                MenuCommandEventArgs mce = new MenuCommandEventArgs(mi, "leave");
                if (h != null)
                {
                    h(this, mce);
                }
            }
        }



        /// <summary>
        /// Declared on Menu, this event hides the inherited MouseEnter, so handlers added through a
        /// Menu reference are raised here, after the base handling has run.
        /// </summary>
        public event MouseEventHandler MouseEnter;
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            if (MouseEnter != null)
            {
                MouseEnter(this, e);
            }
        }


        /// <summary>
        /// Hides the inherited MouseMove in the same way and is raised after the base handling.
        /// </summary>
        public event MouseEventHandler MouseMove;
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (MouseMove != null)
            {
                MouseMove(this, e);
            }
        }

        /// <summary>
        /// Reached both from the framework's mouse-leave notification and from CheckChildHasMouse,
        /// which passes the last saved args; those stay null until the first real leave, and the
        /// null check then keeps a delayed close from raising MouseLeave. The constructor
        /// subscribes Self_MouseLeave to this event, which is how savedMouseArgs gets filled.
        /// </summary>
        public event MouseEventHandler MouseLeave;
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            if (MouseLeave != null && e != null)
            {
                MouseLeave(this, e);
            }

           
        }
      

        public event RoutedEventHandler Initialized;
        /// <summary>
        /// Every path that finishes loading items calls this with Initialized. The flag is set
        /// before raising, so handlers already see the menu as initialized, and a source change
        /// made inside a handler reloads straight away.
        /// </summary>
        internal void RaiseEvent(RoutedEventHandler handler, RoutedEventArgs args)
        {
            _initialized = true;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        #endregion

        #region Constructor


		/// <summary>
		/// DefaultStyleKey makes the framework take the Menu style from the theme dictionary when
		/// no explicit Style is set.
		/// </summary>
		public Menu()
			: base()
		{
            this.DefaultStyleKey = typeof(Menu);
			UseLayoutRounding = true;

            ExpandSlide = MenuExpandSlideMode.Decelerate;
            ExpandTransition = MenuExpandTransitionMode.Fade;
            ExpandDuration = 200;
            ExpandDelay = 150;
            ExpandOnClick = false;

            CollapseSlide = MenuCollapseSlideMode.Accelerate;
            CollapseTransition = MenuCollapseTransitionMode.Fade;
            CollapseDuration = 100;
            CollapseDelay = 350;
            CascadeCollapse = true;

            Orientation = Orientation.Vertical;

            // Assigning ShadowColor runs OnShadowColorChanged, which derives the initial
            // ShadowBrush from it.
            ShadowColor = Visual.GetColorFromHexString("19000000");
            ShadowEnabled = true;
            ShadowOffsetVertical = 2;
            ShadowOffsetHorizontal = 2;
            ShadowThickness = new Thickness(0);

            

            // The MouseLeave subscribed here is the event declared on Menu and raised from the
            // OnMouseLeave override; Self_MouseLeave only stores the args for the delayed close.
            this.LostMouseCapture += new MouseEventHandler(Self_LostMouseCapture);
   			this.MouseLeave += new MouseEventHandler(Self_MouseLeave);

            // Created before any template is applied, so ChildHasMouse and CheckChildHasMouse can
            // use the timer as soon as mouse activity is reported.
            _closeDelayTimer = new DispatcherTimer();
            _openedChildren = new Stack<MenuItem>();
            _attributeCache = new Dictionary<string, object>();
		}

		/// <summary>
		/// Disposes every item before clearing Items, then detaches from the application-wide
		/// root-click and mouse-wheel events so they stop calling into this menu. The new delegates
		/// passed to -= match the ones added in OnApplyTemplate because delegate equality compares
		/// target and method. Every exception is swallowed, so Dispose itself never throws.
		/// </summary>
		public void Dispose()
		{
			try
			{
                foreach (MenuItem item in Items)
                {
                    item.Dispose();
                }
                Items.Clear();
				MouseRootClick.Instance.RootClick -= new MouseRootClick.RootClickEventHandler(Root_LeftButtonDown);
			    ComponentArt.Silverlight.UI.Utils.MouseWheel.Moved -= new EventHandler<MouseWheelEventArgs>(MouseWheel_Moved);
			}
			catch(Exception)
			{
			}
		}
        #endregion

        
        #region Theme and properties

        public Theme Theme
        {
            get
            {
                return (Theme)GetValue(ThemeProperty);
            }
            set
            {
                SetValue(ThemeProperty, value);
            }
        }

        // Using a DependencyProperty as the backing store for Theme.
        public static readonly DependencyProperty ThemeProperty =
            DependencyProperty.Register("Theme", typeof(Theme), typeof(Menu),
            new PropertyMetadata(OnThemePropertyChanged));

        /// <summary>
        /// Styles are replaced only when the new Theme is set and has a Source.
        /// </summary>
        static void OnThemePropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            Menu d = dpObj as Menu;
            if (d != null)
            {
                Theme t = (Theme)change.NewValue;
                if (t != null && t.Source != null)
                {
                    d.Style = Theming.GetResource(t, typeof(Menu)) as Style;
                    d.ItemStyle = Theming.GetResource(t, typeof(MenuItem)) as Style;
                }
            }
        }


        /// <summary>
        /// Explicit interface member, reachable only through an IControl reference; the warning is
        /// drawn on _menuBorder, which is null until OnApplyTemplate has found the MenuBorder part.
        /// </summary>
        void IControl.TreatAsUnlicensed()
        {
            Licensing.ShowWarning(_menuBorder);
        }

		/// <summary>
		/// Closes the open chain at once instead of after CollapseDelay: it marks the deepest open
		/// item closed, reports through ChildHasMouse that no child has the mouse, then calls
		/// CheckChildHasMouse directly, which stops the countdown just started and, with
		/// _childHasMouse false, collapses according to CascadeCollapse and raises MouseLeave.
		/// Nothing happens when no item is open.
		/// </summary>
		public void Close()
		{
			MenuItem mi = GetLowestOpenedItem(Items);
			if (mi != null)
			{
				_itemClickCloseWaiting = true;
				mi._isOpenedProxy = false;
				mi.SetIsOpenedForSubMenu(new object(), new EventArgs());
				mi._presenterBorderIsMouseOver = false;	 
				this.ChildHasMouse(mi, false);
				this.CheckChildHasMouse(mi, new EventArgs());			

			}
		}


        /// <summary>
        /// Searches the whole item tree depth first and returns the first item whose Id matches, or
        /// null.
        /// </summary>
        public MenuItem GetItemById(string itemId)
        {
            return recurseTreeForItemId(itemId, this.Items);
        }

        public MenuItem GetItemByText(string itemText)
        {
            return recurseTreeForItemText(itemText, this.Items);
        }

        /// <summary>
        /// Walks _parentContainer links upward and returns the last MenuItem before the Menu. For
        /// Menu &gt; File &gt; Recent &gt; Doc, starting at Doc the loop visits Recent, then File,
        /// whose parent is the Menu, so File is returned. Null and top-level items come back
        /// unchanged, and each intermediate container must be a MenuItem or the cast throws.
        /// </summary>
        public MenuItem GetTopLevelItemFromChild(MenuItem mi)
		{

			if(mi == null)
			{
				return mi;
			}

			if(mi._parentContainer is Menu)
			{
				return mi;
			}

			DependencyObject parentContainer = mi._parentContainer;
			DependencyObject temp;

			do
			{
				temp = parentContainer;
				parentContainer = ((MenuItem)parentContainer)._parentContainer;
			}
			while (parentContainer != null && !(parentContainer is Menu));

			// If the chain ends in null before reaching a Menu, the highest MenuItem visited is
			// returned.
			return (MenuItem)temp;
		}

		/// <summary>
		/// Every item at this level is checked, and for each opened one the search descends into
		/// its children, so the result is the deepest opened item on the last opened branch. For [A
		/// opened with child A1 opened, B closed] it returns A1; had A no opened children, it
		/// returns A. Returns null when nothing at this level is opened; every item must be a
		/// MenuItem or the cast throws.
		/// </summary>
		internal MenuItem GetLowestOpenedItem(ItemCollection ic)
		{
            MenuItem retVal = null;
            MenuItem tempMI = null;

            for (int i = 0; i < ic.Count; i++)
            {
                if (((MenuItem)ic[i]).IsOpened)
                {
                    retVal = (MenuItem)ic[i];
                    tempMI = GetLowestOpenedItem(retVal.Items);
                    if(tempMI != null)
                    {
                        retVal = tempMI;
                    }
                }
            }
            return retVal;

        }





        /// <summary>
        /// Looks in the Menu's own Resources first, where a hit is removed before it is returned,
        /// then in the application resources, then by name in the root visual's namescope, where
        /// FindName returns null for an unknown name.
        /// </summary>
        internal object FindResource(string name)
        {
            object value = null;

            if (this.Resources.Contains(name))
            {
                value = this.Resources[name];
                this.Resources.Remove(name);
                return value;
            }

            // then the application resources...
            if (Application.Current.Resources.Contains(name))
            {
                value = Application.Current.Resources[name];
                return value;
            }

            // then the rest of the visual tree...
            FrameworkElement rootelement = Tools.GetRootVisual() as FrameworkElement;
            return rootelement.FindName(name);
        }

        /// <summary>
        /// Pre-order search: an item is compared before its children, and the first match ends the
        /// search. The == test is ordinal and case-sensitive, and a null itemId matches an item
        /// whose Id is null.
        /// </summary>
        private MenuItem recurseTreeForItemId(string itemId, ItemCollection ic)
        {

            MenuItem tempMI = null;
            MenuItem retVal = null;

            for (int i = 0; i < ic.Count; i++)
            {
                tempMI = (MenuItem)ic[i];
                if (tempMI.Id == itemId)
                {
                    return tempMI;
                }
                if (tempMI.Items.Count > 0)
                {
                    retVal = recurseTreeForItemId(itemId, tempMI.Items);
                    if (retVal != null)
                    {
                        tempMI = retVal;
                        if (tempMI.Id == itemId)
                        {
                            break;
                        }
                    }
                }
            }
            // When the loop ends without a match, tempMI holds the last item visited, and this
            // test turns it into null; an empty collection also gives null.
            return (tempMI != null && tempMI.Id == itemId) ? tempMI : null;
        }

        /// <summary>
        /// Same pre-order search on Text, so among items sharing a label the one met first wins: a
        /// parent before its children, earlier siblings before later ones.
        /// </summary>
        private MenuItem recurseTreeForItemText(string itemText, ItemCollection ic)
        {

            MenuItem tempMI = null;
            MenuItem retVal = null;

            for (int i = 0; i < ic.Count; i++)
            {
                tempMI = (MenuItem)ic[i];
                if (tempMI.Text == itemText)
                {
                    return tempMI;
                }
                if (tempMI.Items.Count > 0)
                {
                    retVal = recurseTreeForItemText(itemText, tempMI.Items);
                    if (retVal != null)
                    {
                        tempMI = retVal;
                        if (tempMI.Text == itemText)
                        {
                            break;
                        }
                    }
                }
            }
            return (tempMI != null && tempMI.Text == itemText) ? tempMI : null;
        }

        private MenuItem recurseTreeForItemWithMouse(ItemCollection ic)
        {

            MenuItem tempMI = null;
            MenuItem retVal = null;

            for (int i = 0; i < ic.Count; i++)
            {
                tempMI = (MenuItem)ic[i];
                if (tempMI._childHasMouse)
                {
                    return tempMI;
                }
                if (tempMI.Items.Count > 0)
                {
                    retVal = recurseTreeForItemWithMouse(tempMI.Items);
                    if (retVal != null)
                    {
                        tempMI = retVal;
                        if (tempMI._childHasMouse)
                        {
                            break;
                        }
                    }
                }
            }
            return tempMI;
        }

        private MenuItem applyTemplateOnChildren(ItemCollection ic)
        {

            MenuItem tempMI = null;
            MenuItem retVal = null;

            for (int i = 0; i < ic.Count; i++)
            {
                tempMI = (MenuItem)ic[i];

                if (tempMI == null)
                {
                    return tempMI;
                }
                if (tempMI.Items.Count > 0)
                {
                    retVal = applyTemplateOnChildren(tempMI.Items);
                    if (retVal != null)
                    {
                        tempMI = retVal;
                        tempMI.OnApplyTemplate();
                    }
                }
            }
            return tempMI;
        }

        

        /// <summary>
        /// For a top-level item the item itself is returned, not the Menu, so callers always
        /// receive a MenuItem; any other container is cast to MenuItem.
        /// </summary>
        internal MenuItem GetParentItem(MenuItem mi)
        {
            if (mi._parentContainer is Menu)
            {
                return mi;
            }
            return (MenuItem)mi._parentContainer;
        }

        /// <summary>
        /// Follows the logical Parent chain instead of _parentContainer and returns the first Menu
        /// found, or null when the chain ends without one.
        /// </summary>
        internal Menu GetParentMenu(MenuItem mi)
        {
            FrameworkElement temp = mi;

            do
            {
                temp = (FrameworkElement)temp.Parent;
            }
            while (temp != null && !(temp is Menu));

            return temp as Menu;
        }

        /// <summary>
        /// The item is collapsed before removal, and removal goes through the collection that holds
        /// it: Menu.Items for a top-level item, otherwise its parent item's Items. ClearEverything
        /// then closes whatever submenu chain is still open.
        /// </summary>
        internal void RemoveItem(MenuItem mi)
        {
            MenuItem parentMenuItem = GetParentItem(mi);            
            mi.Visibility = Visibility.Collapsed;
            if (mi.Parent is Menu)
            {
                this.Items.Remove(mi);
            }
            else
            {
                parentMenuItem.Items.Remove(mi);
            }
            this.ClearEverything();
        }

        /// <summary>
        /// Every item in the tree with this RadioGroupName is unchecked except the one whose _radio
        /// is radioButton, so at most that item stays checked in the group, at any depth.
        /// </summary>
        internal void UnCheckRadioButtonsInGroupName(string radioGroupName, RadioButton radioButton)
        {
            recurseTreeForRadioGroupName(radioGroupName, this.Items, radioButton);
        }

        /// <summary>
        /// UnCheckRadioButtonsInGroupName ignores the return value; the work is the IsChecked
        /// changes made while visiting every item.
        /// </summary>
        private MenuItem recurseTreeForRadioGroupName(string groupName, ItemCollection ic, RadioButton radioButton)
        {

            MenuItem tempMI = null;
            MenuItem retVal = null;

            for (int i = 0; i < ic.Count; i++)
            {
                tempMI = (MenuItem)ic[i];
                if (tempMI.RadioGroupName == groupName && tempMI._radio != radioButton)
                {
                    tempMI.IsChecked = false;
                }

                if (tempMI.Items.Count > 0)
                {
                    retVal = recurseTreeForRadioGroupName(groupName, tempMI.Items, radioButton);
                    if (retVal != null)
                    {
                        tempMI = retVal;
                    }
                }
            }
            return tempMI;
        }

        #endregion



        #region Template and system change methods
        /// <summary>
        /// Can run more than once: the framework calls it when the template is applied, and
        /// OnXmlBindingSourceChanged and OnSoaServiceUrlPropertyChanged call it again after
        /// Initialized to reload. It takes XmlBindingSource first, then SoaServiceUrl, and
        /// otherwise keeps the items already present, then hooks the global mouse events.
        /// </summary>
        public override void OnApplyTemplate()
		{
            base.OnApplyTemplate();

			_layoutRoot = (Panel)this.GetTemplateChild(Part_LayoutRoot);

			// _itemsRoot is the container that holds the aggregated children Items panels returned (internally) from ItemsPresenter methods
			_itemsRoot = (ItemsPresenter)this.GetTemplateChild(Part_ItemsRoot);
			if(_itemsRoot == null) // class has just been instanced, hasn't been loaded into visual tree yet...
			{
				// Returning here skips everything below, including the global event hooks and
				// Initialized, until a template with this part is applied.
				return;
			}
			
			// Removing before adding keeps a single subscription when this method runs again; the
			// handler also detaches itself after the first layout pass.
			_itemsRoot.LayoutUpdated -= new EventHandler(this.ItemsRoot_LayoutUpdated);
			_itemsRoot.LayoutUpdated += new EventHandler(this.ItemsRoot_LayoutUpdated);

            if (this.XmlBindingSource != null)
            {
                CustomAttributeMappingCollection customAttributeMap = null;
                if (this.CustomAttributeMapping != null)
                {
                    // The resource must be a CustomAttributeMappingCollection, or the cast throws.
                    // The entry is kept in the Menu's own Resources, so a later template pass
                    // finds it again.
                    customAttributeMap = (CustomAttributeMappingCollection) this.FindResource(this.CustomAttributeMapping, false);
                }
                else
                {
                    // A named mapping replaces the defaults entirely; they are built only when
                    // CustomAttributeMapping is null.
                    customAttributeMap = this.ConstructDefaultAttributeMap();
                }

                CustomNodeMappingCollection customNodeMap = null;
                if (this.CustomNodeMapping != null)
                {
                    // Same lookup as the attribute map: the named resource must be a
                    // CustomNodeMappingCollection, and delete=false keeps it for later passes.
                    customNodeMap = (CustomNodeMappingCollection) this.FindResource(this.CustomNodeMapping, false);
                }
                else
                {
                    customNodeMap = this.ConstructDefaultNodeMap();
                }

                XmlBindingHelper xbh = new XmlBindingHelper();
                xbh.NodeMap = customNodeMap;
                xbh.AttrMap = customAttributeMap;

                // Text starting with the XML declaration is treated as the document itself and
                // converted synchronously; any other text is treated as a file location and loaded
                // asynchronously, finishing in xbh_XmlLoaded.
                if (this.XmlBindingSource.StartsWith("<?xml"))
                {
                    // The XML converts into a temporary Menu whose items are then moved across;
                    // the cast throws unless ConvertXml returns a Menu.
                    Menu temp = (Menu)xbh.ConvertXml(this.XmlBindingSource);
                    // With SoaServiceUrl unset, clearing the source lets the check at the end of
                    // this method raise Initialized. Once the menu is initialized, the change
                    // callback instead re-runs OnApplyTemplate from inside this call, before the
                    // items below are moved.
                    this.XmlBindingSource = null;
                    this.Items.Clear();
                    // iMax is read once because temp.Items shrinks on every pass; each pass takes
                    // index 0 and removes it from temp before adding it here, so no item belongs
                    // to two collections at once. With three items, the passes move the first,
                    // second and third in their original order.
                    for (int iMax = temp.Items.Count, i = 0; i < iMax; i++)
                    {
                        object item = temp.Items[0];
                        temp.Items.RemoveAt(0);
                        this.Items.Add(item);
                    }
                }
                else
                {
                    // Items stay as they are until the load completes; Initialized is then raised
                    // from xbh_XmlLoaded instead of at the end of this method.
                    xbh.XmlLoaded += new RoutedEventHandler(xbh_XmlLoaded);
                    xbh.LoadXmlFile(this.XmlBindingSource);
                }
            }
            else if (this.SoaServiceUrl != null)
            {
                // The Menu's Tag is copied onto the request; the reply is handled asynchronously,
                // and Initialized is raised there.
                ComponentArt.SOA.UI.SoaMenuGetItemsRequest sgir = new ComponentArt.SOA.UI.SoaMenuGetItemsRequest();
                sgir.Tag = this.Tag;
                this.SendSoaRequest(sgir);
            }

			// The root-click and mouse-wheel sources are shared by the whole application, so
			// removing before adding keeps one subscription per Menu across repeated template
			// passes; Dispose removes them again.
			MouseRootClick.Instance.startListening();
			MouseRootClick.Instance.RootClick -= new MouseRootClick.RootClickEventHandler(Root_LeftButtonDown);
			MouseRootClick.Instance.RootClick += new MouseRootClick.RootClickEventHandler(Root_LeftButtonDown);
			ComponentArt.Silverlight.UI.Utils.MouseWheel.Moved -= new EventHandler<MouseWheelEventArgs>(MouseWheel_Moved);
			ComponentArt.Silverlight.UI.Utils.MouseWheel.Moved += new EventHandler<MouseWheelEventArgs>(MouseWheel_Moved);
			this.ChangeVisualState(false);
			// _menuBorder is assigned before Licensing.VerifyLicense runs; TreatAsUnlicensed draws
			// its warning on this border.
			_menuBorder = (Border)this.GetTemplateChild(Part_Border);
			Licensing.VerifyLicense(this);
            // Only a menu whose sources are both null at this point finishes loading here, which
            // includes the inline-XML path because it has already cleared XmlBindingSource; file
            // and SOA loads raise Initialized when their data arrives.
            if (this.XmlBindingSource == null && this.SoaServiceUrl == null)
            {
                RaiseEvent(Initialized, new RoutedEventArgs());
            }
		}

		/// <summary>
		/// A fresh MenuItem matches none of the Items, so no top-level branch is spared: any
		/// reported wheel movement closes every open submenu that CheckCanCollapse allows.
		/// </summary>
		private void MouseWheel_Moved(object sender,MouseWheelEventArgs e)
		{
			this.ClearChildrenExcept(new MenuItem());
		}

		/// <summary>
		/// A MenuItem that already has a Style keeps it; only unstyled items receive ItemStyle,
		/// which a Theme may set. Items that aren't MenuItems get only the base preparation.
		/// </summary>
		protected override  void PrepareContainerForItemOverride(DependencyObject element,object item)
		{
			base.PrepareContainerForItemOverride(element,item);

            MenuItem tempItem = item as MenuItem;
			if(tempItem == null)
			{	
				return;			
			}
           
            if(tempItem.Style == null)
			{
                tempItem.Style = ItemStyle;
			}
		}

		/// <summary>
		/// MenuItems act as their own containers; any other item is wrapped in the default
		/// container the ItemsControl generates.
		/// </summary>
		protected override bool  IsItemItsOwnContainerOverride(object item)
		{
			return(item is MenuItem);
		}

        /// <summary>
        /// The first argument names the MenuItem property and the second the XML attribute;
        /// IconSource appears twice, so either icon or image fills it.
        /// </summary>
        private CustomAttributeMappingCollection ConstructDefaultAttributeMap()
        {
            CustomAttributeMappingCollection cam = new CustomAttributeMappingCollection();

            cam.Add(new AttributeMap("IsSeparator", "separator"));
            cam.Add(new AttributeMap("IconSource", "icon"));
            cam.Add(new AttributeMap("IconSource", "image"));
            cam.Add(new AttributeMap("Text", "label"));
            cam.Add(new AttributeMap("Id", "id"));
            cam.Add(new AttributeMap("CustomTemplate", "template"));
            cam.Add(new AttributeMap("CustomTemplateHighlight", "rollover"));



            return cam;
        }

        /// <summary>
        /// An element named separator becomes a MenuItem with IsSeparator set to true, while item
        /// gives a plain MenuItem and menu the root Menu.
        /// </summary>
        private CustomNodeMappingCollection ConstructDefaultNodeMap()
        {
            CustomNodeMappingCollection cnm = new CustomNodeMappingCollection();

            cnm.Add(new NodeMap("ComponentArt.Silverlight.UI.Navigation.Menu", "menu"));
            cnm.Add(new NodeMap("ComponentArt.Silverlight.UI.Navigation.MenuItem", "item"));
            cnm.Add(new NodeMap("ComponentArt.Silverlight.UI.Navigation.MenuItem,IsSeparator=True", "separator"));

            return cnm;
        }



        /// <summary>
        /// Completion handler for the asynchronous file load started in OnApplyTemplate; it moves
        /// the converted items with the same index-0 loop as the inline path and then raises
        /// Initialized, which for a first load marks the menu initialized.
        /// </summary>
        internal void xbh_XmlLoaded(object sender, RoutedEventArgs e)
        {
            // force second pass in OnApplyTemplate...
            this.XmlBindingSource = null;
        
            // The sender must be the XmlBindingHelper that raised XmlLoaded; ConvertXml is given
            // null here, whereas the inline path passes the text itself.
            Menu temp = (Menu)((XmlBindingHelper)sender).ConvertXml(null);

            // now take the converted children out of "temp" and put them over into "this":


            this.Items.Clear();
            for (int iMax = temp.Items.Count, i = 0; i < iMax; i++)
            {
                object item = temp.Items[0];
                temp.Items.RemoveAt(0);
                this.Items.Add(item);
            }
            RaiseEvent(Initialized, new RoutedEventArgs());
        }

        /// <summary>
        /// Same search order as FindResource(string), but an entry in the Menu's or the
        /// application's resources is removed only when delete is true; names found in the visual
        /// tree are never removed.
        /// </summary>
        internal object FindResource(string name, bool delete)
        {
            object value = null;

            if (this.Resources.Contains(name))
            {
                value = this.Resources[name];
                if (delete)
                {
                    this.Resources.Remove(name);
                }
                return value;
            }

            // then the application resources...
            if (Application.Current.Resources.Contains(name))
            {
                value = Application.Current.Resources[name];
                if (delete)
                {
                    Application.Current.Resources.Remove(name);
                }
                return value;
            }

            // then the rest of the visual tree...
            FrameworkElement rootelement = Tools.GetRootVisual() as FrameworkElement;
            return rootelement.FindName(name);
        }

		/// <summary>
		/// Applies the panel settings after the presenter's first layout pass, then detaches, so
		/// later layouts don't apply them again; each template pass re-attaches it, so every pass
		/// applies them once more.
		/// </summary>
		internal void ItemsRoot_LayoutUpdated(object sender, EventArgs e)
		{
			this.SetItemsPanelProperties();
            _itemsRoot.LayoutUpdated -= new EventHandler(this.ItemsRoot_LayoutUpdated);
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Losing mouse capture closes every top-level branch that CheckCanCollapse allows; null
		/// matches no item, so none is excluded.
		/// </summary>
		internal virtual void Self_LostMouseCapture(object sender, MouseEventArgs e)
		{
			this.ClearChildrenExcept(null);
		}



		/// <summary>
		/// Clicks whose hit list contains this Menu are ignored, so clicking the menu itself
		/// doesn't close it; any other click clears _childHasMouse and closes the open chain.
		/// </summary>
		internal virtual void Root_LeftButtonDown(object sender, RootClickEventArgs e)
		{
			if (e.objectsUnderPoint.Contains(this))
			{
				return;
			}		
			_childHasMouse = false;
			this.ClearEverything();
		}


		/// <summary>
		/// Args of the last MouseLeave raised through OnMouseLeave, kept so CheckChildHasMouse can
		/// raise MouseLeave again after the close delay; null until the first leave.
		/// </summary>
		private MouseEventArgs savedMouseArgs;
		private void Self_MouseLeave(object sender, MouseEventArgs e)
		{
			savedMouseArgs = e;
		}

		#endregion

		#region Utility methods

		/// <summary>
		/// Looks only at the presenter's direct visual children; if several are StackPanels the
		/// last one wins, and if none is, a panel found on an earlier pass stays in _itemsPanel.
		/// Nothing is set while no panel has been found.
		/// </summary>
		private void SetItemsPanelProperties()
        {
            int iMax = 0;
            if (_itemsRoot != null)
            {
                iMax = VisualTreeHelper.GetChildrenCount(_itemsRoot);
            }

			for (int i = 0; i < iMax; i++)
			{
				DependencyObject element = VisualTreeHelper.GetChild(_itemsRoot, i);
				if (element is StackPanel)
				{
                    _itemsPanel = (StackPanel)element;
				}
			}	
			// If this is the one, set some properties on it according to the Menu to which it belongs.
            if (_itemsPanel != null)
			{
                _itemsPanel.Orientation = Orientation;
				// A vertical panel takes the Menu's Width, which is NaN, meaning auto, when unset;
				// a horizontal panel keeps its own width so it sizes to its items.
				if (Orientation != Orientation.Horizontal)
				{
                    _itemsPanel.Width = this.Width;
				}
                _itemsPanel.VerticalAlignment = this.VerticalAlignment;
                _itemsPanel.HorizontalAlignment = this.HorizontalAlignment;
			}
		}


		internal void ChangeVisualState(bool useTransitions)
		{

		}


        /// <summary>
        /// Acts only on the deepest open item and leaves the collapse to its Self_Collapse; with
        /// nothing open it does nothing.
        /// </summary>
        internal virtual void ClearEverything()
        {
			MenuItem tempMI = GetLowestOpenedItem(this.Items);
			if(tempMI != null)
			{
				tempMI.Self_Collapse();
			}
        }

        /// <summary>
        /// Walks the top-level items from last to first, skipping mi by reference. For each branch
        /// it collapses the deepest open item at once, or the top-level item itself when nothing
        /// below it is open, but only if CheckCanCollapse finds no direct child of that item still
        /// closing. An empty menu returns straight away, and every item must be a MenuItem or the
        /// cast throws.
        /// </summary>
        internal void ClearChildrenExcept(MenuItem mi)
        {
            if (this.Items.Count < 1)
                return;
            for (int i = this.Items.Count - 1; i > -1; i--)
            {
                if (this.Items[i] != mi)
                {
                    MenuItem lowestOpenItem = GetLowestOpenedItem(((MenuItem)this.Items[i]).Items);
                    if (lowestOpenItem != null)
                    {
                        if (CheckCanCollapse(lowestOpenItem))
                        {
                            lowestOpenItem.Self_Collapse_Now();
                        }
                    }
                    else
                    {
                        lowestOpenItem = (MenuItem)this.Items[i];
                        if (CheckCanCollapse(lowestOpenItem))
                        {
                            lowestOpenItem.Self_Collapse_Now();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns false as soon as a direct child reports IsClosing, and the caller then skips
        /// that collapse; otherwise true, including for an item with no children.
        /// </summary>
        private bool CheckCanCollapse(MenuItem _mi)
        {
            MenuItem tempMI = null;

            for (int i = 0; i < _mi.Items.Count; i++)
            {
                tempMI = (MenuItem)_mi.Items[i];
                if (tempMI.IsClosing)
                {
                    return false;
                }

                if (tempMI.Items.Count > 0)
                {
                    CheckCanCollapse(tempMI);
                }
            }
            return true;
        }

        /// <summary>
        /// True when Parent is Child itself or one of its logical ancestors, found by following
        /// FrameworkElement.Parent. For a MenuItem inside a Menu, IsRelated(item, menu) is true and
        /// IsRelated(menu, item) is false. When the chain ends in null, the result is true only if
        /// Parent is null too.
        /// </summary>
        static internal bool IsRelated(object Child, object Parent)
        {
            return ReferenceEquals(Child, Parent) ||
                (Child is FrameworkElement &&
                IsRelated(((FrameworkElement)Child).Parent,
                Parent));
        }

        #endregion

        #region IOC & IOCH stuff

        /// <summary>
        /// Each call stops the timer and removes the tick handler before anything else, so no
        /// earlier countdown survives. With CollapseDelay 350, a report of false at 0 ms schedules
        /// a check at 350 ms; a report of true at 200 ms restarts the count, so the check at 550 ms
        /// finds _childHasMouse true and closes nothing.
        /// </summary>
        internal void ChildHasMouse(MenuItem c, bool tf)
        {
			_closeDelayTimer.Stop();
			_closeDelayTimer.Tick -= new EventHandler(this.CheckChildHasMouse);			
			_childHasMouse = tf;

			if (_childHasMouse)
			{
				_currentChildWithMouse = c;
			}

			// In ExpandOnClick mode, or for a separator, this report starts no delayed close;
			// submenus then close only through other paths such as a root click or Close.
			if (!ExpandOnClick && !c.IsSeparator)
			{
				_closeDelayTimer.Interval = TimeSpan.FromMilliseconds(CollapseDelay);
				_closeDelayTimer.Tick += new EventHandler(this.CheckChildHasMouse);
				_closeDelayTimer.Start();
			}
        }

        /// <summary>
        /// One-shot tick handler: it detaches and stops the timer first, so it runs once per
        /// countdown even though a DispatcherTimer repeats until stopped. Close also calls it
        /// directly.
        /// </summary>
        internal void CheckChildHasMouse(object sender, EventArgs args)
        {
			_closeDelayTimer.Tick -= new EventHandler(this.CheckChildHasMouse);
			_closeDelayTimer.Stop();

            if (!_childHasMouse)
            {
				// none of my children has the mouse
				if (CascadeCollapse)
				{				
					this.ClearEverything();
				}
				else
				{
					ClearChildrenExcept(null);
				}
                // Raises MouseLeave with the args saved at the last real leave; OnMouseLeave drops
                // the call while none has been saved.
                this.OnMouseLeave(savedMouseArgs);
            }
        }
        #endregion
    }

    #region Fields

    partial class Menu
    {
        /// <summary>
        ///   Provides access to the base icon source.
        /// </summary>
        public Uri BaseIconSource
        {
            get
            {
                return (Uri)GetValue(BaseIconSourceProperty);
            }
            set
            {
                SetValue(BaseIconSourceProperty, value);
            }
        }

        public static readonly DependencyProperty BaseIconSourceProperty =
            DependencyProperty.Register("BaseIconSource", typeof(Uri), typeof(Menu),
            new PropertyMetadata(OnBaseIconSourcePropertyChanged));

        /// <summary>
        /// Like most change callbacks in these sections, it ignores objects that aren't a Menu and
        /// otherwise only raises PropertyChanged with the property name.
        /// </summary>
        private static void OnBaseIconSourcePropertyChanged(DependencyObject dpObj,
            DependencyPropertyChangedEventArgs change)
        {
            Menu d = dpObj as Menu;
            if (d != null)
            {
                d.OnBaseIconSourceChanged(new RoutedEventArgs());
            }
        }

        internal void OnBaseIconSourceChanged(RoutedEventArgs e)
        {
            OnPropertyChanged("BaseIconSource");
        }
    }

    partial class Menu
    {
        /// <summary>
        ///   Gets or sets behavior for hiding opened submenus.
        /// </summary>
        public bool CascadeCollapse
        {
            get
            {
                return (bool)GetValue(CascadeCollapseProperty);
            }
            set
            {
                SetValue(CascadeCollapseProperty, value);
            }
        }

        public static readonly DependencyProperty CascadeCollapseProperty =
            DependencyProperty.Register("CascadeCollapse", typeof(bool), typeof(Menu),
            new PropertyMetadata(OnCascadeCollapsePropertyChanged));

        private static void OnCascadeCollapsePropertyChanged(DependencyObject dpObj,
            DependencyPropertyChangedEventArgs change)
        {
            Menu d = dpObj as Menu;
            if (d != null)
            {
                d.OnCascadeCollapseChanged(new RoutedEventArgs());
            }
        }

        internal void OnCascadeCollapseChanged(RoutedEventArgs e)
        {
            OnPropertyChanged("CascadeCollapse");
        }
    }

    partial class Menu
    {
        /// <summary>
        ///   Gets or sets the level of delay before child menu items are collapsed.
        /// </summary>
        public int CollapseDelay
        {
            get
            {
                return (int)GetValue(CollapseDelayProperty);
            }
            set
            {
                SetValue(CollapseDelayProperty, value);
            }
        }

        /// <summary>
        /// Read in milliseconds by ChildHasMouse each time it starts the close countdown, so a
        /// change applies from the next countdown; the constructor sets 350.
        /// </summary>
        public static readonly DependencyProperty CollapseDelayProperty =
            DependencyProperty.Register("CollapseDelay", typeof(int), typeof(Menu),
            new PropertyMetadata(OnCollapseDelayPropertyChanged));

        private static void OnCollapseDelayPropertyChanged(DependencyObject dpObj,
            DependencyPropertyChangedEventArgs change)
        {
            Menu d = dpObj as Menu;
            if (d != null)
            {
                d.OnCollapseDelayChanged(new RoutedEventArgs());
            }
        }

        internal void OnCollapseDelayChanged(RoutedEventArgs e)
        {
            OnPropertyChanged("CollapseDelay");
        }
    }

    partial class Menu
    {
        /// <summary>
        ///   Gets or sets the duration of the collapse gesture.
        /// </summary>
        public int CollapseDuration
        {
            get
            {
                return (int)GetValue(CollapseDurationProperty);
            }
            set
            {
                // Negative durations become 0, so -50 is stored as 0; the clamp lives in the CLR
                // setter, so a value set through SetValue or a binding skips it.
                if (value < 0)
                    value = 0;
                SetValue(CollapseDurationProperty, value);
            }
        }

        public static readonly DependencyProperty CollapseDurationProperty =
            DependencyProperty.Register("CollapseDuration", typeof(int), typeof(Menu),
            new PropertyMetadata(OnCollapseDurationPropertyChanged));

        private static void OnCollapseDurationPropertyChanged(DependencyObject dpObj,
            DependencyPropertyChangedEventArgs change)
        {
            Menu d = dpObj as Menu;
            if (d != null)
            {
                d.OnCollapseDurationChanged(new RoutedEventArgs());
            }
        }

        internal void OnCollapseDurationChanged(RoutedEventArgs e)
        {
            OnPropertyChanged("CollapseDuration");
        }
    }

    partial class Menu
    {
        /// <summary>
        ///   Gets or sets the method of collapsing menu items slide transition.
        /// </summary>
        public MenuCollapseSlideMode CollapseSlide
        {
            get
            {
                return (MenuCollapseSlideMode)GetValue(CollapseSlideProperty);
            }
            set
            {
                SetValue(CollapseSlideProperty, value);
            }
        }

        public static readonly DependencyProperty CollapseSlideProperty =
            DependencyProperty.Register("CollapseSlide", typeof(MenuCollapseSlideMode), typeof(Menu),
            new PropertyMetadata(OnCollapseSlidePropertyChanged));

        private static void OnCollapseSlidePropertyChanged(DependencyObject dpObj, 
            DependencyPropertyChangedEventArgs change)
        {
            Menu d = dpObj as Menu;
            if (d != null)
            {
                d.OnCollapseSlideChanged(new RoutedEventArgs());
            }
        }

        internal void OnCollapseSlideChanged(RoutedEventArgs e)
        {
            OnPropertyChanged("CollapseSlide");
        }
    }

    partial class Menu
    {
        /// <summary>
        ///   Gets or sets the method of collapsing menu items transition.
        /// </summary>
        public MenuCollapseTransitionMode CollapseTransition
        {
            get
            {
                return (MenuCollapseTransitionMode)GetValue(CollapseTransitionProperty);
            }
            set
            {
                SetValue(CollapseTransitionProperty, value);
            }
        }

        public static readonly DependencyProperty CollapseTransitionProperty =
            DependencyProperty.Register("CollapseTransition", typeof(MenuCollapseTransitionMode), typeof(Menu),
            new PropertyMetadata(OnCollapseTransitionPropertyChanged));

        private static void OnCollapseTransitionPropertyChanged(DependencyObject dpObj,
            DependencyPropertyChangedEventArgs change)
        {
            Menu d = dpObj as Menu;
            if (d != null)
            {
                d.OnCollapseTransitionChanged(new RoutedEventArgs());
            }
        }

        internal void OnCollapseTransitionChanged(RoutedEventArgs e)
        {
            OnPropertyChanged("CollapseTransition");
        }
    }

    partial class Menu
    {
        /// <summary>
        ///   Gets or sets the custom attribute mapping.
        /// </summary>
        public string CustomAttributeMapping
        {
            get
            {
                return (string)GetValue(CustomAttributeMappingProperty);
            }
            set
            {
                SetValue(CustomAttributeMappingProperty, value);
            }
        }

        /// <summary>
        /// Holds a resource key, not the mapping itself; OnApplyTemplate resolves it with
        /// FindResource only when XmlBindingSource is set, so a change takes effect at the next
        /// template pass.
        /// </summary>
        public static readonly DependencyProperty CustomAttributeMappingProperty =
            DependencyProperty.Register("CustomAttributeMapping", typeof(string), typeof(Menu),
            new PropertyMetadata(OnCustomAttributeMappingPropertyChanged));

        private static void OnCustomAttributeMappingPropertyChanged(DependencyObject dpObj,
            DependencyPropertyChangedEventArgs change)
        {
            Menu d = dpObj as Menu;
            if (d != null)
            {
                d.OnCustomAttributeMappingChanged(new RoutedEventArgs());
            }

        }

        internal void OnCustomAttributeMappingChanged(RoutedEventArgs e)
        {
            OnPropertyChanged("CustomAttributeMapping");
        }
    }

    partial class Menu
    {
        /// <summary>
        ///   Gets or sets the custom node mapping.
        /// </summary>
        public string CustomNodeMapping
        {
            get
            {
                return (string)GetValue(CustomNodeMappingProperty);
            }
            set
            {
                SetValue(CustomNodeMappingProperty, value);
            }
        }

        /// <summary>
        /// Resource key for the node mapping, resolved the same way and at the same time as
        /// CustomAttributeMapping.
        /// </summary>
        public static readonly DependencyProperty CustomNodeMappingProperty =
            DependencyProperty.Register("CustomNodeMapping", typeof(string), typeof(Menu),
            new PropertyMetadata(OnCustomNodeMappingPropertyChanged));

        private static void OnCustomNodeMappingPropertyChanged(DependencyObject dpObj,
            DependencyPropertyChangedEventArgs change)
        {
            Menu d = dpObj as Menu;
            if (d != null)
            {
                d.OnCustomNodeMappingChanged(new RoutedEventArgs());
            }

        }

        internal void OnCustomNodeMappingChanged(RoutedEventArgs e)
        {
            OnPropertyChanged("CustomNodeMapping");
        }
    }

    partial class Menu
    {
        /// <summary>
        ///   Gets or sets the level of delay before child menu items are expanded.
        /// </summary>
        public int ExpandDelay
        {
            get
            {
                return (int)GetValue(ExpandDelayProperty);
            }
            set
            {
                SetValue(ExpandDelayProperty, value);
            }
        }

        public static readonly DependencyProperty ExpandDelayProperty =
            DependencyProperty.Register("ExpandDelay", typeof(int), typeof(Menu),
            new PropertyMetadata(OnExpandDelayPropertyChanged));

        private static void OnExpandDelayPropertyChanged(DependencyObject dpObj,
            DependencyPropertyChangedEventArgs change)
        {
            Menu d = dpObj as Menu;
            if (d != null)
            {
                d.OnExpandDelayChanged(new RoutedEventArgs());
            }
        }

        internal void OnExpandDelayChanged(RoutedEventArgs e)
        {
            OnPropertyChanged("ExpandDelay");
        }
    }

    partial class Menu
    {
        /// <summary>
        ///   Gets or sets the duration of the expand gesture.
        /// </summary>
        public int ExpandDuration
        {
            get
            {
                return (int)GetValue(ExpandDurationProperty);
            }
            set
            {
                // Same clamp as CollapseDuration: negative values become 0, but only through this
                // setter.
                if (value < 0)
                {
                    value = 0;
                }
                SetValue(ExpandDurationProperty, value);
            }
        }

        public static readonly DependencyProperty ExpandDurationProperty =
            DependencyProperty.Register("ExpandDuration", typeof(int), typeof(Menu),
            new PropertyMetadata(OnExpandDurationPropertyChanged));

        private static void OnExpandDurationPropertyChanged(DependencyObject dpObj,
            DependencyPropertyChangedEventArgs change)
        {
            Menu d = dpObj as Menu;
            if (d != null)
            {
                d.OnExpandDurationChanged(new RoutedEventArgs());
            }
        }

        internal void OnExpandDurationChanged(RoutedEventArgs e)
        {
            OnPropertyChanged("ExpandDuration");
        }
    }

    partial class Menu
    {
        /// <summary>
        ///   Gets or sets whether clicking a menu item expands the item.
        /// </summary>
        public bool ExpandOnClick
        {
            get
            {
                return (bool)GetValue(ExpandOnClickProperty);
            }
            set
            {
                SetValue(ExpandOnClickProperty, value);
            }
        }

        public static readonly DependencyProperty ExpandOnClickProperty =
            DependencyProperty.Register("ExpandOnClick", typeof(bool), typeof(Menu),
            new PropertyMetadata(OnExpandOnClickPropertyChanged));

        private static void OnExpandOnClickPropertyChanged(DependencyObject dpObj,
            DependencyPropertyChangedEventArgs change)
        {
            Menu d = dpObj as Menu;
            if (d != null)
            {
                d.OnExpandOnClickChanged(new RoutedEventArgs());
            }
        }

        /// <summary>
        /// Closes open submenus first, then re-applies each top-level item's template, and
        /// announces the change last, after the items are updated; every top-level item must be a
        /// MenuItem or the cast throws.
        /// </summary>
        internal void OnExpandOnClickChanged(RoutedEventArgs e)
        {
            this.ClearChildrenExcept(null);
            for (int i = 0; i < this.Items.Count; i++)
            {
                ((MenuItem)this.Items[i]).OnApplyTemplate();
            }
            OnPropertyChanged("ExpandOnClick");
        }
    }

    partial class Menu
    {
        /// <summary>
        ///   Gets or sets the method of expanding menu items slide transition.
        /// </summary>
        public MenuExpandSlideMode ExpandSlide
        {
            get
            {
                return (MenuExpandSlideMode)GetValue(ExpandSlideProperty);
            }
            set
            {
                SetValue(ExpandSlideProperty, value);
            }
        }

        public static readonly DependencyProperty ExpandSlideProperty =
            DependencyProperty.Register("ExpandSlide", typeof(MenuExpandSlideMode), typeof(Menu),
            new PropertyMetadata(OnExpandSlidePropertyChanged));

        private static void OnExpandSlidePropertyChanged(DependencyObject dpObj,
            DependencyPropertyChangedEventArgs change)
        {
            Menu d = dpObj as Menu;
            if (d != null)
            {
                d.OnExpandSlideChanged(new RoutedEventArgs());
            }
        }

        internal void OnExpandSlideChanged(RoutedEventArgs e)
        {
            OnPropertyChanged("ExpandSlide");
        }
    }

    partial class Menu
    {
        /// <summary>
        ///   Gets or sets the method of expanding menu items transition.
        /// </summary>
        public MenuExpandTransitionMode ExpandTransition
        {
            get
            {
                return (MenuExpandTransitionMode)GetValue(ExpandTransitionProperty);
            }
            set
            {
                SetValue(ExpandTransitionProperty, value);
            }
        }

        public static readonly DependencyProperty ExpandTransitionProperty =
            DependencyProperty.Register("ExpandTransition", typeof(MenuExpandTransitionMode), typeof(Menu),
            new PropertyMetadata(OnExpandTransitionPropertyChanged));

        private static void OnExpandTransitionPropertyChanged(DependencyObject dpObj,
            DependencyPropertyChangedEventArgs change)
        {
            Menu d = dpObj as Menu;
            if (d != null)
            {
                d.OnExpandTransitionChanged(new RoutedEventArgs());
            }
        }

        internal void OnExpandTransitionChanged(RoutedEventArgs e)
        {
            OnPropertyChanged("ExpandTransition");
        }
    }

    partial class Menu
    {
        /// <summary>
        ///   Gets or sets the item style.
        /// </summary>
        public Style ItemStyle
        {
            get
            {
                return (Style)GetValue(ItemStyleProperty);
            }
            set
            {
                SetValue(ItemStyleProperty, value);
            }
        }

        // Using a DependencyProperty as the backing store for ItemStyle.
        internal static readonly DependencyProperty ItemStyleProperty =
            DependencyProperty.Register("ItemStyle", typeof(Style), typeof(Menu),
            new PropertyMetadata(OnItemStylePropertyChanged));

        private static void OnItemStylePropertyChanged(DependencyObject dpObj,
            DependencyPropertyChangedEventArgs change)
        {
            Menu d = dpObj as Menu;
            if (d != null)
            {
                d.OnItemStyleChanged(new RoutedEventArgs());
            }
        }

        /// <summary>
        /// Only announces the change; containers already prepared keep the Style they were given,
        /// since PrepareContainerForItemOverride assigns ItemStyle only to items with no Style.
        /// </summary>
        internal void OnItemStyleChanged(RoutedEventArgs e)
        {
            OnPropertyChanged("ItemStyle");
        }
    }

    partial class Menu
    {
        /// <summary>
        ///   Gets or sets the orientation of the menu.
        /// </summary>
        public Orientation Orientation
        {
            get
            {
                return (Orientation)GetValue(OrientationProperty);
            }
            set
            {
                SetValue(OrientationProperty, value);
            }
        }

        // Using a DependencyProperty as the backing store for Orientation.
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(Menu),
            new PropertyMetadata(OnOrientationPropertyChanged));

        private static void OnOrientationPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            Menu d = dpObj as Menu;
            if (d != null)
            {
                d.OnOrientationChanged(new RoutedEventArgs());
            }


            // An Orientation cast from an integer can hold other values; anything other than
            // Vertical or Horizontal is rejected with NotSupportedException.
            Orientation value = (Orientation)change.NewValue;

            if (d != null)
            {
                if (value != Orientation.Vertical &&
                    value != Orientation.Horizontal)
                {
                    throw new NotSupportedException("Orientation is not set to an Orientation value.");
                }
                d.OnOrientationChanged(new RoutedEventArgs());
            }
        }

        internal void OnOrientationChanged(RoutedEventArgs e)
        {
            OnPropertyChanged("Orientation");
        }
    }

    partial class Menu
    {
        /// <summary>
        ///   Gets or sets the shadow's <see cref="System.Windows.Media.Brush"/> object. 
        /// </summary>
        public Brush ShadowBrush
        {
            get
            {
                return (Brush)GetValue(ShadowBrushProperty);
            }
            set
            {
                SetValue(ShadowBrushProperty, value);
            }
        }

        public static readonly DependencyProperty ShadowBrushProperty =
            DependencyProperty.Register("ShadowBrush", typeof(Brush), typeof(Menu),
            new PropertyMetadata(OnShadowBrushPropertyChanged));

        private static void OnShadowBrushPropertyChanged(DependencyObject dpObj,
            DependencyPropertyChangedEventArgs change)
        {
            Menu d = dpObj as Menu;
            if (d != null)
            {
                d.OnShadowBrushChanged(new RoutedEventArgs());
            }
        }

        internal void OnShadowBrushChanged(RoutedEventArgs e)
        {
            OnPropertyChanged("ShadowBrush");
        }
    }

    partial class Menu
    {
        /// <summary>
        ///   Gets or sets the shadow color.
        /// </summary>
        public Color ShadowColor
        {
            get
            {
                return (Color)GetValue(ShadowColorProperty);
            }
            set
            {
                SetValue(ShadowColorProperty, value);
            }
        }

        public static readonly DependencyProperty ShadowColorProperty =
            DependencyProperty.Register("ShadowColor", typeof(Color), typeof(Menu),
            new PropertyMetadata(OnShadowColorPropertyChanged));

        private static void OnShadowColorPropertyChanged(DependencyObject dpObj,
            DependencyPropertyChangedEventArgs change)
        {
            Menu d = dpObj as Menu;
            if (d != null)
            {
                d.OnShadowColorChanged(new RoutedEventArgs());
            }
        }

        internal void OnShadowColorChanged(RoutedEventArgs e)
        {
            // ShadowBrush is rebuilt from ShadowColor through the ColorToSolidColorBrush converter
            // on every color change, replacing any brush assigned directly in between.
            ColorToSolidColorBrush c = new ColorToSolidColorBrush();
            this.ShadowBrush = (Brush)c.Convert(ShadowColor,
                ShadowColor.GetType(), null, CultureInfo.CurrentCulture);
            OnPropertyChanged("ShadowColor");
        }
    }

    partial class Menu
    {
        /// <summary>
        ///   Gets or sets whether the menu should display a shadow.
        /// </summary>
        public bool ShadowEnabled
        {
            get
            {
                return (bool)GetValue(ShadowEnabledProperty);
            }
            set
            {
                SetValue(ShadowEnabledProperty, value);
            }
        }

        public static readonly DependencyProperty ShadowEnabledProperty =
            DependencyProperty.Register("ShadowEnabled", typeof(bool), typeof(Menu),
            new PropertyMetadata(OnShadowEnabledPropertyChanged));

        private static void OnShadowEnabledPropertyChanged(DependencyObject dpObj,
            DependencyPropertyChangedEventArgs change)
        {
            Menu d = dpObj as Menu;
            if (d != null)
            {
                d.OnShadowEnabledChanged(new RoutedEventArgs());
            }
        }

        internal void OnShadowEnabledChanged(RoutedEventArgs e)
        {
            OnPropertyChanged("ShadowEnabled");
        }
    }

    partial class Menu
    {
        /// <summary>
        ///   Gets or sets the horizontal distance (in pixels) between the menu's left edge and the left edge of the shadow. 
        /// </summary>
        public double ShadowOffsetHorizontal
        {
            get
            {
                return (double)GetValue(ShadowOffsetHorizontalProperty);
            }
            set
            {
                SetValue(ShadowOffsetHorizontalProperty, value);
            }
        }

        public static readonly DependencyProperty ShadowOffsetHorizontalProperty =
            DependencyProperty.Register("ShadowOffsetHorizontal", typeof(double), typeof(Menu),
            new PropertyMetadata(OnShadowOffsetHorizontalPropertyChanged));

        private static void OnShadowOffsetHorizontalPropertyChanged(DependencyObject dpObj,
            DependencyPropertyChangedEventArgs change)
        {
            Menu d = dpObj as Menu;
            if (d != null)
            {
                d.OnShadowOffsetHorizontalChanged(new RoutedEventArgs());
            }
        }

        internal void OnShadowOffsetHorizontalChanged(RoutedEventArgs e)
        {
            // Each offset change writes ShadowThickness back to zero; its change callback runs
            // only when that changes the stored value, because dependency properties skip
            // assignments of an equal value.
            this.ShadowThickness = new Thickness(0);
            OnPropertyChanged("ShadowOffsetHorizontal");
        }
    }

    partial class Menu
    {
        /// <summary>
        ///   Gets or sets the vertical distance (in pixels) between the menu's top edge and the top edge of the shadow. 
        /// </summary>
        public double ShadowOffsetVertical
        {
            get
            {
                return (double)GetValue(ShadowOffsetVerticalProperty);
            }
            set
            {
                SetValue(ShadowOffsetVerticalProperty, value);
            }
        }

        public static readonly DependencyProperty ShadowOffsetVerticalProperty =
            DependencyProperty.Register("ShadowOffsetVertical", typeof(double), typeof(Menu),
            new PropertyMetadata(OnShadowOffsetVerticalPropertyChanged));

        private static void OnShadowOffsetVerticalPropertyChanged(DependencyObject dpObj,
            DependencyPropertyChangedEventArgs change)
        {
            Menu d = dpObj as Menu;
            if (d != null)
            {
                d.OnShadowOffsetVerticalChanged(new RoutedEventArgs());
            }
        }

        internal void OnShadowOffsetVerticalChanged(RoutedEventArgs e)
        {
            this.ShadowThickness = new Thickness(0);
            OnPropertyChanged("ShadowOffsetVertical");
        }
    }

    partial class Menu
    {
        /// <summary>
        ///   Gets or sets a value representing the margin outside the menu into which the shadow may be cast. 
        /// </summary>
        internal Thickness ShadowThickness
        {
            get
            {
                return (Thickness)GetValue(ShadowThicknessProperty);
            }
            set
            {
                SetValue(ShadowThicknessProperty, value);
            }
        }

        internal static readonly DependencyProperty ShadowThicknessProperty =
            DependencyProperty.Register("ShadowThickness", typeof(Thickness), typeof(Menu),
            new PropertyMetadata(OnShadowThicknessPropertyChanged));

        private static void OnShadowThicknessPropertyChanged(DependencyObject dpObj,
            DependencyPropertyChangedEventArgs change)
        {
            Menu d = dpObj as Menu;
            if (d != null)
            {
                d.OnShadowThicknessChanged(new RoutedEventArgs());
            }
        }

        internal void OnShadowThicknessChanged(RoutedEventArgs e)
        {
            this.ChangeVisualState(true);
            OnPropertyChanged("ShadowThickness");
        }
    }

    partial class Menu
    {
        /// <summary>
        ///   Asynchronous Web Service Url for data source. 
        /// </summary>
        public string SoaServiceUrl
        {
            get
            {
                return (string)GetValue(SoaServiceUrlProperty);
            }
            set
            {
                SetValue(SoaServiceUrlProperty, value);
            }
        }

        public static readonly DependencyProperty SoaServiceUrlProperty =
            DependencyProperty.Register("SoaServiceUrl", typeof(string), typeof(Menu),
            new PropertyMetadata(OnSoaServiceUrlPropertyChanged));

        /// <summary>
        /// Announces the change, drops the cached client so SoaClient builds one for the new
        /// address, and, once Initialized has been raised, re-runs OnApplyTemplate to request items
        /// again; if XmlBindingSource is also set, that pass loads XML instead.
        /// </summary>
        private static void OnSoaServiceUrlPropertyChanged(DependencyObject dpObj,
            DependencyPropertyChangedEventArgs change)
        {
            Menu d = dpObj as Menu;
            if (d != null)
            {
                d.OnPropertyChanged("SoaServiceUrl");
                d._soaClient = null;
                if (d._initialized)
                {
                    d.OnApplyTemplate();
                }
            }
        }
    }

    partial class Menu
    {
        /// <summary>
        ///   Gets or sets the level of delay before top level child menu items are collapsed.
        /// </summary>
        public int TopLevelCollapseDelay
        {
            get
            {
                return (int)GetValue(TopLevel_CollapseDelayProperty);
            }
            set
            {
                SetValue(TopLevel_CollapseDelayProperty, value);
            }
        }

        /// <summary>
        /// Registered under a name that differs from the CLR property, with its default of 18
        /// supplied by the metadata rather than by the constructor.
        /// </summary>
        public static readonly DependencyProperty TopLevel_CollapseDelayProperty =
            DependencyProperty.Register("TopLevel_CollapseDelay", typeof(int), typeof(Menu),
                new PropertyMetadata(18, OnTopLevel_CollapseDelayPropertyChanged));

        private static void OnTopLevel_CollapseDelayPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            int value = (int)e.NewValue;
        }
    }

    partial class Menu
    {
        /// <summary>
        ///   Gets or sets the level of delay before top level child menu items are expanded.
        /// </summary>
        public int TopLevelExpandDelay
        {
            get
            {
                return (int)GetValue(TopLevel_ExpandDelayProperty);
            }
            set
            {
                SetValue(TopLevel_ExpandDelayProperty, value);
            }
        }

        public static readonly DependencyProperty TopLevel_ExpandDelayProperty =
            DependencyProperty.Register("TopLevel_ExpandDelay", typeof(int), typeof(Menu),
                new PropertyMetadata(18, OnTopLevel_ExpandDelayPropertyChanged));

        private static void OnTopLevel_ExpandDelayPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            int value = (int)e.NewValue;
        }
    }

    partial class Menu
    {
        /// <summary>
        ///   Gets or sets whether the cursor should be a hand on rollover of menu items.
        /// </summary>
        public bool UseHandCursor
        {
            get
            {
                return (bool)GetValue(UseHandCursorProperty);
            }
            set
            {
                SetValue(UseHandCursorProperty, value);
            }
        }

        /// <summary>
        /// Defaults to false through the metadata; the callback only announces changes.
        /// </summary>
        public static readonly DependencyProperty UseHandCursorProperty =
            DependencyProperty.Register("UseHandCursor", typeof(bool), typeof(Menu),
                new PropertyMetadata(false, OnUseHandCursorPropertyChanged));

        private static void OnUseHandCursorPropertyChanged(DependencyObject dpObj, DependencyPropertyChangedEventArgs change)
        {
            Menu d = dpObj as Menu;
            if (d != null)
            {
                d.OnPropertyChanged("UseHandCursor");
            }

        }
    }

    partial class Menu
    {
        /// <summary>
        ///   Gets or sets the uri or the string of xml to use as the data source.
        /// </summary>
        public string XmlBindingSource
        {
            get
            {
                return (string)GetValue(XmlBindingSourceProperty);
            }
            set
            {
                SetValue(XmlBindingSourceProperty, value);
            }
        }

        public static readonly DependencyProperty XmlBindingSourceProperty =
            DependencyProperty.Register("XmlBindingSource", typeof(string), typeof(Menu),
            new PropertyMetadata(OnXmlBindingSourcePropertyChanged));

        private static void OnXmlBindingSourcePropertyChanged(DependencyObject dpObj,
            DependencyPropertyChangedEventArgs change)
        {
            Menu d = dpObj as Menu;
            if (d != null)
            {
                d.OnXmlBindingSourceChanged(new RoutedEventArgs());
            }
        }

        /// <summary>
        /// Reloads only after Initialized has been raised; before that, the first template pass
        /// reads the value. OnApplyTemplate and xbh_XmlLoaded both set it to null after converting,
        /// so once the menu is initialized each conversion also passes through here and starts
        /// another template pass.
        /// </summary>
        internal void OnXmlBindingSourceChanged(RoutedEventArgs e)
        {
            OnPropertyChanged("XmlBindingSource");
            if (this._initialized)
            {
                this.OnApplyTemplate();
            }
        }
    }
    #endregion
}
