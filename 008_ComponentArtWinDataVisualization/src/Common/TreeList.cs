/*
 * A list that shows its items as a tree (part 008). An item's parent is the item whose value at
 * ItemKeyPath equals the item's value at ParentItemKeyPath; items without a parent are roots, and
 * without ParentItemKeyPath the list is flat. Each item becomes a row in the template's ItemsGrid:
 * indented by Indent per level, an optional check box, the leaf or non-leaf icon template, and the
 * item through ItemTemplate (or its LabelPath value). Clicking a row makes it the single selected
 * item; checking a box adds its item to CheckedItems. The Selected/CheckedItemsSource setters
 * replace those collections' contents. Rows are rebuilt whenever the items or a setting change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace ComponentArt.Win.DataVisualization.Common
{
    /// <summary>
    /// The template must supply a part named ItemsGrid of type ItemsGrid; if it is missing or of
    /// another type, itemsGrid stays null and UpdateRows returns at once, so the list shows no rows
    /// at all.
    /// </summary>
    [TemplatePart(Name = "ItemsGrid", Type = typeof(ItemsGrid))]
    public class TreeList : Control, IControl
    {
        /// <summary>
        /// Set only in OnApplyTemplate; while it is null, every rebuild request is ignored.
        /// </summary>
        private ItemsGrid itemsGrid;
        /// <summary>
        /// Maps each non-null item to the Border built for it in the last rebuild, using the item's
        /// Equals; UpdateRowStates restyles through it and UpdateScroll looks rows up in it. Equal
        /// items share one entry, so only the last row built for them is kept here.
        /// </summary>
        private Dictionary<object, Border> rows = new Dictionary<object, Border>();

        /// <summary>
        /// When set, this takes the place of Items as the row source; Items is read only while it
        /// is null.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty = Register("ItemsSource", typeof(IEnumerable), null);
        public static readonly DependencyProperty ItemTemplateProperty = Register("ItemTemplate", typeof(DataTemplate), null);
        public static readonly DependencyProperty LeafIconTemplateProperty = Register("LeafIconTemplate", typeof(DataTemplate), null);
        public static readonly DependencyProperty NonLeafIconTemplateProperty = Register("NonLeafIconTemplate", typeof(DataTemplate), null);
        public static readonly DependencyProperty ItemKeyPathProperty = Register("ItemKeyPath", typeof(string), null);
        public static readonly DependencyProperty ParentItemKeyPathProperty = Register("ParentItemKeyPath", typeof(string), null);
        public static readonly DependencyProperty LabelPathProperty = Register("LabelPath", typeof(string), null);
        public static readonly DependencyProperty ItemSelectedBackgroundProperty = Register("ItemSelectedBackground", typeof(Brush), null);
        public static readonly DependencyProperty ItemSelectedForegroundProperty = Register("ItemSelectedForeground", typeof(Brush), null);
        public static readonly DependencyProperty ItemBorderBrushProperty = Register("ItemBorderBrush", typeof(Brush), null);
        public static readonly DependencyProperty ItemBorderThicknessProperty = Register("ItemBorderThickness", typeof(Thickness), new Thickness());
        /// <summary>
        /// Width added per tree level: with the default 16, a row at depth 2 is shifted by 32.
        /// </summary>
        public static readonly DependencyProperty IndentProperty = Register("Indent", typeof(double), 16.0);
        public static readonly DependencyProperty ShowCheckBoxesProperty = Register("ShowCheckBoxes", typeof(bool), false);
        /// <summary>
        /// Chooses whether the indentation becomes the row's Padding, inside the selected
        /// background, or its Margin, outside it.
        /// </summary>
        public static readonly DependencyProperty ItemSelectedBackgroundIncludesIndentationProperty = Register("ItemSelectedBackgroundIncludesIndentation", typeof(bool), false);

        /// <summary>
        /// Every property goes through this helper, so any change of any setting, even a brush,
        /// rebuilds all rows through OnSettingChanged. The default must match the type exactly,
        /// which is why Indent uses 16.0 rather than 16.
        /// </summary>
        private static DependencyProperty Register(string name, Type type, object defaultValue)
        {
            return DependencyProperty.Register(name, type, typeof(TreeList), new PropertyMetadata(defaultValue, OnSettingChanged));
        }

        static TreeList()
        {
            // Points the default style key at this type, so the theme style for TreeList supplies
            // the template that holds ItemsGrid.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeList), new FrameworkPropertyMetadata(typeof(TreeList)));
        }

        public TreeList()
        {
            Items = new ItemCollection();
            // Changes to Items rebuild every row, while the two handlers below only restyle the
            // rows that already exist.
            Items.CollectionChanged += (s, e) => UpdateRows();
            SelectedItems = new ObservableCollection<object>();
            SelectedItems.CollectionChanged += (s, e) => UpdateRowStates();
            CheckedItems = new ObservableCollection<object>();
            CheckedItems.CollectionChanged += (s, e) => UpdateRowStates();
        }

        public ItemCollection Items { get; private set; }
        public ObservableCollection<object> SelectedItems { get; private set; }
        public ObservableCollection<object> CheckedItems { get; private set; }

        /// <summary>
        /// The grid of rows from the template; null before the template is applied.
        /// </summary>
        public ItemsGrid ItemsGrid
        {
            get { return itemsGrid; }
        }

        /// <summary>
        /// Write-only and not a dependency property: the value is copied into SelectedItems, and a
        /// value that is not IEnumerable just clears the selection. The Clear and each Add raise
        /// CollectionChanged, so rows are restyled once per step.
        /// </summary>
        public object SelectedItemsSource
        {
            set { Fill(SelectedItems, value as IEnumerable); }
        }

        public object CheckedItemsSource
        {
            set { Fill(CheckedItems, value as IEnumerable); }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }
        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }
        public DataTemplate LeafIconTemplate
        {
            get { return (DataTemplate)GetValue(LeafIconTemplateProperty); }
            set { SetValue(LeafIconTemplateProperty, value); }
        }
        public DataTemplate NonLeafIconTemplate
        {
            get { return (DataTemplate)GetValue(NonLeafIconTemplateProperty); }
            set { SetValue(NonLeafIconTemplateProperty, value); }
        }
        public string ItemKeyPath
        {
            get { return (string)GetValue(ItemKeyPathProperty); }
            set { SetValue(ItemKeyPathProperty, value); }
        }
        public string ParentItemKeyPath
        {
            get { return (string)GetValue(ParentItemKeyPathProperty); }
            set { SetValue(ParentItemKeyPathProperty, value); }
        }
        public string LabelPath
        {
            get { return (string)GetValue(LabelPathProperty); }
            set { SetValue(LabelPathProperty, value); }
        }
        public Brush ItemSelectedBackground
        {
            get { return (Brush)GetValue(ItemSelectedBackgroundProperty); }
            set { SetValue(ItemSelectedBackgroundProperty, value); }
        }
        public Brush ItemSelectedForeground
        {
            get { return (Brush)GetValue(ItemSelectedForegroundProperty); }
            set { SetValue(ItemSelectedForegroundProperty, value); }
        }
        public Brush ItemBorderBrush
        {
            get { return (Brush)GetValue(ItemBorderBrushProperty); }
            set { SetValue(ItemBorderBrushProperty, value); }
        }
        public Thickness ItemBorderThickness
        {
            get { return (Thickness)GetValue(ItemBorderThicknessProperty); }
            set { SetValue(ItemBorderThicknessProperty, value); }
        }
        public double Indent
        {
            get { return (double)GetValue(IndentProperty); }
            set { SetValue(IndentProperty, value); }
        }
        public bool ShowCheckBoxes
        {
            get { return (bool)GetValue(ShowCheckBoxesProperty); }
            set { SetValue(ShowCheckBoxesProperty, value); }
        }
        public bool ItemSelectedBackgroundIncludesIndentation
        {
            get { return (bool)GetValue(ItemSelectedBackgroundIncludesIndentationProperty); }
            set { SetValue(ItemSelectedBackgroundIncludesIndentationProperty, value); }
        }

        /// <summary>
        /// Rows cannot exist before the grid part does, so the first build happens here once the
        /// part has been found.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            itemsGrid = GetTemplateChild("ItemsGrid") as ItemsGrid;
            UpdateRows();
        }

        /// <summary>
        /// Scrolls the first selected row into view.
        /// </summary>
        public void UpdateScroll()
        {
            Border row;
            // Only the first selected item is considered; nothing happens if it is null or has no
            // row, for example before the template is applied.
            if (SelectedItems.Count > 0 && SelectedItems[0] != null && rows.TryGetValue(SelectedItems[0], out row))
            {
                row.BringIntoView();
            }
        }

        private static void OnSettingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TreeList list = (TreeList)d;
            if (e.Property == ItemsSourceProperty)
            {
                // Moves the CollectionChanged subscription from the old source to the new one, so
                // edits to a replaced source no longer trigger rebuilds.
                if (e.OldValue is INotifyCollectionChanged)
                    ((INotifyCollectionChanged)e.OldValue).CollectionChanged -= list.Source_CollectionChanged;
                if (e.NewValue is INotifyCollectionChanged)
                    ((INotifyCollectionChanged)e.NewValue).CollectionChanged += list.Source_CollectionChanged;
            }
            list.UpdateRows();
        }

        private void Source_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateRows();
        }

        /// <summary>
        /// Clears first, so a null source leaves the target empty.
        /// </summary>
        private static void Fill(ObservableCollection<object> target, IEnumerable source)
        {
            target.Clear();
            if (source != null)
            {
                foreach (object item in source)
                    target.Add(item);
            }
        }

        /// <summary>
        /// Full rebuild: all rows are discarded and recreated in tree order, and the selection and
        /// check states are applied afterwards.
        /// </summary>
        private void UpdateRows()
        {
            if (itemsGrid == null)
                return;
            rows.Clear();
            itemsGrid.Items.Clear();

            List<object> items = new List<object>();
            // Copied into a list because the items are walked twice below and also serve as the
            // flat root list.
            foreach (object item in (ItemsSource ?? Items))
                items.Add(item);

            // Children listed under their parent's key, in the items' order.
            Dictionary<object, List<object>> children = new Dictionary<object, List<object>>();
            HashSet<object> keys = new HashSet<object>();
            List<object> roots = new List<object>();
            // Two passes are needed so that a child listed before its parent still finds the
            // parent's key. Example: A(key 1, parent null), B(key 2, parent 1) and C(key 3, parent
            // 9) give keys {1,2,3}; A and C become roots because 9 is not a key, and B is listed
            // under 1.
            if (!string.IsNullOrEmpty(ParentItemKeyPath))
            {
                foreach (object item in items)
                {
                    object key = GetPathValue(item, ItemKeyPath);
                    if (key != null)
                        keys.Add(key);
                }
                foreach (object item in items)
                {
                    object parentKey = GetPathValue(item, ParentItemKeyPath);
                    // A missing or unknown parent key makes the item a root. Items whose parent
                    // chain loops back on itself never reach a root and get no row.
                    if (parentKey == null || !keys.Contains(parentKey))
                    {
                        roots.Add(item);
                        continue;
                    }
                    if (!children.ContainsKey(parentKey))
                        children[parentKey] = new List<object>();
                    children[parentKey].Add(item);
                }
            }
            else
            {
                // Without ParentItemKeyPath the children map stays empty, so every item is a
                // depth-0 row.
                roots = items;
            }

            List<Border> output = new List<Border>();
            // Rows come out depth-first: each item is followed directly by its whole subtree, in
            // source order.
            AddRows(roots, 0, children, output);
            foreach (Border row in output)
                itemsGrid.Items.Add(row);
            // The new rows take their background, foreground and check state from the current
            // SelectedItems and CheckedItems.
            UpdateRowStates();
        }

        private void AddRows(List<object> items, int depth, Dictionary<object, List<object>> children, List<Border> output)
        {
            foreach (object item in items)
            {
                // Keys are read only when some item has children; in a flat list this skips every
                // ItemKeyPath lookup.
                object key = children.Count > 0 ? GetPathValue(item, ItemKeyPath) : null;
                List<object> itemChildren = key != null && children.ContainsKey(key) ? children[key] : null;
                Border row = CreateRow(item, depth, itemChildren != null);
                output.Add(row);
                // A null item still gets a row, but it is not registered here, so it is never
                // restyled or scrolled to.
                if (item != null)
                    rows[item] = row;
                if (itemChildren != null)
                    AddRows(itemChildren, depth + 1, children, output);
            }
        }

        /// <summary>
        /// The check box, when present, must stay the panel's first child, because UpdateRowStates
        /// finds it at index 0.
        /// </summary>
        private Border CreateRow(object item, int depth, bool hasChildren)
        {
            StackPanel panel = new StackPanel() { Orientation = Orientation.Horizontal };
            if (ShowCheckBoxes)
            {
                CheckBox checkBox = new CheckBox() { VerticalAlignment = VerticalAlignment.Center, IsChecked = CheckedItems.Contains(item) };
                // The guard matters because UpdateRowStates sets IsChecked on items that are
                // already checked, which raises Checked again; without it, those items would be
                // added twice.
                checkBox.Checked += (s, e) => { if (!CheckedItems.Contains(item)) CheckedItems.Add(item); };
                checkBox.Unchecked += (s, e) => CheckedItems.Remove(item);
                panel.Children.Add(checkBox);
            }
            DataTemplate iconTemplate = hasChildren ? NonLeafIconTemplate : LeafIconTemplate;
            if (iconTemplate != null)
            {
                panel.Children.Add(new ContentPresenter() { Content = item, ContentTemplate = iconTemplate });
            }
            object content = item;
            // LabelPath applies only when there is no ItemTemplate; with a template, the whole
            // item is passed to it.
            if (ItemTemplate == null && !string.IsNullOrEmpty(LabelPath))
                content = GetPathValue(item, LabelPath);
            panel.Children.Add(new ContentPresenter() { Content = content, ContentTemplate = ItemTemplate });

            // Depth times Indent; for example, depth 3 with Indent 10 gives 30.
            double indentation = depth * Indent;
            // The transparent background makes the whole row area receive mouse clicks, not just
            // its text and icons.
            Border row = new Border()
            {
                Child = panel,
                Tag = item,
                BorderBrush = ItemBorderBrush,
                BorderThickness = ItemBorderThickness,
                Background = Brushes.Transparent
            };
            if (ItemSelectedBackgroundIncludesIndentation)
                row.Padding = new Thickness(indentation, 0, 0, 0);
            else
                row.Margin = new Thickness(indentation, 0, 0, 0);
            row.MouseLeftButtonUp += Row_MouseLeftButtonUp;
            return row;
        }

        /// <summary>
        /// Single selection: a click replaces the whole selection with the row's item, which is
        /// held in Tag. Clear and Add each restyle the rows.
        /// </summary>
        private void Row_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!IsEnabled)
                return;
            object item = ((Border)sender).Tag;
            SelectedItems.Clear();
            SelectedItems.Add(item);
        }

        /// <summary>
        /// Rows whose item is not in the rows map, such as null items, are skipped.
        /// </summary>
        private void UpdateRowStates()
        {
            foreach (KeyValuePair<object, Border> pair in rows)
            {
                bool selected = SelectedItems.Contains(pair.Key);
                pair.Value.Background = selected && ItemSelectedBackground != null ? ItemSelectedBackground : Brushes.Transparent;
                // The foreground is set as the inherited TextElement value on the row, so text
                // inside the templates picks it up; clearing it returns the row to the inherited
                // value.
                if (selected && ItemSelectedForeground != null)
                    TextElement.SetForeground(pair.Value, ItemSelectedForeground);
                else
                    pair.Value.ClearValue(TextElement.ForegroundProperty);
                StackPanel panel = (StackPanel)pair.Value.Child;
                // Child 0 is a check box only when ShowCheckBoxes was set at build time; otherwise
                // the cast yields null and the check state is left alone.
                CheckBox checkBox = panel.Children.Count > 0 ? panel.Children[0] as CheckBox : null;
                if (checkBox != null)
                    checkBox.IsChecked = CheckedItems.Contains(pair.Key);
            }
        }

        /// <summary>
        /// With a null item or an empty path, the item itself is returned, so an empty ItemKeyPath
        /// makes each item its own key.
        /// </summary>
        private static object GetPathValue(object item, string path)
        {
            if (item == null || string.IsNullOrEmpty(path))
                return item;
            return new GenericPropertyInfo(path).GetValue(item);
        }
    }
}
