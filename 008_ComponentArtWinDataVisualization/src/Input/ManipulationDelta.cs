/*
 * One step or the running total of a manipulation; a new instance is the identity: no rotation,
 * scale 1 and zero translation.
 */
using System.Windows;

namespace ComponentArt.Win.DataVisualization.Input
{
  public class ManipulationDelta
  {
    public ManipulationDelta()
    {
      this.Rotation = 0.0;
      this.Scale = 1.0;
      this.Translation = new Point();
    }

    public double Rotation { get; set; }
    public double Scale { get; set; }
    public Point Translation { get; set; }
  }
}
