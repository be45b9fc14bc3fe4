/*
 * Wraps a Grid's RowDefinition or ColumnDefinition behind one interface and, for a Splitter, finds
 * the two neighbouring tracks it resizes. GridResizingData does all its work in its constructor.
 * It reads the splitter's Grid.Column or Grid.Row and its alignment, then stores the track before
 * the splitter as RowOrColumn1 and the track after it as RowOrColumn2. It throws
 * InvalidLayoutConfiguration when the splitter is outside a Grid or no such pair exists. Callers
 * build a fresh instance each time they need the pair, so it always reflects the current alignment
 * and collapse direction.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ComponentArt.Silverlight.UI.Layout
{
    public partial class Splitter
    {
        #region Structure: RowOrColumn
        /// <summary>
        /// Every member branches on IsColumn, so any wrapped object that is not a ColumnDefinition
        /// is handled through the RowDefinition path.
        /// </summary>
        private class RowOrColumn
        {
            public DependencyObject BaseRowOrColumn
            {
                get;
                private set;
            }

            public ColumnDefinition AsColumn
            {
                get
                {
                    return BaseRowOrColumn as ColumnDefinition;
                }
            }

            public RowDefinition AsRow
            {
                get
                {
                    return BaseRowOrColumn as RowDefinition;
                }
            }

            public bool IsColumn
            {
                get
                {
                    return BaseRowOrColumn is ColumnDefinition;
                }
            }

            /// <summary>
            /// The declared GridLength (pixel, Auto or star), read or written on Width for columns
            /// and Height for rows; AbsoluteSize below is the laid-out pixel size instead.
            /// </summary>
            public GridLength Size
            {
                get
                {
                    if (IsColumn)
                    {
                        return AsColumn.Width;
                    }
                    else
                    {
                        return AsRow.Height;
                    }
                }
                set
                {
                    if (IsColumn)
                    {
                        AsColumn.Width = value;
                    }
                    else
                    {
                        AsRow.Height = value;
                    }
                }
            }

            /// <summary>
            /// Rendered size after layout; the splitter's CurrentPosition fallback and MaxPosition
            /// are computed from these values, not from the declared Size.
            /// </summary>
            public double AbsoluteSize
            {
                get
                {
                    if (IsColumn)
                    {
                        return AsColumn.ActualWidth;
                    }
                    else
                    {
                        return AsRow.ActualHeight;
                    }
                }
            }
            public RowOrColumn(DependencyObject rowOrColumn)
            {
                this.BaseRowOrColumn = rowOrColumn;
            }

            /// <summary>
            /// Equality is delegated to the wrapped definition, so two wrappers created separately
            /// for the same definition compare equal; the grid-wide loops in the splitter rely on
            /// this to recognise RowOrColumn1 and RowOrColumn2 among all definitions.
            /// </summary>
            public override bool Equals(object obj)
            {
                RowOrColumn other = obj as RowOrColumn;
                if (other != null)
                {
                    return this.BaseRowOrColumn.Equals(other.BaseRowOrColumn);
                }

                return false;
            }

            /// <summary>
            /// Hashes the wrapped definition so that equal wrappers also hash alike.
            /// </summary>
            public override int GetHashCode()
            {
                return this.BaseRowOrColumn.GetHashCode();
            }
        }
        #endregion //Structure: RowOrColumn

        #region Class: GridResizingData
        /// <summary>
        /// The pair of tracks a splitter moves between; growing one by d pixels is meant to shrink
        /// the other by the same d.
        /// </summary>
        private class GridResizingData
        {
            /// <summary>
            /// Gets the RowDefinition or ColumnDefinition before the splitter, which grows when
            /// the splitter moves towards the end of the grid.
            /// </summary>
            public RowOrColumn RowOrColumn1
            {
                get;
                private set;
            }

            /// <summary>
            /// Gets the RowDefinition or ColumnDefinition after the splitter, which shrinks when
            /// the splitter moves towards the end of the grid.
            /// </summary>
            public RowOrColumn RowOrColumn2
            {
                get;
                private set;
            }

            /// <summary>
            /// The track the collapse squeezes: with Left or Up the position goes to 0, which
            /// empties RowOrColumn1; any other direction goes to MaxPosition, which empties
            /// RowOrColumn2.
            /// </summary>
            public RowOrColumn CollapsingRowOrColumn
            {
                get {
                if (this.IsCollapseShrinking())
                {
                    return this.RowOrColumn1;
                }
                else
                {
                    return this.RowOrColumn2;
                }
                }
            }

            public bool IsCollapseShrinking()
            {
                // Only Left and Up count as shrinking; Right, Down and any other value collapse
                // toward the end of the grid.
                if (SplitterCollapseDirection.Left == this.ParentSplitter.CollapseDirection
                    || SplitterCollapseDirection.Up == this.ParentSplitter.CollapseDirection
                )
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Checking RowOrColumn1 alone is enough because both tracks are taken from the same
            /// definitions collection.
            /// </summary>
            public bool IsColumn()
            {
                return this.RowOrColumn1.IsColumn;
            }

            public Splitter ParentSplitter
            {
                get;
                private set;
            }

            public GridResizingData(Splitter parent)
            {
                this.ParentSplitter = parent;

                // Runs in the constructor, so an invalid placement fails as soon as any caller
                // asks for the pair.
                setupResizingRowsColumns();
            }

            /// <summary>
            /// Based on the Alignments of the parent Splitter, setup
            /// the resizing columns or rows that will be affected.
            /// </summary>
            private void setupResizingRowsColumns()
            {
                if (ParentSplitter.ParentGrid == null)
                {
                    // ParentGrid searches up the visual tree and gives null when there is no Grid
                    // ancestor.
                    throw new InvalidLayoutConfiguration("Splitter is not in a Grid.");
                }

                Grid splitterParentGrid = ParentSplitter.ParentGrid;

                int splitterRowColumn;

                // IsHorizontalMovement is true only for the Left and Right collapse directions.
                // The collapse direction therefore decides whether columns or rows are resized.
                if (ParentSplitter.IsHorizontalMovement)
                {
                    splitterRowColumn = (int)ParentSplitter.GetValue(Grid.ColumnProperty);

                    switch (ParentSplitter.HorizontalAlignment)
                    {
                        // A left-aligned splitter sits on the left edge of its own column, so it
                        // separates the previous column from its own; in column 2 the pair is
                        // columns 1 and 2.
                        case HorizontalAlignment.Left:
                            if (splitterRowColumn > 0)
                            {
                                this.RowOrColumn1 = new RowOrColumn(splitterParentGrid.ColumnDefinitions[splitterRowColumn - 1]);
                                this.RowOrColumn2 = new RowOrColumn(splitterParentGrid.ColumnDefinitions[splitterRowColumn]);
                            }
                            else
                            {
                                throw new InvalidLayoutConfiguration("Splitter Control cannot be left-aligned in the first column of the grid. You probably want to right-align it, or put it in the next column.");
                            }
                            break;
                        // A right-aligned splitter sits on the right edge of its column; in column
                        // 2 of 4 the pair is columns 2 and 3, while in column 3 of 4 there is no
                        // next column and this throws.
                        case HorizontalAlignment.Right:
                            if (splitterRowColumn < splitterParentGrid.ColumnDefinitions.Count - 1)
                            {
                                this.RowOrColumn1 = new RowOrColumn(splitterParentGrid.ColumnDefinitions[splitterRowColumn]);
                                this.RowOrColumn2 = new RowOrColumn(splitterParentGrid.ColumnDefinitions[splitterRowColumn + 1]);
                            }
                            else
                            {
                                throw new InvalidLayoutConfiguration("Splitter Control cannot be right-aligned in the last column of the grid. You probably want to left-align it, or move it to the previous column.");
                            }
                            break;
                        // Center, Stretch and any other alignment treat the splitter as occupying
                        // a column of its own, so the pair skips it. In column 2 the pair is
                        // columns 1 and 3, which needs at least one column on each side.
                        case HorizontalAlignment.Center:
                        default:
                            if (splitterRowColumn == 0)
                            {
                                throw new InvalidLayoutConfiguration("Splitter Control cannot be placed in the first column of the grid. You probably want to move it to the next column.");
                            }
                            else if (splitterRowColumn >= splitterParentGrid.ColumnDefinitions.Count - 1)
                            {
                                throw new InvalidLayoutConfiguration("Splitter Control cannot be placed in the last column of the grid. You probably want to move it to the previous column.");
                            }
                            else
                            {
                                this.RowOrColumn1 = new RowOrColumn(splitterParentGrid.ColumnDefinitions[splitterRowColumn - 1]);
                                this.RowOrColumn2 = new RowOrColumn(splitterParentGrid.ColumnDefinitions[splitterRowColumn + 1]);
                            }
                            break;
                    }
                }
                else
                {
                    // The same three cases for rows, using Grid.Row and VerticalAlignment, where
                    // Top behaves like Left and Bottom like Right.
                    splitterRowColumn = (int)ParentSplitter.GetValue(Grid.RowProperty);

                    switch (ParentSplitter.VerticalAlignment)
                    {
                        case VerticalAlignment.Top:
                            if (splitterRowColumn > 0)
                            {
                                this.RowOrColumn1 = new RowOrColumn(splitterParentGrid.RowDefinitions[splitterRowColumn - 1]);
                                this.RowOrColumn2 = new RowOrColumn(splitterParentGrid.RowDefinitions[splitterRowColumn]);
                            }
                            else
                            {
                                throw new InvalidLayoutConfiguration("Splitter Control cannot be top-aligned in the first row of the grid. You probably want to bottom-align it, or put it in the next row.");
                            }
                            break;
                        case VerticalAlignment.Bottom:
                            if (splitterRowColumn < splitterParentGrid.RowDefinitions.Count - 1)
                            {
                                this.RowOrColumn1 = new RowOrColumn(splitterParentGrid.RowDefinitions[splitterRowColumn]);
                                this.RowOrColumn2 = new RowOrColumn(splitterParentGrid.RowDefinitions[splitterRowColumn + 1]);
                            }
                            else
                            {
                                throw new InvalidLayoutConfiguration("Splitter Control cannot be bottom-aligned in the last row of the grid. You probably want to top-align it, or move it to the previous row.");
                            }
                            break;
                        case VerticalAlignment.Center:
                        default:
                            if (splitterRowColumn == 0)
                            {
                                throw new InvalidLayoutConfiguration("Splitter Control cannot be placed in the first row of the grid. You probably want to move it to the next row.");
                            }
                            else if (splitterRowColumn >= splitterParentGrid.RowDefinitions.Count - 1)
                            {
                                throw new InvalidLayoutConfiguration("Splitter Control cannot be placed in the last row of the grid. You probably want to move it to the previous row.");
                            }
                            else
                            {
                                this.RowOrColumn1 = new RowOrColumn(splitterParentGrid.RowDefinitions[splitterRowColumn - 1]);
                                this.RowOrColumn2 = new RowOrColumn(splitterParentGrid.RowDefinitions[splitterRowColumn + 1]);
                            }
                            break;
                    }
                }
            }
        }
        #endregion //Class: GridResizingData
    }
}
