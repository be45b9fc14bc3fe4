using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ComponentArt.Silverlight.UI.Utils;

namespace ComponentArt.Silverlight.UI.Data
{
	/// <summary>
	/// A DataGridGroup is a visual element that sits somewhere in the
	/// Element tree below the header and to the right of a DataGrid and renders
	/// a grouped portion of data.
	/// </summary>
	public class DataGridGroup : Control
	{
		private Panel _rows;
		private Panel _element;
		internal object _precedingGroupValue;
		internal object[] _delayedRenderParams;
		private List<int> _rowIndices;

		/// <summary>
		/// Created lazily so that a group with no rows never allocates a list. Each entry indexes
		/// into the grid's item source or its loaded rows.
		/// </summary>
		internal List<int> RowIndices
		{
			get {
				if (_rowIndices == null) {
					_rowIndices = new List<int>();
				}
				return _rowIndices;
			}
		}

		/// <summary>
		/// Counts the rendered lines this group takes up: its own header plus all the lines inside
		/// it when expanded. For example, an expanded group with 3 rows gives 4, and an expanded
		/// group holding two collapsed subgroups gives 3.
		/// </summary>
		internal int RenderCount
		{
			get {
				if (!IsExpanded) {
					return 1;
				}
				else if (Groups.Count > 0) {
					int iCount = 1;
					foreach (DataGridGroup g in Groups ) {
						iCount += g.RenderCount;
					}
					return iCount;
				}
				else {
					return RowIndices.Count + 1;
				}
			}
		}

		/// <summary>
		/// Adds up the Indent of every ancestor, not this group's own Indent. For example, two
		/// ancestors with Indent 20 each give 40.
		/// </summary>
		internal double TotalIndent
		{
			get
			{
				if (ParentGroup != null)
				{
					return (ParentGroup.Indent.Value + ParentGroup.TotalIndent);
				}
				else
				{
					return 0;
				}
			}
		}

		/// <summary>
		/// Gets or sets the depth of this group (root level group, first level groups, etc.)
		/// </summary>
		public int Depth { get; set; }
		/// <summary>
		/// Gets or sets a value indicating if this group is expanded.
		/// </summary>
		public bool IsExpanded { get; set; }
		/// <summary>
		/// Gets or sets a value indicating if the rows for this group have been fetched from storage.
		/// </summary>
		public bool IsLoaded { get; set; }

		/// <summary>
		/// Identifies the Field dependency property.
		/// </summary>
		public static readonly DependencyProperty FieldProperty =
			DependencyProperty.Register(
				"Field",
				typeof(string),
				typeof(DataGridGroup),
				new PropertyMetadata(""));
		/// <summary>
		/// Gets or sets the column name for the grouping that created this group.
		/// </summary>
		public string Field
		{
			get { return (string)GetValue(FieldProperty); }
			set { SetValue(FieldProperty, value); }
		}

		/// <summary>
		/// Gets or sets the column for the grouping that created this group.
		/// </summary>
		public DataGridColumn GroupColumn { get; set; }

		private List<DataGridGroup> _groups;
		/// <summary>
		/// Gets or sets a list of DataGridGroup objects that happen to be inside this group.
		/// </summary>
		public List<DataGridGroup> Groups
		{
			get
			{
				if (_groups == null)
				{
					_groups = new List<DataGridGroup>();
				}
				return _groups;
			}
		}

		/// <summary>
		/// Identifies the Indent dependency property.
		/// </summary>
		public static readonly DependencyProperty IndentProperty =
			DependencyProperty.Register(
				"Indent",
				typeof(GridLength),
				typeof(DataGridGroup),
				new PropertyMetadata(new PropertyChangedCallback(OnIndentPropertyChanged)));

		/// <summary>
		/// Gets or sets the Indent dependency property.
		/// </summary>
		public GridLength Indent
		{
			get
			{
				return (GridLength)GetValue(IndentProperty);
			}

			set
			{
				SetValue(IndentProperty, value);
			}
		}
		/// <summary>
		/// Gets the data items that are inside this group.
		/// </summary>
		public List<object> Items
		{
			get
			{
				List<object> lRows = new List<object>();
				foreach (int iRowIndex in this.RowIndices)
				{
					// With virtualization on and a list source, items are read by index from the
					// source. Otherwise they come from the loaded rows. Indices past the end are
					// skipped silently.
					if (this.OwningGrid.EnableVirtualization && this.OwningGrid._itemsSourceEnumerable is System.Collections.IList)
					{
						if ((this.OwningGrid._itemsSourceEnumerable as System.Collections.IList).Count > iRowIndex)
						{
							lRows.Add((this.OwningGrid._itemsSourceEnumerable as System.Collections.IList)[iRowIndex]);
						}
					}
					else
					{
						if (this.OwningGrid._loadedRows.Count > iRowIndex)
						{
							lRows.Add(this.OwningGrid._loadedRows[iRowIndex].DataContext);
						}
					}
				}
				return lRows;
			}
		}

		/// <summary>
		/// Gets the group's owning DataGrid.
		/// </summary>
		public DataGrid OwningGrid { get; set; }

		/// <summary>
		/// Gets the group that owns this group. If this is a rootgroup, the value is null.
		/// </summary>
		public DataGridGroup ParentGroup { get; set; }

		/// <summary>
		/// Gets a DataGridRows for the DataGridItems that are inside this group.
		/// </summary>
		public List<DataGridRow> Rows
		{
			get
			{
				List<DataGridRow> lRows = new List<DataGridRow>();
				foreach (int iRowIndex in this.RowIndices)
				{
					if (this.OwningGrid.EnableVirtualization && this.OwningGrid._itemsSourceEnumerable is System.Collections.IList)
					{
						if ((this.OwningGrid._itemsSourceEnumerable as System.Collections.IList).Count > iRowIndex)
						{
							// In virtual mode each call builds new, unrendered row objects, so
							// repeated calls do not return the same instances.
							lRows.Add(new DataGridRow(this.OwningGrid) { DataContext = (this.OwningGrid._itemsSourceEnumerable as System.Collections.IList)[iRowIndex] });
						}
					}
					else
					{
						if (this.OwningGrid._loadedRows.Count > iRowIndex)
						{
							lRows.Add(this.OwningGrid._loadedRows[iRowIndex]);
						}
					}
				}
				return lRows;
			}
		}

		/// <summary>
		/// Identifies the Value dependency property.
		/// </summary>
		public static readonly DependencyProperty ValueProperty =
			DependencyProperty.Register(
				"Value",
				typeof(object),
				typeof(DataGridGroup),
				new PropertyMetadata(null));

		/// <summary>
		/// Gets or sets the value that determined the placing of this group.
		/// </summary>
		public object Value
		{
			get { return GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		/// <summary>
		/// Identifies the ValueText dependency property.
		/// </summary>
		public static readonly DependencyProperty ValueTextProperty =
			DependencyProperty.Register(
				"ValueText",
				typeof(object),
				typeof(DataGridGroup),
				new PropertyMetadata(""));
		/// <summary>
		/// Gets or sets a string representation of the value that determined the placing of this group.
		/// </summary>
		public string ValueText
		{
			get { return (string)GetValue(ValueTextProperty); }
			set { SetValue(ValueTextProperty, value); }
		}

		/// <summary>
		/// Initializes a new instance of the DataGridGroup class.
		/// </summary>
		/// <param name="oOwningGrid">The DataGrid this group is in.</param>
		/// <param name="oParentGroup">The DataGridGroup that will contain this group.</param>
		/// <param name="oColumn">The column this groupings groups by.</param>
		/// <param name="oGroupValue">The value that group is based on.</param>
		public DataGridGroup(DataGrid oOwningGrid, DataGridGroup oParentGroup, DataGridColumn oColumn, object oGroupValue)
		{
			OwningGrid = oOwningGrid;
			GroupColumn = oColumn;
			if (oOwningGrid.GroupStyle != null)
			{
				this.Style = oOwningGrid.GroupStyle;
			}
			Field = oColumn.ColumnName;
			ParentGroup = oParentGroup;
			// Depth is 0 for a root group and one more than the parent's depth for each level
			// below.
			Depth = (ParentGroup == null) ? 0 : ParentGroup.Depth + 1;
			// Indent is copied from the grid when the group is built, so later changes to the
			// grid's indent do not reach existing groups.
			Indent = oOwningGrid.Indent;
			Value = oGroupValue;
			// A null group value shows as empty text instead of throwing.
			ValueText = (oGroupValue == null) ? "" : oGroupValue.ToString();
			IsExpanded = oOwningGrid.PreExpandGroups;
			this.DefaultStyleKey = typeof(DataGridGroup);
		}

		private static void OnIndentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			DataGridGroup oGroup = (DataGridGroup)d;
			// The width is changed only after the template's two-column root grid has been found,
			// so a change made before the template is applied is picked up in OnApplyTemplate
			// instead.
			if (oGroup._element != null && oGroup._element is Grid && (oGroup._element as Grid).ColumnDefinitions.Count == 2)
			{
				(oGroup._element as Grid).ColumnDefinitions[0].Width = (GridLength)e.NewValue;
			}
		}

        internal int _renderIndex = -1;

		/// <summary>
		/// Responds to control creation. Do not call directly.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// Hook up expand/collapse buttons
			Button oExpand = (Button)this.GetTemplateChild("ExpandButton");
			oExpand.Click += new RoutedEventHandler(ExpandCollapseButton_Click);
			Button oCollapse = (Button)this.GetTemplateChild("CollapseButton");
			oCollapse.Click += new RoutedEventHandler(ExpandCollapseButton_Click);
			// Set initial indentation of the group
			_element = (Panel)GetTemplateChild("RootElement");
			(_element as Grid).ColumnDefinitions[0].Width = this.Indent;
			if (OwningGrid.GroupHeadingTemplate != null) {
				Panel oHeadingContent = (Panel)this.GetTemplateChild("GroupHeadingContent");
				if (oHeadingContent != null) {
					oHeadingContent.Children.Clear();
					FrameworkElement oElement = (FrameworkElement)OwningGrid.GroupHeadingTemplate.LoadContent();
					oElement.DataContext = new DataGridGroupDataContext(this, GroupColumn, Value);
					oHeadingContent.Children.Add(oElement);
				}
			}
			// Replays a Render call that came in before the template existed, then clears it so it
			// is not run again.
			if (this._delayedRenderParams != null) {
				this.Render((DataGridGroup)this._delayedRenderParams[0], (int)this._delayedRenderParams[1], (int)this._delayedRenderParams[2]);
				this._delayedRenderParams = null;
			}
		}

		private void ExpandCollapseButton_Click(object sender, RoutedEventArgs e)
		{
			Button oClicked = (Button)sender;
			OwningGrid.ToggleGroupExpand(this);
		}

		internal void AdjustSize()
		{
			if (_element != null)
			{
				// The header spans the data width minus the ancestors' indent; the rows area below
				// is narrower by this group's own indent as well.
				_element.Width = this.OwningGrid._totalDataWidth - this.TotalIndent;
			}
			if (_rows != null)
			{
				_rows.Width = this.OwningGrid._totalDataWidth - this.TotalIndent - this.Indent.Value;
				foreach (FrameworkElement oRow in _rows.Children)
				{
					if (oRow is DataGridRow)
					(oRow as DataGridRow).AdjustSize();
				}
			}
		}

		internal void Clean()
		{
			StackPanel oRows = (StackPanel)this.GetTemplateChild("GroupRows");
			if (oRows != null)
			{
				oRows.Children.Clear();
			}
			foreach (DataGridGroup oGroup in Groups)
			{
				oGroup.Clean();
			}
		}

		internal bool IsDescendantOf(DataGridGroup oGroup)
		{
			DataGridGroup oCurrent = this;
			while (oCurrent != null)
			{
				if (oCurrent == oGroup)
				{
					return true;
				}
				oCurrent = oCurrent.ParentGroup;
			}
			return false;
		}

		internal int Render()
		{
			// Renders the whole group with no subgroup to start from, nothing skipped, and no
			// limit.
			return Render(null, 0, int.MaxValue);
		}

		internal int Render(DataGridGroup oSubGroup, int iSkip, int iMax)
		{
			int iReturn = 0;
			StackPanel oRows = (StackPanel)this.GetTemplateChild("GroupRows");
			// If the template is not applied yet, the call is saved for OnApplyTemplate, and the
			// method falls through to the estimating branch below.
			if (oRows == null) {
				_delayedRenderParams = new object[] { oSubGroup, iSkip, iMax };
			} else {
				oRows.Children.Clear();
				UIElement oE = (UIElement)GetTemplateChild("ExpandButton");
				oE.Visibility = (IsExpanded) ? Visibility.Collapsed : Visibility.Visible;
				UIElement oC = (UIElement)GetTemplateChild("CollapseButton");
				oC.Visibility = (IsExpanded) ? Visibility.Visible : Visibility.Collapsed;
			}
			this._rows = oRows;
			if (_element != null && this._rows != null)
			{
				_element.Width = this.OwningGrid._totalDataWidth - this.TotalIndent;
				_rows.Width = this.OwningGrid._totalDataWidth - this.TotalIndent - this.Indent.Value;
			}
			// Counts this group's own header line.
			iReturn++;
			if (oRows != null)
			{
				if (IsExpanded)
				{
					if (Groups.Count > 0)
					{
						int memberIndex = 0;
						// A render that starts at this group itself is treated as a render from
						// the top.
						if (oSubGroup == this) {
							oSubGroup = null;
						}
						if (oSubGroup != null) {
							// Skips forward to the child that contains oSubGroup. If none contains
							// it, memberIndex reaches the end and no child is rendered.
							while (memberIndex < Groups.Count && !oSubGroup.IsDescendantOf(Groups[memberIndex]) ) {
								memberIndex++;
							}
						}
						while (memberIndex < Groups.Count && iReturn < iMax)
						{
							DataGridGroup oMember = Groups[memberIndex];
							int iMemberRenderCount = oMember.RenderCount;
							// A child whose lines all fall inside the remaining skip count is
							// passed over entirely, and its count comes off iSkip. For example,
							// with iSkip 5 and children of sizes 3 and 4, the first is skipped,
							// iSkip becomes 2, and the second renders starting at its line 2.
							if (iMemberRenderCount > iSkip)
							{
								iReturn += oMember.Render(oSubGroup, iSkip, iMax - iReturn);
								if (oRows != null)
								{
									oRows.Children.Add(oMember);
								}
								// Only the first child rendered gets the start subgroup and the
								// skip; the ones after it render from their top.
								oSubGroup = null;
								iSkip = 0;
							}
							else
							{
								iSkip -= iMemberRenderCount;
							}
							memberIndex++;
						}
					}
					else if (iSkip < RowIndices.Count)
					{
						// Create a row for every row in the group
						for (int iIndex = iSkip; iIndex < RowIndices.Count && (iIndex - iSkip) < (iMax - 1); iIndex++)
						{
							if (oRows != null)
							{
								if (OwningGrid.EnableVirtualization && OwningGrid._itemsSourceEnumerable is System.Collections.IList)
								{
									if ((OwningGrid._itemsSourceEnumerable as System.Collections.IList).Count > RowIndices[iIndex])
									{
										DataGridRow oRow = new DataGridRow(OwningGrid);
										oRow.DataContext = (OwningGrid._itemsSourceEnumerable as System.Collections.IList)[RowIndices[iIndex]];
										oRows.Children.Add(oRow);
										oRow.Render();
									}
								}
								else {
									if (OwningGrid._loadedRows != null && OwningGrid._loadedRows.Count > RowIndices[iIndex])
									{
										DataGridRow oRow = OwningGrid._loadedRows[RowIndices[iIndex]];
										oRows.Children.Add(oRow);
										oRow.Render();
									}
								}
							}
							// The count goes up even when a row index is past the end of the
							// source, so the return value can be larger than the number of rows
							// actually added.
							iReturn++;
						}
					}
					oRows.Visibility = Visibility.Visible;
				}
				else
				{
					oRows.Visibility = Visibility.Collapsed;
					_rows.Children.Clear();
				}
			}
			else if (IsExpanded)
			{
				// This is only a rough count, because the template is not applied yet. Nested
				// groups count one line each plus their direct rows and subgroups when expanded,
				// without going deeper.
				int iUnskippedCount = 0;
				if (Groups.Count > 0)
				{
					foreach (DataGridGroup oGroup in Groups)
					{
						iUnskippedCount += 1 + ((oGroup.IsExpanded) ? (oGroup.RowIndices.Count + oGroup.Groups.Count) : 0);
					}
				}
				else
				{
					iUnskippedCount += RowIndices.Count;
				}
				// As in the branch above: the header and the lines after the skipped ones, at most
				// iMax in all.
				iReturn += Math.Min(iUnskippedCount - iSkip, iMax - 1);
			}
			return iReturn;
		}

		internal void SetColumnWidth(DataGridColumn oColumn, double width, GridUnitType unitType) {
			// _rows is set only by Render, so calling this before the first Render throws.
			foreach (object o in _rows.Children) {
				if (o is DataGridRow) {
					((DataGridRow)o).SetColumnWidth(oColumn, width, unitType);
				} else if (o is DataGridGroup) {
					((DataGridGroup)o).SetColumnWidth(oColumn, width, unitType);
				}
			}
		}
	}
}
