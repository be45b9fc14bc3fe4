/*
 * Grows each Polyline or Polygon child of a target panel out of its own center by rewriting its
 * points. At Begin it snapshots every shape's original points and their average, caching the array
 * in the panel's Tag for reuse on later runs. Each progress step scales the saved points uniformly
 * by p about that center and makes the shape fully opaque.
 */
namespace ComponentArt.Win.DataVisualization.Charting {
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ComponentArt.Win.DataVisualization.Utils;

    public class PolygonRadialMorphingAnimator : ProgressAnimator {
        int nLines = 0;
        private struct LineWorkingData {
            public Polyline polyline;
            public Polygon polygon;
            public double cx;
            public double cy;
            public PointCollection originalPoints;
            public PointCollection linePoints;
            public int nPoints;
        };
        
        private LineWorkingData[] lineData;
        
        public override void SetStatus(AnimationStatus status) {
            if (status == AnimationStatus.Begin) {
            	// A target that is not a Panel, or that has no children, leaves lineData and
            	// nLines as they were after any previous Begin.
            	Panel polylinesPanel = TargetObject as Panel;
                if (polylinesPanel != null) {
                    if (polylinesPanel.Children.Count > 0) {
                	    // Only an array of this class's nested struct type is reused. Data left in
                	    // Tag by another animator casts to null and gets replaced.
                	    lineData = polylinesPanel.Tag as LineWorkingData[];
                	    if (lineData != null) {
                		    nLines = lineData.Length;
                    	} else {
                    		// create initial stats
                	    	nLines = polylinesPanel.Children.Count;
                		    lineData = new LineWorkingData[nLines];
                		    for (int lineIndex = 0; lineIndex < nLines; lineIndex++) {
                			    Polyline polyline = polylinesPanel.Children[lineIndex] as Polyline;
                			    Polygon  polygon  = polylinesPanel.Children[lineIndex] as Polygon;
                			    lineData[lineIndex].polyline = polyline;
                			    lineData[lineIndex].polygon = polygon;
                			    // Children that are neither shape keep null point collections and
                			    // nPoints 0, so HandleProgress never touches them.
                			    if (polyline != null) {
                				    lineData[lineIndex].linePoints = polyline.Points;
                			    } else if (polygon != null) {
                				    lineData[lineIndex].linePoints = polygon.Points;
                			    } else {
                			    	// other...
                			    	continue;
                			    }
                			    lineData[lineIndex].nPoints = lineData[lineIndex].linePoints.Count;
                			    lineData[lineIndex].cx = 0;
                			    lineData[lineIndex].cy = 0;
                			    lineData[lineIndex].originalPoints = new PointCollection();
                			    if (lineData[lineIndex].nPoints > 0) {
                				    lineData[lineIndex].originalPoints = new PointCollection();
                				    for (int pointIndex = 0; pointIndex < lineData[lineIndex].nPoints; pointIndex++) {
                					    Point pt = lineData[lineIndex].linePoints[pointIndex];
                					    lineData[lineIndex].cx += pt.X;
                					    lineData[lineIndex].cy += pt.Y;
                					    lineData[lineIndex].originalPoints.Add(new Point(pt.X, pt.Y));
                				    }
                				    // radial animation: store center coord
                				    // we need a central point: will use an average of points 
                				    if (lineData[lineIndex].nPoints > 0) {
                					    // The center is the plain average of the points: (0,0),
                					    // (4,0) and (2,6) give (2,2).
                					    lineData[lineIndex].cx /= lineData[lineIndex].nPoints;
                					    lineData[lineIndex].cy /= lineData[lineIndex].nPoints;
                				    }
                			    }
                		    }
                	    	polylinesPanel.Tag = lineData;
                	    }
                    }
                }
                // Base status is forwarded only on Begin; other statuses are dropped.
                base.SetStatus(status);
            }
        }

        public override void HandleProgress(double p) {
        	if (nLines > 0) {
        		// The struct is copied on each iteration, yet linePoints is the shape's live
        		// collection, so each write updates the rendered shape.
        		foreach (LineWorkingData lineStat in lineData) {
        			// from center : center scales right/top
					ScaleTransform scaleXform = new ScaleTransform { 
						CenterY = lineStat.cy, 
						CenterX = lineStat.cx, 
						ScaleY = p, 
						ScaleX = p
					};
          			for (int pointIndex = 0; pointIndex < lineStat.nPoints; pointIndex++) {
           				// Each frame scales from the stored originals. At p 0 every point
           				// collapses onto the center, at p 0.5 each point is half its distance from
           				// it, and at p 1 the shape is restored.
           				lineStat.linePoints[pointIndex] = scaleXform.Transform(lineStat.originalPoints[pointIndex]);
					}
					if (lineStat.polyline != null) {
						// Opacity is forced to 1 on every frame, so a shape hidden beforehand
						// becomes visible once progress starts.
						lineStat.polyline.Opacity = 1;
					} else if (lineStat.polygon != null) {
						lineStat.polygon.Opacity = 1;
					}
                }
            }
		}
	}
}
