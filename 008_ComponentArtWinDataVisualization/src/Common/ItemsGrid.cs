/*
 * Lays out a flat list of items in the grid named "ItemsRoot" from the control template, in
 * row-major order. Every change to DisplayMemberPath, ItemsSource, ItemTemplate, RowCount,
 * ColumnCount, the item collection or the control's size goes through UpdateItems. UpdateItems
 * throws away all rows, columns and children and rebuilds them from scratch. The items live either
 * in the control's own collection, used as XAML content, or in a copy of ItemsSource taken when it
 * is assigned. Nothing is shown until OnApplyTemplate has found the ItemsRoot part.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace ComponentArt.Win.DataVisualization.Common
{
    [ContentProperty("Items")]
    [TemplatePart(Name = "LayoutRoot", Type = typeof(Grid))]
    [TemplatePart(Name = "ItemsRoot", Type = typeof(Grid))]
    public class ItemsGrid : Control
    {
        /// <summary>
        /// Set only by OnApplyTemplate, and null until then, so every earlier UpdateItems call
        /// returns without doing anything.
        /// </summary>
        private Grid itemsRoot;
        /// <summary>
        /// Replaced whenever ItemsSource changes, and the CollectionChanged handler moves with it,
        /// so only the current collection triggers rebuilds.
        /// </summary>
        private ItemCollection items;

        public static readonly DependencyProperty DisplayMemberPathProperty =
            DependencyProperty.Register("DisplayMemberPath", typeof(string), typeof(ItemsGrid), new PropertyMetadata(null, OnDisplayMemberPathChanged));
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable<object>), typeof(ItemsGrid), new PropertyMetadata(null, OnItemsSourceChanged));
        public static readonly DependencyProperty ItemTemplateProperty =
            DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(ItemsGrid), new PropertyMetadata(null, OnItemTemplateChanged));
        /// <summary>
        /// A value of zero or less means the count is computed automatically. With the defaults
        /// (RowCount 0, ColumnCount 1) items stack in a single column and the row count is derived.
        /// </summary>
        public static readonly DependencyProperty RowCountProperty =
            DependencyProperty.Register("RowCount", typeof(int), typeof(ItemsGrid), new PropertyMetadata(0, OnRowCountChanged));
        public static readonly DependencyProperty ColumnCountProperty =
            DependencyProperty.Register("ColumnCount", typeof(int), typeof(ItemsGrid), new PropertyMetadata(1, OnColumnCountChanged));

        static ItemsGrid()
        {
            // Points the control at its theme style, which must supply the template holding
            // ItemsRoot.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ItemsGrid), new FrameworkPropertyMetadata(typeof(ItemsGrid)));
        }

        public ItemsGrid()
            : base()
        {
            // Starts with an empty, editable collection, so content added in XAML through the
            // Items content property is laid out without any ItemsSource.
            this.items = new ItemCollection();
            this.items.CollectionChanged += Items_CollectionChanged;
            // Every resize rebuilds all rows, columns and children.
            this.SizeChanged += OnSizeChanged;
        }

        public string DisplayMemberPath
        {
            get { return (string)GetValue(DisplayMemberPathProperty); }
            set { SetValue(DisplayMemberPathProperty, value); }
        }

        private static void OnDisplayMemberPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ItemsGrid target = (ItemsGrid)o;
            target.OnDisplayMemberPathChanged((string)e.OldValue, (string)e.NewValue);
        }
        private void OnDisplayMemberPathChanged(string oldValue, string newValue)
        {
            this.UpdateItems();
        }

        public IEnumerable<object> ItemsSource
        {
            get { return (IEnumerable<object>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        private static void OnItemsSourceChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var target = (ItemsGrid)o;
            target.OnItemsSourceChanged(
                (IEnumerable<object>)e.OldValue, (IEnumerable<object>)e.NewValue);
        }

        private void OnItemsSourceChanged(IEnumerable<object> oldValue, IEnumerable<object> newValue)
        {
            // Detaches from the outgoing collection first, so its later edits no longer cause
            // rebuilds.
            this.items.CollectionChanged -= Items_CollectionChanged;
            if (newValue != null)
                this.items = new ItemCollection(new ReadOnlyObservableCollection<object>(new ObservableCollection<object>(newValue)));
            else
                this.items = new ItemCollection();
            this.items.CollectionChanged += Items_CollectionChanged;

            this.UpdateItems();
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        private static void OnItemTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ItemsGrid target = (ItemsGrid)o;
            target.OnItemTemplateChanged((DataTemplate)e.OldValue, (DataTemplate)e.NewValue);
        }
        private void OnItemTemplateChanged(DataTemplate oldValue, DataTemplate newValue)
        {
            this.UpdateItems();
        }


        public int RowCount
        {
            get { return (int)GetValue(RowCountProperty); }
            set { SetValue(RowCountProperty, value); }
        }

        private static void OnRowCountChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ItemsGrid target = (ItemsGrid)o;
            target.OnRowCountChanged((int)e.OldValue, (int)e.NewValue);
        }
        private void OnRowCountChanged(int oldValue, int newValue)
        {
            this.UpdateItems();
        }

        public int ColumnCount
        {
            get { return (int)GetValue(ColumnCountProperty); }
            set { SetValue(ColumnCountProperty, value); }
        }

        private static void OnColumnCountChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ItemsGrid target = (ItemsGrid)o;
            target.OnColumnCountChanged((int)e.OldValue, (int)e.NewValue);
        }
        private void OnColumnCountChanged(int oldValue, int newValue)
        {
            this.UpdateItems();
        }


        /// <summary>
        /// After ItemsSource is set, this returns the copy, so edits made here do not reach the
        /// source.
        /// </summary>
        public ItemCollection Items
        {
            get { return this.items; }
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.UpdateItems();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // When the template has no ItemsRoot, the field stays null and the control renders no
            // items.
            this.itemsRoot = (Grid)this.GetTemplateChild("ItemsRoot");
            this.UpdateItems();
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.UpdateItems();
        }

        private void UpdateItems()
        {
            if (this.itemsRoot == null)
                return;

            var output = this.itemsRoot.Children;
            // Clearing happens before the empty check, so an empty Items leaves an empty grid
            // rather than stale children.
            output.Clear();

            var rows = this.itemsRoot.RowDefinitions;
            rows.Clear();
            var columns = this.itemsRoot.ColumnDefinitions;
            columns.Clear();

            if (this.Items == null || this.Items.Count == 0)
                return;

            int itemCount = this.Items.Count;
            int rowCount = this.RowCount;
            int colCount = this.ColumnCount;

            bool autoRows = rowCount <= 0;
            bool autoCols = colCount <= 0;
            // Aims for a near-square grid. With 10 items, side is 3.16, giving 4 columns and 3
            // rows (12 cells). With 5 items, side is 2.24, giving 3 columns and 2 rows. Rounding
            // the row count never leaves fewer cells than items.
            if (autoRows && autoCols)
            {
                double side = Math.Sqrt(itemCount);

                colCount = (int)Math.Ceiling(side);
                rowCount = (int)Math.Round(side);
            }
            else if (autoRows)
            {
                // With ColumnCount 3 and 10 items, this gives ceiling(3.33) = 4 rows.
                rowCount = (int)Math.Ceiling(1.0 * itemCount / colCount);
            }
            else if (autoCols)
            {
                // With RowCount 2 and 5 items, this gives ceiling(2.5) = 3 columns.
                colCount = (int)Math.Ceiling(1.0 * itemCount / rowCount);
            }

            // A stretched control splits its space equally through star sizing. Any other
            // alignment sizes each row and column to its content.
            var columnWidthUnit = this.HorizontalAlignment == System.Windows.HorizontalAlignment.Stretch ? GridUnitType.Star : GridUnitType.Auto;
            var rowHeightUnit = this.VerticalAlignment == System.Windows.VerticalAlignment.Stretch ? GridUnitType.Star : GridUnitType.Auto;
            for (int i = 0; i < rowCount; i++)
            {
                rows.Add(new RowDefinition() { Height = new GridLength(1, rowHeightUnit) });
            }

            for (int i = 0; i < colCount; i++)
            {
                columns.Add(new ColumnDefinition() { Width = new GridLength(1, columnWidthUnit) });
            }

            var itemTemplate = this.ItemTemplate;
            int k = 0;
            foreach (var item in this.Items)
            {
                // Elements are placed directly. Any other item is wrapped in a ContentPresenter,
                // which renders it through ItemTemplate, or shows its DisplayMemberPath member
                // when no template is set.
                var el = item is FrameworkElement ?
                    (FrameworkElement)item :
                    new ContentPresenter() { Content = item, ContentTemplate = itemTemplate };
                if (!(item is FrameworkElement) && itemTemplate == null && !string.IsNullOrEmpty(this.DisplayMemberPath))
                    ((ContentPresenter)el).SetBinding(ContentPresenter.ContentProperty, new Binding(this.DisplayMemberPath) { Source = item });
                // Row-major placement: with 3 columns, item k = 5 lands in column 2, row 1.
                Grid.SetColumn(el, k % colCount);
                Grid.SetRow(el, k / colCount);
				output.Add(el);

                // Stops once every cell is filled. With RowCount 2, ColumnCount 2 and 6 items,
                // only the first 4 are shown. When either count is automatic, all items fit.
                if (++k >= rowCount * colCount)
                    break;
            }
        }
    }

    /// <summary>
    /// An ObservableCollection of arbitrary objects. Its constructors copy the given items instead
    /// of wrapping them.
    /// </summary>
    public class ItemCollection : ObservableCollection<object>
    {
        public ItemCollection() : base()
        {

        }

        public ItemCollection(IEnumerable<object> collection)
            : base(collection)
        {

        }

        public ItemCollection(IList<object> list)
            : base(list)
        {

        }

        public void AddRange(IEnumerable<object> items)
        {
            foreach (object item in items)
            {
                this.Add(item);
            }
        }
    }
}
