/*
 * A column header part that lets the user filter one column by picking a comparison from a popup
 * list and typing a value. When the column has ShowFilter set, OnApplyTemplate finds the
 * template's button, close button, option list, value box and popup by name and wires their
 * events. The button opens and closes the popup, and the popup closes when the button loses focus.
 * Picking an option, pressing Enter in the value box or leaving it all call ApplyFilter, which
 * replaces this column's conditions in the grid's Filters and asks the grid to re-filter. Dispose
 * removes the handlers that OnApplyTemplate attached.
 */
namespace ComponentArt.Silverlight.UI.Data
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Input;
    using ComponentArt.Silverlight.UI.Utils;

    public class DataGridColumnFilterHeader : ContentControl, IDisposable
    {
        Button _button;
        Button _closeButton;
        CommonPopup _optionsPopup;
        ListBox _options;
        TextBox _filterValue;
        /// <summary>
        /// These two images are the first and second children of the button's Grid content. Both
        /// stay null unless that Grid has exactly two children, and then ApplyFilter does not swap
        /// icons.
        /// </summary>
        Image _noFilterIcon;
        Image _filterIcon;

        /// <summary>
        /// True while the options popup is meant to be open. ToggleExpanded flips it and Collapse
        /// clears it.
        /// </summary>
        bool Expanded;

        /// <summary>
        /// The grid whose Filters collection this header edits, and the column whose ColumnName the
        /// conditions are keyed on.
        /// </summary>
        internal DataGrid OwningGrid;
        internal DataGridColumn OwningColumn;

        public DataGridColumnFilterHeader(DataGrid oDataGrid, DataGridColumn oColumn)
            : base()
        {
            DefaultStyleKey = typeof(DataGridColumnFilterHeader);

            // A style on the column takes precedence over the grid's ColumnFilterHeaderStyle, and
            // with neither the default style key applies. oDataGrid is dereferenced when the
            // column has no style, so it cannot be null.
            if ((oColumn != null) && (oColumn.FilterHeaderStyle != null))
                this.Style = oColumn.FilterHeaderStyle;
            else if (oDataGrid.ColumnFilterHeaderStyle != null)
                this.Style = oDataGrid.ColumnFilterHeaderStyle;

            this.OwningGrid = oDataGrid;
            this.OwningColumn = oColumn;
        }

        /// <summary>
        /// Removing with a newly created delegate works because delegates for the same method and
        /// target compare equal. Fields left null by an unapplied template, or by a column without
        /// ShowFilter, are skipped.
        /// </summary>
        public void Dispose()
        {
            if (_button != null)
            {
                _button.Click -= new RoutedEventHandler(Filter_Click);
                _button.LostFocus -= new RoutedEventHandler(Filter_LostFocus);
            }

            if (_closeButton != null)
            {
                _closeButton.Click -= new RoutedEventHandler(FilterCloseButton_Click);
            }

            if (_options != null)
                this._options.SelectionChanged -= new SelectionChangedEventHandler(Filter_SelectionChanged);

            if (_filterValue != null)
            {
                _filterValue.LostFocus -= new RoutedEventHandler(FilterValue_LostFocus);
                _filterValue.KeyDown -= new KeyEventHandler(FilterValue_KeyDown);
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // For columns that do not show a filter, nothing is looked up, so every template field
            // stays null and none of the handlers can run.
            if ((this.OwningColumn != null) && (this.OwningColumn.ShowFilter))
            {
                UIElement contentElement = (UIElement)GetTemplateChild("FilterContent");
                if (contentElement != null)
                    contentElement.Visibility = Visibility.Visible;

                // A template part that is missing leaves its field null and its wiring is skipped.
                // A part of the wrong type throws on the cast.
                _button = (Button)GetTemplateChild("FilterButton");
                if (_button != null)
                {
                    _button.Click += new RoutedEventHandler(Filter_Click);
                    _button.LostFocus += new RoutedEventHandler(Filter_LostFocus);
                }

                _closeButton = (Button)GetTemplateChild("FilterCloseButton");
                if (_closeButton != null)
                {
                    _closeButton.Click += new RoutedEventHandler(FilterCloseButton_Click);
                }

                _options = (ListBox)GetTemplateChild("FilterOptions");
                if (_options != null)
                    _options.SelectionChanged += new SelectionChangedEventHandler(Filter_SelectionChanged);

                _optionsPopup = (CommonPopup)GetTemplateChild("FilterOptionsPopup");

                if (_button != null)
                {
                  // The icons are found by position, not by name. The first child is the no-filter
                  // image and the second is the image shown while a filter is active.
                  if ( _button.Content is Grid)
                  {            
                    if ((((Panel)(_button.Content as Grid)).Children.Count == 2))
                    {
                        this._noFilterIcon = (Image)((Panel)(_button.Content as Grid)).Children[0];
                        this._filterIcon = (Image)((Panel)(_button.Content as Grid)).Children[1];
                    }
                }
                }
                _filterValue = (TextBox)GetTemplateChild("FilterValue");
                if (_filterValue != null)
                {
                    _filterValue.LostFocus += new RoutedEventHandler(FilterValue_LostFocus);
                    _filterValue.KeyDown += new KeyEventHandler(FilterValue_KeyDown);
                }
            }
        }

        /// <summary>
        /// Setting SelectedItem to null raises SelectionChanged when an item was selected. That
        /// runs ApplyFilter, which removes this column's condition and restores the no-filter icon.
        /// </summary>
        private void FilterCloseButton_Click(object sender, RoutedEventArgs e)
        {
            _filterValue.Text = "";
            _options.SelectedItem = null;
        }

        private void FilterValue_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter commits the typed value without waiting for the box to lose focus.
            if (e.Key == Key.Enter)
            {
                ApplyFilter();
            }
        }

        private void Filter_LostFocus(object sender, RoutedEventArgs e)
        {
            Collapse();
        }

        private void FilterValue_LostFocus(object sender, EventArgs e)
        {
            ApplyFilter();
        }

        private void Filter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ApplyFilter();
        }

        private void Filter_Click(object sender, RoutedEventArgs e)
        {
            ToggleExpanded();
        }

        /// <summary>
        /// Removes every condition whose DataFieldName equals this column's name. If an option is
        /// selected, it updates the icons and adds a new condition when the value box holds text.
        /// The grid is told to react only when a condition was removed or an option is selected.
        /// </summary>
        private void ApplyFilter()
        {
            Boolean actionNeeded = false;
            // Stays true only when this column had no earlier condition, and it is passed to
            // ReactToFilterChange.
            Boolean allowUnselect = true;

            int filterCount;
            for (filterCount = 0; filterCount < this.OwningGrid.Filters.Count; filterCount++)
            {
                if (this.OwningGrid.Filters[filterCount].DataFieldName == this.OwningColumn.ColumnName)
                {
                    this.OwningGrid.Filters.RemoveAt(filterCount);
                    // Stepping back after RemoveAt re-checks the item that slid into the freed
                    // slot. For example, with matches at indexes 1 and 2, removing 1 moves the old
                    // 2 to index 1, which is tested next.
                    filterCount--;
                    allowUnselect = false;
                    actionNeeded = true;
                }
            }

            Object value = null;
            if (_filterValue != null)
            {
                value = _filterValue.Text;
            }

            if (_options != null)
            {
                // Typing a value with no comparison chosen falls back to the first list entry,
                // selected without raising SelectionChanged so this method is not reentered.
                if ((_options.SelectedItem == null) && (_filterValue.Text != ""))
                {
                    _options.SelectionChanged -= new SelectionChangedEventHandler(Filter_SelectionChanged);
                    _options.SelectedItem = _options.Items[0];
                    _options.SelectionChanged += new SelectionChangedEventHandler(Filter_SelectionChanged);
                }

                if (_options.SelectedItem != null)
                {
                    actionNeeded = true;
                    ListBoxItem selectedItem = (ListBoxItem)_options.SelectedItem;

                    if ((this._filterIcon != null) && (this._noFilterIcon != null))
                    {
                        // Each option holds an Image named after its Tag plus "Icon", so a Tag of
                        // X looks up XIcon. The Image's Source becomes the button's active icon,
                        // and the close button appears.
                        Image image = (Image)selectedItem.FindName(selectedItem.Tag.ToString() + "Icon");
                        if (image != null)
                        {
                            this._filterIcon.Source = image.Source;
                            this._filterIcon.Visibility = Visibility.Visible;
                            this._closeButton.Visibility = Visibility.Visible;
                            this._noFilterIcon.Visibility = Visibility.Collapsed;
                        }
                    }

                    // A chosen comparison with empty text adds no condition but still counts as a
                    // change. The grid then re-filters with this column's condition simply
                    // removed.
                    if ((value != null) && ((String)value != ""))
                    {
                        DataGridDataCondition filter = new DataGridDataCondition(this.OwningColumn.ColumnName, value);
                        // The comparison is parsed case-insensitively from the selected item's Tag
                        // text. A Tag that names no DataGridDataConditionOperand member makes
                        // Enum.Parse throw.
                        filter.Operand = (DataGridDataConditionOperand)Enum.Parse(typeof(DataGridDataConditionOperand), selectedItem.Tag.ToString(), true);
                        this.OwningGrid.Filters.Add(filter);
                    }
                }
                else if ((this._filterIcon != null) && (this._noFilterIcon != null))
                {
                    // With no option selected, the active icon and the close button hide and the
                    // plain icon returns.
                    _filterIcon.Visibility = Visibility.Collapsed;
                    _closeButton.Visibility = Visibility.Collapsed;
                    _noFilterIcon.Visibility = Visibility.Visible;
                }
            }

            if (actionNeeded)
            {
                this.OwningGrid.ReactToFilterChange(allowUnselect);
            }
        }

        private void Collapse()
        {
            Expanded = false;

            if (_optionsPopup != null)
                _optionsPopup.IsOpen = false;
        }

        private void ToggleExpanded()
        {
            // Opens or closes the popup to match the flipped flag. Without a popup in the
            // template, only the flag changes.
            Expanded = !Expanded;

            if (_optionsPopup != null)
            {
                if (Expanded)
                {
                    _optionsPopup.IsOpen = true;
                }
                else
                {
                    _optionsPopup.IsOpen = false;
                }
            }
        }
    }
}
