/*
 * Implements a Silverlight items control that hosts toolbar items and fills them from markup, from
 * an XML file or from a SOA.UI web service. Styles taken from Theme are kept in per-type style
 * properties, which OnApplyTemplate hands to items that have no style of their own. Toolbar-wide
 * Orientation and TextImageRelation changes are pushed down to the items panel and to the items.
 * The ItemsRoot template part must be found in OnApplyTemplate before orientation can reach the
 * panel, and LayoutUpdated reapplies it on every pass. When SoaServiceUrl is set, the first Loaded
 * event sends a GetItems request whose asynchronous reply passes two cancellable events before
 * items are built and appended. Internal handlers re-raise item events as toolbar events and keep
 * radio and toggle groups exclusive.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

using ComponentArt.Silverlight.UI.Utils;
using ComponentArt.SOA.UI;

using ComponentArt.Silverlight.UI;
using System.Collections.ObjectModel;
using System.ServiceModel;

namespace ComponentArt.Silverlight.UI.Navigation
{
  public class ToolBar : ItemsControl, IControl, IDisposable, INotifyPropertyChanged
  {

    #region Internal Variables

    /// <summary>
    /// ItemsPresenter template part named ItemsRoot, looked up in OnApplyTemplate; it stays null
    /// before the template is applied or if the template lacks that part, and GetItemsPanel then
    /// returns null.
    /// </summary>
    internal ItemsPresenter _itemsRoot;
    /// <summary>
    /// Set on the first Loaded that sends a SOA request, so later Loaded events, for example after
    /// the control is re-added to the tree, do not fetch and append the same items again.
    /// </summary>
    bool IsLoaded = false;

    #endregion
    
    #region Public Variables

    public Dictionary<string, object> Attributes;
    public StackPanel ToolBarItemsPanel;

    #endregion

    #region XMLBinding Attributes

    /// <summary>
    /// Path of an XML file that OnApplyTemplate loads through XmlBindingHelper; the parsed items
    /// then replace the current Items.
    /// </summary>
    public static readonly DependencyProperty XmlBindingSourceProperty =
      DependencyProperty.RegisterAttached("XmlBindingSource", typeof(string), typeof(ComponentArt.Silverlight.UI.Navigation.ToolBar),
      new PropertyMetadata(new PropertyChangedCallback(OnXmlBindingSourcePropertyChanged)));

    /// <summary>
    /// Resource key, not a mapping itself: OnApplyTemplate looks it up in this control's Resources
    /// and casts the result to CustomAttributeMappingCollection, so a key naming a resource of
    /// another type throws there.
    /// </summary>
    public static readonly DependencyProperty CustomAttributeMappingProperty =
      DependencyProperty.RegisterAttached("CustomAttributeMapping", typeof(string), typeof(ComponentArt.Silverlight.UI.Navigation.ToolBar),
      new PropertyMetadata(new PropertyChangedCallback(OnCustomAttributeMappingPropertyChanged)));

    /// <summary>
    /// Resource key resolved the same way as CustomAttributeMapping, but cast to
    /// CustomNodeMappingCollection.
    /// </summary>
    public static readonly DependencyProperty CustomNodeMappingProperty =
      DependencyProperty.RegisterAttached("CustomNodeMapping", typeof(string), typeof(ComponentArt.Silverlight.UI.Navigation.ToolBar),
      new PropertyMetadata(new PropertyChangedCallback(OnCustomNodeMappingPropertyChanged)));

    #endregion

    /// <summary>
    /// These styles are read only when OnApplyTemplate runs and when SOA items are built, so
    /// changing one later does not restyle items that already exist.
    /// </summary>
    public Style ItemStyle { get; set; }
    public Style SplitItemStyle { get; set; }
    public Style RadioItemStyle { get; set; }
    public Style ToggleItemStyle { get; set; }
    public Style SeparatorItemStyle { get; set; }

    public string XmlBindingSource
    {
      get { return GetValue(XmlBindingSourceProperty) as string; }
      set { SetValue(XmlBindingSourceProperty, value); }
    }

    public string CustomAttributeMapping
    {
      get { return (string)GetValue(CustomAttributeMappingProperty); }
      set { SetValue(CustomAttributeMappingProperty, value); }
    }

    public string CustomNodeMapping
    {
      get { return (string)GetValue(CustomNodeMappingProperty); }
      set { SetValue(CustomNodeMappingProperty, value); }
    }

    public enum ToolBarTextImageRelation
    {
      /// <summary>
      /// An item holding Inherit follows the toolbar's own ItemTextImageRelation;
      /// OnItemTextImageRelationPropertyChanged only updates items still set to Inherit.
      /// </summary>
      Inherit,
      ImageOnly,
      ImageAboveText,
      ImageBeforeText,
      TextAboveImage,
      TextBeforeImage,
      TextOnly
    }

    /// <summary>
    /// Changing this value walks the current Items and updates only those whose own relation is
    /// Inherit; items added later are not touched by this callback.
    /// </summary>
    public static readonly DependencyProperty ItemTextImageRelationProperty =
      DependencyProperty.RegisterAttached("TextImageRelation", typeof(ToolBarTextImageRelation),
      typeof(ComponentArt.Silverlight.UI.Navigation.ToolBar), new PropertyMetadata(new PropertyChangedCallback(OnItemTextImageRelationPropertyChanged)));
    
    public ToolBarTextImageRelation ItemTextImageRelation
    {
      get { return (ToolBarTextImageRelation)GetValue(ItemTextImageRelationProperty); }
      set { SetValue(ItemTextImageRelationProperty, value); }
    }

    /// <summary>
    /// The value is copied onto the items panel when it is a StackPanel, both in the change
    /// callback and on every LayoutUpdated, and separators are re-templated to match.
    /// </summary>
    public static readonly DependencyProperty OrientationProperty =
      DependencyProperty.RegisterAttached("Orientation", typeof(System.Windows.Controls.Orientation), typeof(ComponentArt.Silverlight.UI.Navigation.ToolBar),
      new PropertyMetadata(new PropertyChangedCallback(OnOrientationPropertyChanged)));

    public System.Windows.Controls.Orientation Orientation
    {
      get { return (System.Windows.Controls.Orientation)GetValue(OrientationProperty); }
      set { SetValue(OrientationProperty, value); }
    }

    public static readonly DependencyProperty ThemeProperty =
      DependencyProperty.Register("Theme", typeof(Theme),
      typeof(ComponentArt.Silverlight.UI.Navigation.ToolBar), new PropertyMetadata(new PropertyChangedCallback(OnThemePropertyChanged)));
    
    public Theme Theme
    {
      get { return GetValue(ThemeProperty) as Theme; }
      set { SetValue(ThemeProperty, value); }
    }
    
    /// <summary>
    /// Used only when VerticalSeparatorItemTemplate is also set; with just one of the two
    /// templates, an orientation change leaves separators as they are.
    /// </summary>
    public static readonly DependencyProperty HorizontalSeparatorItemTemplateProperty =
      DependencyProperty.RegisterAttached("HorizontalSeparatorItemTemplate", typeof(DataTemplate), typeof(ComponentArt.Silverlight.UI.Navigation.ToolBar),
      new PropertyMetadata(new PropertyChangedCallback(OnHorizontalSeparatorItemTemplatePropertyChanged)));
    
    public DataTemplate HorizontalSeparatorItemTemplate
    {
      get { return GetValue(HorizontalSeparatorItemTemplateProperty) as DataTemplate; }
      set { SetValue(HorizontalSeparatorItemTemplateProperty, value); }
    }

    /// <summary>
    /// The constructor sets this to 3 on every uniform side, so a new toolbar starts with that
    /// radius until markup or code overrides it.
    /// </summary>
    public static readonly DependencyProperty CornerRadiusProperty =
      DependencyProperty.RegisterAttached("CornerRadius", typeof(System.Windows.CornerRadius), typeof(ToolBar),
      new PropertyMetadata(new PropertyChangedCallback(OnCornerRadiusPropertyChanged)));

    public System.Windows.CornerRadius CornerRadius
    {
      get { return (System.Windows.CornerRadius)GetValue(CornerRadiusProperty); }
      set { SetValue(CornerRadiusProperty, value); }
    }

    public static readonly DependencyProperty VerticalSeparatorItemTemplateProperty =
      DependencyProperty.RegisterAttached("VerticalSeparatorItemTemplate", typeof(DataTemplate), typeof(ComponentArt.Silverlight.UI.Navigation.ToolBar),
      new PropertyMetadata(new PropertyChangedCallback(OnVerticalSeparatorItemTemplatePropertyChanged)));
    
    public DataTemplate VerticalSeparatorItemTemplate
    {
      get { return GetValue(VerticalSeparatorItemTemplateProperty) as DataTemplate; }
      set { SetValue(VerticalSeparatorItemTemplateProperty, value); }
    }

    public static readonly DependencyProperty BaseImageSourceProperty =
      DependencyProperty.RegisterAttached("BaseImageSource", typeof(string), typeof(ToolBar),
      new PropertyMetadata(new PropertyChangedCallback(OnBaseImageSourcePropertyChanged)));

    public string BaseImageSource
    {
      get { return (string)GetValue(BaseImageSourceProperty); }
      set { SetValue(BaseImageSourceProperty, value); }
    }

    #region Property Change Event Handling Methods

    private static void OnBaseImageSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
    }

    private static void OnCornerRadiusPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
    }

    private static void OnCustomNodeMappingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
    }

    private static void OnCustomAttributeMappingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
    }

    private static void OnXmlBindingSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
    }

    private static void OnVerticalSeparatorItemTemplatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
    }

    private static void OnHorizontalSeparatorItemTemplatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
    }

    void ToolBar_IsEnabledChanged(object d, DependencyPropertyChangedEventArgs e)
    {
      // d is the sender of IsEnabledChanged, that is this toolbar; each item then receives the
      // toolbar's new IsEnabled. Every entry in Items must be a ToolBarItem, or the foreach cast
      // throws.
      ToolBar i = d as ToolBar;

      if(i != null)
      {
        foreach(ToolBarItem j in i.Items)
        {
          j.IsEnabled = i.IsEnabled;
        }
      }
    }

    private static void OnItemTextImageRelationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      // Items are read as ToolBarItem here too; for each one still on Inherit,
      // UpdateTextImageRelation receives the toolbar's new value, so toggling the toolbar from
      // ImageOnly to TextOnly changes those items and leaves any item set to ImageAboveText alone.
      ToolBar toolBar = d as ToolBar;

      if(toolBar!=null)
      {
        foreach(ToolBarItem toolBarItem in toolBar.Items)
        {
          if(toolBarItem.ItemTextImageRelation==ToolBar.ToolBarTextImageRelation.Inherit)
          {
            toolBarItem.UpdateTextImageRelation(toolBar.ItemTextImageRelation);
          }
        }
      }
    }

    private static void OnOrientationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ToolBar toolBar = d as ToolBar;

      if(toolBar!=null)
      {
        // GetItemsPanel returns null until the template and its items panel exist; in that case
        // this step is skipped and ToolBar_LayoutUpdated applies the orientation later.
        if(toolBar.GetItemsPanel() is StackPanel)
        {
          ((StackPanel)toolBar.GetItemsPanel()).Orientation = toolBar.Orientation;
        }

        // Both templates are required before any separator is rebuilt, even though only the one
        // that matches the new orientation is used.
        if(toolBar.HorizontalSeparatorItemTemplate != null &&
          toolBar.VerticalSeparatorItemTemplate != null)
        {
          ContentControl testItem;

          foreach(ToolBarItem toolBarItem in toolBar.Items)
          {
            if(toolBarItem is ToolBarSeparatorItem)
            {
              if(toolBar.Orientation == System.Windows.Controls.Orientation.Horizontal &&
                toolBar.HorizontalSeparatorItemTemplate != null)
              {
                // The separator's outerStack content is replaced with a fresh ContentControl using
                // the horizontal template; ApplyTemplate runs after the control is added so the
                // template is built at once.
                testItem = new ContentControl();
                testItem.ContentTemplate = toolBar.HorizontalSeparatorItemTemplate;

                toolBarItem.outerStack.Children.Clear();
                toolBarItem.outerStack.Children.Add(testItem);
                testItem.ApplyTemplate();
              }
              else if(toolBar.Orientation == System.Windows.Controls.Orientation.Vertical &&
                toolBar.VerticalSeparatorItemTemplate != null)
              {
                // Same replacement using the vertical template, so switching orientation back and
                // forth always rebuilds separator content from the template that matches.
                testItem = new ContentControl();
                testItem.ContentTemplate = toolBar.VerticalSeparatorItemTemplate;

                toolBarItem.outerStack.Children.Clear();
                toolBarItem.outerStack.Children.Add(testItem);
                testItem.ApplyTemplate();
              }
            }
          }
        }
      }
    }

    private static void OnThemePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      // Both casts are direct, so a non-Theme value or a non-ToolBar target throws; a null theme
      // or one without a Source leaves every style as it was.
      Theme theme = (Theme)e.NewValue;
      ToolBar toolBar = (ToolBar)d;

      if(theme != null && theme.Source != null)
      {
        // One resource lookup per type gives the toolbar its own style and one style for each item
        // type; these stored styles reach items only through OnApplyTemplate or SOA item creation.
        toolBar.Style = (Style)Theming.GetResource(theme, typeof(ToolBar));
        toolBar.ItemStyle = (Style)Theming.GetResource(theme, typeof(ToolBarItem));
        toolBar.RadioItemStyle = (Style)Theming.GetResource(theme, typeof(ToolBarRadioItem));
        toolBar.SplitItemStyle = (Style)Theming.GetResource(theme, typeof(ToolBarSplitItem));
        toolBar.ToggleItemStyle = (Style)Theming.GetResource(theme, typeof(ToolBarToggleItem));
        toolBar.SeparatorItemStyle = (Style)Theming.GetResource(theme, typeof(ToolBarSeparatorItem));
      }
    }

    #endregion Property Change Event Handling Methods

    #region Events

    #region PropertyChanged

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Copies the delegate into a local first so a subscriber removed on another thread between the
    /// null check and the call cannot cause a null reference.
    /// </summary>
    protected void OnPropertyChanged(string propertyName)
    {
      var handler = PropertyChanged;

      if(handler!=null)
      {
        handler(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    #endregion

    #region ItemClick

    /// <summary>
    /// Raised by item_Click with this toolbar as sender and the clicked item in the event args.
    /// </summary>
    public event EventHandler<ToolBarItemEventArgs> ItemClick;

    #endregion

    #region MouseEnter

    public event EventHandler<ToolBarItemEventArgs> ItemMouseEnter;

    #endregion

    #region MouseLeave

    public event EventHandler<ToolBarItemEventArgs> ItemMouseLeave;

    #endregion

    #region BeforeSoaRequestSent

    /// <summary>
    /// Raised before a GetItems request is sent; setting Cancel in the args stops the request, and
    /// nothing else is reported.
    /// </summary>
    public event EventHandler<ToolBarSoaRequestCancelEventArgs> BeforeSoaRequestSent;

    #endregion

    #region BeforeSoaResponseComplted

    /// <summary>
    /// Raised after a successful reply and before items are built; setting Cancel discards the
    /// reply and leaves SoaResponseTag unchanged.
    /// </summary>
    public event EventHandler<ToolBarSoaResponseCancelEventArgs> BeforeSoaResponseProcessed;

    #endregion

    #region SoaResponseCompleted

    /// <summary>
    /// Raised after all items from a reply have been appended, with only the newly created items in
    /// the args.
    /// </summary>
    public event EventHandler<ToolBarSoaResponseEventArgs> SoaResponseProcessed;

    #endregion

    #endregion
    
    #region Constructors

    static ToolBar()
    {
    }
    
    public ToolBar()
    {
      // DefaultStyleKey must be set before ApplyTemplate so the default style for ToolBar supplies
      // the template that is applied.
      this.DefaultStyleKey = typeof(ToolBar);
      this.ApplyTemplate();

      // Orientation is reapplied on every layout pass because the items panel may not exist yet
      // when Orientation is first set or when its change callback runs.
      this.LayoutUpdated += new EventHandler(ToolBar_LayoutUpdated);

      CornerRadius = new System.Windows.CornerRadius(3);
    }

    void ToolBar_LayoutUpdated(object sender, EventArgs e)
    {
      // Runs on every layout pass of the control, so it should stay cheap; it only copies
      // Orientation onto the panel when the panel is a StackPanel.
      if(this.GetItemsPanel() is StackPanel)
      {
        ((StackPanel)(this.GetItemsPanel())).Orientation = this.Orientation;
      }
    }

    #endregion

    #region Methods

    #region OnApplyTemplate

    public override void OnApplyTemplate()
    {
      // Each time the template is applied, another Loaded handler and another IsEnabledChanged
      // handler are attached; IsLoaded keeps repeated Loaded calls from sending more than one SOA
      // request.
      this.Loaded += new RoutedEventHandler(ToolBar_Loaded);

      //loops to apply styles to nested toolbaritems
      foreach(ToolBarItem item in this.Items)
      {
        // Checks run in this order, and an item takes the style of the first type it matches; an
        // item whose Style is already set keeps it, and one with no matching stored style keeps a
        // null Style.
        if(item is ToolBarRadioItem)
        {
          if(item.Style == null && this.RadioItemStyle != null)
          {
            item.Style = this.RadioItemStyle;
          }
        }
        else if(item is ToolBarSplitItem)
        {
          if(item.Style == null && this.SplitItemStyle != null)
          {
            item.Style = this.SplitItemStyle;
          }
        }
        else if(item is ToolBarToggleItem)
        {
          if(item.Style == null && this.ToggleItemStyle != null)
          {
            item.Style = this.ToggleItemStyle;
          }
        }
        else if(item is ToolBarSeparatorItem)
        {
          if(item.Style == null && this.SeparatorItemStyle != null)
          {
            item.Style = this.SeparatorItemStyle;
          }
        }
        else if(item.Style == null && this.ItemStyle != null)
        {
          item.Style = this.ItemStyle;
        }
      }


      // Mapping lookups happen only when a source file is given; a null mapping key leaves the
      // corresponding map null on the helper.
      if(XmlBindingSource != null)
      {
        CustomAttributeMappingCollection attrMap = null;
        if(CustomAttributeMapping != null)
        {
          attrMap = (CustomAttributeMappingCollection)this.Resources[CustomAttributeMapping];
        }
        CustomNodeMappingCollection nodeMap = null;
        if(CustomNodeMapping != null)
        {
          nodeMap = (CustomNodeMappingCollection)this.Resources[CustomNodeMapping];
        }

        XmlBindingHelper xbh = new XmlBindingHelper();
        xbh.NodeMap = nodeMap;
        xbh.AttrMap = attrMap;
        // The handler is attached before LoadXmlFile so it is already in place whenever XmlLoaded
        // is raised; xbh_XmlLoaded then replaces the items.
        xbh.XmlLoaded += new RoutedEventHandler(xbh_XmlLoaded);
        xbh.LoadXmlFile(XmlBindingSource);
      }

      base.OnApplyTemplate();
      // base.OnApplyTemplate runs first, then the ItemsRoot part is fetched; the style loop above
      // only sees items already present in Items at this point.
      _itemsRoot = (ItemsPresenter)GetTemplateChild("ItemsRoot");
      this.IsEnabledChanged += new DependencyPropertyChangedEventHandler(ToolBar_IsEnabledChanged);
      Licensing.VerifyLicense(this);
    }

    #endregion

    #region ToolBar_Loaded

    /// <summary>
    /// Only fires a request when a service URL is set and no request has been sent yet; a URL set
    /// after the first Loaded does not trigger one.
    /// </summary>
    void ToolBar_Loaded(object sender, RoutedEventArgs e)
    {
      //invoke SOA upon load
      if(!String.IsNullOrEmpty(SoaServiceUrl) && !IsLoaded)
      {
        IsLoaded = true;
        ComponentArt.SOA.UI.SoaToolBarGetItemsRequest r = new ComponentArt.SOA.UI.SoaToolBarGetItemsRequest();
        // SoaRequestTag is passed through unchanged on the request, and the reply's Tag ends up in
        // SoaResponseTag.
        r.Tag = this.SoaRequestTag;
        invokeSoaClient(r, SoaServiceUrl);
      }
    }

    #endregion

    #region xbh_XmlLoaded

    void xbh_XmlLoaded(object sender, RoutedEventArgs e)
    {
      // ConvertXml builds a separate ToolBar holding the parsed items, and this method moves those
      // items over to this control.
      ToolBar bar = (ToolBar)(((XmlBindingHelper)sender).ConvertXml(null));

      // Existing items are cleared first, so XML binding replaces markup items rather than adding
      // to them.
      this.Items.Clear();
      // The count is read once because the source collection shrinks inside the loop; with three
      // items the loop runs three times and each time takes whatever is at index 0.
      int itemCount = bar.Items.Count;
      for(int i = 0; i < itemCount; i++)
      {
        object itemToAdd = bar.Items[0];
        // The item is removed from the temporary toolbar before it is added here, since an element
        // can belong to only one items control at a time.
        bar.Items.RemoveAt(0);

        this.Items.Add(itemToAdd);
      }
    }

    #endregion

    #region Dispose

    public void Dispose()
    {
    }

    #endregion

    #region TreatAsUnlicensed

    public void TreatAsUnlicensed()
    {
      Licensing.ShowWarning(this);
    }

    #endregion

    #region Event Handling

    /// <summary>
    /// The sender must be a ToolBarItem, because the cast fails for any other sender; no event is
    /// built when there are no subscribers.
    /// </summary>
    internal void item_Click(Object sender, RoutedEventArgs e)
    {
      if(ItemClick != null)
      {
        ItemClick(this, new ToolBarItemEventArgs((ToolBarItem)sender));
      }
    }

    /// <summary>
    /// Re-raises an item's MouseEnter as ItemMouseEnter with this toolbar as sender; the sender
    /// must be a ToolBarItem.
    /// </summary>
    internal void item_MouseEnter(Object sender, MouseEventArgs e)
    {
      if(ItemMouseEnter != null)
      {
        ItemMouseEnter(this, new ToolBarItemEventArgs((ToolBarItem)sender));
      }
    }

    /// <summary>
    /// Re-raises an item's MouseLeave as ItemMouseLeave in the same way.
    /// </summary>
    internal void item_MouseLeave(Object sender, MouseEventArgs e)
    {
      if(ItemMouseLeave != null)
      {
        ItemMouseLeave(this, new ToolBarItemEventArgs((ToolBarItem)sender));
      }
    }

    /// <summary>
    /// Keeps a group exclusive across the toolbar's direct items: radio items sharing the clicked
    /// RadioButton's GroupName are unchecked and shown with their normal icon, while the clicked
    /// one is marked checked and shown with its checked icon.
    /// </summary>
    internal void itemRadioButton_Click(Object sender, RoutedEventArgs e)
    {
      RadioButton itemRadiobutton = (RadioButton)sender;
      foreach(ToolBarItem item in this.Items)
      {
        if(item is ToolBarRadioItem)
        {
          // Group names are compared with ==, so radio items whose GroupName is null all count as
          // one group when the clicked button's GroupName is also null.
          if(((ToolBarRadioItem)item).itemRadioButton != itemRadiobutton
            && ((ToolBarRadioItem)item).GroupName == itemRadiobutton.GroupName)
          {
            ToolBarRadioItem radioItem = ((ToolBarRadioItem)item);
            radioItem.itemRadioButton.IsChecked = false;
            radioItem.IsChecked = false;
            // The icon is swapped only when an effective source exists; otherwise the image keeps
            // whatever it was showing.
            if(radioItem.EffectiveIconSource != null)
            {
              radioItem.icon.Source = radioItem.EffectiveIconSource;
            }
          }
          else if(((ToolBarRadioItem)item).itemRadioButton == itemRadiobutton)
          {
            ToolBarRadioItem radioItem = ((ToolBarRadioItem)item);
            radioItem.IsChecked = true;
            if(radioItem.EffectiveCheckedIconSource != null)
            {
              radioItem.icon.Source = radioItem.EffectiveCheckedIconSource;
            }
          }
        }


      }
    }

    /// <summary>
    /// For toggle items the group name is carried in the ToggleButton's Tag. Only the other members
    /// are unchecked here; the clicked item's own state and icon are left to the button itself.
    /// </summary>
    internal void itemToggleRadioButton_Click(Object sender, RoutedEventArgs e)
    {
      ToggleButton thisToggleButton = (ToggleButton)sender;
      foreach(ToolBarItem item in this.Items)
      {
        if(item is ToolBarToggleItem)
        {
          // A null GroupName is excluded, so ungrouped toggle items never uncheck each other.
          if(((ToolBarToggleItem)item).itemToggleButton != thisToggleButton
            && ((ToolBarToggleItem)item).GroupName == (string)(thisToggleButton.Tag) &&
            ((ToolBarToggleItem)item).GroupName != null)
          {
            ToolBarToggleItem toggleItem = ((ToolBarToggleItem)item);
            toggleItem.itemToggleButton.IsChecked = false;
            toggleItem.IsChecked = false;
            if(toggleItem.EffectiveIconSource != null)
            {
              toggleItem.icon.Source = toggleItem.EffectiveIconSource;
            }
          }


        }


      }
    }
    #endregion

    #region GetItemsPanel

    /// <summary>
    /// Returns the first FrameworkElement among ItemsRoot's visual children, which is the items
    /// panel once the presenter has built it; before that, or when ItemsRoot is missing, it returns
    /// null.
    /// </summary>
    private FrameworkElement GetItemsPanel()
    {
      int count = 0;
      if(_itemsRoot != null)
      {
        count = VisualTreeHelper.GetChildrenCount(_itemsRoot);
      }

      for(int i = 0; i < count; i++)
      {
        DependencyObject child = VisualTreeHelper.GetChild(_itemsRoot, i);
        if(child is FrameworkElement)
        {
          return (FrameworkElement)child;
        }
      }

      return null;
    }

    #endregion

    #region SOA

    /// <summary>
    /// Opaque value copied onto the outgoing GetItems request; the control itself never reads it.
    /// </summary>
    public static readonly DependencyProperty SoaRequestTagProperty =
      DependencyProperty.Register("SoaRequestTag", typeof(object), typeof(ToolBar), null);

    /// <summary>
    /// Set from the reply's Tag just before the reply's items are built; a cancelled or failed
    /// reply leaves it unchanged.
    /// </summary>
    public static readonly DependencyProperty SoaResponseTagProperty =
      DependencyProperty.Register("SoaResponseTag", typeof(object), typeof(ToolBar), null);

    public object SoaRequestTag
    {
      get { return GetValue(SoaRequestTagProperty); }
      set { SetValue(SoaRequestTagProperty, value); }
    }

    public object SoaResponseTag
    {
      get { return GetValue(SoaResponseTagProperty); }
      set { SetValue(SoaResponseTagProperty, value); }
    }

    /// <summary>
    /// Empty URLs throw. A relative URL is resolved against the application's host source, so a
    /// value such as a bare service file name points to a service beside the hosting package.
    /// </summary>
    internal void invokeSoaClient(
      ComponentArt.SOA.UI.SoaToolBarRequest request,
      string ServiceUrl)
    {
      if(String.IsNullOrEmpty(ServiceUrl))
      {
        throw new ArgumentNullException("SoaServiceUrl", "URL to the SOA.UI web service cannot be empty");
      }

      Uri uri = new Uri(ServiceUrl, UriKind.RelativeOrAbsolute);
      if(!uri.IsAbsoluteUri)
      {
        uri = new Uri(Application.Current.Host.Source, SoaServiceUrl);
      }

      // Only GetItems requests are handled; any other request type returns without sending
      // anything or raising events.
      if(request is ComponentArt.SOA.UI.SoaToolBarGetItemsRequest)
      {
        SoaToolBarGetItemsRequest _request = request as SoaToolBarGetItemsRequest;

        ToolBarSoaRequestCancelEventArgs requestEvent = new ToolBarSoaRequestCancelEventArgs(_request);
        if(BeforeSoaRequestSent != null)
        {
          BeforeSoaRequestSent(this, requestEvent);
        }

        if(requestEvent.Cancel)
        {
          return;
        }

        BasicHttpBinding bhb = new BasicHttpBinding();

        // The scheme decides transport security: https gets Transport mode, and every other scheme
        // gets no security.
        if(uri.Scheme.ToLower() == "https")
        {
          bhb.Security.Mode = BasicHttpSecurityMode.Transport;
        }
        else
        {
          bhb.Security.Mode = BasicHttpSecurityMode.None;
        }

        // Int32.MaxValue lifts the binding's limit on reply size, so large item lists are not
        // rejected by that check.
        bhb.MaxReceivedMessageSize = Int32.MaxValue;
        EndpointAddress ea = new EndpointAddress(uri.AbsoluteUri);
        SoaToolBarServiceClient client = new SoaToolBarServiceClient(bhb, ea);

        // The completion handler is attached before the asynchronous call starts; its reply
        // arrives in soaClient_GetItemsCompleted.
        client.GetItemsCompleted += new EventHandler<GetToolBarItemsCompletedEventArgs>(soaClient_GetItemsCompleted);
        client.GetItemsAsync(_request);
      }
    }

    protected void soaClient_GetItemsCompleted(object sender, ComponentArt.SOA.UI.GetToolBarItemsCompletedEventArgs e)
    {
      // Failed or cancelled calls end here without any event, so subscribers get no signal that a
      // request did not complete.
      if(e.Error != null || e.Cancelled)
      {
        return;
      }
      ToolBarSoaResponseCancelEventArgs responseCancelEvent = new ToolBarSoaResponseCancelEventArgs(e.Result);

      if(BeforeSoaResponseProcessed != null)
      {
        BeforeSoaResponseProcessed(this, responseCancelEvent);
      }


      if(responseCancelEvent.Cancel)
      {
        return;
      }

      // The tag is stored before items are built, so handlers of SoaResponseProcessed already see
      // the new SoaResponseTag.
      SoaResponseTag = e.Result.Tag;
      _deserializeNewSoaItems(e.Result.Items);
    }

    /// <summary>
    /// Builds one toolbar item per returned entry and appends it to Items without clearing the
    /// items already there, so each reply adds to the toolbar. Unknown item types are skipped.
    /// Every created item receives ItemStyle, not the type-specific styles.
    /// </summary>
    private void _deserializeNewSoaItems(ObservableCollection<ComponentArt.SOA.UI.SoaToolBarItem> _Items)
    {
      List<ToolBarItem> returnItems = new List<ToolBarItem>();

      foreach(ComponentArt.SOA.UI.SoaToolBarItem returnedItem in _Items)
      {
        switch(returnedItem.ItemType)
        {
          case SoaToolBarItemType.Button:

            ToolBarItem item = new ToolBarItem();

            // Name is set only for non-empty ids, and the same check keeps empty icon sources from
            // overwriting an item's default IconSource.
            if(!String.IsNullOrEmpty(returnedItem.Id))
            {
              item.Name = returnedItem.Id;
            }
            item.Text = returnedItem.Text;

            if(!String.IsNullOrEmpty(returnedItem.IconSource))
            {
              item.IconSource = returnedItem.IconSource;
            }

            item.IsEnabled = returnedItem.IsEnabled;
            item.Tag = returnedItem.Tag;
            // Height and Width are copied as given by the service, so the reply controls each
            // item's size.
            item.Height = returnedItem.Height;
            item.Width = returnedItem.Width;

            // An ImageTextRelation that matches none of these cases leaves the item's default
            // relation in place.
            switch(returnedItem.ImageTextRelation)
            {
              case SoaToolBarImageTextRelation.ImageAboveText:
                item.ItemTextImageRelation = ToolBar.ToolBarTextImageRelation.ImageAboveText;
                break;
              case SoaToolBarImageTextRelation.ImageBeforeText:
                item.ItemTextImageRelation = ToolBar.ToolBarTextImageRelation.ImageBeforeText;
                break;
              case SoaToolBarImageTextRelation.ImageOnly:
                item.ItemTextImageRelation = ToolBar.ToolBarTextImageRelation.ImageOnly;
                break;
              case SoaToolBarImageTextRelation.TextAboveImage:
                item.ItemTextImageRelation = ToolBar.ToolBarTextImageRelation.TextAboveImage;
                break;
              case SoaToolBarImageTextRelation.TextBeforeImage:
                item.ItemTextImageRelation = ToolBar.ToolBarTextImageRelation.TextBeforeImage;
                break;
              case SoaToolBarImageTextRelation.TextOnly:
                item.ItemTextImageRelation = ToolBar.ToolBarTextImageRelation.TextOnly;
                break;
            }

            if(this.ItemStyle != null)
            {
              item.Style = this.ItemStyle;
            }
            returnItems.Add(item);
            // The item goes both into Items and into the list reported through
            // SoaResponseProcessed, so subscribers see only this reply's items.
            this.Items.Add(item);

            break;

          case SoaToolBarItemType.Check:

            // Check entries become toggle items; GroupName and IsChecked come from the reply, and
            // an empty group name leaves the item ungrouped.
            ToolBarToggleItem checkItem = new ToolBarToggleItem();

            if(!String.IsNullOrEmpty(returnedItem.Id))
            {
              checkItem.Name = returnedItem.Id;
            }
            checkItem.Text = returnedItem.Text;

            switch(returnedItem.ImageTextRelation)
            {
              case SoaToolBarImageTextRelation.ImageAboveText:
                checkItem.ItemTextImageRelation = ToolBar.ToolBarTextImageRelation.ImageAboveText;
                break;
              case SoaToolBarImageTextRelation.ImageBeforeText:
                checkItem.ItemTextImageRelation = ToolBar.ToolBarTextImageRelation.ImageBeforeText;
                break;
              case SoaToolBarImageTextRelation.ImageOnly:
                checkItem.ItemTextImageRelation = ToolBar.ToolBarTextImageRelation.ImageOnly;
                break;
              case SoaToolBarImageTextRelation.TextAboveImage:
                checkItem.ItemTextImageRelation = ToolBar.ToolBarTextImageRelation.TextAboveImage;
                break;
              case SoaToolBarImageTextRelation.TextBeforeImage:
                checkItem.ItemTextImageRelation = ToolBar.ToolBarTextImageRelation.TextBeforeImage;
                break;
              case SoaToolBarImageTextRelation.TextOnly:
                checkItem.ItemTextImageRelation = ToolBar.ToolBarTextImageRelation.TextOnly;
                break;
            }

            if(!String.IsNullOrEmpty(returnedItem.GroupName))
            {
              checkItem.GroupName = returnedItem.GroupName;
            }
            checkItem.IsChecked = returnedItem.IsChecked;

            if(!String.IsNullOrEmpty(returnedItem.IconSource))
            {
              checkItem.IconSource = returnedItem.IconSource;
            }

            checkItem.IsEnabled = returnedItem.IsEnabled;
            checkItem.Tag = returnedItem.Tag;
            checkItem.Height = returnedItem.Height;
            checkItem.Width = returnedItem.Width;

            if(this.ItemStyle != null)
            {
              checkItem.Style = this.ItemStyle;
            }

            returnItems.Add((ToolBarItem)checkItem);
            this.Items.Add((ToolBarItem)checkItem);

            break;

          case SoaToolBarItemType.Radio:

            // Radio entries map the same fields as check entries but create a ToolBarRadioItem.
            ToolBarRadioItem radioItem = new ToolBarRadioItem();

            if(!String.IsNullOrEmpty(returnedItem.Id))
            {
              radioItem.Name = returnedItem.Id;
            }
            radioItem.Text = returnedItem.Text;

            switch(returnedItem.ImageTextRelation)
            {
              case SoaToolBarImageTextRelation.ImageAboveText:
                radioItem.ItemTextImageRelation = ToolBar.ToolBarTextImageRelation.ImageAboveText;
                break;
              case SoaToolBarImageTextRelation.ImageBeforeText:
                radioItem.ItemTextImageRelation = ToolBar.ToolBarTextImageRelation.ImageBeforeText;
                break;
              case SoaToolBarImageTextRelation.ImageOnly:
                radioItem.ItemTextImageRelation = ToolBar.ToolBarTextImageRelation.ImageOnly;
                break;
              case SoaToolBarImageTextRelation.TextAboveImage:
                radioItem.ItemTextImageRelation = ToolBar.ToolBarTextImageRelation.TextAboveImage;
                break;
              case SoaToolBarImageTextRelation.TextBeforeImage:
                radioItem.ItemTextImageRelation = ToolBar.ToolBarTextImageRelation.TextBeforeImage;
                break;
              case SoaToolBarImageTextRelation.TextOnly:
                radioItem.ItemTextImageRelation = ToolBar.ToolBarTextImageRelation.TextOnly;
                break;
            }

            if(!String.IsNullOrEmpty(returnedItem.GroupName))
            {
              radioItem.GroupName = returnedItem.GroupName;
            }
            radioItem.IsChecked = returnedItem.IsChecked;

            if(!String.IsNullOrEmpty(returnedItem.IconSource))
            {
              radioItem.IconSource = returnedItem.IconSource;
            }

            radioItem.IsEnabled = returnedItem.IsEnabled;
            radioItem.Tag = returnedItem.Tag;
            radioItem.Height = returnedItem.Height;
            radioItem.Width = returnedItem.Width;

            if(this.ItemStyle != null)
            {
              radioItem.Style = this.ItemStyle;
            }

            returnItems.Add((ToolBarItem)radioItem);
            this.Items.Add((ToolBarItem)radioItem);

            break;

          case SoaToolBarItemType.Separator:

            // Separators take no text and no text/image relation from the reply, only id, icon,
            // enabled state, tag and size.
            ToolBarSeparatorItem separatorItem = new ToolBarSeparatorItem();

            if(!String.IsNullOrEmpty(returnedItem.Id))
            {
              separatorItem.Name = returnedItem.Id;
            }

            if(!String.IsNullOrEmpty(returnedItem.IconSource))
            {
              separatorItem.IconSource = returnedItem.IconSource;
            }

            separatorItem.IsEnabled = returnedItem.IsEnabled;
            separatorItem.Tag = returnedItem.Tag;
            separatorItem.Height = returnedItem.Height;
            separatorItem.Width = returnedItem.Width;

            if(this.ItemStyle != null)
            {
              separatorItem.Style = this.ItemStyle;
            }

            returnItems.Add((ToolBarItem)separatorItem);
            this.Items.Add((ToolBarItem)separatorItem);

            break;

          case SoaToolBarItemType.Split:

            // Split entries are the only ones that copy DropDownIconSource, again only when it is
            // non-empty.
            ToolBarSplitItem splitItem = new ToolBarSplitItem();

            if(!String.IsNullOrEmpty(returnedItem.Id))
            {
              splitItem.Name = returnedItem.Id;
            }
            splitItem.Text = returnedItem.Text;

            if(!String.IsNullOrEmpty(returnedItem.DropDownIconSource))
            {
              splitItem.DropDownIconSource = returnedItem.DropDownIconSource;
            }

            if(!String.IsNullOrEmpty(returnedItem.IconSource))
            {
              splitItem.IconSource = returnedItem.IconSource;
            }

            switch(returnedItem.ImageTextRelation)
            {
              case SoaToolBarImageTextRelation.ImageAboveText:
                splitItem.ItemTextImageRelation = ToolBar.ToolBarTextImageRelation.ImageAboveText;
                break;
              case SoaToolBarImageTextRelation.ImageBeforeText:
                splitItem.ItemTextImageRelation = ToolBar.ToolBarTextImageRelation.ImageBeforeText;
                break;
              case SoaToolBarImageTextRelation.ImageOnly:
                splitItem.ItemTextImageRelation = ToolBar.ToolBarTextImageRelation.ImageOnly;
                break;
              case SoaToolBarImageTextRelation.TextAboveImage:
                splitItem.ItemTextImageRelation = ToolBar.ToolBarTextImageRelation.TextAboveImage;
                break;
              case SoaToolBarImageTextRelation.TextBeforeImage:
                splitItem.ItemTextImageRelation = ToolBar.ToolBarTextImageRelation.TextBeforeImage;
                break;
              case SoaToolBarImageTextRelation.TextOnly:
                splitItem.ItemTextImageRelation = ToolBar.ToolBarTextImageRelation.TextOnly;
                break;
            }

            splitItem.IsEnabled = returnedItem.IsEnabled;
            splitItem.Tag = returnedItem.Tag;
            splitItem.Height = returnedItem.Height;
            splitItem.Width = returnedItem.Width;

            if(this.ItemStyle != null)
            {
              splitItem.Style = this.ItemStyle;
            }

            returnItems.Add((ToolBarItem)splitItem);
            this.Items.Add((ToolBarItem)splitItem);
            break;
          default:
            break;
        }
      }
      if(SoaResponseProcessed != null)
      {
        SoaResponseProcessed(this, new ToolBarSoaResponseEventArgs(returnItems));
      }
      // UpdateLayout forces a layout pass, which also runs ToolBar_LayoutUpdated and sets the
      // panel orientation for the new items.
      UpdateLayout();
    }

    #endregion

    #endregion

    #region SoaServiceUrl Property

    public string SoaServiceUrl
    {
      get
      {
        return (string)GetValue(SoaServiceUrlProperty);
      }
      set
      {
        // Empty and null values are accepted and mean no service; any other value must be a
        // well-formed absolute or relative URI, or it is rejected before being stored.
        if(!String.IsNullOrEmpty(value) && !Uri.IsWellFormedUriString(value, UriKind.RelativeOrAbsolute))
        {
          throw new ArgumentException(String.Format("\"{0}\" is not a valid URL.", value), "ToolBar.SoaServiceUrl");
        }

        SetValue(SoaServiceUrlProperty, value);
      }
    }

    /// <summary>
    /// Identifies the SoaServiceUrl dependency property.
    /// </summary>
    public static readonly DependencyProperty SoaServiceUrlProperty =
      DependencyProperty.Register(
        "SoaServiceUrl",
        typeof(string),
        typeof(ToolBar),
        new PropertyMetadata(OnSoaServiceUrlPropertyChanged));

    /// <summary>
    /// SoaServiceUrlProperty property changed handler.
    /// </summary>
    /// <param name="d">Toolbar that changed its SoaServiceUrl.</param>
    /// <param name="e">Event arguments.</param>
    private static void OnSoaServiceUrlPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ToolBar source = d as ToolBar;
      if(source != null)
      {
        source.OnSoaServiceUrlChanged();
      }
    }

    private void OnSoaServiceUrlChanged()
    {
      // Repeats the setter's check because values applied through SetValue, for example from XAML
      // or a binding, reach this callback without passing through the CLR setter.
      if(!String.IsNullOrEmpty(SoaServiceUrl) && !Uri.IsWellFormedUriString(SoaServiceUrl, UriKind.RelativeOrAbsolute))
      {
        throw new ArgumentException(String.Format("\"{0}\" is not a valid URL.", this.SoaServiceUrl), "SoaServiceUrl");
      }
      // Raises INotifyPropertyChanged for the new URL; it does not send a request, since requests
      // are sent only from the first Loaded event.
      OnPropertyChanged("SoaServiceUrl");
    }
    #endregion

  }
}
