/*
 * Declares the option enums a grid view uses for sorting, loading mode, column resizing,
 * selection, paging, row details, data conditions and text overflow, plus the interface a grid
 * renderer implements to expose its parts. Several enums give explicit numbers that differ from
 * the order in which they are declared. Code or stored settings that rely on those numbers must
 * use the assigned values, not positions. The renderer interface splits the grid into background,
 * data, headings, frozen data and frozen headings, each available as a bitmap snapshot, a scaled
 * snapshot and, except the background, a live element.
 */
using System.Windows;
using System.Windows.Controls;

using ComponentArt.Win.DataVisualization.Utils;
using ComponentArt.Win.DataVisualization.Input;
using ComponentArt.Win.DataVisualization.Data;
using ComponentArt.Win.DataVisualization.DataGrids.Properties;


using ComponentArt.Win;


namespace ComponentArt.Win.DataVisualization.DataGrids
{
	/// <summary>
	/// Represents details of a particular sort direction on a specific GridViewColumn
	/// </summary>
	public enum SortDirection
	{
		/// <summary>
		/// Items sorted in ascending order
		/// </summary>
		Ascending,
		/// <summary>
		/// Items sorted in descending order
		/// </summary>
		Descending,

	}

	/// <summary>
	/// Defines the running mode available for the GridView at a given time.
	/// </summary>
	public enum GridViewRunningMode
	{
		/// <summary>
		/// This is the standard mode for the GridView, where functionality like paging, sorting, and grouping only a very small
		/// subset of records loaded in memory.  This can and should be used for large data sets, as it enables a very good level
		/// of scale for the grid.
		/// </summary>
		Callback,
		/// <summary>
		/// Unlike the Callback mode, the Client Mode does all of its work on the entire collection of data.  When paging is necessary, this
		/// Running Mode will execute memory-based paging to display the given range of items on the current page.
		/// </summary>
		Client,
	}

	/// <summary>
	/// Defines the GridView columns resizing mode available at a given time
	/// </summary>
	public enum GridViewColumnResizingMode
	{
		/// <summary>
		/// All columns are fixed-width when resizing, except for the last visible column, which grows to take the empty space
		/// </summary>
		Normal = 1,
		/// <summary>
		/// The GridView attempts to distribute extra space evenly among all core columns, spreading out some of the Width among all of the columns of the GridView such that none of them have to increase in accommodate the resizing of a particular column
		/// </summary>
		Distribute = 0
	}

	/// <summary>
	/// Defines the selection mode available for the GridView at a given time.
	/// </summary>
	public enum GridViewSelectionMode
	{
		/// <summary>
		/// Single_row selection
		/// </summary>
		SingleRow = 0,
		/// <summary>
		/// Allows cell and range selection
		/// </summary>
		SpreadSheet = 2,
		/// <summary>
		/// Allows no selection
		/// </summary>
		None = 3,
		/// <summary>
		/// Multiple-row selection; its value 1 falls between SingleRow and SpreadSheet, so the
		/// numbers do not follow the order of declaration.
		/// </summary>
		MultipleRows = 1

	}
	/// <summary>
	/// Specifies the type of pager UI used with a GridView control.
	/// </summary>
	public enum GridViewPagerMode
	{
		/// <summary>
		/// The pager displays both buttons and slider
		/// </summary>
		ButtonsAndSlider,

		/// <summary>
		/// The Pager will display a ComboBox of defined page index. If AllowVirtualPaging=true, then a number of page indexes of all pages that have been already loaded. Otherwise, all page-indexes are displayed in the Pager-ComboBox
		/// </summary>
		ButtonsOnly,

		/// <summary>
		/// The Pager will display the PageNavigator NumericUpDown to allow you to select particular page with Slider control. If AllowVirtualPaging=true, then Slider will be enabled only up to the last loaded page. At the same time, user will have the ability to select any other page via NumericUpDown.
		/// </summary>
		SliderOnly,
		/// <summary>
		/// Only next/prev buttons will be displayed
		/// </summary>
		NextPrevious,
		/// <summary>
		/// No UI is displayed.  In this mode the GridViewPager will be hidden by API
		/// </summary>
		None,

	}

	/// <summary>
	/// Specifies visibility of subrow template(Row Details)
	/// <seealso cref="GridView.RowDetailsVisibilityMode"/>
	/// </summary>
	public enum GridViewRowDetailsVisibilityMode
	{

		/// Row Detail Template are not visible
		Collapsed,
		/// Row Detail Template are visible
		Visible,
		/// Row Detail Template  are visible only when corresponding row is selected
		VisibleWhenSelected,
		/// The GridView will display a RowDetailsExpander on each Row where at least the IsRowDetailExpanded property has been set to true, allowing the user to
		/// expand and collapse the detail for that item explicitly.
		Expandable
	}


	/// <summary>
	/// Represents how multiple GridViewDataConditions should be combined
	/// </summary>
	public enum GridViewDataConditionLogicalOperator
	{
		/// <summary>
		/// Means that all GridViewDataConditions must be satisified
		/// </summary>
		And,
		/// <summary>
		/// Means that at least one GridViewDataCondition must be satisified
		/// </summary>
		Or
	}

	/// <summary>
	/// Represents the comparison used by a GridViewDataCondition
	/// </summary>
	public enum GridViewDataConditionOperand
	{
		/// <summary>
		/// Value equals the operand
		/// </summary>
		Equals,
		/// <summary>
		/// Value is less than the operand
		/// </summary>
		LessThan,
		/// <summary>
		/// Value is less than or equal to the operand
		/// </summary>
		LessThanOrEqual,
		/// <summary>
		/// Value is greater than the operand
		/// </summary>
		GreaterThan,
		/// <summary>
		/// Value is greater than or equal to the operand
		/// </summary>
		GreaterThanOrEqual,
		/// <summary>
		/// Value contains the operand
		/// </summary>
		Contains,
		/// <summary>
		/// Value starts with the operand
		/// </summary>
		StartsWith,
		/// <summary>
		/// Value does not equal the operand
		/// </summary>
		NotEqualTo,
		/// <summary>
		/// Value is one of the operand values
		/// </summary>
		In,
		/// <summary>
		/// Value is none of the operand values
		/// </summary>
		NotIn,
	}


	/// <summary>
	/// Exposes each rendered region of a grid on its own, so callers can take a region as a live
	/// element or as an image.
	/// </summary>
	public interface IGridViewRenderer
	{
		/// <summary>
		/// The background comes only as a bitmap; unlike the other regions, it has no element
		/// getter.
		/// </summary>
		System.Windows.Media.Imaging.BitmapSource GetBackgroundSnapshot();
		/// <summary>
		/// The scale overloads take a size factor for the bitmap. The interface sets no range, so
		/// the handling of zero or negative values is left to each implementation.
		/// </summary>
		System.Windows.Media.Imaging.BitmapSource GetBackgroundSnapshot(double scale);
		/// <summary>
		/// Returns the live data element, while the snapshot methods return BitmapSource images of
		/// it.
		/// </summary>
		System.Windows.FrameworkElement GetDataElement();
		/// <summary>
		/// The unscaled snapshot pairs with the overload below, which takes a scale factor.
		/// </summary>
		System.Windows.Media.Imaging.BitmapSource GetDataSnapshot();
		System.Windows.Media.Imaging.BitmapSource GetDataSnapshot(double scale);
		/// <summary>
		/// The headings region follows the same element, snapshot and scaled-snapshot pattern as
		/// the data region.
		/// </summary>
		System.Windows.FrameworkElement GetHeadingsElement();
		System.Windows.Media.Imaging.BitmapSource GetHeadingsSnapshot();
		System.Windows.Media.Imaging.BitmapSource GetHeadingsSnapshot(double scale);
		/// <summary>
		/// The frozen getters follow the data and headings methods for the part of the grid that
		/// stays fixed while the rest scrolls.
		/// </summary>
		System.Windows.FrameworkElement GetFrozenDataElement();
		System.Windows.Media.Imaging.BitmapSource GetFrozenDataSnapshot();
		System.Windows.Media.Imaging.BitmapSource GetFrozenDataSnapshot(double scale);
		/// <summary>
		/// The frozen headings complete the set, so each of the four element regions has an
		/// element, a snapshot and a scaled snapshot.
		/// </summary>
		System.Windows.FrameworkElement GetFrozenHeadingsElement();
		System.Windows.Media.Imaging.BitmapSource GetFrozenHeadingsSnapshot();
		System.Windows.Media.Imaging.BitmapSource GetFrozenHeadingsSnapshot(double scale);
	}

	/// <summary>
	/// Chooses how text too long for its space is shown. Ellipsis is declared first, so it is the
	/// value 0 and the default for an unset field.
	/// </summary>
	public enum GridViewTextOverflowMode
	{
		/// <summary>
		/// Default option, uses .NET notation of "..." to shorten text
		/// </summary>
		Ellipsis,
		/// <summary>
		/// No character indicates text overflow
		/// </summary>
		Fade,
		/// <summary>
		/// No character indicates text overflow
		/// </summary>
		Hide,
	}

}
