/*
 * Animates a panel of Polyline and Polygon children in two phases by rewriting their point
 * collections. At Begin it snapshots each shape's points and takes their average as a center. It
 * caches this array in the panel's Tag so later runs reuse it. Each progress step then scales the
 * saved points: first flattened onto the center line while widening horizontally, then growing
 * vertically to full height.
 */
namespace ComponentArt.Win.DataVisualization.Charting {
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ComponentArt.Win.DataVisualization.Utils;

    public class PolygonMorphingAnimator : ProgressAnimator {
    	/// <summary>
    	/// Share of the progress given to the horizontal phase; it is clamped to 0..1 at Begin.
    	/// </summary>
    	private double stretchRelativeDuration = 0.5;
        int nLines = 0;
        /// <summary>
        /// Per-shape snapshot: the live point collection being rewritten, a copy of the original
        /// points, their count and their average point.
        /// </summary>
        private struct LineWorkingData {
            public Polyline polyline;
            public Polygon polygon;
            public double cx;
            public double cy;
            public PointCollection originalPoints;
            public PointCollection linePoints;
            public int nPoints;
        };
        
        LineWorkingData[] lineData;
        
        public override void SetStatus(AnimationStatus status) {
            // Setup runs on every start, so a new target panel gets its own lines; later starts
            // on the same panel reuse the lines cached in its Tag.
            if (status == AnimationStatus.Begin) {
            	Panel polylinesPanel = TargetObject as Panel;
                if (polylinesPanel != null) {
                    if (polylinesPanel.Children.Count > 0) {
                	    // The Tag cast only matches this class's own nested struct type. Data
                	    // cached on the same panel by another animator yields null, is rebuilt
                	    // here and overwrites Tag.
                	    lineData = polylinesPanel.Tag as LineWorkingData[];
                	    if (lineData != null) {
                		    nLines = lineData.Length;
                    	} else {
                    		// create initial stats
                	    	nLines = polylinesPanel.Children.Count;
                		    lineData = new LineWorkingData[nLines];
                		    for (int lineIndex = 0; lineIndex < nLines; lineIndex++) {
                			    // Each child is either a Polyline or a Polygon. Anything else
                			    // keeps nPoints 0 and null linePoints, so the progress steps skip
                			    // it.
                			    Polyline polyline = polylinesPanel.Children[lineIndex] as Polyline;
                			    Polygon  polygon  = polylinesPanel.Children[lineIndex] as Polygon;
                			    lineData[lineIndex].polyline = polyline;
                			    lineData[lineIndex].polygon = polygon;
                			    lineData[lineIndex].originalPoints = new PointCollection();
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
                			    if (lineData[lineIndex].nPoints > 0) {
                				    lineData[lineIndex].originalPoints = new PointCollection();
                				    for (int pointIndex = 0; pointIndex < lineData[lineIndex].nPoints; pointIndex++) {
                					    Point pt = lineData[lineIndex].linePoints[pointIndex];
                					    lineData[lineIndex].cx += pt.X;
                					    lineData[lineIndex].cy += pt.Y;
                					    // The points are copied rather than referenced, so every
                					    // frame scales from the original shape and not from the
                					    // previous frame's result.
                					    lineData[lineIndex].originalPoints.Add(new Point(pt.X, pt.Y));
                				    }
                				    // radial animation: store center coord
                				    // we need a central point: will use an average of points 
                				    if (lineData[lineIndex].nPoints > 0) {
                					    // Example: points (0,0), (10,0) and (20,30) give the
                					    // center (10,10).
                					    lineData[lineIndex].cx /= lineData[lineIndex].nPoints;
                					    lineData[lineIndex].cy /= lineData[lineIndex].nPoints;
                				    }
                			    }
                		    }
                	    	polylinesPanel.Tag = lineData;
                	    }
                    }
                }
                stretchRelativeDuration = Math.Max(0.0, Math.Min(1.0, stretchRelativeDuration));
                // Only Begin is forwarded to the base.
                base.SetStatus(status);
            }
        }

        public override void HandleProgress(double p) {
        	if (nLines > 0) {
            	// Iterating copies each struct, but linePoints refers to the shape's own
            	// collection, so the writes reach the rendered shape.
            	foreach (LineWorkingData lineStat in lineData) {
                    ScaleTransform scaleXform;
            		// With the share at 0.5, p 0.25 gives ScaleX 0.5 and ScaleY 0, squashing the
            		// shape onto y = cy at half width about cx.
            		if (p < stretchRelativeDuration) {
            			// first phase: streaching
        				scaleXform = new ScaleTransform { 
        					CenterY = lineStat.cy, 
        					CenterX = lineStat.cx, 
        					ScaleY = 0, 
        					ScaleX = p / stretchRelativeDuration
        				};
            		} else {
						// from center : center scales right/top 
						double p1 = (p - stretchRelativeDuration) / (1 - stretchRelativeDuration);
        				// In the second phase, p 0.75 gives p1 0.5: full width and half height
        				// about cy. CenterX has no effect because ScaleX is 1.
        				scaleXform = new ScaleTransform { 
        					CenterY = lineStat.cy, 
        					CenterX = 0, 
        					ScaleY = p1, 
        					ScaleX = 1
        				};
            		}
          			for (int pointIndex = 0; pointIndex < lineStat.nPoints; pointIndex++) {
           				lineStat.linePoints[pointIndex] = scaleXform.Transform(lineStat.originalPoints[pointIndex]);
					}
                }
            }
		}
	}
}
