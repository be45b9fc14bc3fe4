/*
 * The lines of one series: open polylines for line series, rings for areas. Cropping cuts open
 * lines at a vertical or horizontal boundary, keeping the part on one side and adding the point
 * where the line crosses the boundary; a line that leaves and re-enters becomes several lines.
 */
using System;
using System.Collections.ObjectModel;

namespace ComponentArt.Win.DataVisualization.Charting
{
    internal class SimpleLineCollection : Collection<SimpleLine>
    {
        internal SimpleLineCollection()
        {
        }

        internal SimpleLineCollection(SimpleLine line)
        {
            Add(line);
        }

        /// <summary>
        /// Keeps the parts with x at most val when cropAbove is true, at least val otherwise.
        /// </summary>
        internal SimpleLineCollection CropLineAtX(double val, bool cropAbove)
        {
            return Crop(val, cropAbove, true);
        }

        /// <summary>
        /// Keeps the parts with y at most val when cropAbove is true, at least val otherwise.
        /// </summary>
        internal SimpleLineCollection CropLineAtY(double val, bool cropAbove)
        {
            return Crop(val, cropAbove, false);
        }

        private SimpleLineCollection Crop(double val, bool cropAbove, bool onX)
        {
            SimpleLineCollection result = new SimpleLineCollection();
            foreach (SimpleLine line in this)
            {
                SimpleLine piece = null;
                SimpleLine prev = null;
                SimpleLine p = line;
                do
                {
                    double c = onX ? p.x : p.y;
                    bool inside = cropAbove ? c <= val : c >= val;
                    if (prev != null)
                    {
                        double c0 = onX ? prev.x : prev.y;
                        bool prevInside = cropAbove ? c0 <= val : c0 >= val;
                        if (inside != prevInside && c != c0)
                        {
                            // The crossing point of the segment with the boundary.
                            double f = (val - c0) / (c - c0);
                            double cx = onX ? val : prev.x + f * (p.x - prev.x);
                            double cy = onX ? prev.y + f * (p.y - prev.y) : val;
                            if (piece == null)
                            {
                                piece = new SimpleLine(cx, cy);
                            }
                            else
                            {
                                piece.Append(cx, cy);
                                AddPiece(result, piece);
                                piece = null;
                            }
                        }
                    }
                    if (inside)
                    {
                        if (piece == null)
                            piece = new SimpleLine(p.x, p.y) { smooth = p.smooth };
                        else
                            piece.Append(p.x, p.y, p.smooth);
                    }
                    else if (piece != null)
                    {
                        AddPiece(result, piece);
                        piece = null;
                    }
                    prev = p;
                    p = p.next;
                } while (p != null && p != line);
                if (piece != null)
                {
                    AddPiece(result, piece);
                }
            }
            return result;
        }

        /// <summary>
        /// A piece of a single point draws nothing and is dropped.
        /// </summary>
        private static void AddPiece(SimpleLineCollection result, SimpleLine piece)
        {
            if (piece.next != null)
            {
                result.Add(piece);
            }
        }

        /// <summary>
        /// The area between two lines over the same points as one ring: along the upper line, then
        /// back along the lower line. The upper line is walked forward, so the normals of the ring
        /// point out of the area on both sides.
        /// </summary>
        internal static SimpleLineCollection CreateFromLowerAndUpperBounds(SimpleLine lower, SimpleLine upper)
        {
            SimpleLine ring = upper.Copy();
            System.Collections.Generic.List<SimpleLine> back = new System.Collections.Generic.List<SimpleLine>();
            for (SimpleLine p = lower; p != null; p = p.next)
            {
                back.Add(p);
                if (p.next == lower)
                    break;
            }
            for (int i = back.Count - 1; i >= 0; i--)
            {
                ring.Append(back[i].x, back[i].y, back[i].smooth);
            }
            ring.LastPoint().next = ring;
            return new SimpleLineCollection(ring);
        }
    }
}
