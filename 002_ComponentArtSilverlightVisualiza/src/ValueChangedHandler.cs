/*
 * Declares a value-change handler signature that also carries PointerEventArgs.
 */
namespace ComponentArt.Silverlight.Visualization.Gauges
{
	public delegate void ValueChangedHandler(object sender, PointerEventArgs e);
}
