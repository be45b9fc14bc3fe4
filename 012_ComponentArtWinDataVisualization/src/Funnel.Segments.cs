namespace ComponentArt.Win.DataVisualization.Charting
{
  using System.Collections.ObjectModel;

  /// <summary>
  /// Collection of FunnelSegment
  /// </summary>
  internal class FunnelSegments : Collection<FunnelSegment>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="FunnelSegments"/> class
    /// </summary>
    public FunnelSegments()
      : base()
    {
    }
  }
}
