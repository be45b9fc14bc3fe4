/*
 * Declares a member that holds a Theme and a method to reapply it; RadialTickMarkGroup's Theme
 * setter calls OnApplyTheme itself.
 */
using ComponentArt.Silverlight.UI;

namespace ComponentArt.Silverlight.Visualization.Gauges
{
	public interface IThemeable
	{
		Theme Theme { get; set; }
		void OnApplyTheme();
	}
}
