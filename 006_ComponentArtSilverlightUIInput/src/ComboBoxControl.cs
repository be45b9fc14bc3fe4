// Part 006: the ComboBox control (its enums are in ComboBox.cs, its popup layout in
// ComboBoxLayout.cs): a text box with a drop-down list of items, selection, the popup placed and
// animated by ComboBoxLayout per the expand/collapse modes, and items from the Items collection,
// from a local event, or from the ComboBox service (SOA), a page at a time.
namespace ComponentArt.Silverlight.UI.Input
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.ServiceModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using ComponentArt.SOA.UI;

    /// <summary>
    /// The attributes list the template parts. OnApplyTemplate throws unless TextBox, ItemsPopup,
    /// ItemsGrid, ItemsShadowBorder, ItemsScrollViewer and ItemsPanel are present. LayoutRoot,
    /// DropDownButton, the two pager buttons and Resizer may be absent. ContentProperty makes child
    /// elements written in markup go into Items.
    /// </summary>
    [TemplatePart(Name = Part_LayoutRoot, Type = typeof(Grid))]
    [TemplatePart(Name = Part_TextBox, Type = typeof(TextBox))]
    [TemplatePart(Name = Part_DropDownButton, Type = typeof(ButtonBase))]
    [TemplatePart(Name = Part_ItemsPopup, Type = typeof(Popup))]
    [TemplatePart(Name = Part_ItemsGrid, Type = typeof(Grid))]
    [TemplatePart(Name = Part_ItemsShadowBorder, Type = typeof(Border))]
    [TemplatePart(Name = Part_ItemsPopupHeader, Type = typeof(ButtonBase))]
    [TemplatePart(Name = Part_ItemsPopupFooter, Type = typeof(ButtonBase))]
    [TemplatePart(Name = Part_ItemsScrollViewer, Type = typeof(ScrollViewer))]
    [TemplatePart(Name = Part_ItemsPanel, Type = typeof(Panel))]
    [TemplatePart(Name = Part_Resizer, Type = typeof(Thumb))]
    [ContentProperty("Items")]
    public class ComboBox : Control, INotifyPropertyChanged, IControl, IDisposable
    {
        /// <summary>
        /// These names must match both the TemplatePart attributes and the x:Name of the elements
        /// in the control's template, because OnApplyTemplate looks each part up by them.
        /// </summary>
        const string Part_LayoutRoot = "LayoutRoot";
        const string Part_TextBox = "TextBox";
        const string Part_DropDownButton = "DropDownButton";
        const string Part_ItemsPopup = "ItemsPopup";
        const string Part_ItemsGrid = "ItemsGrid";
        const string Part_ItemsShadowBorder = "ItemsShadowBorder";
        const string Part_ItemsPopupHeader = "ItemsPopupHeader";
        const string Part_ItemsPopupFooter = "ItemsPopupFooter";
        const string Part_ItemsScrollViewer = "ItemsScrollViewer";
        const string Part_ItemsPanel = "ItemsPanel";
        const string Part_Resizer = "Resizer";

        #region Template parts and layout state (read by ComboBoxLayout)

        /// <summary>
        /// Internal rather than private so ComboBoxLayout can read and size them. Each is null
        /// until OnApplyTemplate runs, and the optional ones may stay null after it.
        /// </summary>
        internal Grid _layoutRoot;
        internal TextBox _textBox;
        internal ButtonBase _dropDownButton;
        internal Popup _itemsPopup;
        internal Grid _itemsGrid;
        internal Border _itemsShadowBorder;
        internal ButtonBase _itemsPopupHeader;
        internal ButtonBase _itemsPopupFooter;
        internal ScrollViewer _itemsScrollViewer;
        internal ScrollBar _verticalScrollBar;
        internal Panel _itemsPanel;
        internal Thumb _resizer;

        /// <summary>Clips the items grid; ComboBoxLayout sizes it to the popup.</summary>
        internal RectangleGeometry _itemsGridClipRect = new RectangleGeometry();
        /// <summary>Slides the items border in and out of the clip.</summary>
        internal TranslateTransform _itemsBorderTranslate = new TranslateTransform();

        /// <summary>
        /// MeasureItems sets both from the shown items. During Expand, ComboBoxLayout may lower
        /// _popupHeight, which is why the scroll viewer height is set again after
        /// CalculateClipAnimation.
        /// </summary>
        internal double _popupWidth;
        internal double _popupHeight;

        #endregion

        /// <summary>
        /// ComboBoxLayout fills _collapseRect during Expand, and the same list is handed back to
        /// the Collapse calculation, so a collapse works from what the expand recorded. _isClosing
        /// is true from Collapse until its slide completes or a new Expand cancels it.
        /// </summary>
        private ComboBoxLayout _layout = new ComboBoxLayout();
        private List<Point> _collapseRect = new List<Point>();
        private DoubleAnimationUsingKeyFrames _slideAnimation;
        private bool _isClosing;

        // Control points for the slide curve, by ExpandSlide and CollapseSlide: the Accelerate
        // pair starts slowly, the Decelerate pair starts fast, the Linear pair keeps to the
        // diagonal.
        private Point _splinePointAccel1 = new Point(.8, .1);
        private Point _splinePointAccel2 = new Point(.9, .2);
        private Point _splinePointDecel1 = new Point(.1, .8);
        private Point _splinePointDecel2 = new Point(.2, .9);
        private Point _splinePointLinear1 = new Point(.1, .1);
        private Point _splinePointLinear2 = new Point(.9, .9);

        /// <summary>The items the list shows now: the filtered Items, or the page last loaded.</summary>
        private List<ComboBoxItem> _shownItems = new List<ComboBoxItem>();
        /// <summary>
        /// _highlightedItem is the keyboard cursor; ShowItems and Collapse clear it. _settingText
        /// suppresses filtering while code writes the box.
        /// </summary>
        private ComboBoxItem _highlightedItem;
        private string _filterText = "";
        private bool _settingText;
        /// <summary>
        /// _offset is the index of the first item of the current page, and _itemCount is the total
        /// the source reported; Page and the pager buttons compare the two.
        /// </summary>
        private int _offset;
        private int _itemCount;

        /// <summary>
        /// In this code it is raised only for SelectedItem and Text.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Raised when SelectedItem changes.</summary>
        public event EventHandler SelectionChanged;

        /// <summary>Raised for each page of items when OperationType is Event.</summary>
        public event EventHandler<ComboBoxDataRequestEventArgs> DataRequested;

        /// <summary>
        /// Items is created and subscribed here, before markup content fills it through
        /// ContentProperty, so items added in XAML already pass through Items_CollectionChanged.
        /// </summary>
        public ComboBox()
        {
            DefaultStyleKey = typeof(ComboBox);
            Items = new ObservableCollection<ComboBoxItem>();
            Items.CollectionChanged += Items_CollectionChanged;
        }

        #region Properties

        /// <summary>The items of the list when OperationType is Items.</summary>
        public ObservableCollection<ComboBoxItem> Items { get; private set; }

        /// <summary>
        /// Setting SelectedItem directly, by binding or through SelectedIndex all ends in
        /// OnSelectedItemPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(ComboBoxItem), typeof(ComboBox), new PropertyMetadata(OnSelectedItemPropertyChanged));

        public ComboBoxItem SelectedItem
        {
            get { return (ComboBoxItem)GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>The index of SelectedItem in Items, or -1.</summary>
        public int SelectedIndex
        {
            // The getter looks the item up in Items, so an item built from Event or SOA data,
            // which is not in Items, gives -1. The setter maps any index outside 0 to Count-1 to
            // null; for example, 5 with three items clears the selection.
            get { return SelectedItem == null ? -1 : Items.IndexOf(SelectedItem); }
            set { SelectedItem = value >= 0 && value < Items.Count ? Items[value] : null; }
        }

        static void OnSelectedItemPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ComboBox)d).OnSelectedItemChanged((ComboBoxItem)e.OldValue, (ComboBoxItem)e.NewValue);
        }

        /// <summary>
        /// Runs only when the value actually changes. A non-null item writes its text through the
        /// Text property, whose handler writes the box under _settingText, so the list is not
        /// refiltered. Clearing to null leaves Text as it was. PropertyChanged and SelectionChanged
        /// come last, so handlers see the new IsSelected flags and text.
        /// </summary>
        void OnSelectedItemChanged(ComboBoxItem oldItem, ComboBoxItem newItem)
        {
            if (oldItem != null)
                oldItem.IsSelected = false;
            if (newItem != null)
            {
                newItem.IsSelected = true;
                Text = newItem.Text ?? "";
            }
            OnPropertyChanged("SelectedItem");
            if (SelectionChanged != null)
                SelectionChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// The default of "" keeps Text non-null until code sets it.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(ComboBox), new PropertyMetadata("", OnTextPropertyChanged));

        /// <summary>The text in the box: the selected item's text, or what the user typed.</summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ComboBox c = (ComboBox)d;
            // The comparison stops a loop. TextBox_TextChanged copies the box into Text, and this
            // handler then finds the box already holding that value and does not write it back.
            if (c._textBox != null && c._textBox.Text != (string)e.NewValue)
            {
                // Text set by code is shown without filtering the list.
                bool settingText = c._settingText;
                // The old flag value is restored rather than cleared, so a write nested inside
                // another guarded write keeps the guard on until the outer write ends.
                c._settingText = true;
                c._textBox.Text = (string)e.NewValue;
                c._settingText = settingText;
            }
            c.OnPropertyChanged("Text");
        }

        /// <summary>
        /// Items mode filters the local Items collection. Event and SOA modes fetch pages instead;
        /// RequestItems chooses the path by this value.
        /// </summary>
        public static readonly DependencyProperty OperationTypeProperty =
            DependencyProperty.Register("OperationType", typeof(ComboBoxOperationTypeMode), typeof(ComboBox), new PropertyMetadata(ComboBoxOperationTypeMode.Items));

        public ComboBoxOperationTypeMode OperationType
        {
            get { return (ComboBoxOperationTypeMode)GetValue(OperationTypeProperty); }
            set { SetValue(OperationTypeProperty, value); }
        }

        public static readonly DependencyProperty FilteringTypeProperty =
            DependencyProperty.Register("FilteringType", typeof(ComboBoxFilteringTypeMode), typeof(ComboBox), new PropertyMetadata(ComboBoxFilteringTypeMode.StartsWith));

        /// <summary>How typed text matches item texts.</summary>
        public ComboBoxFilteringTypeMode FilteringType
        {
            get { return (ComboBoxFilteringTypeMode)GetValue(FilteringTypeProperty); }
            set { SetValue(FilteringTypeProperty, value); }
        }

        /// <summary>
        /// No default is given. SoaSelect passes the value straight to the Uri constructor, so it
        /// has to be set before SOA mode loads items.
        /// </summary>
        public static readonly DependencyProperty SoaServiceUrlProperty =
            DependencyProperty.Register("SoaServiceUrl", typeof(string), typeof(ComboBox), null);

        /// <summary>The address of the ComboBox service when OperationType is SOA.</summary>
        public string SoaServiceUrl
        {
            get { return (string)GetValue(SoaServiceUrlProperty); }
            set { SetValue(SoaServiceUrlProperty, value); }
        }

        public static readonly DependencyProperty TextColumnProperty =
            DependencyProperty.Register("TextColumn", typeof(string), typeof(ComboBox), new PropertyMetadata("Text"));

        /// <summary>The data field whose value is an item's text, for the Event and SOA modes.</summary>
        public string TextColumn
        {
            get { return (string)GetValue(TextColumnProperty); }
            set { SetValue(TextColumnProperty, value); }
        }

        /// <summary>
        /// Serves as both the page size and the paging step; with 10, Page moves _offset through 0,
        /// 10, 20.
        /// </summary>
        public static readonly DependencyProperty ItemsPerRequestProperty =
            DependencyProperty.Register("ItemsPerRequest", typeof(int), typeof(ComboBox), new PropertyMetadata(10));

        /// <summary>The page size for the Event and SOA modes.</summary>
        public int ItemsPerRequest
        {
            get { return (int)GetValue(ItemsPerRequestProperty); }
            set { SetValue(ItemsPerRequestProperty, value); }
        }

        public static readonly DependencyProperty DropDownHeightProperty =
            DependencyProperty.Register("DropDownHeight", typeof(double), typeof(ComboBox), new PropertyMetadata(200.0));

        /// <summary>The greatest height of the list; the resizer changes it.</summary>
        public double DropDownHeight
        {
            get { return (double)GetValue(DropDownHeightProperty); }
            set { SetValue(DropDownHeightProperty, value); }
        }

        /// <summary>
        /// NaN is the value MeasureItems checks in order to use the control's ActualWidth instead.
        /// </summary>
        public static readonly DependencyProperty DropDownWidthProperty =
            DependencyProperty.Register("DropDownWidth", typeof(double), typeof(ComboBox), new PropertyMetadata(double.NaN));

        /// <summary>The width of the list; NaN for the width of the box.</summary>
        public double DropDownWidth
        {
            get { return (double)GetValue(DropDownWidthProperty); }
            set { SetValue(DropDownWidthProperty, value); }
        }

        public static readonly DependencyProperty IsResizableProperty =
            DependencyProperty.Register("IsResizable", typeof(bool), typeof(ComboBox), new PropertyMetadata(false, OnIsResizablePropertyChanged));

        /// <summary>Whether the list shows a resizer below the items.</summary>
        public bool IsResizable
        {
            get { return (bool)GetValue(IsResizableProperty); }
            set { SetValue(IsResizableProperty, value); }
        }

        /// <summary>
        /// Before the template is applied _resizer is null and nothing happens; OnApplyTemplate
        /// applies the current IsResizable value itself.
        /// </summary>
        static void OnIsResizablePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ComboBox c = (ComboBox)d;
            if (c._resizer != null)
                c._resizer.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Expand and Collapse read the slide, transition and duration properties when each
        /// animation starts, so a change applies to the next open or close, not to one in progress.
        /// </summary>
        public static readonly DependencyProperty ExpandSlideProperty =
            DependencyProperty.Register("ExpandSlide", typeof(ComboBoxExpandSlideMode), typeof(ComboBox), new PropertyMetadata(ComboBoxExpandSlideMode.Decelerate));

        public ComboBoxExpandSlideMode ExpandSlide
        {
            get { return (ComboBoxExpandSlideMode)GetValue(ExpandSlideProperty); }
            set { SetValue(ExpandSlideProperty, value); }
        }

        public static readonly DependencyProperty ExpandTransitionProperty =
            DependencyProperty.Register("ExpandTransition", typeof(ComboBoxExpandTransitionMode), typeof(ComboBox), new PropertyMetadata(ComboBoxExpandTransitionMode.Fade));

        public ComboBoxExpandTransitionMode ExpandTransition
        {
            get { return (ComboBoxExpandTransitionMode)GetValue(ExpandTransitionProperty); }
            set { SetValue(ExpandTransitionProperty, value); }
        }

        /// <summary>
        /// Expand converts the value to ticks; the default of 200 ms becomes 2,000,000 ticks.
        /// </summary>
        public static readonly DependencyProperty ExpandDurationProperty =
            DependencyProperty.Register("ExpandDuration", typeof(int), typeof(ComboBox), new PropertyMetadata(200));

        /// <summary>The length of the expand animation, in milliseconds.</summary>
        public int ExpandDuration
        {
            get { return (int)GetValue(ExpandDurationProperty); }
            set { SetValue(ExpandDurationProperty, value); }
        }

        public static readonly DependencyProperty CollapseSlideProperty =
            DependencyProperty.Register("CollapseSlide", typeof(ComboBoxCollapseSlideMode), typeof(ComboBox), new PropertyMetadata(ComboBoxCollapseSlideMode.Accelerate));

        public ComboBoxCollapseSlideMode CollapseSlide
        {
            get { return (ComboBoxCollapseSlideMode)GetValue(CollapseSlideProperty); }
            set { SetValue(CollapseSlideProperty, value); }
        }

        public static readonly DependencyProperty CollapseTransitionProperty =
            DependencyProperty.Register("CollapseTransition", typeof(ComboBoxCollapseTransitionMode), typeof(ComboBox), new PropertyMetadata(ComboBoxCollapseTransitionMode.Fade));

        public ComboBoxCollapseTransitionMode CollapseTransition
        {
            get { return (ComboBoxCollapseTransitionMode)GetValue(CollapseTransitionProperty); }
            set { SetValue(CollapseTransitionProperty, value); }
        }

        public static readonly DependencyProperty CollapseDurationProperty =
            DependencyProperty.Register("CollapseDuration", typeof(int), typeof(ComboBox), new PropertyMetadata(200));

        /// <summary>The length of the collapse animation, in milliseconds.</summary>
        public int CollapseDuration
        {
            get { return (int)GetValue(CollapseDurationProperty); }
            set { SetValue(CollapseDurationProperty, value); }
        }

        public static readonly DependencyProperty ThemeProperty =
            DependencyProperty.Register("Theme", typeof(Theme), typeof(ComboBox), new PropertyMetadata(OnThemePropertyChanged));

        public Theme Theme
        {
            get { return (Theme)GetValue(ThemeProperty); }
            set { SetValue(ThemeProperty, value); }
        }

        /// <summary>
        /// The style is replaced only when the theme has a Source. Setting null, or a theme without
        /// a Source, leaves the current style in place.
        /// </summary>
        static void OnThemePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Theme theme = (Theme)e.NewValue;
            if (theme != null && theme.Source != null)
                ((ComboBox)d).Style = (Style)Theming.GetResource(theme, typeof(ComboBox));
        }

        /// <summary>Whether the list is open (or closing).</summary>
        public bool IsExpanded
        {
            // Stays true while the collapse animation plays, because the popup closes only when
            // the slide completes. Code that means "open and staying open" also tests _isClosing.
            get { return _itemsPopup != null && _itemsPopup.IsOpen; }
        }

        #endregion

        #region Template

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Each lookup uses "as", so a part of the wrong type is treated the same as a missing
            // one.
            _layoutRoot = GetTemplateChild(Part_LayoutRoot) as Grid;
            _textBox = GetTemplateChild(Part_TextBox) as TextBox;
            _dropDownButton = GetTemplateChild(Part_DropDownButton) as ButtonBase;
            _itemsPopup = GetTemplateChild(Part_ItemsPopup) as Popup;
            _itemsGrid = GetTemplateChild(Part_ItemsGrid) as Grid;
            _itemsShadowBorder = GetTemplateChild(Part_ItemsShadowBorder) as Border;
            _itemsPopupHeader = GetTemplateChild(Part_ItemsPopupHeader) as ButtonBase;
            _itemsPopupFooter = GetTemplateChild(Part_ItemsPopupFooter) as ButtonBase;
            _itemsScrollViewer = GetTemplateChild(Part_ItemsScrollViewer) as ScrollViewer;
            _itemsPanel = GetTemplateChild(Part_ItemsPanel) as Panel;
            _resizer = GetTemplateChild(Part_Resizer) as Thumb;

            // The required parts are checked in this order, so a template missing several of them
            // reports the text box first.
            if (_textBox == null)
                throw new Utils.MissingTemplateException("ComboBox.TextBox");
            if (_itemsPopup == null || _itemsGrid == null || _itemsShadowBorder == null)
                throw new Utils.MissingTemplateException("ComboBox.ItemsPopup");
            if (_itemsScrollViewer == null || _itemsPanel == null)
                throw new Utils.MissingTemplateException("ComboBox.ItemsScrollViewer");

            // ComboBoxLayout reserves the width of the list's vertical scroll bar, which is a part
            // of the scroll viewer's own template.
            _itemsScrollViewer.ApplyTemplate();
            // The lookup searches the scroll viewer's own template by name. The ApplyTemplate call
            // just before it creates that template's elements, so they can be found.
            _verticalScrollBar = _itemsScrollViewer.Template.FindName("PART_VerticalScrollBar", _itemsScrollViewer) as ScrollBar;
            if (_verticalScrollBar == null)
                throw new Utils.MissingTemplateException("ComboBox.ItemsScrollViewer.PART_VerticalScrollBar");

            // The clip geometry and translate transform are created once with the control and
            // attached here. ComboBoxLayout sizes the clip and the slide animations target the
            // translate, so both must be in place before the first Expand.
            _itemsGrid.Clip = _itemsGridClipRect;
            _itemsShadowBorder.RenderTransform = _itemsBorderTranslate;

            // The box starts with any Text that was set before the template was applied.
            _textBox.Text = Text;
            _textBox.TextChanged += TextBox_TextChanged;
            // The text box handles the arrow keys itself, so handled key events are wanted too.
            _textBox.AddHandler(UIElement.KeyDownEvent, new KeyEventHandler(TextBox_KeyDown), true);
            // Optional parts are wired only when present, and Dispose repeats the same null
            // checks.
            if (_dropDownButton != null)
                _dropDownButton.Click += DropDownButton_Click;
            if (_itemsPopupHeader != null)
                _itemsPopupHeader.Click += ItemsPopupHeader_Click;
            if (_itemsPopupFooter != null)
                _itemsPopupFooter.Click += ItemsPopupFooter_Click;
            if (_resizer != null)
            {
                _resizer.Visibility = IsResizable ? Visibility.Visible : Visibility.Collapsed;
                _resizer.DragDelta += Resizer_DragDelta;
            }
            // The shared root-click listener lets Root_Click close the list when the user clicks
            // elsewhere in the application.
            Utils.MouseRootClick.Instance.startListening();
            Utils.MouseRootClick.Instance.RootClick += Root_Click;

            ComponentArt.Silverlight.UI.Licensing.VerifyLicense(this);
        }

        /// <summary>
        /// Removes every handler that OnApplyTemplate added, including the RootClick subscription;
        /// as long as that subscription exists, the shared listener holds a reference to this
        /// control. The listener itself is left running. RemoveHandler works with a fresh delegate
        /// because delegates to the same method on the same target compare equal.
        /// </summary>
        public void Dispose()
        {
            Utils.MouseRootClick.Instance.RootClick -= Root_Click;
            if (_textBox != null)
            {
                _textBox.TextChanged -= TextBox_TextChanged;
                _textBox.RemoveHandler(UIElement.KeyDownEvent, new KeyEventHandler(TextBox_KeyDown));
            }
            if (_dropDownButton != null)
                _dropDownButton.Click -= DropDownButton_Click;
            if (_itemsPopupHeader != null)
                _itemsPopupHeader.Click -= ItemsPopupHeader_Click;
            if (_itemsPopupFooter != null)
                _itemsPopupFooter.Click -= ItemsPopupFooter_Click;
            if (_resizer != null)
                _resizer.DragDelta -= Resizer_DragDelta;
        }

        void IControl.TreatAsUnlicensed()
        {
            // Shows the warning over the layout root, or over the control itself when the template
            // has no LayoutRoot.
            ComponentArt.Silverlight.UI.Licensing.ShowWarning(_layoutRoot ?? (FrameworkElement)this);
        }

        #endregion

        #region User input

        void DropDownButton_Click(object sender, RoutedEventArgs e)
        {
            // A click while the list is closing counts as closed, so the list reopens at once.
            // Reopening clears the typed filter, so all items, or the first page, are shown.
            if (IsExpanded && !_isClosing)
                Collapse();
            else
            {
                _filterText = "";
                LoadItems();
            }
        }

        /// <summary>
        /// Typing filters the list and opens it; text set from a selection does not.
        /// </summary>
        void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Text is updated before the guard, so the property follows the box for both typing
            // and code writes. Only the filtering below is skipped while _settingText is set.
            Text = _textBox.Text;
            if (_settingText)
                return;
            // Each keystroke restarts at the first page of matches and opens or resizes the list
            // through ShowItems.
            _filterText = _textBox.Text;
            LoadItems();
        }

        void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // On a closed or closing list, Down opens it with the current filter, unlike the
                // drop-down button, which clears the filter. On an open list it moves the
                // highlight. Up and Down are marked handled even when they do nothing.
                case Key.Down:
                    if (!IsExpanded || _isClosing)
                        LoadItems();
                    else
                        HighlightItem(StepFrom(_highlightedItem, 1));
                    e.Handled = true;
                    break;
                case Key.Up:
                    if (IsExpanded && !_isClosing)
                        HighlightItem(StepFrom(_highlightedItem, -1));
                    e.Handled = true;
                    break;
                case Key.Enter:
                    // Collapse clears the highlight first, so Enter does nothing once a collapse
                    // has begun.
                    if (_highlightedItem != null && IsExpanded)
                        OnItemClick(_highlightedItem);
                    e.Handled = true;
                    break;
                // Collapse returns at once when the list is closed or already closing, so Escape
                // has no effect then.
                case Key.Escape:
                    Collapse();
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>The shown item <c>step</c> places from <c>item</c>, kept within the list.</summary>
        ComboBoxItem StepFrom(ComboBoxItem item, int step)
        {
            // Traced with five shown items: a null item with step 1 gives IndexOf -1 plus 1, which
            // is 0, the first item. A null item with step -1 jumps to index 4, the last. The last
            // item with step 1 gives 5, clamped to 4. The first item with step -1 gives -1,
            // clamped to 0. An empty list returns null, which HighlightItem takes as no highlight.
            if (_shownItems.Count == 0)
                return null;
            int index = _shownItems.IndexOf(item) + step;
            if (item == null && step < 0)
                index = _shownItems.Count - 1;
            return _shownItems[Math.Max(0, Math.Min(_shownItems.Count - 1, index))];
        }

        internal void HighlightItem(ComboBoxItem item)
        {
            // Clearing the old flag first keeps this control's highlight on a single item.
            // BringIntoView scrolls the list so the highlighted item stays visible.
            if (_highlightedItem != null)
                _highlightedItem.IsHighlighted = false;
            _highlightedItem = item;
            if (item != null)
            {
                item.IsHighlighted = true;
                item.BringIntoView();
            }
        }

        /// <summary>
        /// The selection is set first, so Text shows the item's text before the list starts to
        /// close. The Enter key takes this path.
        /// </summary>
        internal void OnItemClick(ComboBoxItem item)
        {
            SelectedItem = item;
            Collapse();
        }

        void ItemsPopupHeader_Click(object sender, RoutedEventArgs e)
        {
            // The header pages back and the footer pages forward; ShowItems shows each one only
            // when there is a page in its direction.
            Page(ComboBoxPagingDirection.Up);
        }

        void ItemsPopupFooter_Click(object sender, RoutedEventArgs e)
        {
            Page(ComboBoxPagingDirection.Down);
        }

        /// <summary>
        /// Each drag step adds the change to the current rendered size, with 20 as the floor. For
        /// example, a height of 150 dragged up by 140 would give 10 and is held at 20. The sizes
        /// are stored in DropDownHeight and DropDownWidth, so later opens keep them, and they are
        /// also applied to the scroll viewer at once.
        /// </summary>
        void Resizer_DragDelta(object sender, DragDeltaEventArgs e)
        {
            DropDownHeight = Math.Max(_itemsScrollViewer.ActualHeight + e.VerticalChange, 20);
            DropDownWidth = Math.Max(_itemsScrollViewer.ActualWidth + e.HorizontalChange, 20);
            _itemsScrollViewer.Height = DropDownHeight;
            _itemsScrollViewer.Width = DropDownWidth;
        }

        /// <summary>A click anywhere outside the box and its list closes the list.</summary>
        void Root_Click(object sender, Utils.RootClickEventArgs e)
        {
            // The hit list comes from the root-click event. A click that lands on the control or
            // on the list's border leaves the list open, and a list that is already closing is not
            // collapsed again.
            if (IsExpanded && !_isClosing && !e.objectsUnderPoint.Contains(this) && !e.objectsUnderPoint.Contains(_itemsShadowBorder))
                Collapse();
        }

        void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removing or replacing the selected item clears the selection. Text keeps the removed
            // item's text, because a null selection does not write Text.
            if (SelectedItem != null && !Items.Contains(SelectedItem))
                SelectedItem = null;
            // An open list in Items mode is refiltered so it shows the change. In the paged modes
            // Items is not the list's source, so nothing reloads.
            if (OperationType == ComboBoxOperationTypeMode.Items && IsExpanded && !_isClosing)
                LoadItems();
        }

        #endregion

        #region Data

        /// <summary>The filter on the typed text, as the FilteringType mode has it.</summary>
        List<ComboBoxDataCondition> GetFilters()
        {
            // An empty filter yields an empty list, so the Event handler or the service receives
            // no condition. The condition names TextColumn, so the data source filters on the same
            // field the list shows as text.
            List<ComboBoxDataCondition> filters = new List<ComboBoxDataCondition>();
            if (!string.IsNullOrEmpty(_filterText))
                filters.Add(new ComboBoxDataCondition(TextColumn, _filterText,
                    FilteringType == ComboBoxFilteringTypeMode.Contains ? ComboBoxDataConditionOperand.Contains : ComboBoxDataConditionOperand.StartsWith));
            return filters;
        }

        /// <summary>
        /// Fills the list from the first page for the typed text and opens it.
        /// </summary>
        void LoadItems()
        {
            // A new filter or a fresh open always starts at the first page; Page is the only path
            // that keeps or moves _offset.
            _offset = 0;
            RequestItems();
        }

        void Page(ComboBoxPagingDirection direction)
        {
            // Traced with ItemsPerRequest 10 and _itemCount 25: Down moves 0 to 10 and 10 to 20.
            // Then 20 plus 10 is not below 25, so nothing is requested. Up from 20 gives 10, and
            // Up from 5 gives 0 rather than -5. Up at offset 0 still reloads page 0.
            if (direction == ComboBoxPagingDirection.Up)
                _offset = Math.Max(0, _offset - ItemsPerRequest);
            else if (_offset + ItemsPerRequest < _itemCount)
                _offset += ItemsPerRequest;
            else
                return;
            RequestItems();
        }

        void RequestItems()
        {
            switch (OperationType)
            {
                case ComboBoxOperationTypeMode.Items:
                    // Items mode ignores _offset and ItemsPerRequest and shows every match, with
                    // the match count as the total. ShowItems keeps the pagers hidden in this
                    // mode.
                    List<ComboBoxItem> matches = new List<ComboBoxItem>();
                    foreach (ComboBoxItem item in Items)
                        if (Matches(item.Text))
                            matches.Add(item);
                    ShowItems(matches, matches.Count);
                    break;

                case ComboBoxOperationTypeMode.Event:
                    // The event is raised synchronously, and ShowItems reads args.Items and
                    // args.ItemCount right after it. Handlers must fill both before they return;
                    // data that arrives later cannot come through this path.
                    ComboBoxDataRequestEventArgs args = new ComboBoxDataRequestEventArgs(GetFilters(), _offset, ItemsPerRequest);
                    if (DataRequested != null)
                        DataRequested(this, args);
                    ShowItems(args.Items, args.ItemCount);
                    break;

                case ComboBoxOperationTypeMode.SOA:
                    // The service answers asynchronously, so in SOA mode the list appears later,
                    // from SoaSelect's callback.
                    SoaSelect();
                    break;
            }
        }

        bool Matches(string text)
        {
            // The comparison is ordinal and ignores case. With the filter "ap", "Apple" matches
            // under StartsWith, while "Grape" matches only under Contains. An empty filter matches
            // every item, even one with null text; otherwise null text never matches. This mode
            // tests item.Text, not TextColumn.
            if (string.IsNullOrEmpty(_filterText))
                return true;
            if (text == null)
                return false;
            if (FilteringType == ComboBoxFilteringTypeMode.Contains)
                return text.IndexOf(_filterText, StringComparison.OrdinalIgnoreCase) >= 0;
            return text.StartsWith(_filterText, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Asks the ComboBox service for the current page; the answer fills the list on the UI
        /// thread. A failed call leaves the list as it was.
        /// </summary>
        void SoaSelect()
        {
            // A relative address is resolved against Application.Current.Host.Source, the location
            // the application was loaded from.
            Uri soaServiceUrl = new Uri(SoaServiceUrl, UriKind.RelativeOrAbsolute);
            if (!soaServiceUrl.IsAbsoluteUri)
                soaServiceUrl = new Uri(Application.Current.Host.Source, soaServiceUrl);

            SoaComboBoxSelectRequest request = new SoaComboBoxSelectRequest();
            // Only the TextColumn field is requested, which is the field ItemsFromData reads from
            // each row.
            request.Columns = new ObservableCollection<SoaComboBoxColumn> { new SoaComboBoxColumn { Name = TextColumn } };
            request.Filters = new ObservableCollection<SoaComboBoxDataCondition>();
            foreach (ComboBoxDataCondition filter in GetFilters())
                request.Filters.Add(new SoaComboBoxDataCondition
                {
                    DataFieldName = filter.DataFieldName,
                    DataFieldValue = filter.DataFieldValue,
                    // The two operand enums number their shared members alike.
                    Operand = (SoaComboBoxDataConditionOperand)(int)filter.Operand
                });
            // Asks for one page: the rows starting at _offset, with ItemsPerRequest as the count.
            request.Offset = _offset;
            request.Count = ItemsPerRequest;

            BasicHttpBinding binding = new BasicHttpBinding();
            // HTTPS addresses get transport security and any other scheme gets none, so the
            // binding follows the address. The message size limit is raised to the largest int so
            // a large page is not refused by the default limit.
            binding.Security.Mode = soaServiceUrl.Scheme.ToLower() == "https" ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None;
            binding.MaxReceivedMessageSize = Int32.MaxValue;
            // Each request gets a new factory and channel. The callback closes the factory on
            // success and aborts it when EndSelect throws, so each request releases its own.
            ChannelFactory<ISoaComboBoxService> factory = new ChannelFactory<ISoaComboBoxService>(binding, new EndpointAddress(soaServiceUrl.AbsoluteUri));
            ISoaComboBoxService channel = factory.CreateChannel();

            channel.BeginSelect(request, delegate(IAsyncResult result)
            {
                // response stays null when EndSelect throws, and the UI-thread callback then
                // leaves the list unchanged.
                SoaComboBoxSelectResponse response = null;
                try
                {
                    response = channel.EndSelect(result);
                    factory.Close();
                }
                catch (Exception)
                {
                    factory.Abort();
                }
                // The completion callback may run off the UI thread. Dispatcher.BeginInvoke moves
                // the list update onto that thread, since the items and the panel are UI elements.
                Dispatcher.BeginInvoke(delegate()
                {
                    if (response != null)
                        ShowItems(ItemsFromData(response.Data), response.ItemCount);
                });
            }, null);
        }

        /// <summary>One item per data row: its text from TextColumn, the row itself as Tag.</summary>
        internal List<ComboBoxItem> ItemsFromData(IEnumerable<Dictionary<string, object>> data)
        {
            // A row without the TextColumn key leaves text null, and Convert.ToString then returns
            // an empty string. A null data set gives an empty list. The whole row is kept as Tag,
            // so code can read the other fields of the chosen item.
            List<ComboBoxItem> items = new List<ComboBoxItem>();
            if (data != null)
                foreach (Dictionary<string, object> row in data)
                {
                    object text;
                    row.TryGetValue(TextColumn, out text);
                    items.Add(new ComboBoxItem(Convert.ToString(text)) { Tag = row });
                }
            return items;
        }

        /// <summary>
        /// Puts the items in the list, shows the pagers that lead somewhere, and opens the list.
        /// </summary>
        void ShowItems(List<ComboBoxItem> items, int itemCount)
        {
            // The new list replaces the old one, so StepFrom and MeasureItems work on these items.
            // The highlight is cleared because it may point at an item that is no longer shown.
            _shownItems = items;
            _itemCount = itemCount;
            HighlightItem(null);

            // Clearing the panel removes the previous items before the new ones are added; each
            // new item is given this control as ParentComboBox.
            _itemsPanel.Children.Clear();
            foreach (ComboBoxItem item in items)
            {
                item.ParentComboBox = this;
                _itemsPanel.Children.Add(item);
            }

            // Pagers appear only in the paged modes: the header once _offset is past 0, the footer
            // while items remain after this page. For example, _offset 20 with 5 items and a total
            // of 25 gives 25 < 25, which is false, so the footer hides on the last page.
            bool paged = OperationType != ComboBoxOperationTypeMode.Items;
            if (_itemsPopupHeader != null)
                _itemsPopupHeader.Visibility = paged && _offset > 0 ? Visibility.Visible : Visibility.Collapsed;
            if (_itemsPopupFooter != null)
                _itemsPopupFooter.Visibility = paged && _offset + items.Count < itemCount ? Visibility.Visible : Visibility.Collapsed;

            // Expand opens the list, or only resizes it when it is already open.
            Expand();
        }

        #endregion

        #region Expand and collapse

        /// <summary>
        /// Opens the list: ComboBoxLayout places the popup above or below the box and sets the
        /// slide's start, the border slides out of the box and, for Fade, fades in.
        /// </summary>
        public void Expand()
        {
            // Before the template is applied there is no popup, and the call does nothing.
            if (_itemsPopup == null)
                return;
            // A closing list falls through and reopens with a new slide. Setting _isClosing to
            // false makes the pending collapse's Completed handler return without closing the
            // popup.
            if (IsExpanded && !_isClosing)
            {
                // Already open: the list only takes the size of its new items.
                MeasureItems();
                _itemsScrollViewer.Width = _popupWidth;
                _itemsScrollViewer.Height = _popupHeight;
                return;
            }
            _isClosing = false;
            // Passing null stops any running slide or fade. The opacity then stays at 1 until the
            // fade below, if any, begins.
            _itemsBorderTranslate.BeginAnimation(TranslateTransform.YProperty, null);
            _itemsShadowBorder.BeginAnimation(UIElement.OpacityProperty, null);
            _itemsShadowBorder.Opacity = 1;

            // The popup is opened, sized and laid out before CalculateClipAnimation runs, so
            // ComboBoxLayout works from the current layout.
            _itemsPopup.IsOpen = true;
            MeasureItems();
            _itemsScrollViewer.Width = _popupWidth;
            _itemsScrollViewer.Height = _popupHeight;
            _itemsPopup.UpdateLayout();

            Point p1, p2;
            if (ExpandSlide == ComboBoxExpandSlideMode.Accelerate)
            {
                p1 = _splinePointAccel1;
                p2 = _splinePointAccel2;
            }
            else if (ExpandSlide == ComboBoxExpandSlideMode.Decelerate)
            {
                p1 = _splinePointDecel1;
                p2 = _splinePointDecel2;
            }
            else
            {
                p1 = _splinePointLinear1;
                p2 = _splinePointLinear2;
            }
            // TimeSpan.TicksPerMillisecond is 10,000, so the default 200 ms becomes 2,000,000
            // ticks.
            long duration = ExpandDuration * TimeSpan.TicksPerMillisecond;

            _collapseRect = new List<Point>();
            _slideAnimation = NewSlideAnimation();
            // With slide mode None the slide gets zero duration, while a Fade transition still
            // runs for the full ExpandDuration. A new _collapseRect list is made for each expand
            // and kept for the matching collapse.
            _layout.CalculateClipAnimation(this, ComboBoxLayout.Direction.Expand, _slideAnimation, p1, p2,
                ExpandSlide == ComboBoxExpandSlideMode.None ? 0 : duration, _collapseRect);
            // The layout shortens the list where neither side of the box has room for it.
            _itemsScrollViewer.Height = _popupHeight;

            _itemsBorderTranslate.BeginAnimation(TranslateTransform.YProperty, _slideAnimation);
            if (ExpandTransition == ComboBoxExpandTransitionMode.Fade)
                _itemsShadowBorder.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(0, 1, new Duration(new TimeSpan(duration))));
        }

        /// <summary>
        /// Closes the list: the border slides back to where the expand started and, for Fade,
        /// fades out; the popup closes when the slide ends.
        /// </summary>
        public void Collapse()
        {
            // A second Collapse while the animation runs is ignored, so each collapse attaches
            // exactly one Completed handler.
            if (!IsExpanded || _isClosing)
                return;
            _isClosing = true;
            // Clearing the highlight here is what makes Enter do nothing while the list closes.
            HighlightItem(null);

            Point p1, p2;
            if (CollapseSlide == ComboBoxCollapseSlideMode.Accelerate)
            {
                p1 = _splinePointAccel1;
                p2 = _splinePointAccel2;
            }
            else if (CollapseSlide == ComboBoxCollapseSlideMode.Decelerate)
            {
                p1 = _splinePointDecel1;
                p2 = _splinePointDecel2;
            }
            else
            {
                p1 = _splinePointLinear1;
                p2 = _splinePointLinear2;
            }
            long duration = CollapseDuration * TimeSpan.TicksPerMillisecond;

            DoubleAnimationUsingKeyFrames slide = NewSlideAnimation();
            // The collapse reuses the _collapseRect filled by the last Expand. With slide mode
            // None the slide has zero duration, and the popup closes through Completed.
            _layout.CalculateClipAnimation(this, ComboBoxLayout.Direction.Collapse, slide, p1, p2,
                CollapseSlide == ComboBoxCollapseSlideMode.None ? 0 : duration, _collapseRect);
            slide.Completed += delegate(object sender, EventArgs e)
            {
                // A new expand since this collapse began owns the popup now.
                if (!_isClosing)
                    return;
                _isClosing = false;
                _itemsPopup.IsOpen = false;
            };
            // Stored so that _slideAnimation names the slide that started last, whether expand or
            // collapse.
            _slideAnimation = slide;

            _itemsBorderTranslate.BeginAnimation(TranslateTransform.YProperty, slide);
            // The fade runs for the full CollapseDuration even when the slide mode is None, and
            // the popup closes when the slide completes.
            if (CollapseTransition == ComboBoxCollapseTransitionMode.Fade)
                _itemsShadowBorder.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(1, 0, new Duration(new TimeSpan(duration))));
        }

        /// <summary>One spline key frame, as ComboBoxLayout fills it.</summary>
        static DoubleAnimationUsingKeyFrames NewSlideAnimation()
        {
            DoubleAnimationUsingKeyFrames animation = new DoubleAnimationUsingKeyFrames();
            // The frame and its KeySpline are created with default values here;
            // CalculateClipAnimation receives the animation and sets them.
            animation.KeyFrames.Add(new SplineDoubleKeyFrame { KeySpline = new KeySpline() });
            return animation;
        }

        /// <summary>
        /// The list's size: the width of the box (or DropDownWidth) and the height of the shown
        /// items up to DropDownHeight.
        /// </summary>
        void MeasureItems()
        {
            double height = 0;
            foreach (ComboBoxItem item in _shownItems)
            {
                // Each item is measured with unlimited space, so DesiredSize is its natural
                // height. For example, three items of 24 give 72, while twelve give 288 and are
                // held to the default DropDownHeight of 200, leaving the rest to the scroll
                // viewer.
                item.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                height += item.DesiredSize.Height;
            }
            _popupHeight = Math.Min(height, DropDownHeight);
            // ActualWidth is the control's rendered width, so when DropDownWidth is NaN the list
            // is as wide as the box.
            _popupWidth = Double.IsNaN(DropDownWidth) ? ActualWidth : DropDownWidth;
        }

        #endregion
    }
}
