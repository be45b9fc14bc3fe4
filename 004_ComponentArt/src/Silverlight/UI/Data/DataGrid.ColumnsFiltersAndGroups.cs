/*
 * Keeps the grid in step with its items source, columns, filters and groups. A new ItemsSource may
 * auto-generate columns, then loads rows and subscribes to the source's change notifications, so
 * later adds, removes and resets arrive as row-level updates. Column order lives in
 * _displayColumns, and the header grid's column definitions and header positions are rebuilt or
 * moved to match it. Widths are switched between pixel and star sizing, or a width change is
 * spread over the remaining columns. Filters are evaluated client-side against data objects or
 * rows, and groups are built from runs of equal values and can be flattened into an index of
 * header and row lines that sets RecordCount.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ComponentArt.Silverlight;
using ComponentArt.Silverlight.UI;
namespace ComponentArt.Silverlight.UI.Data
{
  public partial class DataGrid : Control, IControl, IDisposable, IDropTarget
  {
    /* BEGIN PROPERTIES */
    
    private static void OnItemsSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      DataGrid dataGrid = (DataGrid)d;

      // Columns are generated only when none exist yet, so columns declared in markup or generated
      // for an earlier source are kept.
      if (dataGrid.AutoGenerateColumns)
      {
        if (dataGrid.Columns == null || dataGrid.Columns.Count == 0)
        {
          dataGrid.GenerateColumns((IEnumerable)e.NewValue);
        }
      }

      // _itemsSourceEnumerable still holds the previous source here, so this unhooks the old
      // collection before it is replaced and its notifications stop reaching the grid.
      if (dataGrid._itemsSourceEnumerable != null && dataGrid._itemsSourceEnumerable is INotifyCollectionChanged)
      {
        ((INotifyCollectionChanged)dataGrid._itemsSourceEnumerable).CollectionChanged -= dataGrid.OnItemsSourceCollectionChanged;
      }           

      dataGrid._itemsSourceEnumerable = (IEnumerable)e.NewValue;
      if (dataGrid.EnableRiaCodeless && (e.NewValue != null))
      {
        // The view types are recognised by full type name. For these, the value is cast to
        // ICollectionView and rows load only when the view is not empty; an empty view is still
        // subscribed below, so its later Reset reloads the rows.
        if (e.NewValue.GetType().ToString() == "System.Windows.Data.EntityCollectionView" || 
            e.NewValue.GetType().ToString() == "System.Windows.Controls.Ria.DomainDataSourceView" ||
            e.NewValue.GetType().ToString() == "System.Windows.Controls.DomainDataSourceView")
        {
          dataGrid._collectionView = e.NewValue;
          if (!((ICollectionView)e.NewValue).IsEmpty)
          {
            dataGrid.LoadRows((IEnumerable)e.NewValue);
            // The refresh waits for the template; before it is applied only the row data is
            // loaded.
            if (dataGrid._templateApplied)
            {
              dataGrid.ReactToItemsSourceChange();
            }
          }
        }
        else
        {
          dataGrid._collectionView = null;
          dataGrid.LoadRows((IEnumerable)e.NewValue);
          if (dataGrid._templateApplied)
          {
            dataGrid.ReactToItemsSourceChange();
          }
        }
      }
      else
      {
        dataGrid._collectionView = null;
        dataGrid.LoadRows((IEnumerable)e.NewValue);
        if (dataGrid._templateApplied)
        {
          dataGrid.ReactToItemsSourceChange();
        }
      }      

      // Subscribing to the new source routes its later Add, Remove and Reset notifications through
      // OnItemsSourceCollectionChanged.
      if (dataGrid._itemsSourceEnumerable != null && dataGrid._itemsSourceEnumerable is INotifyCollectionChanged)
      {                     
        ((INotifyCollectionChanged)dataGrid._itemsSourceEnumerable).CollectionChanged += dataGrid.OnItemsSourceCollectionChanged;
      }      

    }   

    /// <summary>
    /// Reset reloads every row from the stored source, Remove and Add update row by row, and any
    /// other action, such as Replace or Move, only triggers the refresh at the end.
    /// </summary>
    private void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      if (e.Action == NotifyCollectionChangedAction.Reset)
      {
        IPagedCollectionView view = _itemsSourceEnumerable as IPagedCollectionView;
        // A paged view reports a negative TotalItemCount while its total is unknown; only a known
        // total hides the loading indicator and copies record count, page size and page index into
        // the grid.
        if (view != null && view.TotalItemCount >= 0)
        {
          this.HideLoading();
          this.RecordCount = view.TotalItemCount;
          this.PageSize = view.PageSize;
          this._currentPageIndex = view.PageIndex;
        }
        this.LoadRows(_itemsSourceEnumerable);
      }
      else if (e.Action == NotifyCollectionChangedAction.Remove)
      {
        foreach (object oItem in e.OldItems)
        {
          this.DeleteRow(oItem);
        }
      }
      else if (e.Action == NotifyCollectionChangedAction.Add)
      {
        foreach (object oItem in e.NewItems)
        {
          this.AddRow(oItem);
        }
      }
      // The display refresh runs only after the template is applied and while the control is
      // enabled; the row data above is updated in any case.
      if (_templateApplied)
      {
        if (this.IsEnabled)
          this.ReactToItemsSourceChange();
      }
    }

    private static void OnPagerInfoTemplatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      DataGrid dataGrid = (DataGrid)d;
      if (dataGrid._templateApplied)
        dataGrid.UpdateFooterInfo();
    }

    private static void OnRowDetailsTemplatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      DataGrid dataGrid = (DataGrid)d;
      if (dataGrid._templateApplied)
        dataGrid.Render();
    }

    private static void OnRowHeaderStylePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      DataGrid dataGrid = (DataGrid)d;
      if (dataGrid._templateApplied)
        dataGrid.UpdateHeaderInfo();
    }    

    private static void OnRowStylePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      DataGrid dataGrid = (DataGrid)d;
      if (dataGrid._templateApplied)
        dataGrid.Render();
    }

    private static void OnVerticalScrollBarVisibilityPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      DataGrid dataGrid = (DataGrid)d;
      // This callback waits for _rendered rather than _templateApplied, and refreshes the column
      // headings together with the scrollbar.
      if (dataGrid._rendered)
      {
        dataGrid.UpdateVerticalScrollbar();
        dataGrid.RenderColumnHeadings();
      }
    } 

    private static void OnThemePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      Theme theme = (Theme)e.NewValue;
      DataGrid dataGrid = (DataGrid)d;

      // A null theme, or one without a Source, leaves all current styles unchanged. Otherwise
      // every part style is replaced from the theme, and the grid's own Style is set last.
      if (theme != null && theme.Source != null)
      {
        dataGrid.CellStyle = (Style)Theming.GetResource(theme, typeof(DataGridCell));
        dataGrid.ColumnHeaderStyle = (Style)Theming.GetResource(theme, typeof(DataGridColumnHeader));
        dataGrid.ColumnDragElementStyle = (Style)Theming.GetResource(theme, typeof(DataGridColumnDragElement));
        dataGrid.ColumnFilterHeaderStyle = (Style)Theming.GetResource(theme, typeof(DataGridColumnFilterHeader));
        dataGrid.ColumnResizeElementStyle = (Style)Theming.GetResource(theme, typeof(DataGridColumnResizeElement));
        dataGrid.GroupBoxSeparatorStyle = (Style)Theming.GetResource(theme, typeof(DataGridGroupBoxSeparator));
        dataGrid.GroupBoxStyle = (Style)Theming.GetResource(theme, typeof(DataGridGroupBox));
        dataGrid.GroupStyle = (Style)Theming.GetResource(theme, typeof(DataGridGroup));
        dataGrid.RowStyle = (Style)Theming.GetResource(theme, typeof(DataGridRow));
        dataGrid.Style = (Style)Theming.GetResource(theme, typeof(DataGrid));
      }
    }   
    
    /* END PROPERTIES */

    /*----------------------------------------------------------------------------*/

    /* BEGIN PRIVATE INSTANCE METHODS */

    internal int GetColumnDisplayIndex(DataGridColumn oColumn)
    {
      // The display index is the column's position in _displayColumns, which can differ from its
      // position in Columns.
      return _displayColumns.IndexOf(oColumn);
    }

    internal void SetColumnDisplayIndex(DataGridColumn oColumn, int iNewIndex)
    {
      // iNewIndex is a position counted before the column is removed. Moving right, the removal
      // shifts the later columns left by one, hence the decrement. Example: [A,B,C,D], moving A to
      // 3 removes it to give [B,C,D], inserts at 2 and gives [B,C,A,D], so A lands before the
      // column that was at 3.
      int iOldIndex = _displayColumns.IndexOf(oColumn);
      _displayColumns.RemoveAt(iOldIndex);
      if (iOldIndex < iNewIndex)
        iNewIndex--;
      _displayColumns.Insert(iNewIndex, oColumn);
      if (_columnHeadings != null)
      {
        // Each header and filter header is moved to its column's DisplayIndex. Only column headers
        // also copy their column's width into that grid column definition.
        for (int i = 0; i < _columnHeadings.Children.Count; i++)
        {
          if (_columnHeadings.Children[i] is DataGridColumnHeader)
          {
            DataGridColumnHeader header = (DataGridColumnHeader)_columnHeadings.Children[i];
            int newDisplayIndex = header.OwningColumn.DisplayIndex;
            _columnHeadings.ColumnDefinitions[newDisplayIndex].Width = header.OwningColumn.Width;
            header.SetValue(Grid.ColumnProperty, newDisplayIndex);
          }
          else if (_columnHeadings.Children[i] is DataGridColumnFilterHeader)
          {
            DataGridColumnFilterHeader header = (DataGridColumnFilterHeader)_columnHeadings.Children[i];
            int newDisplayIndex = header.OwningColumn.DisplayIndex;
            header.SetValue(Grid.ColumnProperty, newDisplayIndex);
          }
        }
      }
      _columnHeadings.UpdateLayout();

    }

    /// <summary>
    /// Every column header is collapsed first. Then one grid column definition is made per
    /// displayed column, in display order, and only those headers are shown again, so headers of
    /// columns outside _displayColumns stay hidden.
    /// </summary>
    internal void UpdateColumnHeadings()
    {
      if (_columnHeadings != null)
      {
        _columnHeadings.ColumnDefinitions.Clear();
        foreach (DataGridColumn oColumn in _columns)
        {
          if (oColumn._header != null)
          {
            oColumn._header.Visibility = Visibility.Collapsed;
          }
        }
        foreach (DataGridColumn oColumn in _displayColumns)
        {          
          _columnHeadings.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition());
          int iIndex = _columnHeadings.ColumnDefinitions.Count - 1;
          _columnHeadings.ColumnDefinitions[iIndex].Width = oColumn.Width;
          if (oColumn._header != null)
          {
            oColumn._header.SetValue(Grid.ColumnProperty, iIndex);
            oColumn._header.Visibility = Visibility.Visible;
          }          
        }
      }
    }

    /// <summary>
    /// Spreads diff pixels over the resizable columns from iStartDisplayIndex onward, in proportion
    /// to their current rendered widths. Example: resizable widths 100 and 300 with diff 40 give a
    /// sum of 400, fractions 0.25 and 0.75, and new widths 110 and 330. A negative diff shrinks
    /// them the same way.
    /// </summary>
    internal void DistributeWidth(int iStartDisplayIndex, double diff)
    {
      // find the sum of the widths of the remaining columns
      double dSumOfWidths = 0;
      for (int i = iStartDisplayIndex; i < _displayColumns.Count; i++)
      {
        if (_displayColumns[i].AllowResizing)
        {
          dSumOfWidths += _displayColumns[i]._header.ActualWidth;
        }
      }

      // multiply each of the columns widths by a fraction to fill out the gap
      List<double> newWidths = new List<double>();
      for (int i = iStartDisplayIndex; i < _displayColumns.Count; i++)
      {
        double w = _displayColumns[i]._header.ActualWidth;
        if (_displayColumns[i].AllowResizing)
        {
          double fraction = w / dSumOfWidths;
          double adjustment = diff * fraction;
          newWidths.Add(w + adjustment);
        }
        else
        {
          // -1 marks a column that is not resizable, so the loop below leaves its width as it is
          // and newWidths stays aligned with the display positions.
          newWidths.Add(-1);
        }
      }

      // changing widths before they are calculated would confuse the width distribution
      for (int i = iStartDisplayIndex; i < _displayColumns.Count; i++)
      {
        double width = newWidths[i - iStartDisplayIndex];
        if (width >= 0)
        {
          SetColumnWidth(_displayColumns[i], width, GridUnitType.Pixel);
        }
      }
    }
    
    /// <summary>
    /// Values are compared by their string form, so 1 and "1" count as the same; two nulls are the
    /// same, and a null never matches a non-null value.
    /// </summary>
    private bool AreObjectsSame(object a, object b)
    {
      if (a == null && b == null)
        return true;
      return (a != null && b != null && a.ToString() == b.ToString());
    }

    /// <summary>
    /// Closes the drop indicator popup and stops the storyboard stored under the "Animation" key in
    /// its template's resources.
    /// </summary>
    internal void ColumnDropHide()
    {
      if (_columnDropPopup != null)
      {
        _columnDropPopup.IsOpen = false;
        FrameworkElement oTemplate = _columnDropPopup.Child as FrameworkElement;
        if (oTemplate != null && oTemplate.Resources.Contains("Animation"))
        {
          Storyboard oStoryboard = oTemplate.Resources["Animation"] as Storyboard;
          if (oStoryboard != null)
          {
            oStoryboard.Stop();
          }
        }
      }
    }

    /// <summary>
    /// Places the popup over the left edge of the target column's header: centred horizontally on
    /// that edge and centred vertically on the header.
    /// </summary>
    internal void ColumnDropShow(DataGridColumn oColumn)
    {
      if (_columnDropPopup != null)
      {
        DataGridColumnHeader oHeader = oColumn._header;
        FrameworkElement oTemplate = _columnDropPopup.Child as FrameworkElement;
        if (oHeader != null && oTemplate != null)
        {
          // update the DataContext so the template has the correct height
          oTemplate.DataContext = oHeader.ActualHeight;
          Rect layoutSlot = LayoutInformation.GetLayoutSlot(oTemplate);
          // Example: a template slot 40 high over a 30-high header gives 5, so the popup starts 5
          // pixels above the header top and extends 5 below it.
          double templateTopMarginVerticalOffset = (layoutSlot.Height - oHeader.ActualHeight) / 2;
          // Half the template width, rounded up, shifts the popup left so it straddles the
          // header's left edge; a width of 11 shifts it by 6.
          double templateTopMarginHorizontalOffset = Math.Ceiling(layoutSlot.Width / 2);
          double targetLocationTop = 0;
          double targetLocationLeft = 0;
          GeneralTransform trans = oHeader.TransformToVisual(_columnDropPopup.Parent as UIElement);
          Point position = trans.Transform(new Point(0, 0));
          targetLocationTop = position.Y;
          targetLocationLeft = position.X;
          _columnDropPopup.VerticalOffset = targetLocationTop - templateTopMarginVerticalOffset;
          _columnDropPopup.HorizontalOffset = targetLocationLeft - templateTopMarginHorizontalOffset;
          _columnDropPopup.IsOpen = true;
          // The Tag records the target column so ColumnDropWhichIsVisible can report it while the
          // popup is open.
          _columnDropPopup.Tag = oColumn;

          // start animation
          if (oTemplate.Resources.Contains("Animation"))
          {
            Storyboard oStoryboard = oTemplate.Resources["Animation"] as Storyboard;
            if (oStoryboard != null)
            {
              oStoryboard.Begin();
            }
          }
        }
      }
    }

    internal DataGridColumn ColumnDropWhichIsVisible()
    {
      // Returns the column stored by ColumnDropShow only while the popup is open; null otherwise.
      if (_columnDropPopup != null && _columnDropPopup.IsOpen)
        return (DataGridColumn)_columnDropPopup.Tag;
      return null;
    }

    /// <summary>
    /// Appends one entry to the flat group index: a header line when bHeader is true, otherwise the
    /// row at position iSkip within the group.
    /// </summary>
    private void IndexClientGroupsIncrementOffset(DataGridGroup oGroup, int iSkip, int iGroupIndex, bool bHeader)
    {
      _groupAccessIndex.Add(new DataGridClientGroupIndexEntry()
      {
        StartGroup = oGroup,
        Skip = iSkip,
        GroupIndex = iGroupIndex,
        IsHeader = bHeader
      });
    }

    /// <summary>
    /// Builds the flat index depth first: each group gets a header entry; an expanded group then
    /// contributes its subgroups recursively or one entry per row. Collapsed groups add only their
    /// header. groupIndex is passed by value and grows only after top-level groups, so nested
    /// entries carry their top-level group's number. Example: an expanded first group with 3 rows
    /// and a collapsed second group give header 0, rows 0 to 2 in group 0, then header in group 1:
    /// five entries.
    /// </summary>
    private void IndexClientGroups(List<DataGridGroup> arGroups, int groupIndex)
    {
      foreach (DataGridGroup group in arGroups)
      {
        IndexClientGroupsIncrementOffset(group, 0, groupIndex, true);
        if (group != null && group.IsExpanded)
        {
          if (group.Groups.Count > 0)
          {
            IndexClientGroups(group.Groups, groupIndex);
          }
          else
          {
            for (int i = 0; i < group.RowIndices.Count; i++)
            {
              IndexClientGroupsIncrementOffset(group, i, groupIndex, false);
            }
          }
        }
        if (group == null || group.ParentGroup == null)
        {
          groupIndex++;
        }
      }
    }

    private void IndexClientGroups()
    {
      _groupAccessIndex = new List<DataGridClientGroupIndexEntry>();
      IndexClientGroups(_loadedGroups, 0);
      // RecordCount becomes the number of lines in the index, which counts group headers as well
      // as rows of expanded groups.
      RecordCount = _groupAccessIndex.Count;
    }

    /// <summary>
    /// Turns every displayed column that is not pixel-sized into a pixel width equal to its
    /// header's current rendered width. Columns without a header keep their width.
    /// </summary>
    internal void FixColumnWidths()
    {
      if (_columnHeadings != null && _displayColumns != null)
      {
        foreach (DataGridColumn oColumn in _displayColumns)
        {
          if (!oColumn.Width.IsAbsolute)
          {
            DataGridColumnHeader oHeader = oColumn._header;
            if (oHeader != null)
            {
              SetColumnWidth(oColumn, oHeader.ActualWidth, GridUnitType.Pixel);
            }
          }
        }
      }
    }

    /// <summary>
    /// Turns each resizable column into a star width weighted by its share of the heading area.
    /// Example: a 200-pixel header in an 800-pixel area becomes 0.25*. Since star weights are
    /// relative, the current proportions are kept as the grid resizes. Columns that are not
    /// resizable keep their width.
    /// </summary>
    internal void UnFixColumnWidths()
    {
      if (_columnHeadings != null && _displayColumns != null)
      {
        double totalWidth = _columnHeadings.ActualWidth;
        foreach (DataGridColumn oColumn in _displayColumns)
        {
          if (oColumn.AllowResizing)
          {
            DataGridColumnHeader oHeader = oColumn._header;
            if (oHeader != null)
            {
              SetColumnWidth(oColumn, oHeader.ActualWidth / totalWidth, GridUnitType.Star);
            }
          }
        }
      }
    }

    /// <summary>
    /// Creates one bound column per public property of the first item: a check box column for bool
    /// properties, a text column otherwise. Header and binding use the property name, and Normal
    /// resizing mode adds a fixed 150-pixel width. A null source, an empty one or a null first item
    /// leaves the columns untouched.
    /// </summary>
    internal void GenerateColumns(IEnumerable rows)
    {

      if (rows == null)
        return;
      IEnumerator oEnumerator = rows.GetEnumerator();
      // Reset is called so columns come from the first item; an enumerator that does not support
      // Reset, such as an iterator's or a query's, is new and so already at the first item.
      try { oEnumerator.Reset(); } catch (NotSupportedException) { }
      if (oEnumerator.MoveNext())
      {
        object oItem = oEnumerator.Current;
        if (oItem != null)
        {
          // A new collection replaces _columns before any columns are added, so the generated
          // columns are the only ones.
          _columns = new DataGridColumnCollection(this);

          PropertyInfo[] properties = oItem.GetType().GetProperties();
          DataGridBoundColumn oBoundColumn;


          foreach (PropertyInfo oProp in properties)
          {

            if (oProp.PropertyType == typeof(bool))
            {
              oBoundColumn = new DataGridCheckBoxColumn();
            }
            else
            {
              oBoundColumn = new DataGridTextColumn();
            }        

            if (ColumnResizingMode == DataGridColumnResizingMode.Normal)
            {
              oBoundColumn.Width = new GridLength(150, GridUnitType.Pixel);
            }
            oBoundColumn.Header = oProp.Name;
            oBoundColumn.Binding = new System.Windows.Data.Binding(oProp.Name);
            // A handler can inspect the proposed column, property name and type, and cancel to
            // skip that property.
            if (BeforeColumnAutoGenerated != null)
            {

              DataGridColumnAutoGeneratedCancelEventArgs e = new DataGridColumnAutoGeneratedCancelEventArgs(oBoundColumn, oProp.Name, oProp.PropertyType);
              BeforeColumnAutoGenerated(this, e);
              if (e.Cancel)
                continue; // Don't add the column
            }
            
            Columns.Add(oBoundColumn);
          }
        }
      }
    }
    /// <summary>
    /// With virtualization only realized rows in the panel are searched by their Index. In client
    /// mode without virtualization, index is a position in _loadedRows. Otherwise _loadedRows is
    /// searched by Index. If no row is found, the result is null.
    /// </summary>
    private DataGridRow GetRowFromIndex(int index)
    {
      if (EnableVirtualization)
      {
        if (_rows != null)
        {
          foreach (FrameworkElement oPanelRow in _rows.Children)
          {
            if ((oPanelRow is DataGridRow) && (oPanelRow as DataGridRow).Index == index)
            {
              return (oPanelRow as DataGridRow);
            }
          }
        }
      }
      else
      {
        if (RunningMode == DataGridRunningMode.Client)
        {
          if (_loadedRows.Count > index)
          {
            return _loadedRows[index];
          }
        }
        else
        {
          foreach (DataGridRow item in _loadedRows)
          {
            if (item.Index == index)
            {
              return item;
            }
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Collapses the template part that shows the header drop area and stops its "Animation"
    /// storyboard, the reverse of HeaderDropShow.
    /// </summary>
    internal void HeaderDropHide()
    {
      FrameworkElement dropsite = GetTemplateChild("DataGridHeaderDrop") as FrameworkElement;
      if (dropsite != null)
      {
        dropsite.Visibility = Visibility.Collapsed;
        if (dropsite.Resources.Contains("Animation"))
        {
          Storyboard oStoryboard = dropsite.Resources["Animation"] as Storyboard;
          if (oStoryboard != null)
          {
            oStoryboard.Stop();
          }
        }
      }
    }

    internal void HeaderDropShow()
    {
      FrameworkElement dropsite = GetTemplateChild("DataGridHeaderDrop") as FrameworkElement;
      if (dropsite != null)
      {
        dropsite.Visibility = Visibility.Visible;
        if (dropsite.Resources.Contains("Animation"))
        {
          Storyboard oStoryboard = dropsite.Resources["Animation"] as Storyboard;
          if (oStoryboard != null)
          {
            oStoryboard.Begin();
          }
        }
      }
    }

    /// <summary>
    /// Reports the visibility that HeaderDropShow and HeaderDropHide set on the same template part.
    /// </summary>
    internal bool HeaderDropIsVisible()
    {
      return ((FrameworkElement)GetTemplateChild("DataGridHeaderDrop")).Visibility == Visibility.Visible;
    }

    /// <summary>
    /// Points every column back at this grid, refreshes the header if the template is already
    /// applied, and only then sets _initialized.
    /// </summary>
    internal void Initialize()
    {
      for (int i = 0; i < Columns.Count; i++)
      {
        Columns[i].OwningGrid = this;
      }

      if (_templateApplied)
      {
        UpdateHeaderInfo();
      }
      _initialized = true;
    }

    internal bool AreFiltersPassedByObject(object dataItem)
    {
      return AreFiltersPassedByObject(this.Filters, dataItem);
    }

    /// <summary>
    /// All conditions must pass and the first failure ends the check; an empty collection passes
    /// every item.
    /// </summary>
    internal bool AreFiltersPassedByObject(DataGridDataConditionCollection arConditions, object dataItem)
    {
      foreach (DataGridDataCondition oCondition in arConditions)
      {
        if (!IsFilterPassedByObject(oCondition, dataItem))
          return false;
      }
      return true;
    }

    internal bool AreFiltersPassedByRow(DataGridRow oRow)
    {
      return AreFiltersPassedByRow(this.Filters, oRow);
    }

    /// <summary>
    /// This is the row-based counterpart: it applies the same all-must-pass rule to cell values
    /// instead of properties.
    /// </summary>
    internal bool AreFiltersPassedByRow(DataGridDataConditionCollection arConditions, DataGridRow oRow)
    {

      foreach (DataGridDataCondition oCondition in arConditions)
      {
        if (!IsFilterPassedByRow(oCondition, oRow))
          return false;
      }
      return true;
    }

    internal bool IsConditionSatisfiedByValue(DataGridDataCondition oCondition, object cellValue)
    {
      // A string filter value is converted to the cell's type when the cell holds an int or a
      // DateTime: an empty string becomes 0 for int cells, and text that does not parse stays a
      // string.
      object datafieldValue = oCondition.DataFieldValue;
      if (cellValue is int && datafieldValue is string)
      {
        if ((string)datafieldValue == "")
        {
          datafieldValue = 0;
        }
        else
        {
          int outInt;
          if (Int32.TryParse((string)datafieldValue, out outInt))
          {
            datafieldValue = outInt;
          }
        }
      }
      else if (cellValue is DateTime && datafieldValue is string)
      {
        DateTime outDate;
        if (DateTime.TryParse((string)datafieldValue, out outDate))
        {
          datafieldValue = outDate;
        }
      }

      bool match = false;
      switch (oCondition.Operand)
      {
        // The four text operands compare lower-cased string forms, so matching ignores case; a
        // null cell converts to an empty string. Example: cell 42 with value "42" is Equals.
        case DataGridDataConditionOperand.Equals:
          match = Convert.ToString(cellValue).ToLower() == Convert.ToString(datafieldValue).ToLower();
          break;
        case DataGridDataConditionOperand.NotEqualTo:
          match = Convert.ToString(cellValue).ToLower() != Convert.ToString(datafieldValue).ToLower();
          break;
        case DataGridDataConditionOperand.StartsWith:
          match = Convert.ToString(cellValue).ToLower().StartsWith(Convert.ToString(datafieldValue).ToLower());
          break;
        case DataGridDataConditionOperand.Contains:
          match = Convert.ToString(cellValue).ToLower().Contains(Convert.ToString(datafieldValue).ToLower());
          break;
        // In tests the unconverted DataFieldValue as a list; a value that is not a list never
        // matches.
        case DataGridDataConditionOperand.In:
          if (oCondition.DataFieldValue is IList)
          {
            match = ((IList)oCondition.DataFieldValue).Contains(cellValue);
          }
          break;
        // NotIn passes everything when the value is not a list.
        case DataGridDataConditionOperand.NotIn:
          if (datafieldValue is IList)
          {
            match = !((IList)oCondition.DataFieldValue).Contains(cellValue);
          }
          else
          {
            match = true;
          }
          break;
        // The ordering operands need a comparable, non-null cell and fail otherwise. Thanks to the
        // conversion above, cell 7 with value "5" compares 7 to 5 and passes GreaterThan.
        case DataGridDataConditionOperand.GreaterThan:
          if (cellValue is IComparable && cellValue != null)
          {
            match = ((IComparable)cellValue).CompareTo(datafieldValue) > 0;
          }
          break;
        case DataGridDataConditionOperand.GreaterThanOrEqual:
          if (cellValue is IComparable && cellValue != null)
          {
            match = ((IComparable)cellValue).CompareTo(datafieldValue) >= 0;
          }
          break;
        case DataGridDataConditionOperand.LessThan:
          if (cellValue is IComparable && cellValue != null)
          {
            match = ((IComparable)cellValue).CompareTo(datafieldValue) < 0;
          }
          break;
        case DataGridDataConditionOperand.LessThanOrEqual:
          if (cellValue is IComparable && cellValue != null)
          {
            match = ((IComparable)cellValue).CompareTo(datafieldValue) <= 0;
          }
          break;
        // Any other operand is rejected by throwing, so a new operand must be added here before it
        // can be used client-side.
        default:
          throw new NotImplementedException("Filter operand " + oCondition.Operand + " is not yet supported on the client.");
      }
      return match;
    }

    internal bool IsFilterPassedByObject(DataGridDataCondition oCondition, object dataItem)
    {
      // The cell value is read by reflection from the property named by DataFieldName.
      PropertyInfo oPropInfo = dataItem.GetType().GetProperty(oCondition.DataFieldName);
      object cellValue = oPropInfo.GetValue(dataItem, null);

      bool match = IsConditionSatisfiedByValue(oCondition, cellValue);

      // work through compound conditions
      if (oCondition is DataGridCompoundDataCondition && (oCondition as DataGridCompoundDataCondition).CompoundCondition != null)
      {
        if ((oCondition as DataGridCompoundDataCondition).CompoundOperator == DataGridDataConditionLogicalOperator.And)
        {
          match = match && IsFilterPassedByObject((oCondition as DataGridCompoundDataCondition).CompoundCondition, dataItem);
        }
        else
        {
          match = match || IsFilterPassedByObject((oCondition as DataGridCompoundDataCondition).CompoundCondition, dataItem);
        }
      }

      return match;
    }

    internal bool IsFilterPassedByRow(DataGridDataCondition oCondition, DataGridRow oRow)
    {
      // The column is looked up by DataFieldName, and its Index picks the cell in the row.
      object cellValue = oRow.Cells[Columns[oCondition.DataFieldName].Index].Value;

      bool match = IsConditionSatisfiedByValue(oCondition, cellValue);

      // work through compound conditions
      if (oCondition is DataGridCompoundDataCondition && (oCondition as DataGridCompoundDataCondition).CompoundCondition != null)
      {
        if ((oCondition as DataGridCompoundDataCondition).CompoundOperator == DataGridDataConditionLogicalOperator.And)
        {
          match = match && IsFilterPassedByRow((oCondition as DataGridCompoundDataCondition).CompoundCondition, oRow);
        }
        else
        {
          match = match || IsFilterPassedByRow((oCondition as DataGridCompoundDataCondition).CompoundCondition, oRow);
        }
      }

      return match;
    }

    internal bool IsRowSelected(DataGridRow row)
    {
      // Selection is tracked by row Index, not by display position.
      return SelectedIndices.Contains(row.Index);
    }

    internal bool IsRowVisible(DataGridRow row)
    {
      // Outside client mode every row counts as visible. In client mode a row is visible only on
      // the current page: page 2 with 10 rows per page shows indices 20 to 29.
      return RunningMode != DataGridRunningMode.Client || (row.Index >= (CurrentPageIndex * PageSize) && row.Index < ((CurrentPageIndex + 1) * PageSize));
    }

    internal void KeyboardNavigateTo(int displayIndex)
    {
      // In client mode displayIndex must lie within _displayRows and selects the row at that
      // display position by its Index. In callback mode only the upper bound against RecordCount
      // is checked and the index is used directly. In any other mode nothing happens.
      if ((RunningMode == DataGridRunningMode.Client && (displayIndex < _displayRows.Count && displayIndex >= 0)) ||
          (RunningMode == DataGridRunningMode.Callback && displayIndex < RecordCount))
      {
        SelectRow(RunningMode != DataGridRunningMode.Client ? displayIndex : _displayRows[displayIndex].Index);
        // The next key moves on from the selected row, not from the cell clicked before.
        SetCurrentCell(null);
        if (_verticalScrollBar != null && _verticalScrollBar.Visibility == Visibility.Visible)
        {
          // Live scrolling always scrolls to the target. Otherwise the view scrolls only when the
          // target lies outside the window from RecordOffset to RecordOffset + PageSize - 1.
          if (VerticalScrollMode == DataGridVerticalScrollMode.Live)
          {
            ScrollTo(displayIndex);
          }
          else if (displayIndex < RecordOffset)
          {
            ScrollTo(displayIndex);
          }
          else if (displayIndex >= RecordOffset + PageSize)
          {
            // Moving below the window scrolls so the target ends up as the bottom row rather than
            // the top.
            ScrollTo(displayIndex - PageSize + 1);
          }
        }
        else
        {
          // Without a visible scrollbar, navigation pages instead: index 25 with page size 10
          // gives page 2, and the page reloads only when it differs from the current page.
          int iPageIndex = (int)Math.Floor((double)displayIndex / (double)PageSize);
          if (iPageIndex != _currentPageIndex)
          {
            _currentPageIndex = iPageIndex;
            this.ReactToPageChange();
          }
        }
      }

    }

    /// <summary>
    /// Groups the rows or items of one level by the grouping column at that depth; the root has
    /// depth 0. Only neighbouring items are compared, so the source must already be ordered by that
    /// value: values A, A, B, A give three groups and a return of 3. The return value counts the
    /// groups made at this level.
    /// </summary>
    internal int LoadGroups(DataGridGroup oParentGroup)
    {
      int iCurrentDepth = oParentGroup == null ? 0 : oParentGroup.Depth + 1;
      if (Groupings.Count < iCurrentDepth)
        return 0;
      DataGridColumn oGroupingByColumn = Groupings[iCurrentDepth].Column;

      int rowCount = 0;
      List<DataGridGroup> newGroups = oParentGroup != null ? oParentGroup.Groups : _loadedGroups;
      newGroups.Clear();
      // At the root the source is the item list under virtualization, otherwise the displayed
      // rows; below it, the parent group's Items or Rows.
      IList rows = oParentGroup == null ? (EnableVirtualization ? _itemsList : (IList)_displayRows) : (EnableVirtualization ? oParentGroup.Items : oParentGroup.Rows);
      // The marker is a fresh Guid, which is never null, so the first item starts a group even
      // when its value is null.
      object groupValue = Guid.NewGuid();
      DataGridGroup lastGroup = null;
      foreach (object oItem in rows)
      {
        string cellValue = null;
        if (oItem is DataGridRow)
        {
          if ((oItem as DataGridRow).Cells.Count > 0)
          {
            // Row values come from the cell text at the grouping column. Rows without cells keep a
            // null value and group together.
            cellValue = (oItem as DataGridRow).Cells[oGroupingByColumn.Index].Text;
          }
        }
        else
        {
          PropertyInfo oPropInfo = oItem.GetType().GetProperty(oGroupingByColumn.ColumnName);
          cellValue = Convert.ToString(oPropInfo.GetValue(oItem, null));
        }

        if (!AreObjectsSame(groupValue, cellValue))
        {
          groupValue = cellValue;
          rowCount++;
          // GroupLoaded is raised for each group when the next one starts, and for the last one
          // after the loop.
          if (lastGroup != null && _groupLoaded != null)
          {
            _groupLoaded(this, new DataGridGroupEventArgs(lastGroup));
          }

          lastGroup = new DataGridGroup(this, oParentGroup, oGroupingByColumn, cellValue);
          newGroups.Add(lastGroup);
        }
        if (oItem is DataGridRow)
        {
          // RowIndices stores the row's position in _loadedRows, or for data items their position
          // in the items source list.
          lastGroup.RowIndices.Add(_loadedRows.IndexOf(oItem as DataGridRow));
        }
        else
        {
          lastGroup.RowIndices.Add((_itemsSourceEnumerable as IList).IndexOf(oItem));
        }
      }
      if (lastGroup != null && _groupLoaded != null)
      {
        _groupLoaded(this, new DataGridGroupEventArgs(lastGroup));
      }
      // work recursively to further load subgroups
      if (Groupings.Count > iCurrentDepth + 1)
      {
        foreach (DataGridGroup oGroup in newGroups)
        {
          this.LoadGroups(oGroup);
        }
      }
      return rowCount;
    }

    internal int LoadGroups()
    {
      // With no groupings the group list is emptied and, in client mode, RecordCount falls back to
      // the item or row count.
      if (Groupings.Count == 0)
      {
        _loadedGroups.Clear();
        if (RunningMode == DataGridRunningMode.Client)
        {
          if (EnableVirtualization)
            RecordCount = _itemsList.Count;
          else
            RecordCount = _loadedRows.Count;
        }
        return 0;
      }

      int rowCount = LoadGroups(null);

      // In client ConstantRows mode the flat header-and-row index is rebuilt, which overwrites
      // RecordCount with the number of lines.
      if (RunningMode == DataGridRunningMode.Client && GroupingMode == DataGridGroupingMode.ConstantRows)
      {
        IndexClientGroups();
      }
      return rowCount;
    }

    internal void LoadRows(IEnumerable rows)
    {
      // Passes null as the second argument of the two-argument overload.
      LoadRows(rows, null);
    }

    /* END PRIVATE INSTANCE METHODS */
  }  
}
