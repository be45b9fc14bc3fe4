/*
 * A pointer snapshot holding device, id, position and button state. The constructor creates the
 * device (Mouse by default) and the properties, so neither starts null.
 */
using System.Windows;

namespace ComponentArt.Win.DataVisualization.Input
{
  public class PointerPoint
  {
    public PointerPoint()
    {
      PointerDevice = new PointerDevice();
      Properties = new PointerPointProperties();
    }

    public PointerDevice PointerDevice { get; set; }
    public int PointerId { get; set; }
    public Point Position { get; set; }
    public PointerPointProperties Properties { get; set; }
  }
}
