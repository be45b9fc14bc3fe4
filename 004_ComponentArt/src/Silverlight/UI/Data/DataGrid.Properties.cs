// Part 004: the piece of DataGrid that holds its properties, dependency properties and fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using ComponentArt.SOA.Client;
using ComponentArt.SOA.UI;
using ComponentArt.Silverlight.UI.Utils;

namespace ComponentArt.Silverlight.UI.Data
{
    public partial class DataGrid : Control, IControl, IDisposable, IDropTarget
    {
        #region Fields

        // Template parts.
        internal Panel _root;
        /// <summary>
        /// Like every template part here, this stays null until something assigns it, since neither
        /// its declaration nor the constructor sets it, so any code that reads it before the
        /// template has been applied must expect null.
        /// </summary>
        internal Panel _innerPanel;
        internal Panel _header;
        internal Panel _footer;
        internal StackPanel _rows;
        internal Panel _scrollAnimation;
        internal Grid _columnHeadings;
        internal ScrollViewer _scrollViewer;
        internal ScrollBar _horizontalScrollBar;
        internal ScrollBar _verticalScrollBar;
        internal DataGridSlider _slider;
        internal CommonPopup _sliderPopup;
        internal CommonPopup _scrollerPopup;
        internal CommonPopup _columnDropPopup;
        internal CommonPopup _toolTipPopup;
        internal TextBox _searchBox;
        internal FrameworkElement _searchBoxWatermark;

        // Data: the loaded rows (all of them in client mode, the current page otherwise), the
        // rows in display order, the raw items when virtualizing, and the groups.
        internal DataGridColumnCollection _columns;
        /// <summary>
        /// Unlike _columns, this is not made in the constructor, so it is null until it is
        /// assigned.
        /// </summary>
        internal DataGridColumnCollection _displayColumns;
        /// <summary>
        /// The constructor never replaces this list, and LoadedRows hands out this same instance,
        /// so adding to or clearing LoadedRows changes the grid's own rows directly.
        /// </summary>
        internal List<DataGridRow> _loadedRows = new List<DataGridRow>();
        internal List<DataGridRow> _displayRows = new List<DataGridRow>();
        internal List<object> _itemsList = new List<object>();
        internal List<DataGridGroup> _loadedGroups = new List<DataGridGroup>();
        internal List<DataGridGroup> _collapsedGroups = new List<DataGridGroup>();
        /// <summary>
        /// Left null at construction, unlike the lists above, so its readers must tell "no index
        /// built yet" apart from an empty index.
        /// </summary>
        internal List<DataGridClientGroupIndexEntry> _groupAccessIndex;
        internal IEnumerable _itemsSourceEnumerable;
        internal object _collectionView;
        internal DataGridCompoundDataCondition _searchFilter;
        internal DataGridCell _focusedCell;

        // Service requests waiting for their response, oldest first.
        internal Queue<object> _objectsWaitingForResponse = new Queue<object>();
        /// <summary>
        /// Backing field of SoaClient: null until that property is first read, and then reused by
        /// every later read.
        /// </summary>
        internal SoaDataGridServiceClient _soaClient;

        // Paging, scrolling and layout state.
        internal int _currentPageIndex;
        internal int _recordOffset;
        internal double _rowHeight;
        internal double _lastOffset;
        internal double _totalDataWidth;
        internal double _totalIndentWidth;
        internal double _totalOutdentWidth;
        /// <summary>
        /// System.Threading.Timer runs its callback on a thread-pool thread rather than the UI
        /// thread, so a callback that touches visual elements has to go through the Dispatcher.
        /// </summary>
        internal Timer _scrollTimer;
        internal Timer _scrollSlideTimer;
        /// <summary>
        /// These flags all start false; the constructor sets none of them.
        /// </summary>
        internal bool _scrolling;
        internal bool _slidingInProgress;
        internal bool _sizeSet;
        internal bool _dataLoaded;
        internal bool _initialized;
        internal bool _rendered;
        internal bool _templateApplied;

        // Backing fields of the events declared in DataGrid.Events.cs.
        private EventHandler<DataGridGroupEventArgs> _groupLoaded;
        private EventHandler<DataGridGroupingChangedEventArgs> _groupingChanged;
        private EventHandler<DataGridNeedDataCancelEventArgs> _needData;
        private EventHandler<DataGridNeedGroupsCancelEventArgs> _needGroups;
        private EventHandler<DataGridPageIndexChangedEventArgs> _pageIndexChanged;
        private EventHandler<DataGridRecordOffsetChangedEventArgs> _recordOffsetChanged;
        private EventHandler<DataGridRowAddedEventArgs> _rowAdded;
        private EventHandler<DataGridRowDeletedEventArgs> _rowDeleted;
        private EventHandler<DataGridRowDetailsEventArgs> _rowDetailsLoaded;
        private EventHandler<DataGridRowDetailsEventArgs> _rowDetailsVisibilityChanged;
        private EventHandler<DataGridRowEventArgs> _rowClicked;
        private EventHandler<DataGridRowEventArgs> _rowDoubleClicked;
        private EventHandler<DataGridRowEditedEventArgs> _rowEdited;
        private EventHandler<DataGridRowEventArgs> _rowLoaded;
        private EventHandler<DataGridSelectionChangedEventArgs> _selectionChanged;
        private EventHandler<DataGridSortingChangedEventArgs> _sortingChanged;
        private EventHandler<DragEventArgs> _dragEnter;
        private EventHandler<DragEventArgs> _dragLeave;
        /// <summary>
        /// DragHover and DragOver have separate handler lists here, so subscribing to one does not
        /// subscribe to the other.
        /// </summary>
        private EventHandler<DragEventArgs> _dragHover;
        private EventHandler<DragEventArgs> _dragOver;
        private EventHandler<DragEventArgs> _drop;
        private EventHandler<DragEventArgs> _beforeDrop;

        #endregion Fields

        /// <summary>
        /// Initializes a new instance of the DataGrid class.
        /// </summary>
        public DataGrid()
        {
            // With DefaultStyleKey set to this type, the framework looks up the DataGrid style in
            // the theme resources when the template is applied, which is where the template parts
            // come from.
            DefaultStyleKey = typeof(DataGrid);
            _columns = new DataGridColumnCollection(this);
            Filters = new DataGridDataConditionCollection();
            Groupings = new DataGridGroupingCollection();
            Sortings = new DataGridSortingCollection();
            // Filters, Groupings, Sortings and SelectedIndices have private setters and are
            // created here, so right after construction each is an empty collection, not null.
            SelectedIndices = new List<int>();
            // Subscribing in the constructor attaches the handler before the element can be placed
            // in the visual tree.
            Loaded += DataGrid_Loaded;
        }

        #region Dependency properties

        /// <summary>
        /// The change callback runs only when the stored value actually changes; assigning the same
        /// collection instance again does not call OnItemsSourcePropertyChanged.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(DataGrid), new PropertyMetadata(null, OnItemsSourcePropertyChanged));
        public static readonly DependencyProperty ThemeProperty =
            DependencyProperty.Register("Theme", typeof(Theme), typeof(DataGrid), new PropertyMetadata(null, OnThemePropertyChanged));
        public static readonly DependencyProperty CellStyleProperty =
            DependencyProperty.Register("CellStyle", typeof(Style), typeof(DataGrid), new PropertyMetadata(null, OnCellStylePropertyChanged));
        public static readonly DependencyProperty ColumnHeaderStyleProperty =
            DependencyProperty.Register("ColumnHeaderStyle", typeof(Style), typeof(DataGrid), new PropertyMetadata(null, OnColumnHeaderStylePropertyChanged));
        public static readonly DependencyProperty ColumnFilterHeaderStyleProperty =
            DependencyProperty.Register("ColumnFilterHeaderStyle", typeof(Style), typeof(DataGrid), new PropertyMetadata(null, OnColumnFilterHeaderStylePropertyChanged));
        public static readonly DependencyProperty RowStyleProperty =
            DependencyProperty.Register("RowStyle", typeof(Style), typeof(DataGrid), new PropertyMetadata(null, OnRowStylePropertyChanged));
        public static readonly DependencyProperty PagerInfoTemplateProperty =
            DependencyProperty.Register("PagerInfoTemplate", typeof(DataTemplate), typeof(DataGrid), new PropertyMetadata(null, OnPagerInfoTemplatePropertyChanged));
        public static readonly DependencyProperty RowDetailsTemplateProperty =
            DependencyProperty.Register("RowDetailsTemplate", typeof(DataTemplate), typeof(DataGrid), new PropertyMetadata(null, OnRowDetailsTemplatePropertyChanged));
        /// <summary>
        /// Only vertical scroll bar visibility is a dependency property with a change callback;
        /// HorizontalScrollBarVisibility below is a plain property, so it cannot be a Style setter
        /// or binding target and nothing is notified when it changes.
        /// </summary>
        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty =
            DependencyProperty.Register("VerticalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(DataGrid), new PropertyMetadata(ScrollBarVisibility.Auto, OnVerticalScrollBarVisibilityPropertyChanged));

        /// <summary>
        /// Gets or sets the collection the rows are loaded from.
        /// </summary>
        public IEnumerable ItemsSource
        {
            // Returns null while nothing has been set, since the property metadata gives null as
            // the default.
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public Theme Theme
        {
            get { return (Theme)GetValue(ThemeProperty); }
            set { SetValue(ThemeProperty, value); }
        }

        public Style CellStyle
        {
            get { return (Style)GetValue(CellStyleProperty); }
            set { SetValue(CellStyleProperty, value); }
        }

        public Style ColumnHeaderStyle
        {
            get { return (Style)GetValue(ColumnHeaderStyleProperty); }
            set { SetValue(ColumnHeaderStyleProperty, value); }
        }

        public Style ColumnFilterHeaderStyle
        {
            get { return (Style)GetValue(ColumnFilterHeaderStyleProperty); }
            set { SetValue(ColumnFilterHeaderStyleProperty, value); }
        }

        public Style RowStyle
        {
            get { return (Style)GetValue(RowStyleProperty); }
            set { SetValue(RowStyleProperty, value); }
        }

        public DataTemplate PagerInfoTemplate
        {
            get { return (DataTemplate)GetValue(PagerInfoTemplateProperty); }
            set { SetValue(PagerInfoTemplateProperty, value); }
        }

        public DataTemplate RowDetailsTemplate
        {
            get { return (DataTemplate)GetValue(RowDetailsTemplateProperty); }
            set { SetValue(RowDetailsTemplateProperty, value); }
        }

        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get { return (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); }
            set { SetValue(VerticalScrollBarVisibilityProperty, value); }
        }

        #endregion Dependency properties

        #region Properties

        // Data and its shape.
        public DataGridColumnCollection Columns { get { return _columns; } }
        public DataGridDataConditionCollection Filters { get; private set; }
        public DataGridGroupingCollection Groupings { get; private set; }
        public DataGridSortingCollection Sortings { get; private set; }
        public List<int> SelectedIndices { get; private set; }
        /// <summary>
        /// Returns the live _loadedRows list, not a copy.
        /// </summary>
        public List<DataGridRow> LoadedRows { get { return _loadedRows; } }
        public DataGridRow EditingRow { get; internal set; }

        /// <summary>
        /// Auto-property initializers run before the constructor body, so these defaults hold for
        /// every instance until a caller or markup changes them.
        /// </summary>
        public DataGridRunningMode RunningMode { get; set; } = DataGridRunningMode.Client;
        public DataGridGroupingMode GroupingMode { get; set; } = DataGridGroupingMode.ConstantRows;
        public DataGridVerticalScrollMode VerticalScrollMode { get; set; } = DataGridVerticalScrollMode.OnDemand;
        public DataGridPagerMode PagerMode { get; set; } = DataGridPagerMode.ButtonsAndSlider;
        public DataGridColumnResizingMode ColumnResizingMode { get; set; } = DataGridColumnResizingMode.Normal;
        public DataGridRowDetailsVisibilityMode RowDetailsVisibilityMode { get; set; } = DataGridRowDetailsVisibilityMode.Collapsed;
        public DataGridTextOverflowMode TextOverflowMode { get; set; } = DataGridTextOverflowMode.Ellipsis;
        public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; } = ScrollBarVisibility.Auto;

        // Paging: RecordCount records in pages of PageSize; the page shown starts at RecordOffset.
        public int PageSize { get; set; } = 20;
        public int RecordCount { get; set; }
        public int RecordOffset { get { return _recordOffset; } }
        public int CurrentPageIndex { get { return _currentPageIndex; } }

        /// <summary>
        /// Gets the number of pages; at least one, so the last page index is never negative.
        /// </summary>
        public int PageCount
        {
            // Rounds up by integer division. For example, RecordCount 45 and PageSize 20 give (45
            // + 19) / 20 = 64 / 20 = 3 pages, while RecordCount 0 gives 19 / 20 = 0, which
            // Math.Max raises to 1.
            get { return PageSize > 0 ? Math.Max(1, (RecordCount + PageSize - 1) / PageSize) : 1; }
        }

        // What users may do.
        public bool AllowPaging { get; set; } = true;
        /// <summary>
        /// Booleans without an initializer default to false, so paging size adjustment, multiple
        /// selection, editing, row dragging, virtualization, codeless mode, pre-expanded groups and
        /// column filters are all off.
        /// </summary>
        public bool AutoAdjustPageSize { get; set; }
        public bool AllowSelection { get; set; } = true;
        public bool AllowMultipleSelection { get; set; }
        public bool AllowSorting { get; set; } = true;
        public bool AllowGrouping { get; set; } = true;
        public bool AllowEditing { get; set; }
        public bool AllowColumnResizing { get; set; } = true;
        public bool AllowColumnReordering { get; set; } = true;
        public bool AllowRowDragging { get; set; }
        public bool AutoGenerateColumns { get; set; } = true;
        public bool EnableVirtualization { get; set; }
        public bool EnableRiaCodeless { get; set; }
        public bool PreExpandGroups { get; set; }
        public bool ShowColumnFilters { get; set; }
        public bool ShowTextOverflowToolTip { get; set; } = true;

        // Looks.
        public GridLength Indent { get; set; } = new GridLength(20);
        public Brush RowBackground { get; set; }
        public Brush AlternatingRowBackground { get; set; }
        public Brush RowHoverBackground { get; set; }
        public Brush RowSelectedBackground { get; set; }
        public Brush RowHoverSelectedBackground { get; set; }
        public Style ColumnDragElementStyle { get; set; }
        public Style ColumnResizeElementStyle { get; set; }
        public Style GroupStyle { get; set; }
        public Style GroupBoxStyle { get; set; }
        public Style GroupBoxSeparatorStyle { get; set; }
        public DataTemplate GroupHeadingTemplate { get; set; }
        public DataTemplate RowDraggingTemplate { get; set; }
        public DataTemplate ScrollerPopupTemplate { get; set; }
        public DataTemplate SliderPopupTemplate { get; set; }
        public object LoadingContent { get; set; }
        public object EmptyHeaderContent { get; set; }
        public object GroupedHeaderPrefixContent { get; set; }
        public object UnGroupedHeaderContent { get; set; }
        /// <summary>
        /// These style, template, content and text properties have no initializer and stay null
        /// until they are set.
        /// </summary>
        public string SearchBoxWatermarkText { get; set; }

        // Server mode.
        /// <summary>
        /// Gets or sets the address of the DataGrid service; relative addresses are taken from
        /// where the application was served.
        /// </summary>
        public string SoaServiceUrl { get; set; }
        public object SoaRequestTag { get; set; }
        public object SoaResponseTag { get; set; }

        /// <summary>
        /// The client of the DataGrid service at SoaServiceUrl, made on first use with a basic
        /// HTTP binding (transport security for https) and this grid's completion handler.
        /// </summary>
        internal SoaDataGridServiceClient SoaClient
        {
            get
            {
                // Creation happens once; after that SoaServiceUrl is not read again, so changing
                // it later leaves the existing client pointing at the old address.
                if (_soaClient == null)
                {
                    // The Uri constructor throws if SoaServiceUrl is null or not a valid URI, so
                    // the address must be set before the first server request.
                    Uri url = new Uri(SoaServiceUrl, UriKind.RelativeOrAbsolute);
                    if (!url.IsAbsoluteUri)
                        url = new Uri(Application.Current.Host.Source, SoaServiceUrl);

                    BasicHttpBinding binding = new BasicHttpBinding();
                    // Transport security for https addresses; any other scheme, such as http,
                    // sends messages with no security.
                    binding.Security.Mode = url.Scheme.ToLower() == "https" ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None;
                    // This lifts the basic HTTP binding's default limit of 65536 bytes on a
                    // received message, so large responses can be received.
                    binding.MaxReceivedMessageSize = Int32.MaxValue;

                    _soaClient = new SoaDataGridServiceClient(binding, new EndpointAddress(url));
                    // All five completion events go to one handler, so that handler has to tell
                    // select, group, update, delete and insert responses apart itself.
                    _soaClient.SelectCompleted += DataGrid_SoaRequestCompleted;
                    _soaClient.GroupCompleted += DataGrid_SoaRequestCompleted;
                    _soaClient.UpdateCompleted += DataGrid_SoaRequestCompleted;
                    _soaClient.DeleteCompleted += DataGrid_SoaRequestCompleted;
                    _soaClient.InsertCompleted += DataGrid_SoaRequestCompleted;
                }
                return _soaClient;
            }
        }

        #endregion Properties
    }
}
