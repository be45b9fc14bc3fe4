/*
 * Implements a single-selection drop-down that keeps its own SelectedItem and SelectedIndex in
 * step with a TreeList hosted in a Popup, and shows the chosen item, or one of its properties, in
 * a ContentPresenter. OnApplyTemplate collects the template parts and copies settings into the
 * TreeList. It also moves the popup's content into a hidden Canvas and hooks the parent Window's
 * events. The IsDropDownOpen property and the toggle button's IsChecked drive each other;
 * OpenDropDown and CloseDropDown move the content between the hidden Canvas and the Popup.
 * ArrangePopup sizes the popup and decides whether it opens above or below the control, using the
 * window's size and the list's measured height.
 */
namespace ComponentArt.Win.DataVisualization.Common
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using ComponentArt.Win.DataVisualization;
    using ComponentArt.Win.DataVisualization.Utils;

    /// <summary>
    /// DropDownList Control is an editable list that expands to show a list of selected values.
    /// </summary>
    public class DropDownList : ItemsControl, IThemable
    {
        /// <summary>
        /// Root Grid of the template; OnApplyTemplate stops early when the template lacks it.
        /// </summary>
        private Grid layoutRoot;
        /// <summary>
        /// Invisible, non-hit-testable Canvas inserted into layoutRoot that holds the popup's
        /// content while the drop-down is closed.
        /// </summary>
        private Canvas itemsControlContainer;
        /// <summary>
        /// Template part PART_TreeList that shows the choices; the template must supply it, since
        /// OnApplyTemplate uses it without a null check.
        /// </summary>
        protected TreeList itemsControl;
        private ContentPresenter contentPresenter;
        private ToggleButton dropDownToggle;
        private Popup popup;
        /// <summary>
        /// The popup's original child, which moves between itemsControlContainer and the Popup as
        /// the drop-down closes and opens.
        /// </summary>
        private FrameworkElement popupChild;
        /// <summary>
        /// Height of the TreeList's items grid, captured by ArrangePopup the first time it is
        /// non-zero and reused afterwards; 0 means not yet measured.
        /// </summary>
        private double contentHeight;

        #region SelectionChanged Event

        /// <summary>
        /// Only the identifier is used: RaiseSelectionChanged puts it in the event arguments and
        /// calls the CLR SelectionChanged delegate directly, so the event is not routed through the
        /// element tree.
        /// </summary>
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Bubble, typeof(SelectionChangedEventHandler), typeof(DropDownList));
        
        /// <summary>
        /// Occurs when the currently selected item changes.
        /// </summary>
        public event SelectionChangedEventHandler SelectionChanged;
        #endregion

        #region ItemKeyPath

        /// <summary>
        /// Copied into the TreeList once, in OnApplyTemplate; the change callback does nothing here
        /// and is left for derived classes.
        /// </summary>
        public string ItemKeyPath
        {
            get { return (string)GetValue(ItemKeyPathProperty); }
            set { SetValue(ItemKeyPathProperty, value); }
        }

        public static readonly DependencyProperty ItemKeyPathProperty =
            DependencyProperty.Register("ItemKeyPath", typeof(string), typeof(DropDownList), new PropertyMetadata(null, OnItemKeyPathChanged));

        private static void OnItemKeyPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DropDownList)d).OnItemKeyPathChanged(e);
        }

        protected virtual void OnItemKeyPathChanged(DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion

        #region SelectedIndex

        /// <summary>
        /// Position of SelectedItem in Items; the default is 0, and out-of-range values fall back
        /// to 0.
        /// </summary>
        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public static readonly DependencyProperty SelectedIndexProperty =
            DependencyProperty.Register("SelectedIndex", typeof(int), typeof(DropDownList), new PropertyMetadata(0, OnSelectedIndexChanged));

        private static void OnSelectedIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DropDownList)d).OnSelectedIndexChanged(e);
        }

        protected virtual void OnSelectedIndexChanged(DependencyPropertyChangedEventArgs e)
        {
            // An index is accepted only when it falls inside Items; selecting through the index
            // then runs OnSelectedItemChanged, which writes the same index back and causes no
            // further change.
            if (Items != null && SelectedIndex >= 0 && SelectedIndex < Items.Count)
            {
                SelectedItem = Items[SelectedIndex];
            }
            else
            {
                // Example: Items holds 3 entries and the index is set to 5, so it becomes 0 and
                // this callback runs again, selecting Items[0]. If Items is empty, 0 is also out
                // of range, but assigning 0 again causes no change, so the recursion stops.
                SelectedIndex = 0;
            }
        }
        #endregion

        #region IsDropDownOpen

        /// <summary>
        /// Setting this opens or closes the popup, and OpenDropDown and CloseDropDown set the
        /// toggle button to match. Dependency property callbacks run only when the value actually
        /// changes, so the toggle's Checked and Unchecked handlers setting it back do not loop.
        /// </summary>
        public bool IsDropDownOpen
        {
            get { return (bool)GetValue(IsDropDownOpenProperty); }
            set { SetValue(IsDropDownOpenProperty, value); }
        }

        public static readonly DependencyProperty IsDropDownOpenProperty =
             DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(DropDownList), new PropertyMetadata(false, OnIsDropDownOpenChanged));

        private static void OnIsDropDownOpenChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DropDownList dropDownList = (DropDownList)o;
            dropDownList.OnIsDropDownOpenChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        private void OnIsDropDownOpenChanged(bool oldValue, bool newValue)
        {
            if (newValue)
            {
                OpenDropDown();
            }
            else
            {
                CloseDropDown();
            }
        }
        #endregion

        #region SelectedItem

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(DropDownList), new PropertyMetadata(null, OnSelectedItemChanged));

        private static void OnSelectedItemChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DropDownList dropDownList = (DropDownList)o;
            dropDownList.OnSelectedItemChanged(e.OldValue, e.NewValue);
        }

        /// <summary>
        /// The event is raised before the TreeList, SelectedIndex and the label are updated, so
        /// handlers see the new SelectedItem but possibly the old SelectedIndex.
        /// </summary>
        private void OnSelectedItemChanged(object oldValue, object newValue)
        {
            RaiseSelectionChanged(oldValue, newValue);

            if (itemsControl != null)
            {
                // Clearing and refilling the TreeList selection fires its CollectionChanged, which
                // queues UpdateSelectedItem. That method reads back the same item, so SelectedItem
                // does not change again.
                itemsControl.SelectedItems.Clear();
                if (SelectedItem != null)
                {
                    itemsControl.SelectedItems.Add(SelectedItem);
                }
            }

            bool found = false;
            if (Items != null)
            {
                // Matching uses reference equality on object, and the loop does not stop at the
                // first hit, so an item listed twice gets its last index.
                for (int i = 0; i < Items.Count; i++)
                {
                    if (Items[i] == SelectedItem)
                    {
                        SelectedIndex = i;
                        found = true;
                    }
                }
            }

            // An item not found in Items, including null, resets the index to 0. If the index was
            // different, OnSelectedIndexChanged then selects Items[0]; if it was already 0,
            // nothing changes and SelectedItem keeps the unmatched value.
            if (!found)
            {
                SelectedIndex = 0;
            }

            UpdateContentPresenter();
        }
        #endregion

        #region SelectedItemsSource

        public object SelectedItemsSource
        {
            get { return GetValue(SelectedItemsSourceProperty); }
            set { SetValue(SelectedItemsSourceProperty, value); }
        }

        public static readonly DependencyProperty SelectedItemsSourceProperty =
            DependencyProperty.Register("SelectedItemsSource", typeof(object), typeof(DropDownList), new PropertyMetadata(null, OnSelectedItemsSourceChanged));

        private static void OnSelectedItemsSourceChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DropDownList dropDownList = (DropDownList)o;
            dropDownList.OnSelectedItemsSourceChanged(e.OldValue, e.NewValue);
        }

        /// <summary>
        /// Only the first element of the new enumerable is passed on, wrapped in a new one-item
        /// list, so the TreeList never receives more than one selection from here. A non-enumerable
        /// value, or an empty one, clears the TreeList's source.
        /// </summary>
        protected virtual void OnSelectedItemsSourceChanged(object oldValue, object newValue)
        {
            if (itemsControl != null)
            {
                itemsControl.SelectedItems.Clear();
                object itemSelected = null;
                if (newValue is IEnumerable)
                {
                    itemSelected = (newValue as IEnumerable).Cast<object>().FirstOrDefault();
                }
                itemsControl.SelectedItemsSource = (itemSelected == null) ? null : new List<object> { itemSelected };
            }
        }
        #endregion

        #region SelectedItemTemplate

        /// <summary>
        /// The change callback does nothing in this class and is left for derived classes to
        /// override.
        /// </summary>
        public DataTemplate SelectedItemTemplate
        {
            get { return (DataTemplate)GetValue(SelectedItemTemplateProperty); }
            set { SetValue(SelectedItemTemplateProperty, value); }
        }

        public static readonly DependencyProperty SelectedItemTemplateProperty =
            DependencyProperty.Register("SelectedItemTemplate", typeof(DataTemplate), typeof(DropDownList), new PropertyMetadata(null, OnSelectedItemTemplateChanged));

        private static void OnSelectedItemTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DropDownList)d).OnSelectedItemTemplateChanged(e);
        }

        protected virtual void OnSelectedItemTemplateChanged(DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion

        #region DropDownMaxHeight

        /// <summary>
        /// Default 300. A positive value caps the popup's height in ArrangePopup; zero or less lets
        /// the height follow the space available in the window.
        /// </summary>
        public double DropDownMaxHeight
        {
            get { return (double)GetValue(DropDownMaxHeightProperty); }
            set { SetValue(DropDownMaxHeightProperty, value); }
        }

        public static readonly DependencyProperty DropDownMaxHeightProperty =
            DependencyProperty.Register("DropDownMaxHeight", typeof(double), typeof(DropDownList), new PropertyMetadata(300.0, OnDropDownMaxHeightChanged));

        private static void OnDropDownMaxHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DropDownList)d).OnDropDownMaxHeightChanged(e);
        }

        protected virtual void OnDropDownMaxHeightChanged(DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion


        #region DropDownMinWidth

        /// <summary>
        /// Default 300. It is used only when DropDownHorizontalAlignment is DropDownWidth, as a
        /// lower bound on the TreeList width in OnApplyTemplate.
        /// </summary>
        public double DropDownMinWidth
        {
            get { return (double)GetValue(DropDownMinWidthProperty); }
            set { SetValue(DropDownMinWidthProperty, value); }
        }

        public static readonly DependencyProperty DropDownMinWidthProperty =
            DependencyProperty.Register("DropDownMinWidth", typeof(double), typeof(DropDownList), new PropertyMetadata(300.0, OnDropDownMinWidthChanged));

        private static void OnDropDownMinWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DropDownList)d).OnDropDownMinWidthChanged(e);
        }

        protected virtual void OnDropDownMinWidthChanged(DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion


        #region LabelPath

        /// <summary>
        /// Plain CLR property. It is copied to the TreeList only in OnApplyTemplate, and
        /// UpdateContentPresenter reads it to bind the label to this path on the selected item.
        /// </summary>
        public string LabelPath { get; set; }
        #endregion

        #region ItemBorderBrush

        /// <summary>
        /// The Item* brushes and thickness are copied into the TreeList once, in OnApplyTemplate;
        /// later changes are not forwarded.
        /// </summary>
        public static readonly DependencyProperty ItemBorderBrushProperty =
            DependencyProperty.Register("ItemBorderBrush", typeof(Brush), typeof(DropDownList), null);

        public Brush ItemBorderBrush
        {
            get { return GetValue(ItemBorderBrushProperty) as Brush; }
            set { SetValue(ItemBorderBrushProperty, value); }
        }
        #endregion

        #region ItemBorderThickness

        public static readonly DependencyProperty ItemBorderThicknessProperty =
            DependencyProperty.Register("ItemBorderThickness", typeof(Thickness), typeof(DropDownList), null);

        public Thickness ItemBorderThickness
        {
            get { return (Thickness)GetValue(ItemBorderThicknessProperty); }
            set { SetValue(ItemBorderThicknessProperty, value); }
        }
        #endregion

        #region ItemSelectedForeground

        public static readonly DependencyProperty ItemSelectedForegroundProperty =
            DependencyProperty.Register("ItemSelectedForeground", typeof(Brush), typeof(DropDownList), null);

        public Brush ItemSelectedForeground
        {
            get { return GetValue(ItemSelectedForegroundProperty) as Brush; }
            set { SetValue(ItemSelectedForegroundProperty, value); }
        }
        #endregion

        #region ItemSelectedBackground

        public static readonly DependencyProperty ItemSelectedBackgroundProperty =
            DependencyProperty.Register("ItemSelectedBackground", typeof(Brush), typeof(DropDownList), null);

        public Brush ItemSelectedBackground
        {
            get { return GetValue(ItemSelectedBackgroundProperty) as Brush; }
            set { SetValue(ItemSelectedBackgroundProperty, value); }
        }
        #endregion

        #region ShowCheckBoxes
        /// <summary>
        /// When true, changing the selection or the items leaves the drop-down open instead of
        /// unchecking the toggle button.
        /// </summary>
        public bool ShowCheckBoxes { get; set; }
        #endregion

        #region DropDownWidth
        private DropDownHorizontalAlignment _DropDownWidth;
        /// <summary>
        /// Only the DropDownWidth value is checked, in OnApplyTemplate, where it ties the list
        /// width to this control's Width.
        /// </summary>
        public DropDownHorizontalAlignment DropDownHorizontalAlignment
        {
            get { return _DropDownWidth; }
            set { _DropDownWidth = value; }
        }
        #endregion

        #region IThemable
        /// <summary>
        /// Runs on every Loaded event: it reapplies the theme and refreshes the label, which may
        /// find a content presenter that was not available earlier.
        /// </summary>
        private void DropDownList_Loaded(object sender, RoutedEventArgs e)
        {
            Theming.UpdateTheme(this);
            UpdateContentPresenter();
            if (popup != null)
            {
                AttachParentWindow(GetParentWindow());
            }
        }

        private void DropDownList_Unloaded(object sender, RoutedEventArgs e)
        {
            DetachParentWindow();
        }

        #region Theme

        /// <summary>
        /// The name of the theme to use.
        /// </summary>
        public string Theme
        {
            get { return GetValue(ThemeProperty) as string; }
            set { SetValue(ThemeProperty, value); }
        }

        /// <summary>
        /// The name of the theme to use.
        /// </summary>
        public static readonly DependencyProperty ThemeProperty =
            DependencyProperty.Register("Theme", typeof(string), typeof(DropDownList),
            new PropertyMetadata(null, OnThemePropertyChanged));

        #endregion

        #region Effective Theme

        /// <summary>
        /// The effective theme to use.
        /// </summary>
        public string EffectiveTheme
        {
            get { return (string)GetValue(EffectiveThemeProperty); }
            set { SetValue(EffectiveThemeProperty, value); }
        }

        /// <summary>
        /// The effective theme to use.
        /// </summary>
        public static readonly DependencyProperty EffectiveThemeProperty =
            DependencyProperty.Register("EffectiveTheme", typeof(string), typeof(DropDownList),
            new PropertyMetadata(null, OnEffectiveThemeChanged));

        /// <summary>
        /// Event handler for when the effective theme property changes.
        /// </summary>
        /// <param name="o">Object sending the event.</param>
        /// <param name="e">Event arguments.</param>
        private static void OnEffectiveThemeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DropDownList objectBeingPropertyChanged = (DropDownList)o;
            objectBeingPropertyChanged.OnEffectiveThemeChanged((string)e.OldValue, (string)e.NewValue);
        }

        /// <summary>
        /// Event handler for when the effective theme property changes.
        /// </summary>
        /// <param name="oldValue">The old value of the property.</param>
        /// <param name="newValue">The new value of the property.</param>
        private void OnEffectiveThemeChanged(string oldValue, string newValue)
        {
        }
        #endregion

        #region ThemeVariant

        /// <summary>
        /// The variant of the theme to be used.
        /// </summary>
        public ThemeVariant ThemeVariant
        {
            get { return (ThemeVariant)GetValue(ThemeVariantProperty); }
            set { SetValue(ThemeVariantProperty, value); }
        }

        /// <summary>
        /// The variant of the theme to be used.
        /// </summary>
        public static readonly DependencyProperty ThemeVariantProperty =
            DependencyProperty.Register("ThemeVariant", typeof(ThemeVariant), typeof(DropDownList),
            new PropertyMetadata(ThemeVariant.Inherit, OnThemeVariantPropertyChanged));

        #endregion

        #region Effective Theme

        /// <summary>
        /// The effective theme variant to use.
        /// </summary>
        public ThemeVariant EffectiveThemeVariant
        {
            get { return (ThemeVariant)GetValue(EffectiveThemeVariantProperty); }
            set { SetValue(EffectiveThemeVariantProperty, value); }
        }

        /// <summary>
        /// The effective theme variant to use.
        /// </summary>
        public static readonly DependencyProperty EffectiveThemeVariantProperty =
            DependencyProperty.Register("EffectiveThemeVariant", typeof(ThemeVariant), typeof(DropDownList),
            new PropertyMetadata(ThemeVariant.Inherit, OnEffectiveThemeVariantChanged));

        /// <summary>
        /// Event handler for when the effective theme property changes.
        /// </summary>
        /// <param name="o">Object sending the event.</param>
        /// <param name="e">Event arguments.</param>
        private static void OnEffectiveThemeVariantChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DropDownList objectBeingPropertyChanged = (DropDownList)o;
            objectBeingPropertyChanged.OnEffectiveThemeVariantChanged((ThemeVariant)e.OldValue, (ThemeVariant)e.NewValue);
        }

        /// <summary>
        /// Event handler for when the effective theme property changes.
        /// </summary>
        /// <param name="oldValue">The old value of the property.</param>
        /// <param name="newValue">The new value of the property.</param>
        private void OnEffectiveThemeVariantChanged(ThemeVariant oldValue, ThemeVariant newValue)
        {
        }
        #endregion

        /// <summary>
        /// Event handler for when the theme property changes.
        /// </summary>
        /// <param name="d">Object sending the event.</param>
        /// <param name="e">Event arguments.</param>
        private static void OnThemePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Changing Theme or ThemeVariant re-runs Theming.UpdateTheme for this control right
            // away, independent of Loaded.
            IThemable themable = d as IThemable;
            if (themable != null)
                Theming.UpdateTheme(themable);
        }

        /// <summary>
        /// Event handler for when the theme variant property changes.
        /// </summary>
        /// <param name="d">Object sending the event.</param>
        /// <param name="e">Event arguments.</param>
        private static void OnThemeVariantPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IThemable themable = d as IThemable;
            if (themable != null)
                Theming.UpdateTheme(themable);
        }
        #endregion

        public DropDownList()
        {
            // Theme and label updates wait until the control is loaded.
            Loaded += DropDownList_Loaded;
            Unloaded += DropDownList_Unloaded;
        }

        static DropDownList()
        {
            // Makes WPF look up the default style keyed by the DropDownList type, so the template
            // with the PART_* elements comes from the theme resources.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DropDownList), new FrameworkPropertyMetadata(typeof(DropDownList)));
        }

        protected override void OnItemTemplateChanged(DataTemplate oldItemTemplate, DataTemplate newItemTemplate)
        {
            base.OnItemTemplateChanged(oldItemTemplate, newItemTemplate);
            // Until the template has been applied, itemsControl is null; OnApplyTemplate copies
            // ItemTemplate in that case.
            if (itemsControl != null)
                itemsControl.ItemTemplate = ItemTemplate;
        }

        /// <summary>
        /// Must run before the drop-down can open, because OpenDropDown and CloseDropDown use
        /// itemsControl, popup, popupChild and dropDownToggle.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            #region Grab template parts
            layoutRoot = (Grid)GetTemplateChild("PART_LayoutRoot");
            // With no PART_LayoutRoot, none of the other part fields are assigned, no events are
            // hooked and no settings are copied.
            if (layoutRoot == null)
            {
                return;
            }

            itemsControl = (TreeList)GetTemplateChild("PART_TreeList");

            contentPresenter = (ContentPresenter)GetTemplateChild("PART_ContentPresenter");
            popup = (Popup)GetTemplateChild("PART_Popup");
            dropDownToggle = (ToggleButton)GetTemplateChild("PART_DropDownToggle");
            #endregion

            #region Copy template parts style, propagate applied properties

            // for the items control
            itemsControl.ItemSelectedBackground = ItemSelectedBackground;
            // The brushes, thickness, template and paths are copied values, not bindings, so
            // changing them on this control later does not reach the TreeList.
            itemsControl.ItemSelectedForeground = ItemSelectedForeground;
            itemsControl.ItemBorderThickness = ItemBorderThickness;
            itemsControl.ItemBorderBrush = ItemBorderBrush;

            itemsControl.ItemTemplate = ItemTemplate;

            itemsControl.ItemKeyPath = ItemKeyPath;
            itemsControl.LabelPath = LabelPath;

            // Every change to the TreeList's selection, whether from user clicks or from the
            // Clear/Add calls in this class, flows back through UpdateSelectedItem.
            itemsControl.SelectedItems.CollectionChanged += ItemsControlSelectedItems_CollectionChanged;

            OnSelectedItemsSourceChanged(null, SelectedItemsSource);

            // Example: Width 200 and toggle borders of 1 on each side give 198; with
            // DropDownMinWidth 300 the list is 300 wide. If Width was never set it is NaN, and
            // Math.Max returns NaN.
            if (DropDownHorizontalAlignment == DropDownHorizontalAlignment.Stretch)
                itemsControl.Width = Math.Max(Width - dropDownToggle.BorderThickness.Left - dropDownToggle.BorderThickness.Right, DropDownMinWidth);

            if (contentPresenter != null)
            {
                // Mouse input over the selected-item label is not captured by it and reaches
                // whatever lies beneath.
                contentPresenter.IsHitTestVisible = false;
            }

            if (layoutRoot != null)
            {
                // A local null stops the layout root from inheriting this control's DataContext,
                // so template bindings do not resolve against the surrounding data.
                layoutRoot.DataContext = null;

                // modify the parent
                itemsControlContainer = new Canvas
                {
                    Opacity = 0,
                    IsHitTestVisible = false
                };
                // Index 0 places the hidden canvas behind the other children. While closed, the
                // list stays in the visual tree inside it and gets a layout pass, so ArrangePopup
                // can read its measured height.
                layoutRoot.Children.Insert(0, itemsControlContainer);
            }

            // for the popup's parent, we need to hook into event several event
            // so that DropDownList can respond when the user click elsewhere
            if (popup != null)
            {
                popupChild = popup.Child as FrameworkElement;
                if (itemsControlContainer != null && popupChild != null)
                {
                    // An element can have only one parent, so the child is detached from the popup
                    // before the canvas takes it; OpenDropDown and CloseDropDown keep this order
                    // too.
                    popup.Child = null;
                    itemsControlContainer.Children.Add(popupChild);
                }

                AttachParentWindow(GetParentWindow());
            }

            if (dropDownToggle != null)
            {
                // These handlers turn user clicks on the toggle into IsDropDownOpen changes.
                dropDownToggle.Checked += DropDownToggle_Checked;
                dropDownToggle.Unchecked += DropDownToggle_Unchecked;
            }
            #endregion

            UpdateItemsControl();
            UpdateContentPresenter();
        }

        /// <summary>
        /// Brings the TreeList's items and selection in line with this control. It shares the same
        /// ItemsSource when one is set, and otherwise copies the current Items.
        /// </summary>
        private void UpdateItemsControl()
        {
            if (itemsControl != null)
            {
                if (ItemsSource != null)
                {
                    // An item list filled by an earlier copy is emptied before switching to the
                    // shared source, so the two modes are not mixed.
                    if (itemsControl.ItemsSource == null && itemsControl.Items.Count > 0)
                    {
                        itemsControl.Items.Clear();
                    }
                    itemsControl.ItemsSource = ItemsSource;
                }
                else
                {
                    itemsControl.Items.Clear();
                    itemsControl.Items.AddRange(Items.Cast<object>()); 
                }
                // The list stays disabled while it sits hidden in the canvas; OpenDropDown enables
                // it.
                itemsControl.IsEnabled = false;

                itemsControl.SelectedItems.Clear();
                if (SelectedItem != null)
                {
                    itemsControl.SelectedItems.Add(SelectedItem);
                }
            }
        }

        private void RaiseSelectionChanged(object oldValue, object newValue)
        {
            var handler = SelectionChanged;
            if (handler != null)
            {
                // Both lists always hold exactly one entry, which may be null, such as the old
                // value on the first selection.
                var e = new SelectionChangedEventArgs(SelectionChangedEvent, new List<object> { oldValue }, new List<object> { newValue });
                handler(this, e);
            }
        }

        /// <summary>
        /// With LabelPath set, the label is bound to that property of the selected item, so it
        /// follows later changes to the property if the item reports them. Otherwise the item
        /// itself becomes the content. Does nothing before the template provides
        /// PART_ContentPresenter.
        /// </summary>
        private void UpdateContentPresenter()
        {
            if (contentPresenter != null)
            {
                object contentObj = SelectedItem;
                if (!string.IsNullOrEmpty(LabelPath) && contentObj != null)
                {
                    contentPresenter.SetBinding(ContentPresenter.ContentProperty, new Binding { Path = new PropertyPath(LabelPath), Source = contentObj });
                }
                else
                {
                    contentPresenter.Content = contentObj;
                }
            }
        }

        /// <summary>
        /// Any change to Items re-reads the item at SelectedIndex; that is how adding entries to an
        /// empty list selects the first one. If the list empties and the index is already 0,
        /// assigning 0 changes nothing, so SelectedItem keeps its earlier value.
        /// </summary>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            //ItemsChanged is also handling Items.Clear();
            if (SelectedIndex >= 0 && SelectedIndex < Items.Count)
            {
                SelectedItem = Items[SelectedIndex];
            }
            else
            {
                SelectedIndex = 0;
            }
            // The TreeList copy is rebuilt on every change, so with no ItemsSource it is cleared
            // and refilled from Items each time.
            UpdateItemsControl();
            UpdateContentPresenter();

            // this event might occur when the control is still bound by DataContext
            // and the binding of DataContext is refreshed. Since we don't know what happened --
            // was the control removed out of the panel and be unselected or we are still
            // in the selection mode. We close the popup to account for the former situation.
            if (!ShowCheckBoxes && dropDownToggle != null)
            {
                dropDownToggle.IsChecked = false;
            }
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Popup limits are recalculated on every arrange pass, so they follow window resizes
            // even while the popup is open.
            finalSize = base.ArrangeOverride(finalSize);
            
            // Popup positioning requires the longest width from the panel, hence
            // we do this in ArrangeOverride and intentially not in MeasureOverride
            if (Items.Count > 0 && Application.Current.MainWindow != null)
            {
                ArrangePopup();
            }
            
            return finalSize;
        }

        /// <summary>
        /// When an item from the drop down gets checked/unchecked, update the selected
        /// item of the combobox.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ItemsControlSelectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // we queue it so that itemsControl.SelectedITem is updated before we read it
            DispatcherQueue.Current.QueueMethod(UpdateSelectedItem);
        }

        /// <summary>
        /// Runs from the dispatcher queue after the TreeList's selection has settled. The first
        /// selected entry becomes SelectedItem, or null when nothing is selected, which then resets
        /// the index as described in OnSelectedItemChanged.
        /// </summary>
        private void UpdateSelectedItem()
        {
            object itemSelected = null;
            if (itemsControl.SelectedItems != null && itemsControl.SelectedItems.Count > 0)
            {
                itemSelected = itemsControl.SelectedItems[0];
            }

            SelectedItem = itemSelected;

            // close the popup if the user has checked one of the item
            // note that binding for .IsChecked and .IsDropDownOpen is two-way binding, and therefore
            // will set off one another in an loop until we break the loop here.
            if (!ShowCheckBoxes && dropDownToggle != null)
            {
                dropDownToggle.IsChecked = false;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Matches on the key's name. Escape, Space and Enter close an open drop-down and
            // consume the key; when the drop-down is closed, these keys go to the base handler
            // like any other.
            switch (e.Key.ToString())
            {
                case "Escape":
                case "Space":
                case "Enter":
                    if (dropDownToggle.IsChecked == true)
                    {
                        dropDownToggle.IsChecked = false;
                        e.Handled = true;
                    }
                    break;
            }

            if (!e.Handled)
                base.OnKeyDown(e);
        }

        /// <summary>
        /// We need to arrange and update the max width, max height, offset on the popup
        /// when we call open()
        /// </summary>
        private void ArrangePopup()
        {
            // contentHeight is set only while it is still 0, so the first non-zero height of the
            // items grid is kept even if the list later grows or shrinks.
            if (itemsControl != null && itemsControl.ItemsGrid != null && contentHeight == 0)
            {
                contentHeight = itemsControl.ItemsGrid.ActualHeight;
            }

            if (popup == null)
            {
                return;
            }

            try
            {
                double comboboxHeight = ActualHeight;
                double comboboxWidth = ActualWidth;

                // The popup will typically be nested under a Window or Page which has a 
                // border thickness that positions the element inside from its TopLeft. 
                // Since popups are placed at (0,0) of their parent frameworkelement, we
                // need to correct this by taking into consideration the margin

                FrameworkElement topMostElement = GetTopMostElement();
                if (topMostElement is Window && VisualTreeHelper.GetChildrenCount(topMostElement) != 0)
                {
                    // since the popup windows is immediately inside the window
                    topMostElement = (FrameworkElement)VisualTreeHelper.GetChild(topMostElement, 0);
                }

                // Offset is this control's top-left corner in the root's coordinates; together
                // with the root's size it gives the space to the right and below.
                Point offset = TransformToVisual(topMostElement).Transform(new Point(0, 0));
                double windowHeight = topMostElement.ActualHeight;

                popupChild.MinWidth = comboboxWidth;
                double availableWidth = topMostElement.ActualWidth - offset.X;
                // Example: a root 800 wide and the control at X 700 and 150 wide leave an
                // availableWidth of 100; MaxWidth becomes 150, and the next line shifts the popup
                // by min(0, 100 - 150) = -50, so it stays inside the window.
                popupChild.MaxWidth = Math.Max(popupChild.MinWidth, availableWidth);

                // This height limit is replaced right below by DropDownMaxHeight or by the same
                // space-below value, depending on DropDownMaxHeight.
                popupChild.MaxHeight = topMostElement.ActualHeight - (offset.Y + comboboxHeight);
                popup.VerticalOffset = 0;

                popup.HorizontalOffset = Math.Min(0, availableWidth - popupChild.MaxWidth);

                // since the topMostElement's dimension will change as and when its resized, we always need
                // to recalculate its height the popup should have while the height of the body content
                // might not have change when it translate from a short list to a long list

                if (DropDownMaxHeight > 0)
                {
                    popupChild.MaxHeight = DropDownMaxHeight;
                }
                else
                {
                    popupChild.MaxHeight = windowHeight - offset.Y - comboboxHeight;
                }

                // This branch is for lists taller than the cap. The popup moves up when the space
                // below is smaller than the cap, or smaller than the space above plus the control.
                // Example: window 600, offset.Y 500, control 20, cap 300, content 400 leave 80
                // below; 80 < 500, and 300 is not above 520, so the offset is -(300 + 20) = -320
                // with MaxHeight 300, placing it directly above the control.
                if (DropDownMaxHeight > 0 && contentHeight > DropDownMaxHeight)
                {
                    if (windowHeight - (offset.Y + comboboxHeight) < DropDownMaxHeight || (windowHeight - (offset.Y + comboboxHeight) < offset.Y + comboboxHeight))
                    {
                        if (windowHeight - (offset.Y + comboboxHeight) < offset.Y)
                        {
                            if (DropDownMaxHeight > offset.Y + comboboxHeight)
                            {
                                // When the cap exceeds everything above the control's bottom, the
                                // popup is placed from the top of the root and limited to
                                // offset.Y, the space above the control.
                                popup.VerticalOffset = -(offset.Y + comboboxHeight);
                                popupChild.MaxHeight = offset.Y;
                            }
                            else
                            {
                                popup.VerticalOffset = -(DropDownMaxHeight + comboboxHeight);
                                popupChild.MaxHeight = DropDownMaxHeight;
                            }
                        }
                        else
                        {
                            popup.VerticalOffset = 0;
                            popupChild.MaxHeight = windowHeight - (offset.Y + comboboxHeight);
                        }
                    }
                }
                else
                {
                    // Here the list fits within the cap, or there is no cap, and contentHeight
                    // drives the choice. Example: window 600, offset.Y 100, control 20, content
                    // 150 leave 480 below; 480 is not less than 150 or 120, so the popup stays
                    // below with the height limit set earlier.
                    if (((windowHeight - (offset.Y + comboboxHeight)) < contentHeight) || ((windowHeight - (offset.Y + comboboxHeight)) < offset.Y + comboboxHeight))
                    {
                        if (windowHeight - (offset.Y + comboboxHeight) < offset.Y)
                        {
                            if (contentHeight > offset.Y + comboboxHeight)
                            {
                                popup.VerticalOffset = -(offset.Y + comboboxHeight);
                                popupChild.MaxHeight = offset.Y;
                            }
                            else
                            {
                                // Lifts the popup by its content height plus the control's height,
                                // so a list shorter than the space above ends just above the
                                // control.
                                popup.VerticalOffset = -(comboboxHeight + contentHeight);
                                popupChild.MaxHeight = offset.Y;
                            }
                        }
                        else
                        {
                            popup.VerticalOffset = 0;
                            // Staying below, the height is the smaller of the content height and
                            // the space under the control.
                            popupChild.MaxHeight = contentHeight > windowHeight - (offset.Y + comboboxHeight) ? windowHeight - (offset.Y + comboboxHeight) : contentHeight;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// When we open up the dropdown, we arrange it first so that it will open
        /// in the way user wants and avoid showing scroll bar in the first place
        /// </summary>
        private void OpenDropDown()
        {
            // Enabling the list and updating its scroll position before ArrangePopup lets the size
            // limits apply before the popup is first shown.
            itemsControl.IsEnabled = true;
            itemsControl.UpdateScroll();

            ArrangePopup();

            // Updating scroll layout resets the IsChecked binding, so we need to make sure they are both checked
            popup.IsOpen = true;
            // Checking the toggle here raises Checked, which sets IsDropDownOpen to true again;
            // the value is unchanged, so no second open happens.
            dropDownToggle.IsChecked = true;

            if (itemsControlContainer != null)
            {
                // The child must leave the canvas before it becomes the popup's child, and it was
                // hidden at opacity 0 while there.
                itemsControlContainer.Children.Remove(popupChild);
                popup.Child = popupChild;
                popupChild.Opacity = 1; // opacity was 0 when it's in the canvas
            }
        }

        private void CloseDropDown()
        {
            // Reverses OpenDropDown: the list is disabled, hidden, detached from the popup and
            // returned to the canvas, so it keeps being laid out for ArrangePopup.
            itemsControl.IsEnabled = false; // containers will disable item scrolling if itemscontrol is disabled

            if (itemsControlContainer != null)
            {
                popupChild.Opacity = 0;
                popup.Child = null;
                itemsControlContainer.Children.Add(popupChild);
            }
            popup.IsOpen = false;
            dropDownToggle.IsChecked = false;
        }

        /// <summary>
        /// Walks visual parents to the root of this control's visual tree, which may be a Window
        /// or, outside a window, some other element; returns null if that root is not a
        /// FrameworkElement.
        /// </summary>
        private FrameworkElement GetTopMostElement()
        {
            DependencyObject topMostElement = this;
            DependencyObject parent = this;
            while (parent != null)
            {
                topMostElement = parent;
                parent = VisualTreeHelper.GetParent(topMostElement);
            }
            return topMostElement as FrameworkElement;
        }

        /// <summary>
        /// Walks up the visual tree and falls back to the logical Parent where the visual chain
        /// ends, so a Window is still found across such gaps. Returns null when no Window is
        /// reached.
        /// </summary>
        private Window GetParentWindow()
        {
            DependencyObject lastParent = this;
            DependencyObject parent = this;
            while (parent != null)
            {
                lastParent = parent;
                if (lastParent is Window)
                {
                    return (Window)lastParent;
                }
                else
                {
                    parent = VisualTreeHelper.GetParent(lastParent);
                    if (parent == null && lastParent is FrameworkElement)
                    {
                        parent = ((FrameworkElement)lastParent).Parent;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Needed for parents that are not top level (such as a tabcontrol
        /// and windows are inactive ie. in another application because 
        /// we can't monitor the windows other changes:
        /// 1) LocationChanged
        /// 2) SizeChanged
        /// http://stackoverflow.com/questions/323753/wpf-combobox-queue-is-closed-problem/2964704
        /// </summary>
        private void CorrectPopupPosition()
        {
            if (popup != null)
            {
                if (popup.IsOpen)
                {
                    // Nudging VerticalOffset by a negligible 0.0000001 and back forces an open
                    // popup to recompute its placement after the window moves, with no visible
                    // shift.
                    double verticalOffset = popup.VerticalOffset;
                    popup.VerticalOffset = verticalOffset + .0000001;
                    popup.VerticalOffset = verticalOffset;
                }
            }
        }

        /// <summary>
        /// Needed for non-top level parents such as a tabcontrol, 
        /// windows changes being handled is to close when its deactivated
        /// </summary>
        private void ForceCloseDropDown()
        {
            if (popup != null)
            {
                if (popup.IsOpen)
                {
                    // Goes through IsDropDownOpen rather than the popup directly, so the toggle
                    // button and the hidden canvas are updated as well.
                    IsDropDownOpen = false;
                }
            }
        }

        private Window hookedWindow;

        private void AttachParentWindow(Window parentWindow)
        {
            DetachParentWindow();
            if (parentWindow != null)
            {
                hookedWindow = parentWindow;
                parentWindow.Deactivated += Window_Deactivated;
                parentWindow.LocationChanged += Window_LocationChanged;
                parentWindow.StateChanged += Window_StateChanged;
                // Registered with handledEventsToo set to true, so clicks are seen even when
                // another element has already handled them.
                parentWindow.AddHandler(PreviewMouseLeftButtonDownEvent, (MouseButtonEventHandler)Window_PreviewMouseLeftButtonDown, true);
            }
        }

        private void DetachParentWindow()
        {
            if (hookedWindow != null)
            {
                hookedWindow.Deactivated -= Window_Deactivated;
                hookedWindow.LocationChanged -= Window_LocationChanged;
                hookedWindow.StateChanged -= Window_StateChanged;
                hookedWindow.RemoveHandler(PreviewMouseLeftButtonDownEvent, (MouseButtonEventHandler)Window_PreviewMouseLeftButtonDown);
                hookedWindow = null;
            }
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            ForceCloseDropDown();
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            CorrectPopupPosition();
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            // Minimizing closes the drop-down; restoring or maximizing re-places an open popup
            // through DispatcherQueue.Current.InvokeMethod.
            switch (((Window)sender).WindowState)
            {
                case WindowState.Minimized:
                    ForceCloseDropDown();
                    return;
                case WindowState.Maximized:
                case WindowState.Normal:
                    DispatcherQueue.Current.InvokeMethod(() => { CorrectPopupPosition(); });
                    return;
            }
        }

        private void Window_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (popup != null && popup.IsOpen)
            {
                // if clicked on something not related to the control, close the popup
                Point clientPoint = e.GetPosition(popupChild);
                // The position is taken relative to popupChild, so any click outside its bounds,
                // including on this control's own toggle, closes the drop-down and marks the click
                // handled.
                if (clientPoint.X < 0 || clientPoint.X >= popupChild.ActualWidth ||
                    clientPoint.Y < 0 || clientPoint.Y >= popupChild.ActualHeight)
                {
                    ForceCloseDropDown();
                    e.Handled = true;
                }
            }
        }

        private void TreeList_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // if it's not showing check-boxes, a single click on drop down item should close it
            if (!ShowCheckBoxes && object.Equals(itemsControl, sender))
            {
                dropDownToggle.IsChecked = false;
            }
        }

        /// <summary>
        /// Ignores events from any other sender, and does nothing before a popup part exists.
        /// </summary>
        private void DropDownToggle_Checked(object sender, RoutedEventArgs e)
        {
            if (object.Equals(dropDownToggle, sender) && popup != null)
            {
                IsDropDownOpen = true;
            }
        }

        private void DropDownToggle_Unchecked(object sender, RoutedEventArgs e)
        {
            if (object.Equals(dropDownToggle, sender) && popup != null)
            {
                IsDropDownOpen = false;
            }
        }

        /// <summary>
        /// These accessors return the template parts, or null before OnApplyTemplate has found
        /// them.
        /// </summary>
        public FrameworkElement GetPopup()
        {
            return popup;
        }

        public FrameworkElement GetPopupChild()
        {
            return popupChild;
        }

        public FrameworkElement GetTreeList()
        {
            return itemsControl;
        }
    }
}
