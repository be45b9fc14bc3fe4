/*
 * Declares a handler signature for pointer events carrying PointerEventArgs.
 */
namespace ComponentArt.Silverlight.Visualization.Gauges
{
	public delegate void PointerMouseHandler(object sender, PointerEventArgs e);
}
