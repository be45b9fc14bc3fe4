/*
 * PointerDevice reports which kind of device produced the input and defaults to Mouse.
 * PointerPointProperties holds settable button, primary-pointer and wheel values, which are false
 * or zero until assigned.
 */
using System.Windows;
using System.Windows.Input;

namespace ComponentArt.Win.DataVisualization.Input
{
  public class PointerDevice
  {
    public PointerDevice()
    {
      this.PointerDeviceType = PointerDeviceType.Mouse;
    }

    public PointerDeviceType PointerDeviceType { get; set; }
  }

  public class PointerPointProperties
  {
    public PointerPointProperties() { }

    public bool IsLeftButtonPressed { get; set; }
    public bool IsPrimary { get; set; }
    public bool IsRightButtonPressed { get; set; }
    public int MouseWheelDelta { get; set; }
  }
}
