/*
 * Ordered list of funnel segments that adds nothing to the base collection.
 */
using System.Collections.ObjectModel;
namespace ComponentArt.Win.DataVisualization.Charting {
    internal class FunnelSegments: System.Collections.ObjectModel.Collection<FunnelSegment> { 
        public FunnelSegments() {
            
        }
    }
}
