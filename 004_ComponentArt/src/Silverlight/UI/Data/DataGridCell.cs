/*
 * Displays and edits one grid value, keeping the raw Value and its formatted Text in step through
 * the column's FormatString. Setting either property updates the other and the displayed Content,
 * and the Value change callback does the same whenever Value changes. When the grid allows
 * editing, EditBegin shows the template's "CellEditing" part and EditEnd reads "EditTextBox" back
 * into Text, while Enter and Tab in that box end the row's edit or move to the next cell. Width
 * changes shorten overflowing text with an ellipsis or fade it out, as the grid's overflow mode
 * selects.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ComponentArt.Silverlight.UI.Data
{
    public class DataGridCell : ContentControl, IDisposable
    {
        /// <summary>
        /// Built on first use and then shared by every cell, so all faded cells use one brush:
        /// opaque up to 85% of the width, then fading to transparent at the right edge.
        /// </summary>
        static LinearGradientBrush _fadeMask = null;

        public static readonly DependencyProperty TextProperty;
        public static readonly DependencyProperty ValueProperty;

        /// <summary>
        /// Set true at the end of EditBegin and false at the end of EditEnd.
        /// </summary>
        internal bool IsEditing { get; set; }
        public DataGridRow OwningRow { get; set; }
        public DataGridColumn OwningColumn { get; set; }
        public string Text 
        { 
            get { return (string)GetValue(TextProperty); }
            set
            {
                SetValue(TextProperty, value);
                object oNewValue = value;
                // The text is parsed back to a DateTime only when the current Value is already a
                // DateTime. Text that does not match FormatString exactly keeps the current date,
                // except an empty string, which gives the default DateTime that Value shows as
                // "". The null provider means the current culture is used.
                if (OwningColumn.FormatString != null && this.Value is System.DateTime)
                {
                    DateTime dtNewValue;
                    oNewValue = DateTime.TryParseExact(value, OwningColumn.FormatString, null, System.Globalization.DateTimeStyles.None, out dtNewValue) || value == "" ? dtNewValue : this.Value;
                }
                // Setting ValueProperty runs OnValuePropertyChanged when the value differs, which
                // rewrites Text from the value.
                SetValue(ValueProperty, oNewValue);
                // Replaces the Content the callback set, so the cell shows the text as typed
                // rather than the reformatted value.
                this.Content = value;
            }
        }
        public object Value 
        {
            get { return GetValue(ValueProperty); }
            set
            {
                // SetValue runs OnValuePropertyChanged when the value differs; the lines below
                // then recompute the same text and set Content to it, so unlike the callback this
                // path gives check-box columns string Content too.
                SetValue(ValueProperty, value);
                string sNewValue = value == null ? "" : value.ToString();
                if (value != null && OwningColumn.FormatString != null)
                {
                    // A date that formats as 01/01/0001, as default(DateTime) does, shows as "",
                    // the inverse of the Text setter mapping "" to the default date.
                    if (value is System.DateTime && ((DateTime)value).ToString("MM/dd/yyyy") == "01/01/0001")
                    {
                        sNewValue = "";
                    }
                    else
                    {
                        // The FormatString becomes the format item, e.g. "N2" with 1234.5 gives
                        // "1,234.50" under an English culture; null values skip this and show "".
                        sNewValue = String.Format("{0:" + OwningColumn.FormatString + "}", value);
                    }
                }

                SetValue(TextProperty, sNewValue);
                this.Content = sNewValue;
            }
        }

        static DataGridCell()
        {
            TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(DataGridCell), new PropertyMetadata(""));
            // Value has no default, so it starts null; the callback keeps Text and Content in step
            // on every change.
            ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(DataGridCell), new PropertyMetadata(new PropertyChangedCallback(OnValuePropertyChanged)));
        }
        public DataGridCell(DataGridRow oOwningRow, DataGridColumn oOwningColumn)
        {
            // A tab stop so the cell can take focus, which makes OnGotFocus report it as the
            // grid's current cell.
            this.IsTabStop = true;
            this.DefaultStyleKey = typeof(DataGridCell);
            // Removed again in Dispose.
            this.SizeChanged += new SizeChangedEventHandler(DataGridCell_SizeChanged);

            // Nearly every member dereferences OwningRow.OwningGrid and OwningColumn, so both must
            // be non-null before the template is applied or the size changes.
            OwningRow = oOwningRow;
            OwningColumn = oOwningColumn;
        }
        public void Dispose()
        {
            this.SizeChanged -= new SizeChangedEventHandler(DataGridCell_SizeChanged);
            // Mirrors OnApplyTemplate: handlers were attached only when editing is allowed, and
            // new delegates to the same methods remove them because delegates compare by target
            // and method.
            if (OwningRow.OwningGrid.AllowEditing)
            {
                TextBox oEditBox = GetTemplateChild("EditTextBox") as TextBox;
                if (oEditBox != null)
                {
                    oEditBox.GotFocus -= new RoutedEventHandler(EditBox_GotFocus);
                    oEditBox.KeyDown -= new KeyEventHandler(EditBox_KeyDown); 
                }
            }
        }

        /// <summary>
        /// Depth-first, pre-order search below parent for the first element whose Name equals
        /// sName; parent itself is not checked. Returns null when nothing matches or the tree has
        /// no children, e.g. before the template is applied.
        /// </summary>
        private DependencyObject FindTemplateChild(string sName, DependencyObject parent)
        {
            int iChildrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < iChildrenCount; i++)
            {
                DependencyObject dRetval;
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if ((string)child.GetValue(DataGridCell.NameProperty) == sName)
                {
                    return child;
                }
                else
                {
                    dRetval = FindTemplateChild(sName, child);
                    if (dRetval != null) return dRetval;
                }
            }
            return null;
        }

        /// <summary>
        /// Starts from this cell, so it finds named elements anywhere in the applied template or
        /// its content.
        /// </summary>
        public DependencyObject FindTemplateChild(string sName)
        {
            return FindTemplateChild(sName, this);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Stays null when the template has no "CellEditing" part; EditBegin and EditEnd then
            // skip showing or hiding it.
            _editingContent = GetTemplateChild("CellEditing") as FrameworkElement;

            if (OwningRow.OwningGrid.AllowEditing)
            {
                TextBox oEditBox = GetTemplateChild("EditTextBox") as TextBox;
                if (oEditBox != null)
                {
                    oEditBox.GotFocus += new RoutedEventHandler(EditBox_GotFocus);
                    oEditBox.KeyDown += new KeyEventHandler(EditBox_KeyDown);
                }
            }
        }
        /// <summary>
        /// Runs on every change of Value, including the SetValue calls from both property setters.
        /// Non-null values with a FormatString are formatted as in the Value setter; otherwise
        /// ToString is used and null becomes "".
        /// </summary>
        private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataGridCell c = (DataGridCell)d;
            bool bUsingValue = false;
            string sNewValue = e.NewValue == null ? "" : e.NewValue.ToString();

            if (e.NewValue != null && c.OwningColumn.FormatString != null)
            {
                if (e.NewValue is System.DateTime && ((DateTime)e.NewValue).ToString("MM/dd/yyyy") == "01/01/0001")
                {
                    sNewValue = "";
                }
                else
                {
                    sNewValue = String.Format("{0:" + c.OwningColumn.FormatString + "}", e.NewValue);
                }
                // Marks that Content should be the formatted string; without a FormatString
                // Content gets the raw value object, e.g. a DateTime, rather than its text.
                bUsingValue = true;
            }
            c.SetValue(TextProperty, sNewValue);
            // Check-box columns keep their own Content, so a bool value does not replace it with
            // text.
            if (!(c.OwningColumn is DataGridCheckBoxColumn))
            {
                c.Content = bUsingValue ? sNewValue : e.NewValue;
            }
        }
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            // Keeps the first non-null content, so later replacements such as the ellipsis string
            // don't overwrite it; setting null resets it so the next content is stored again.
            if (_originalContent == null || newContent == null)
            {
                _originalContent = newContent;
            }
        }
        private DataTemplate _originalTemplate;
        private object _originalContent;
        private FrameworkElement _editingContent;

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            if (OwningRow.OwningGrid.ShowTextOverflowToolTip)
            {
                // Measures the full Text, not the possibly shortened Content, so a cell already
                // showing an ellipsis still opens the tooltip.
                double dAvailableWidth = this.ActualWidth - this.Padding.Left - this.Padding.Right;
                if (OwningColumn is DataGridTextColumn && this.Content is string && MeasureString(Text, this.FontFamily, this.FontSize) > dAvailableWidth)
                {
                    OwningRow.OwningGrid.OpenTextOverflowToolTip(this);
                }
                else
                {
                    OwningRow.OwningGrid.CloseTextOverflowToolTip();
                }
            }
        }
        private void DataGridCell_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only text columns in Ellipsis or Fade mode react, and only when the width changes
            // and Content is a string.
            if (OwningRow.OwningGrid.TextOverflowMode != DataGridTextOverflowMode.Hide && OwningColumn is DataGridTextColumn)
            {
                if (e.NewSize.Width != e.PreviousSize.Width && this.Content is string)
                {
                    double dAvailableWidth = e.NewSize.Width - this.Padding.Left - this.Padding.Right;
                    if (MeasureString(Text, this.FontFamily, this.FontSize) > dAvailableWidth)
                    {
                        if (OwningRow.OwningGrid.TextOverflowMode == DataGridTextOverflowMode.Ellipsis)
                        {
                            // Searches prefix lengths up to Text.Length - 2 and keeps 5 pixels
                            // spare inside the available width.
                            this.Content = CreateEllipsisString(Text, 0, Text.Length - 2, dAvailableWidth - 5);
                        }
                        else if (OwningRow.OwningGrid.TextOverflowMode == DataGridTextOverflowMode.Fade)
                        {
                            if (_fadeMask == null)
                            {
                                LinearGradientBrush oMask = new LinearGradientBrush();
                                oMask.GradientStops.Add(new GradientStop());
                                oMask.GradientStops.Add(new GradientStop());
                                oMask.GradientStops.Add(new GradientStop());
                                oMask.GradientStops[0].Color = Color.FromArgb(255, 0, 0, 0);
                                oMask.GradientStops[1].Color = Color.FromArgb(255, 0, 0, 0);
                                oMask.GradientStops[2].Color = Color.FromArgb(0, 0, 0, 0);
                                oMask.GradientStops[0].Offset = 0;
                                oMask.GradientStops[1].Offset = 0.85;
                                oMask.GradientStops[2].Offset = 1;
                                _fadeMask = oMask;
                            }
                            this.OpacityMask = _fadeMask;
                        }
                    }
                    else
                    {
                        // The text fits again, so the full text or unmasked cell is restored.
                        if (OwningRow.OwningGrid.TextOverflowMode == DataGridTextOverflowMode.Ellipsis)
                        {
                            this.Content = Text;
                        }
                        else if (OwningRow.OwningGrid.TextOverflowMode == DataGridTextOverflowMode.Fade)
                        {
                            this.OpacityMask = null;
                        }
                    }
                }
            }
        }
        private void EditBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox oEditor = (TextBox)sender;
            oEditor.SelectAll();
        }
        private void EditBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                this.OwningRow.EditComplete();
            }
            else if (e.Key == Key.Tab)
            {
                DataGrid oGrid = OwningRow.OwningGrid;
                // Moves by display order: the next displayed column comes from DisplayIndex, then
                // its Index in Columns picks the cell. From the last displayed column the next
                // displayed row enters edit mode; from the last cell of the last row nothing
                // moves.
                if (OwningColumn.DisplayIndex < oGrid._displayColumns.Count - 1)
                {
                    DataGridColumn nextColumn = oGrid._displayColumns[OwningColumn.DisplayIndex + 1];
                    OwningRow.Cells[nextColumn.Index].Focus();
                }
                else if (oGrid._displayRows.IndexOf(OwningRow) < oGrid._displayRows.Count - 1)
                {
                    oGrid._displayRows[oGrid._displayRows.IndexOf(OwningRow) + 1].Edit();
                }
                // Tab is marked handled even when nothing moves, so focus doesn't follow the
                // default tab order; modifiers aren't checked, so Shift+Tab also moves forward.
                e.Handled = true;
            }
        }
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            // Focus and a left click both make this the grid's current cell.
            OwningRow.OwningGrid.SetCurrentCell(this);
        }
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            OwningRow.OwningGrid.SetCurrentCell(this);
        }
        internal void EditEnd()
        {
            // Raised before the editor text is committed, so handlers still see the old Text and
            // Value.
            OwningRow.OwningGrid.RaiseCellEditEnd(this);
            if (OwningColumn.AllowEditing && OwningColumn.CellEditTemplate == null)
            {
                if (_editingContent != null) _editingContent.Visibility = Visibility.Collapsed;
                TextBox oEditor = GetTemplateChild("EditTextBox") as TextBox;
                // Assigning Text runs the Text setter, which for date values parses with
                // FormatString and updates Value; unchanged text skips this.
                if (oEditor != null && oEditor.Text != this.Text) Text = oEditor.Text;
            }
            // Restores the template EditBegin saved.
            if (OwningColumn.CellEditTemplate != null && _originalTemplate != this.ContentTemplate)
            {
                this.ContentTemplate = _originalTemplate;
            }
            IsEditing = false;
        }
        internal void EditBegin()
        {
            // A column edit template takes priority: the current ContentTemplate is saved for
            // EditEnd and replaced. Otherwise the editing part is shown if the column allows
            // editing.
            if (OwningColumn.CellEditTemplate != null)
            {
                _originalTemplate = this.ContentTemplate;
                this.ContentTemplate = OwningColumn.CellEditTemplate;
            }
            else if (OwningColumn.AllowEditing && _editingContent != null)
            {
                _editingContent.Visibility = Visibility.Visible;
            }
            OwningRow.OwningGrid.RaiseCellEditBegin(this);
            IsEditing = true;
        }

        /// <summary>
        /// Binary search for the longest prefix that, followed by "...", fits maxWidth; a prefix of
        /// minLength is taken to fit and maxLength itself is never tested. E.g. "abcdefghij" with
        /// range 0 to 8 tries 4 (fits), 6 (too wide), 5 (fits), then returns "abcde...".
        /// </summary>
        private string CreateEllipsisString(string text, int minLength, int maxLength, double maxWidth)
        {
            // Single-character text returns "." without measuring.
            if (text.Length == 1) return ".";
            if (maxLength - minLength < 2)
            {
                return text.Substring(0, minLength) + "...";
            }
            else
            {
                int iMiddle = minLength + ((maxLength - minLength) / 2);
                string sNewText = text.Substring(0, iMiddle);
                double dWidth = MeasureString(sNewText + "...", this.FontFamily, this.FontSize);
                if (dWidth <= maxWidth) return CreateEllipsisString(text, iMiddle, maxLength, maxWidth);
                else return CreateEllipsisString(text, minLength, iMiddle, maxWidth);
            }
        }
        /// <summary>
        /// Measures a new, off-tree TextBlock with unbounded size, so DesiredSize.Width is the
        /// single-line width in the given font; each ellipsis search step makes one.
        /// </summary>
        private static double MeasureString(string text, FontFamily fontFamily, double fontSize)
        {
            TextBlock oTextBlock = new TextBlock()
            {
                FontFamily = fontFamily,
                FontSize = fontSize,
                Text = text
            };
            oTextBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return oTextBlock.DesiredSize.Width;

        }
    }
}
