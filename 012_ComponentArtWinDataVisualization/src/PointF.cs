/*
 * A float-precision point paired with SizeF as its offset type: subtracting two points gives a
 * SizeF, and adding or subtracting a SizeF moves a point.
 */
using System;
using ComponentArt.Win.DataVisualization;
using ComponentArt.Win.DataVisualization.Common;
using ComponentArt.Win.DataVisualization.Utils;

using System.Windows;

namespace ComponentArt.Win.DataVisualization.Charting
{
	internal struct PointF
	{
		public float X, Y;

		public PointF(float x, float y)
		{
			X = x;
			Y = y;
		}

		/// <summary>
		/// Narrows WPF Point's double coordinates to float, so large or very precise values lose
		/// precision.
		/// </summary>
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
		/// Euclidean distance, computed in double from the float differences; e.g. (0,0) to (3,4)
		/// gives 5.
		/// </summary>
		public double Distance(PointF p2)
		{
			double dx = X - p2.X;
			double dy = Y - p2.Y;
			return Math.Sqrt(dx * dx + dy * dy);
		}
	}

}
