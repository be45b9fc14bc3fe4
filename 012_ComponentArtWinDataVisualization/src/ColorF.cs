/*
 * Stores a color as four float channels where 0 to 1 covers the byte range 0 to 255, so colors can
 * be computed with; out-of-range values are kept until GetColor clamps them.
 */
using System;
using System.Windows.Media;

namespace ComponentArt.Win.DataVisualization.Charting
{
	internal struct ColorF
	{
		private float alpha, red, green, blue;

		public float Red
		{
			get { return red; }
			set { red = value; }
		}

		public float Green
		{
			get { return green; }
			set { green = value; }
		}

		public float Blue
		{
			get { return blue; }
			set { blue = value; }
		}

		public float Alpha
		{
			get { return alpha; }
			set { alpha = value; }
		}

		public ColorF(float alpha, float red, float green, float blue)
		{
			this.alpha = alpha;
			this.red = red;
			this.green = green;
			this.blue = blue;
		}

		public ColorF(Color c) : this (c.A / 255f, c.R / 255f, c.G / 255f, c.B / 255f)
		{
		}

		/// <summary>
		/// Scales each channel back, clamps to 0..255 and truncates in the byte cast; e.g. 0.5
		/// gives 127.5, stored as 127, and 1.2 gives 306, clamped to 255.
		/// </summary>
		public Color GetColor()
		{
			return Color.FromArgb((byte) Math.Max(0, Math.Min(255, alpha * 255)),
									(byte) Math.Max(0, Math.Min(255, red * 255)),
									(byte) Math.Max(0, Math.Min(255, green * 255)),
									(byte) Math.Max(0, Math.Min(255, blue * 255)));
		}

	}

}
