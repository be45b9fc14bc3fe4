// Part 005: ToolBarSeparatorItem. ToolBar.cs styles it with SeparatorItemStyle
// and fills its OuterStack from the toolbar's separator templates.
namespace ComponentArt.Silverlight.UI.Navigation
{
	/// <summary>
	/// A separator between ToolBarItems. Its template needs an "OuterStack" StackPanel, which the
	/// ToolBar fills from HorizontalSeparatorItemTemplate or VerticalSeparatorItemTemplate.
	/// </summary>
	public class ToolBarSeparatorItem : ToolBarItem
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public ToolBarSeparatorItem()
			: base()
		{
			DefaultStyleKey = typeof(ToolBarSeparatorItem);
		}
	}
}
