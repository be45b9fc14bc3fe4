/*
 * A pivot data cell that handles mouse selection. A plain click clears the grid's selected row and
 * column nodes and selects this cell. Holding Control keeps the selection and adds this cell, and
 * holding Shift adds the rectangle from the last selected cell to this one. While the button stays
 * down, entering another cell extends the selection. The anchor and the selecting flag are static,
 * shared by every cell.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;

namespace ComponentArt.Win.DataVisualization.DataGrids
{
    /// <summary>
    /// A cell that displays an aggregated (summary) value for a combination of pivotted data.
    /// </summary>
    public class PivotGridDataCell : Control
    {
        public int ColumnIndex { get; set; }
        public int RowIndex { get; set; }
        public PivotGrid OwningGrid { get; set; }

        private static int lastSelectedColumnIndex = 0;
        private static int lastSelectedRowIndex = 0;


        public PivotGridDataCell()
        {
            DefaultStyleKey = typeof(PivotGridDataCell);
        }
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (OwningGrid != null)
            {
                bool controlDown = ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control);
                bool shiftDown = ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift);
                if (!controlDown && !shiftDown)
                {
                    while (OwningGrid.SelectedColumnNodes.Count > 0) OwningGrid.SelectedColumnNodes.RemoveAt(0);
                    while (OwningGrid.SelectedRowNodes.Count > 0) OwningGrid.SelectedRowNodes.RemoveAt(0);
                }

                if (shiftDown)
                {
                    // Selects an inclusive rectangle between the anchor and this cell, in either
                    // direction. With anchor (1, 2) and a click on (3, 0), columns 1 to 3 and rows
                    // 0 to 2 are selected, nine calls in all.
                    for (int _columnIndex = Math.Min(ColumnIndex, lastSelectedColumnIndex); _columnIndex <= Math.Max(ColumnIndex, lastSelectedColumnIndex); _columnIndex++)
                    {
                        for (int _rowIndex = Math.Min(RowIndex, lastSelectedRowIndex); _rowIndex <= Math.Max(RowIndex, lastSelectedRowIndex); _rowIndex++)
                        {
                            OwningGrid.Select(_columnIndex, _rowIndex);
                        }
                    }
                }
                else
                {
                    OwningGrid.Select(ColumnIndex, RowIndex);
                }
                lastSelectedColumnIndex = ColumnIndex;
                lastSelectedRowIndex = RowIndex;

            }
            // Set even when OwningGrid is null; marking the event handled keeps it from bubbling
            // to the grid.
            isSelecting = true;
            e.Handled = true;
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            isSelecting = isSelecting && e.LeftButton == MouseButtonState.Pressed;
            if (isSelecting && OwningGrid != null)
            {
                for (int _columnIndex = Math.Min(ColumnIndex, lastSelectedColumnIndex); _columnIndex <= Math.Max(ColumnIndex, lastSelectedColumnIndex); _columnIndex++)
                {
                    for (int _rowIndex = Math.Min(RowIndex, lastSelectedRowIndex); _rowIndex <= Math.Max(RowIndex, lastSelectedRowIndex); _rowIndex++)
                    {
                        OwningGrid.Select(_columnIndex, _rowIndex);
                    }
                }
                // The anchor moves to each entered cell, so a drag adds the rectangles between
                // consecutive cells, and moving back selects nothing less.
                lastSelectedColumnIndex = ColumnIndex;
                lastSelectedRowIndex = RowIndex;
            }
        }
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            isSelecting = false;
            e.Handled = true;
        }
        static bool isSelecting = false;
    }
}
