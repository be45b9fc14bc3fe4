/*
 * A float 2D vector used as the offset between PointF values, with vector helpers: length, unit
 * vector, perpendicular, dot product and scaling. X and Y expose the components as double,
 * narrowing to float when set.
 */
using System;
using System.Windows;

namespace ComponentArt.Win.DataVisualization.Charting
{
	internal struct SizeF
	{
		public float Width, Height;

		public SizeF(double x, double y) : this((float) x, (float) y)  { }

		public SizeF(float x, float y)
		{
			Width = x;
			Height = y;
		}

		public double X
		{
			get
			{
				return Width;
			}
			set
			{
				Width = (float) value;
			}
		}

		public double Y
		{
			get
			{
				return Height;
			}
			set
			{
				Height = (float) value;
			}
		}
			
		public float Abs
		{
			get
			{
				return (float) Math.Sqrt(Width * Width + Height * Height);
			}
		}

		/// <summary>
		/// A zero vector has no direction, so Unit returns (0,0) instead of dividing by zero; e.g.
		/// (3,4) has length 5 and unit (0.6,0.8).
		/// </summary>
		public SizeF Unit
		{
			get
			{
				float length = Abs;
				if (length > 0)
					return new SizeF(Width / length, Height / length);
				else
					return new SizeF(0, 0);
			}
		}

		/// <summary>
		/// Perpendicular of equal length: (w,h) becomes (-h,w), e.g. (1,0) becomes (0,1).
		/// </summary>
		public SizeF Norm
		{
			get
			{
				return new SizeF(-Height, Width);
			}
		}

		public bool IsNull
		{
			get
			{
				return Height == 0 && Width == 0;
			}
		}
				
		public static implicit operator SizeF(Size s)
		{
			return new SizeF((float) s.Width, (float) s.Height);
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
		/// Dot product, e.g. (1,2) * (3,4) = 11; zero means the vectors are perpendicular.
		/// </summary>
		public static float operator *(SizeF s1, SizeF s2)
		{
			return s1.Width * s2.Width + s1.Height * s2.Height;
		}

		/// <summary>
		/// Scaling by a double goes through the double constructor, which narrows the result back
		/// to float.
		/// </summary>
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
