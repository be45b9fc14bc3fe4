/*
 * Float-based 2D point and vector types for geometry. PointF is a position and SizeF a
 * displacement, so subtracting two points gives a SizeF and adding a SizeF to a point moves it.
 * WPF Point and Size convert implicitly, narrowing their doubles to float.
 */
using System;
using System.Windows;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Charting
{    
    struct PointF
    {
        public float X;
        public float Y;

        public PointF(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static implicit operator PointF(Point p)
        {
            return new PointF((float)p.X, (float)p.Y);
        }

        public static SizeF operator -(PointF p1, PointF p2)
        {
            return new SizeF(p1.X - p2.X, p1.Y - p2.Y);
        }

        public static PointF operator +(PointF p, SizeF s)
        {
            return new PointF(p.X + s.Width, p.Y + s.Height);
        }

        public static PointF operator -(PointF p, SizeF s)
        {
            return new PointF(p.X - s.Width, p.Y - s.Height);
        }

        public static PointF operator +(SizeF s, PointF p)
        {
            return new PointF(p.X + s.Width, p.Y + s.Height);
        }

        /// <summary>
        /// Computed in double after widening. From (0,0) to (3,4) the result is 5.
        /// </summary>
        public double Distance(PointF p2)
        {
            double dx = X - p2.X;
            double dy = Y - p2.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }
    }

    struct SizeF
    {
        public float Width;
        public float Height;
        /// <summary>
        /// Doubles are narrowed to float, so any precision beyond float is lost.
        /// </summary>
        public SizeF(double x, double y) : this((float)x, (float)y) { }
        public SizeF(float x, float y)
        {
            Width = x;
            Height = y;
        }

        public double X { get { return Width; } set { Width = (float)value; } }
        public double Y { get { return Height; } set { Height = (float)value; } }

        /// <summary>
        /// Euclidean length: (3,4) gives 5.
        /// </summary>
        public float Abs { get { return (float)Math.Sqrt(Width * Width + Height * Height); } }

        public SizeF Unit
        {
            get
            {
                float a = Abs;
                // A zero vector has no direction, so it returns (0,0) instead of dividing by zero.
                // For (3,4), the length 5 gives (0.6, 0.8).
                if (a > 0) return new SizeF(Width / a, Height / a);
                return new SizeF(0, 0);
            }
        }
        public SizeF Norm
        {
            get
            {
                // Rotates a quarter turn and keeps the length: (1,0) becomes (0,1), and (0,1)
                // becomes (-1,0).
                return new SizeF(-Height, Width);
            }
        }

        public bool IsNull { get { return Height == 0 && Width == 0; } }

        public static implicit operator SizeF(Size s)
        {
            return new SizeF((float)s.Width, (float)s.Height);
        }

        public static SizeF operator +(SizeF s1, SizeF s2)
        {
            return new SizeF(s1.Width + s2.Width, s1.Height + s2.Height);
        }

        public static SizeF operator -(SizeF s1, SizeF s2)
        {
            return new SizeF(s1.Width - s2.Width, s1.Height - s2.Height);
        }

        public static SizeF operator -(SizeF s)
        {
            return new SizeF(-s.Width, -s.Height);
        }

        /// <summary>
        /// This is a dot product, not a scaled vector: (1,2)*(3,4) is 11, and the result is zero
        /// when the two vectors are perpendicular.
        /// </summary>
        public static float operator *(SizeF s1, SizeF s2)
        {
            return (float)(s1.Width * s2.Width + s1.Height * s2.Height);
        }

        public static SizeF operator *(SizeF s, double a)
        {
            return new SizeF(s.Width * a, s.Height * a);
        }

        public static SizeF operator *(double a, SizeF s)
        {
            return new SizeF(s.Width * a, s.Height * a);
        }
    }    
}
