/*
 * Header control for a pivot axis entry. The user can drag it onto the grid, remove it with a
 * close button or, for hierarchies only, pick members in a popup tree that are stored as a member
 * filter. Every action works by editing the owning grid's collections: ColumnHierarchies,
 * RowHierarchies, Measures or Filters. The header's DataContext says what the header stands for,
 * and its Tag string picks which collection the close button edits. OnApplyTemplate looks up
 * template parts by name, and a missing part leaves its feature unwired.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using ComponentArt.Win.DataVisualization.Data.MD;

namespace ComponentArt.Win.DataVisualization.DataGrids
{
    public class PivotGridHeader : Control
    {

        #region Fields (2)

        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register("Caption", typeof(string), typeof(PivotGridHeader), null);
        private ObservableCollection<IUniqueMember> _filterMembers = new ObservableCollection<IUniqueMember>();

        #endregion Fields

        #region Constructors (1)

        public PivotGridHeader(PivotGrid owningGrid)
        {
            this.DefaultStyleKey = typeof(PivotGridHeader);
            OwningGrid = owningGrid;
        }

        #endregion Constructors

        #region Properties (1)

        // Gets or sets the caption.
        public string Caption
        {
            get { return (string)GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }
        public PivotGrid OwningGrid { get; private set; }

        #endregion Properties

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (GetTemplateChild("CloseButton") is Button closeButton)
            {
                closeButton.Click += CloseButton_Click;
            }

            // Filter wiring is decided from the DataContext at the time the template is applied,
            // and this is the only place the filter button is made visible.
            bool isHierarchyHeader = DataContext is Hierarchy;

            if (isHierarchyHeader)
            {

                //only show the filter button for hierarchies
                if (GetTemplateChild("FilterButton") is Button filterButton)
                {
                    filterButton.Visibility = Visibility.Visible;
                    filterButton.Click += FilterButton_Click;

                    if (GetTemplateChild("FilterOkButton") is Button filterOk)
                    {
                        filterOk.Click += FilterOkButton_Click;
                    }

                    if (GetTemplateChild("FilterCancelButton") is Button filterCancel)
                    {
                        filterCancel.Click += FilterCancelButton_Click;
                    }
                }
            }
        }

        #region Mouse Events (3)

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            VisualStateManager.GoToState(this, "MouseOver", true);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            VisualStateManager.GoToState(this, "Normal", true);
        }

        /// <summary>
        /// Set by a left press and cleared by the release or by any mouse move, so only the first
        /// move after a press can start a drag.
        /// </summary>
        bool isMouseDown = false;

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Marking the press handled keeps it from bubbling further to containing elements.
            e.Handled = true;

            isMouseDown = true;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            isMouseDown = false;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // A drag needs the grid to supply a DragElement. The header hands over its
            // DataContext, and that element captures the mouse and carries the drag from there.
            if (OwningGrid.DragElement != null && isMouseDown)
            {
                // Only axis entries can be dragged; for any other DataContext the move just ends
                // the press.
                if (DataContext is Hierarchy || 
                    DataContext is Level || 
                    DataContext is Measure ||
                    DataContext is Dimension ||
                    DataContext is MeasureDimension)
                {
                    OwningGrid.DragElement.DataContext = this.DataContext;
                    OwningGrid.DragElement.CaptureMouse();
                    OwningGrid.DragElement.IsDragging = true;
                }
            }

            isMouseDown = false;
        }

        #endregion Mouse Events

        /// <summary>
        /// Returns the first grid filter whose hierarchy has the same UniqueName as this header's
        /// hierarchy. Returns null when nothing matches or the DataContext is not a Hierarchy.
        /// </summary>
        private Filter GetFilter()
        {
            if (DataContext is Hierarchy hierarchy)
            {
                foreach (Filter filter in OwningGrid.Filters)
                {
                    if (filter.Hierarchy.UniqueName == hierarchy.UniqueName)
                    {
                        return filter;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Compares by reference. Returns 0 when the DataContext is among the column hierarchies, 1
        /// when it is among the row hierarchies and -1 otherwise; columns are checked first.
        /// </summary>
        private int GetAxis()
        {
            foreach (IUniqueMember m in OwningGrid.ColumnHierarchies)
            {
                if (m == DataContext)
                {
                    return 0;
                }
            }
            foreach (IUniqueMember m in OwningGrid.RowHierarchies)
            {
                if (m == DataContext)
                {
                    return 1;
                }
            }
            return -1;
        }

        #region Event Handling (6)

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Tag picks the collection to edit. A null or unrecognised Tag matches no case and the
            // click does nothing, and a non-string Tag makes the cast throw.
            switch ((string)Tag)
            {
                case "column":
                    OwningGrid.ColumnHierarchies.Remove(DataContext as IUniqueMember);
                    break;
                case "row":
                    OwningGrid.RowHierarchies.Remove(DataContext as IUniqueMember);
                    break;
                case "measure":
                    OwningGrid.Measures.Remove(DataContext as Measure);
                    break;
                case "filter":
                    OwningGrid.Filters.Remove(GetFilter());
                    break;
            }
        }

        private void FilterButton_Click(object sender, RoutedEventArgs e)
        {
            if (GetTemplateChild("FilterPopup") is Common.CommonPopup filterPopup)
            {
                (filterPopup.Child as FrameworkElement).Visibility = Visibility.Visible;
                filterPopup.IsOpen = true;
                if (GetTemplateChild("FilterTree") is PivotTree filterTree)
                {
                    // The tree is pointed at this hierarchy and the grid's data source each time
                    // the popup opens, so reopening picks up a changed data source.
                    filterTree.Root = DataContext;
                    filterTree.DataSource = OwningGrid.DataSource;
                }
            }
        }

        private void FilterOkButton_Click(object sender, RoutedEventArgs e)
        {
            if (GetTemplateChild("FilterPopup") is Common.CommonPopup filterPopup)
            {
                if (DataContext is Hierarchy && GetTemplateChild("FilterTree") is PivotTree filterTree)
                {
                    // An existing member filter for the hierarchy is taken out and reused;
                    // otherwise a new one is made. Its items are replaced with the tree's current
                    // picks, and it goes back into Filters once. Example: a filter holding two
                    // members, confirmed with three members picked in the tree, ends up as the
                    // same object holding those three.
                    MemberFilter mf = GetFilter() as MemberFilter;
                    if (mf != null)
                    {
                        OwningGrid.Filters.Remove(mf);
                    }
                    else
                    {
                        mf = new MemberFilter() { Hierarchy = DataContext as Hierarchy };
                    }
                    mf.Items.Clear();
                    foreach (var item in filterTree.GetFilterItems())
                    {
                        mf.Items.Add(item);
                    }
                    OwningGrid.Filters.Add(mf);
                }
                // The popup closes on OK even when no filter was written, for instance when the
                // tree part is absent.
                filterPopup.IsOpen = false;
            }
        }

        private void FilterCancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (GetTemplateChild("FilterPopup") is Common.CommonPopup filterPopup)
            {
                // Cancel only closes the popup; picks made in the tree are not written to any
                // filter.
                filterPopup.IsOpen = false;
            }
        }

        #endregion Event Handling
    }
}
