/*
 * Builds a legend as a grid of entries, each made from a symbol and a description that every
 * LegendItem supplies itself. Nothing is drawn until the template is applied and the collection
 * holds items; after that, every property or collection change calls Render and rebuilds the grid
 * from scratch. Render picks one of two layouts. With a positive ContainerSize along the
 * orientation, RenderNew builds entries, measures them and wraps them to fit that space. Otherwise
 * the entries go into a fixed grid sized by NumberOfColumns or NumberOfRows. Pointer events on
 * entries reach subscribers through the internal Raise methods.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace ComponentArt.Win.DataVisualization.Common
{
    /// <summary>
    /// Child elements written inside a Legend in XAML are added to LegendItems.
    /// </summary>
    [ContentProperty("LegendItems")]
    public class Legend : Control
    {
        /// <summary>
        /// Taken from the template part named LegendGrid on each Render call; RenderNew,
        /// PopulateItems and ArrangeItems do nothing while it is null.
        /// </summary>
        private Grid rootGrid;
        private Border border;
        /// <summary>
        /// Set once in OnApplyTemplate; until then every render path returns at once, because
        /// template children are not yet available.
        /// </summary>
        private bool _templateApplied;
        /// <summary>
        /// Measured size of each entry including ItemMargin, indexed like rootGrid.Children;
        /// written by ArrangeItems and read by ArrangeHorizontal and ArrangeVertical.
        /// </summary>
        private Size[] sizes;
        /// <summary>
        /// Cell assigned to each entry as {column, row}, filled by the arrange methods and applied
        /// by SetCoordinates.
        /// </summary>
        private int[][] coords;
        /// <summary>
        /// Number of entries in rootGrid when ArrangeItems last ran; bounds every loop over sizes
        /// and coords.
        /// </summary>
        private int count;

        #region Control Events
        /// <summary>
        /// Raised through RaiseMouseEnter and RaiseMouseLeave with the legend as sender; the
        /// LegendItemEventArgs come from the caller.
        /// </summary>
        public event EventHandler<LegendItemEventArgs> MouseEnterLegendItem;
        public event EventHandler<LegendItemEventArgs> MouseLeaveLegendItem;

        /// <summary>
        /// Raised through RaiseMouseLeftButtonDown and RaiseMouseLeftButtonUp with the legend as
        /// sender.
        /// </summary>
        public event EventHandler<LegendItemEventArgs> MouseLeftButtonDownOnLegendItem;
        public event EventHandler<LegendItemEventArgs> MouseLeftButtonUpOnLegendItem;
        #endregion

        #region Visual DP's
        /// <summary>
        /// Every visual property below uses the same kind of callback: any change triggers a full
        /// Render, which throws away and rebuilds all entry visuals.
        /// </summary>
        private static void OnCornerRadiusChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Legend t = (Legend)o;
            t.Render();
        }
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(Legend), new PropertyMetadata(new CornerRadius(), OnCornerRadiusChanged));
        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        private static void OnOrientationChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Legend t = (Legend)o;
            t.Render();
        }
        /// <summary>
        /// Vertical by default. It picks the fixed layout's fill order and which ContainerSize
        /// dimension enables wrapping.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(LegendItemOrientation), typeof(Legend), new PropertyMetadata(LegendItemOrientation.Vertical, OnOrientationChanged));
        public LegendItemOrientation Orientation
        {
            get { return (LegendItemOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        private static void OnNumberOfColumnsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Legend t = (Legend)o;
            t.Render();
        }
        /// <summary>
        /// Used only by the fixed vertical layout, where entries fill a row left to right before
        /// moving down.
        /// </summary>
        public static readonly DependencyProperty NumberOfColumnsProperty =
            DependencyProperty.Register("NumberOfColumns", typeof(int), typeof(Legend), new PropertyMetadata(1, OnNumberOfColumnsChanged));
        public int NumberOfColumns
        {
            get { return (int)GetValue(NumberOfColumnsProperty); }
            set { SetValue(NumberOfColumnsProperty, value); }
        }

        private static void OnNumberOfRowsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Legend t = (Legend)o;
            t.Render();
        }
        /// <summary>
        /// Used only by the fixed horizontal layout, where entries fill a column top to bottom
        /// before moving right.
        /// </summary>
        public static readonly DependencyProperty NumberOfRowsProperty =
            DependencyProperty.Register("NumberOfRows", typeof(int), typeof(Legend), new PropertyMetadata(1, OnNumberOfRowsChanged));
        public int NumberOfRows
        {
            get { return (int)GetValue(NumberOfRowsProperty); }
            set { SetValue(NumberOfRowsProperty, value); }
        }

        private static void OnItemDescriptionTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Legend t = (Legend)o;
            t.Render();
        }
        public static readonly DependencyProperty ItemDescriptionTemplateProperty =
            DependencyProperty.Register("ItemDescriptionTemplate", typeof(DataTemplate), typeof(Legend), new PropertyMetadata(null, OnItemDescriptionTemplateChanged));
        public DataTemplate ItemDescriptionTemplate
        {
            get { return (DataTemplate)GetValue(ItemDescriptionTemplateProperty); }
            set { SetValue(ItemDescriptionTemplateProperty, value); }
        }

        private static void OnLegendItemsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Legend t = (Legend)o;
            if (e.OldValue != null)
                ((LegendItemCollection)e.OldValue).CollectionChanged -= t.LegendItems_CollectionChanged;
            if (e.NewValue != null)
                ((LegendItemCollection)e.NewValue).CollectionChanged += t.LegendItems_CollectionChanged;
            t.Render();
        }
        /// <summary>
        /// The constructor creates the initial collection; this callback moves the subscription
        /// from the old collection to each one assigned, and re-renders.
        /// </summary>
        public static readonly DependencyProperty LegendItemsProperty =
            DependencyProperty.Register("LegendItems", typeof(LegendItemCollection), typeof(Legend), new PropertyMetadata(null, OnLegendItemsChanged));
        public LegendItemCollection LegendItems
        {
            get { return (LegendItemCollection)GetValue(LegendItemsProperty); }
            set { SetValue(LegendItemsProperty, value); }
        }

        private static void OnItemMarginChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Legend t = (Legend)o;
            t.Render();
        }
        /// <summary>
        /// Applied as the margin of every entry panel and, in the wrapping layout, also added to
        /// each measured entry size.
        /// </summary>
        public static readonly DependencyProperty ItemMarginProperty =
            DependencyProperty.Register("ItemMargin", typeof(Thickness), typeof(Legend), new PropertyMetadata(new Thickness(2, 0, 2, 0), OnItemMarginChanged));
        public Thickness ItemMargin
        {
            get { return (Thickness)GetValue(ItemMarginProperty); }
            set { SetValue(ItemMarginProperty, value); }
        }

        //could be "left" or "right"
        private static void OnLegendItemSymbolPositionChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Legend t = (Legend)o;
            t.Render();
        }
        public static readonly DependencyProperty LegendItemSymbolPositionProperty =
            DependencyProperty.Register("LegendItemSymbolPosition", typeof(LegendItemSymbolPosition), typeof(Legend), new PropertyMetadata(LegendItemSymbolPosition.Left, OnLegendItemSymbolPositionChanged));
        public LegendItemSymbolPosition LegendItemSymbolPosition
        {
            get { return (LegendItemSymbolPosition)GetValue(LegendItemSymbolPositionProperty); }
            set { SetValue(LegendItemSymbolPositionProperty, value); }
        }

        private static void OnContainerSizeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Legend t = (Legend)o;
            t.Render();
        }
        /// <summary>
        /// The default is zero in both dimensions, which keeps the fixed grid layout. A positive
        /// width with Horizontal, or a positive height with Vertical, switches Render to wrapping
        /// within this space less Padding.
        /// </summary>
        public static readonly DependencyProperty ContainerSizeProperty =
            DependencyProperty.Register("ContainerSize", typeof(Size), typeof(Legend), new PropertyMetadata(new Size(), OnContainerSizeChanged));
        public Size ContainerSize
        {
            get { return (Size)GetValue(ContainerSizeProperty); }
            set { SetValue(ContainerSizeProperty, value); }
        }

        //item symbol settings
        private static void OnItemSymbolCornerRadiusChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Legend t = (Legend)o;
            t.Render();
        }
        public static readonly DependencyProperty ItemSymbolCornerRadiusProperty =
            DependencyProperty.Register("ItemSymbolCornerRadius", typeof(CornerRadius), typeof(Legend), new PropertyMetadata(new CornerRadius(2), OnItemSymbolCornerRadiusChanged));
        public CornerRadius ItemSymbolCornerRadius
        {
            get { return (CornerRadius)GetValue(ItemSymbolCornerRadiusProperty); }
            set { SetValue(ItemSymbolCornerRadiusProperty, value); }
        }

        /// <summary>
        /// Half-transparent black, used as the symbol border whenever ItemSymbolBorderBrush has no
        /// local value (see ActualItemSymbolBorderBrush).
        /// </summary>
        private Brush defaultItemSymbolBorderBrush = new SolidColorBrush(Color.FromArgb(128, 0, 0, 0));
        private static void OnItemSymbolBorderBrushChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Legend t = (Legend)o;
            t.Render();
        }
        public static readonly DependencyProperty ItemSymbolBorderBrushProperty =
            DependencyProperty.Register("ItemSymbolBorderBrush", typeof(Brush), typeof(Legend), new PropertyMetadata(null, OnItemSymbolBorderBrushChanged));
        public Brush ItemSymbolBorderBrush
        {
            get { return (Brush)GetValue(ItemSymbolBorderBrushProperty); }
            set { SetValue(ItemSymbolBorderBrushProperty, value); }
        }

        public static readonly DependencyProperty ItemSymbolBorderThicknessProperty =
            DependencyProperty.Register("ItemSymbolBorderThickness", typeof(Thickness), typeof(Legend), new PropertyMetadata(new Thickness(1, 1, 2, 2), OnItemSymbolBorderThicknessChanged));
        private static void OnItemSymbolBorderThicknessChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Legend t = (Legend)o;
            t.Render();
        }
        public Thickness ItemSymbolBorderThickness
        {
            get { return (Thickness)GetValue(ItemSymbolBorderThicknessProperty); }
            set { SetValue(ItemSymbolBorderThicknessProperty, value); }
        }

        private static void OnItemSymbolSizeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Legend t = (Legend)o;
            t.Render();
        }
        public static readonly DependencyProperty ItemSymbolSizeProperty =
            DependencyProperty.Register("ItemSymbolSize", typeof(Size), typeof(Legend), new PropertyMetadata(new Size(10, 10), OnItemSymbolSizeChanged));
        public Size ItemSymbolSize
        {
            get { return (Size)GetValue(ItemSymbolSizeProperty); }
            set { SetValue(ItemSymbolSizeProperty, value); }
        }

        private static void OnItemSymbolMarkerSizeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Legend t = (Legend)o;
            t.Render();
        }
        /// <summary>
        /// The 7x7 default is never used. Entries take this size only when it is set locally, and
        /// otherwise use 60% of ItemSymbolSize.
        /// </summary>
        public static readonly DependencyProperty ItemSymbolMarkerSizeProperty =
            DependencyProperty.Register("ItemSymbolMarkerSize", typeof(Size), typeof(Legend), new PropertyMetadata(new Size(7, 7), OnItemSymbolMarkerSizeChanged));
        public Size ItemSymbolMarkerSize
        {
            get { return (Size)GetValue(ItemSymbolMarkerSizeProperty); }
            set { SetValue(ItemSymbolMarkerSizeProperty, value); }
        }

        //other logic
        private static void OnInterColumnGapChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Legend t = (Legend)o;
            t.Render();
        }
        public static readonly DependencyProperty InterColumnGapProperty =
            DependencyProperty.Register("InterColumnGap", typeof(double), typeof(Legend), new PropertyMetadata(5d, OnInterColumnGapChanged));
        public double InterColumnGap // use when it is really necessary to have visual space between each columns
        {
            get { return (double)GetValue(InterColumnGapProperty); }
            set { SetValue(InterColumnGapProperty, value); }
        }

        #endregion // Visual DP's

        /// <summary>
        /// DefaultStyleKey makes WPF look up the default style keyed by the Legend type, which
        /// supplies the template and its LegendGrid part.
        /// </summary>
        public Legend()
            : base()
        {
            this.DefaultStyleKey = typeof(Legend);

            // Assigning here fires OnLegendItemsChanged, which subscribes the collection, but
            // Render returns at once because no template has been applied yet.
            this.LegendItems = new LegendItemCollection();

            // Keeps the control invisible until a render path finds a template, a grid and at
            // least one item and sets Opacity to 1. An empty legend therefore stays hidden.
            Opacity = 0.0;
        }

        /// <summary>
        /// Any add, remove or reset in the subscribed collection rebuilds the whole legend, not
        /// only the affected entry.
        /// </summary>
        void LegendItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Render();
        }

        #region control template stuff
        /// <summary>
        /// The flag must be set before calling Render, since Render's first check rejects the call
        /// while the flag is false.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _templateApplied = true;
            Render();
        }

        #region RenderNew
        /// <summary>
        /// Wrapping layout. Render has already refreshed rootGrid, PopulateItems builds the entry
        /// panels, and ArrangeItems then places them using their measured sizes.
        /// </summary>
        private void RenderNew()
        {
            // The same guards as Render. rootGrid is checked here because this method does not
            // fetch the template part itself.
            if (!_templateApplied || LegendItems == null || LegendItems.Count == 0 || rootGrid == null)
            {
                return;
            }

            Opacity = 1;

            PopulateItems();
            ArrangeItems();
        }

        /// <summary>
        /// Measures every entry with unlimited space, records its size plus ItemMargin, then hands
        /// off to the arrange method for the current orientation. It expects PopulateItems to have
        /// filled rootGrid first, and does nothing if rootGrid has no children.
        /// </summary>
        public void ArrangeItems()
        {
            if (rootGrid == null || rootGrid.Children.Count == 0)
            {
                return;
            }

            // compute natural layout for each children
            rootGrid.Measure(new Size(Double.MaxValue, Double.MaxValue));
            // count is kept in a field because ArrangeHorizontal, ArrangeVertical and
            // SetCoordinates loop over it without parameters.
            count = rootGrid.Children.Count;
            // The sizes array is reused when the entry count is unchanged and reallocated
            // otherwise. coords is always rebuilt so no stale cells survive.
            if (sizes == null || sizes.Length != count)
            {
                sizes = new Size[count];
            }
            coords = new int[count][];
            for (int i = 0; i < count; i++)
            {
                Size ds = rootGrid.Children[i].DesiredSize;
                // For example, a desired size of 60x14 with the default ItemMargin (2,0,2,0) is
                // recorded as 64x14. Math.Max keeps negative margins from producing a negative
                // size.
                sizes[i] = new Size(Math.Max(0, ds.Width + ItemMargin.Left + ItemMargin.Right), Math.Max(0, ds.Height + ItemMargin.Top + ItemMargin.Bottom));
                coords[i] = new int[2];
            }

            // Horizontal wraps entries into rows limited by width. Anything else wraps entries
            // into columns limited by height.
            if (Orientation == LegendItemOrientation.Horizontal)
            {
                ArrangeHorizontal();
            }
            else
            {
                ArrangeVertical();
            }
        }

        /// <summary>
        /// Lays entries left to right and wraps to a new row once the running width passes the
        /// available width. Each overflow lowers columnCount and restarts, so all rows share one
        /// column count.
        /// </summary>
        private void ArrangeHorizontal()
        {
            // starting presumption
            double containerWidth = ContainerSize.Width - Padding.Left - Padding.Right;

            // columnCount starts at count, which means one row with no limit; each retry lowers
            // it.
            bool hasToRetry = true;

            // iterate until we converge: we actually have to find the "natural" size of the control, which is a bit tricky
            // because we need an upper bound (max). max starts being at the natural size and 
            // every time we need to decrease a bit, the number of columns is set to one less
            // than the natural column count. The maximum count is decreased to the natural count

            int columnCount = count; //maxcount value
            int col = 0;
            int row = 0;
            // The loop ends because each overflow sets columnCount to a col that is below
            // columnCount. Once columnCount reaches 0 the overflow test is off and no further
            // retry can happen.
            while (hasToRetry)
            {
                col = 0;
                row = 0;
                hasToRetry = false;

                // Reset at each row wrap, so it only ever holds the width of the current row.
                double elementWidthSum = 0; // we need to evaluate the width of the current line

                for (int i = 0; i < count; i++)
                {
                    coords[i][0] = col;
                    coords[i][1] = row;
                    elementWidthSum += sizes[i].Width;

                    // For example, with 150 available and five entries 64 wide, the first pass
                    // overflows at the third entry (192 > 150). columnCount becomes 2, and the
                    // retry places the entries as (0,0), (1,0), (0,1), (1,1), (0,2).
                    if (elementWidthSum > containerWidth && columnCount > 0)
                    {
                        // col is the number of entries that fit before this one. If the very first
                        // entry alone is too wide, col is 0, and the retry then gives every entry
                        // a row of its own.
                        columnCount = col;
                        hasToRetry = true;
                        break;
                    }

                    // Not advancing after the last entry leaves row equal to the last used row
                    // index, which is why the caller passes row + 1.
                    if (i < count - 1) // we avoid adding new rows/cols if it is the last element
                    {
                        col++; // time to iterate
                        if (col >= columnCount)
                        {
                            col = 0;
                            row++;
                            elementWidthSum = 0;
                        }
                    }
                }
            }

            // In the example above this passes 2 columns and 3 rows. A columnCount of 0 adds no
            // column definitions, so the Grid falls back to its single implicit column.
            SetCoordinates(columnCount, row + 1);
        }

        /// <summary>
        /// Rebuilds rootGrid's row and column definitions from the counts, then copies each entry's
        /// coords into its Grid.Column and Grid.Row attached properties.
        /// </summary>
        private void SetCoordinates(int columnCount, int rowCount)
        {
            rootGrid.RowDefinitions.Clear();
            rootGrid.ColumnDefinitions.Clear();

            for (int col = 0; col < columnCount; col++)
            {
                ColumnDefinition columnDefinition = new ColumnDefinition();
                rootGrid.ColumnDefinitions.Add(columnDefinition);
            }

            // The <= bound adds rowCount + 1 row definitions, for example 4 when called with 3
            // rows.
            for (int row = 0; row <= rowCount; row++)
            {
                RowDefinition rowDefinition = new RowDefinition();
                rootGrid.RowDefinitions.Add(rowDefinition);
            }

            // The index i matches rootGrid.Children order, which is the order PopulateItems added
            // the entries and the order in which ArrangeItems filled sizes.
            for (int i = 0; i < count; i++)
            {
                rootGrid.Children[i].SetValue(Grid.ColumnProperty, coords[i][0]);
                rootGrid.Children[i].SetValue(Grid.RowProperty, coords[i][1]);
            }
        }

        /// <summary>
        /// Lays entries top to bottom and wraps to a new column once the running height passes the
        /// available height, lowering rowCount and restarting on each overflow.
        /// </summary>
        private void ArrangeVertical()
        {
            // starting presumption
            double containerHeight = ContainerSize.Height - Padding.Top - Padding.Bottom;

            // rowCount starts at count, so with no overflow every entry stays in column 0.
            bool hasToRetry = true;

            // iterate until we converge: we actually have to find the "natural" size of the control, which is a bit tricky
            // because we need an upper bound (max). max starts being at the natural size and 
            // every time we need to decrease a bit, the number of rows is set to one less
            // than the natural row count. The maximum count is decreased to the natural count

            int rowCount = count; //maxcount value
            int col = 0;
            int row = 0;

            // The loop ends because each overflow sets rowCount to row, which is below
            // rowCount. Once rowCount is 0, the overflow test is off.
            while (hasToRetry)
            {
                col = 0;
                row = 0;
                hasToRetry = false;

                double elementHeightSum = 0; // we need to evaluate the height of the current column

                for (int i = 0; i < count; i++)
                {
                    coords[i][0] = col;
                    coords[i][1] = row;
                    elementHeightSum += sizes[i].Height;

                    // For example, with entries 20 high and 50 available, the first pass overflows
                    // at row 2 (60 > 50) and rowCount becomes 2. The retry then places two entries
                    // in each column.
                    if (elementHeightSum > containerHeight && rowCount > 0)
                    {
                        // row is the number of entries that fit in the column before this one. If
                        // the very first entry alone is too tall, row is 0, and the retry then
                        // gives every entry a column of its own.
                        rowCount = row;
                        hasToRetry = true;
                        break;
                    }
                    if (i < count - 1) // we avoid adding new rows/cols if it is the last element
                    {
                        row++; // time to iterate
                        // Wrapping resets the height sum, so each column is measured on its own.
                        if (row >= rowCount)
                        {
                            row = 0;
                            col++;
                            elementHeightSum = 0;
                        }
                    }
                }
            }

            // col + 1 counts the columns used, since col is not advanced after the last entry. A
            // rowCount of 0 adds a single row definition.
            SetCoordinates(col + 1, rowCount);
        }

        /// <summary>
        /// Populates the LegendItems on their correct grid.
        /// </summary>
        internal void PopulateItems()
        {
            // Unlike Render, this does not fetch the template part. It relies on rootGrid having
            // been set by an earlier Render.
            if (!_templateApplied || LegendItems == null || LegendItems.Count == 0 || rootGrid == null)
            {
                return;
            }
            Opacity = 1;

            // Existing entry panels are discarded; every call builds new visuals for all items.
            rootGrid.Children.Clear();

            IEnumerator enumerator = LegendItems.GetEnumerator();
            foreach (LegendItem item in LegendItems)
            {
                // Each entry is its own two-column grid, both columns Auto, so the symbol and the
                // description take their natural widths.
                Grid itemPanel = new Grid();
                itemPanel.HorizontalAlignment = HorizontalAlignment.Left;
                itemPanel.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.0, GridUnitType.Auto) });
                itemPanel.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.0, GridUnitType.Auto) });

                // The margin on the panel is what WPF uses for spacing. ArrangeItems adds
                // ItemMargin to the measured size again when it computes wrapping widths.
                itemPanel.Margin = new Thickness(ItemMargin.Left, ItemMargin.Top, ItemMargin.Right, ItemMargin.Bottom);

                // ReadLocalValue checks for an explicitly set value, so the registered default of
                // 7x7 does not count. Without one, the default 10x10 ItemSymbolSize gives a 6x6
                // marker.
                Size marker;
                if (this.ReadLocalValue(ItemSymbolMarkerSizeProperty) != System.Windows.DependencyProperty.UnsetValue)
                {
                    marker = ItemSymbolMarkerSize;
                }
                else
                {
                    marker = new Size(0.6 * ItemSymbolSize.Width, 0.6 * ItemSymbolSize.Height);
                }


                // Each LegendItem builds its own symbol from the legend's settings; the border
                // brush comes from ActualItemSymbolBorderBrush so that the half-transparent
                // default applies.
                FrameworkElement symbol = item.GetItemSymbolVisual(ItemSymbolSize, marker, ActualItemSymbolBorderBrush, ItemSymbolBorderThickness, ItemSymbolCornerRadius);

                FrameworkElement description = item.GetItemDescriptionVisual(ItemDescriptionTemplate);

                // The symbol position sets the panel's alignment and the order in which the two
                // parts are added to Children.
                if (LegendItemSymbolPosition == LegendItemSymbolPosition.Right)
                {
                    itemPanel.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                    itemPanel.Children.Add(description);
                    itemPanel.Children.Add(symbol);
                }
                else
                {
                    itemPanel.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    itemPanel.Children.Add(symbol);
                    itemPanel.Children.Add(description);

                }

                // These Grid.Column values fix each part's cell within the panel's two Auto
                // columns; with the symbol on the right, the description takes column 0.
                bool symbolRight = LegendItemSymbolPosition == LegendItemSymbolPosition.Right;
                symbol.SetValue(Grid.ColumnProperty, symbolRight ? 1 : 0);
                description.SetValue(Grid.ColumnProperty, symbolRight ? 0 : 1);

                // Entries are added in collection order, which is the index order ArrangeItems and
                // SetCoordinates rely on.
                rootGrid.Children.Add(itemPanel);
                HookItemEvents(itemPanel, item);
            }
        }

        /// <summary>
        /// Pointer events on an entry's panel reach subscribers through the Raise methods, each
        /// with a fresh LegendItemEventArgs naming the entry's item.
        /// </summary>
        private void HookItemEvents(FrameworkElement itemPanel, LegendItem item)
        {
            itemPanel.MouseEnter += (sender, e) => RaiseMouseEnter(new LegendItemEventArgs(item));
            itemPanel.MouseLeave += (sender, e) => RaiseMouseLeave(new LegendItemEventArgs(item));
            itemPanel.MouseLeftButtonDown += (sender, e) => RaiseMouseLeftButtonDown(new LegendItemEventArgs(item));
            itemPanel.MouseLeftButtonUp += (sender, e) => RaiseMouseLeftButtonUp(new LegendItemEventArgs(item));
        }

        void itemVisual_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            int count = LegendItems.Count;
            if (sizes == null)
            {
                sizes = new Size[count];
            }
            int i = rootGrid.Children.IndexOf(sender as UIElement);
            if (i >= 0 && i < count)
            {
                Size s = sizes[i];
                Size ds = e.NewSize;

                if (ds.Width > s.Width || e.NewSize.Height > s.Height)
                {
                    sizes[i] = e.NewSize;
                    ScheduleNewLayout();
                }
            }
        }

        /// <summary>
        /// True while a DoRefresh is queued, so repeated requests queue only one. DoRefresh clears
        /// it before re-rendering, which lets a later change schedule again.
        /// </summary>
        private bool layoutScheduled = false;

        /// <summary>
        /// The refresh runs later through Utils.DispatcherQueue instead of synchronously inside the
        /// caller.
        /// </summary>
        private void ScheduleNewLayout()
        {
            if (!layoutScheduled)
            {
                layoutScheduled = true;
                Utils.DispatcherQueue.Current.QueueMethod(new Utils.DispatcherQueue.QueuedMethod(DoRefresh));
            }
        }

        /// <summary>
        /// The flag is cleared first, so a layout request raised during RenderNew can queue a new
        /// pass.
        /// </summary>
        private void DoRefresh()
        {
            layoutScheduled = false;
            RenderNew();
        }


        #endregion

        #region Render
        /// <summary>
        /// Entry point for every property and collection change. It checks that a template and
        /// items exist, fetches the grid part, chooses wrapping or fixed layout, and builds the
        /// fixed layout inline.
        /// </summary>
        internal void Render()
        {
            // validate preconditions
            if (!_templateApplied || LegendItems == null || LegendItems.Count == 0)
            {
                // A legend emptied after it was drawn drops its old entries and hides again, as
                // before its first render.
                if (rootGrid != null)
                {
                    rootGrid.Children.Clear();
                    Opacity = 0.0;
                }
                return;
            }
            // Fetched on every call rather than cached from OnApplyTemplate, so a template applied
            // again is picked up.
            rootGrid = this.GetTemplateChild("LegendGrid") as Grid;
            if (rootGrid == null)
            {
                return;
            }

            Opacity = 1;

            // && binds tighter than ||, so this reads as (width > 0 and Horizontal) or (height > 0
            // and Vertical). Only the dimension matching the orientation enables wrapping.
            if (ContainerSize.Width > 0 && Orientation == LegendItemOrientation.Horizontal ||
                 ContainerSize.Height > 0 && Orientation == LegendItemOrientation.Vertical)
            {
                RenderNew();
                return;
            }

            // The children and the definitions are cleared, so the definitions added below replace
            // those of an earlier render of either layout.
            rootGrid.Children.Clear();
            rootGrid.RowDefinitions.Clear();
            rootGrid.ColumnDefinitions.Clear();

            if (Orientation == LegendItemOrientation.Vertical)
            {
                for (int i = 0; i < NumberOfColumns; i++)
                {
                    ColumnDefinition cd = new ColumnDefinition();
                    cd.Width = GridLength.Auto;
                    rootGrid.ColumnDefinitions.Add(cd);
                }

                // For example, 5 items in 2 columns need ceil(5 / 2) = 3 Auto rows.
                int total = (int)System.Math.Ceiling((double)LegendItems.Count / (double)NumberOfColumns);
                for (int i = 0; i < total; i++)
                {
                    RowDefinition rd = new RowDefinition();
                    rd.Height = GridLength.Auto;
                    rootGrid.RowDefinitions.Add(rd);
                }
            }
            else
            {
                for (int i = 0; i < NumberOfRows; i++)
                {
                    RowDefinition rd = new RowDefinition();
                    rd.Height = GridLength.Auto;
                    rootGrid.RowDefinitions.Add(rd);
                }

                // For example, 5 items in 2 rows need ceil(5 / 2) = 3 Auto columns.
                int total = (int)System.Math.Ceiling((double)LegendItems.Count / (double)NumberOfRows);
                for (int i = 0; i < total; i++)
                {
                    ColumnDefinition cd = new ColumnDefinition();
                    cd.Width = GridLength.Auto;
                    rootGrid.ColumnDefinitions.Add(cd);
                }
            }

            // Cell cursor for the next entry; the branch at the end of the loop advances it.
            int rowCounter = 0;
            int columnCounter = 0;

            foreach (LegendItem legendItem in LegendItems)
            {
                StackPanel itemContainer = new StackPanel();
                itemContainer.Orientation = System.Windows.Controls.Orientation.Horizontal;
                // InterColumnGap is added to the right margin of every entry whose column index is
                // below NumberOfColumns - 1. With the default single column, no entry gets the
                // gap.
                itemContainer.Margin = new Thickness(ItemMargin.Left, ItemMargin.Top, ItemMargin.Right + ((columnCounter < NumberOfColumns - 1) ? InterColumnGap : 0.0), ItemMargin.Bottom);
                itemContainer.SetValue(Grid.RowProperty, rowCounter);
                itemContainer.SetValue(Grid.ColumnProperty, columnCounter);

                // The same marker rule as in PopulateItems: a locally set ItemSymbolMarkerSize
                // wins, and otherwise the marker is 60% of ItemSymbolSize.
                Size marker;
                if (this.ReadLocalValue(ItemSymbolMarkerSizeProperty) != System.Windows.DependencyProperty.UnsetValue)
                {
                    marker = ItemSymbolMarkerSize;
                }
                else
                {
                    marker = new Size(0.6 * ItemSymbolSize.Width, 0.6 * ItemSymbolSize.Height);
                }

                // Both visuals come from the item itself, so how a symbol or description looks is
                // decided by LegendItem.
                FrameworkElement symbol = legendItem.GetItemSymbolVisual(ItemSymbolSize, marker, ActualItemSymbolBorderBrush, ItemSymbolBorderThickness, ItemSymbolCornerRadius);
                FrameworkElement description = legendItem.GetItemDescriptionVisual(ItemDescriptionTemplate);

                if (LegendItemSymbolPosition == LegendItemSymbolPosition.Right)
                {
                    itemContainer.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                    itemContainer.Children.Add(description);
                    itemContainer.Children.Add(symbol);
                }
                else
                {
                    itemContainer.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    itemContainer.Children.Add(symbol);
                    itemContainer.Children.Add(description);
                }
                rootGrid.Children.Add(itemContainer);
                HookItemEvents(itemContainer, legendItem);

                // Vertical fills across the columns and then moves down a row; horizontal fills
                // down the rows and then moves right a column. With 5 items in 2 columns, vertical
                // places them at rows/columns (0,0), (0,1), (1,0), (1,1), (2,0).
                if (Orientation == LegendItemOrientation.Vertical)
                {
                    columnCounter++;
                    if (columnCounter == NumberOfColumns)
                    {
                        columnCounter = 0;
                        rowCounter++;
                    }
                }
                else
                {
                    rowCounter++;
                    if (rowCounter == NumberOfRows)
                    {
                        rowCounter = 0;
                        columnCounter++;
                    }
                }
            }
        }

        /// <summary>
        /// Gives the locally set ItemSymbolBorderBrush, or the half-transparent default when none
        /// is set. A value coming from a style or a binding default is not a local value, so it
        /// does not count.
        /// </summary>
        private Brush ActualItemSymbolBorderBrush
        {
            get
            {
                if (this.ReadLocalValue(ItemSymbolBorderBrushProperty) != System.Windows.DependencyProperty.UnsetValue)
                {
                    return ItemSymbolBorderBrush;
                }
                else
                {
                    return defaultItemSymbolBorderBrush;
                }
            }
        }

        private FrameworkElement ItemSymbol(LegendItem li)
        {
            return null;
        }

        private FrameworkElement ItemDescription(LegendItem li)
        {
            return null;
        }

        /// <summary>
        /// The events are invoked only when they have subscribers; each Raise method passes the
        /// legend as sender and forwards the caller's arguments unchanged.
        /// </summary>
        internal void RaiseMouseLeftButtonDown(LegendItemEventArgs e)
        {
            if (MouseLeftButtonDownOnLegendItem != null)
            {
                MouseLeftButtonDownOnLegendItem(this, e);
            }
        }
        internal void RaiseMouseLeftButtonUp(LegendItemEventArgs e)
        {
            if (MouseLeftButtonUpOnLegendItem != null)
            {
                MouseLeftButtonUpOnLegendItem(this, e);
            }
        }

        internal void RaiseMouseEnter(LegendItemEventArgs e)
        {
            if (MouseEnterLegendItem != null)
            {
                MouseEnterLegendItem(this, e);
            }
        }
        internal void RaiseMouseLeave(LegendItemEventArgs e)
        {
            if (MouseLeaveLegendItem != null)
            {
                MouseLeaveLegendItem(this, e);
            }
        }
        #endregion
        #endregion
        #region ThemableControl implementation

        /// <summary>
        /// Gets or sets the name of the control's theme.
        /// This is a dependency property.
        /// </summary>
        /// <seealso cref="Theme"/>
        public string Theme
        {
            get { return GetValue(ThemeProperty) as string; }
            set { SetValue(ThemeProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value forcing the control to use a theme variant.
        /// This is a dependency property.
        /// </summary>
        /// <seealso cref="ThemeVariant"/>
        public ThemeVariant? ThemeVariant
        {
            get { return (ThemeVariant?)GetValue(ThemeVariantProperty); }
            set { SetValue(ThemeVariantProperty, value); }
        }

        /// <summary>
        /// UpdateTheme is called only when the changed object is an IThemable; otherwise the change
        /// has no effect here.
        /// </summary>
        private static void OnThemePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IThemable themable = d as IThemable;
            if (themable != null)
            {
                Theming.UpdateTheme(themable);
            }
        }

        /// <summary>
        /// Uses the same IThemable check as OnThemePropertyChanged, so a variant change re-applies
        /// the theme through the same path.
        /// </summary>
        private static void OnThemeVariantPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IThemable themable = d as IThemable;
            if (themable != null)
            {
                Theming.UpdateTheme(themable);
            }
        }

        /// <summary>
        ///  Identifies the <see cref="Theme"/> dependency property.
        /// </summary>
        /// <seealso cref="Theme"/>
        public static readonly DependencyProperty ThemeProperty
            = DependencyProperty.Register("Theme", typeof(string), typeof(Legend), new PropertyMetadata(null, OnThemePropertyChanged));
        /// <summary>
        ///  Identifies the <see cref="ThemeVariant"/> dependency property.
        /// </summary>
        /// <seealso cref="Theme"/>
        public static readonly DependencyProperty ThemeVariantProperty
            = DependencyProperty.Register("ThemeVariant", typeof(ThemeVariant?), typeof(Legend), new PropertyMetadata(default(ThemeVariant?), OnThemeVariantPropertyChanged));
        #endregion
    }
}
