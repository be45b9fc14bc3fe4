/*
 * Perspective of a 3D pie or donut (part 012). The pie lies flat in the drawing area, whose y runs
 * from the far edge (top) to the near edge (bottom); a height lifts a point off that plane. A
 * viewer in front of and above the area looks at its middle, and each point is projected onto the
 * plane through the middle that faces the viewer, so the middle itself keeps its place and scale.
 * Distances are measured in units of the smaller side of the area.
 */
using System;
using System.Windows;

namespace ComponentArt.Win.DataVisualization.Charting
{
    internal class PerspectiveMapping
    {
        double width;
        double height;
        double unit;

        // Position of the middle of the area on the device, as a fraction of the height.
        readonly double centerRatio;

        // Eye, relative to the middle of the area: depth (negative: in front) and height.
        readonly double eyeY;
        readonly double eyeZ;
        readonly double eyeDistance;

        // Viewing direction and the device "up" direction, in plane units (y away from the
        // viewer, z up).
        readonly double forwardY, forwardZ;
        readonly double upY, upZ;

        /// <summary>
        /// centerRatio places the middle of the area at that fraction of the device height; eyeY
        /// and eyeZ place the eye in front of (negative eyeY) and above the middle, in units of the
        /// smaller side. (-1.5, 1.5) views the pie from 45 degrees above.
        /// </summary>
        internal PerspectiveMapping(double width, double height, double centerRatio, double eyeY, double eyeZ)
        {
            this.centerRatio = centerRatio;
            this.eyeY = eyeY;
            this.eyeZ = eyeZ;
            this.eyeDistance = Math.Sqrt(eyeY * eyeY + eyeZ * eyeZ);
            this.forwardY = -eyeY / eyeDistance;
            this.forwardZ = -eyeZ / eyeDistance;
            this.upY = -this.forwardZ;
            this.upZ = this.forwardY;
            UpdateMapping(width, height);
        }

        internal void UpdateMapping(double width, double height)
        {
            this.width = width;
            this.height = height;
            this.unit = Math.Min(width, height);
        }

        /// <summary>
        /// Device point of the area point (x, y) lifted by height, all in device units.
        /// </summary>
        internal Point MapPerspective(double x, double y, double height)
        {
            double px = (x - this.width * 0.5) / this.unit;
            double py = (this.height * 0.5 - y) / this.unit;
            double pz = height / this.unit;

            // From the eye to the point.
            double dy = py - this.eyeY;
            double dz = pz - this.eyeZ;
            double depth = dy * this.forwardY + dz * this.forwardZ;
            double scale = this.eyeDistance / depth;
            double sx = px * scale;
            double sy = (dy * this.upY + dz * this.upZ) * scale;

            return new Point(this.width * 0.5 + sx * this.unit, this.height * this.centerRatio - sy * this.unit);
        }
    }
}
