/*
 * Colour types for anti-aliased drawing. ColorF holds channels as floats from 0 to 1. Pixel adds
 * an eight-bit coverage mask with one bit per sub-sample, and CoverBy composites a new fragment
 * over a pixel sample by sample so partial edges blend. When a Pixel is turned back into bytes,
 * its alpha is scaled by the fraction of set bits. The static constructor precomputes that
 * fraction for all 256 masks, together with the average offset of the set samples.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace ComponentArt.Win.DataVisualization.Charting
{
    struct ColorF
    {
        float alpha;
        float red;
        float green;
        float blue;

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

        public ColorF(Color c)
            : this(c.A / 255f, c.R / 255f, c.G / 255f, c.B / 255f)
        {
        }

        public Color GetColor()
        {
            // Each channel is clamped to 0..255 before the byte cast, so an out-of-range float
            // such as 1.2 gives 255 instead of wrapping.
            return Color.FromArgb(
                (byte)Math.Max(0f, Math.Min(255f, alpha * 255f)),
                (byte)Math.Max(0f, Math.Min(255f, red * 255f)),
                (byte)Math.Max(0f, Math.Min(255f, green * 255f)),
                (byte)Math.Max(0f, Math.Min(255f, blue * 255f)));
        }

    }

    // COVERAGE PIXEL - represents a pixel covered by a figure
    struct Pixel
    {
        /// <summary>
        /// Single-bit masks in the same order as the offset tables, so covMask[j] selects sample j.
        /// </summary>
        public static byte[] covMask = { 1, 2, 4, 8, 16, 32, 64, 128 };

        public static float[] subPxlX = { -0.333f, 0, 0.333f, -0.167f, 0.167f, -0.333f, 0, 0.333f };
        public static float[] subPxlY = { 0.333f, 0.333f, 0.333f, 0, 0f, -0.333f, -0.333f, -0.333f };

        /// <summary>
        /// Indexed by coverage mask, these hold the mean X and Y offset of the set samples, or zero
        /// for an empty mask.
        /// </summary>
        public static float[] avgX = new float[256];
        public static float[] avgY = new float[256];
        /// <summary>
        /// The fraction of the eight samples set in each mask, in steps of 0.125.
        /// </summary>
        static float[] covWeight = new float[256];

        public float A;
        public float R;
        public float G;
        public float B;

        public byte C;

        static Pixel()
        {
            ComputeSubpixelData();
        }

        public Pixel(Color c, byte coverage)
        {
            A = c.A / 255.0f;
            R = c.R / 255.0f;
            G = c.G / 255.0f;
            B = c.B / 255.0f;
            C = coverage;
        }

        /// <summary>
        /// Blends with weight a0 on p0 and 1 - a0 on p1. The coverage byte C is left unchanged.
        /// </summary>
        public void Interpolate(Pixel p0, float a0, Pixel p1)
        {
            float a1 = 1.0f - a0;
            A = p0.A * a0 + p1.A * a1;
            R = p0.R * a0 + p1.R * a1;
            G = p0.G * a0 + p1.G * a1;
            B = p0.B * a0 + p1.B * a1;
        }

        public Color GetColor()
        {
            // Only alpha is scaled by coverage. With A = 1 and C = 0x0F, four bits give weight
            // 0.5, and the alpha byte is 127 because the cast truncates 127.5.
            float cw = covWeight[C];
            float a = A * cw;
            return Color.FromArgb(
                (byte)Math.Min(255f, Math.Max(0f, a * 255f)),
                (byte)Math.Min(255f, Math.Max(0f, R * 255f)),
                (byte)Math.Min(255f, Math.Max(0f, G * 255f)),
                (byte)Math.Min(255f, Math.Max(0f, B * 255f)));
        }

        public int GetIntColor()
        {
            float cw = covWeight[C];
            float a = A * cw;

            int b = (int)Math.Min(255f, Math.Max(0f, B * 255f));
            int g = (int)Math.Min(255f, Math.Max(0f, G * 255f));
            int r = (int)Math.Min(255f, Math.Max(0f, R * 255f));
            int aa = (int)Math.Min(255f, Math.Max(0f, a * 255f));
            // The colour channels are premultiplied by alpha using integer division: red 200 at
            // alpha 127 gives 200*127/255 = 99.
            r = r * aa / 0xFF;
            g = g * aa / 0xFF;
            b = b * aa / 0xFF;
            return (aa << 24) | (r << 16) | (g << 8) | b;
        }

        public void GetBytes(byte[] bytes, ref int offset)
        {
            float cw = covWeight[C];
            float a = A * cw;

            // Writes four bytes in blue, green, red, alpha order and advances offset by four.
            // Unlike GetIntColor, the channels are not premultiplied.
            bytes[offset++] = (byte)Math.Min(255f, Math.Max(0f, B * 255f));
            bytes[offset++] = (byte)Math.Min(255f, Math.Max(0f, G * 255f));
            bytes[offset++] = (byte)Math.Min(255f, Math.Max(0f, R * 255f));
            bytes[offset++] = (byte)Math.Min(255f, Math.Max(0f, a * 255f));
        }

        public void GetColorData(out byte AA, out byte RR, out byte GG, out byte BB)
        {
            float smoothA = A * covWeight[C];
            AA = (byte)Math.Min(255f, Math.Max(0f, smoothA * 255f));
            RR = (byte)Math.Min(255f, Math.Max(0f, R * 255f));
            GG = (byte)Math.Min(255f, Math.Max(0f, G * 255f));
            BB = (byte)Math.Min(255f, Math.Max(0f, B * 255f));
        }

        internal static void ComputeSubpixelData()
        {
            int[] bitVal = { 1, 2, 4, 8, 16, 32, 64, 128 };
            for (int i = 0; i < 256; i++)
            {
                covWeight[i] = 0;
                float avgNo = 0;
                float avgXTotal = 0;
                float avgYTotal = 0;
                for (int j = 0; j < 8; j++)
                {
                    // For mask 0x07, samples 0, 1 and 2 are set, so the weight is 0.375 and the
                    // average offset is (0, 0.333).
                    if ((i & bitVal[j]) != 0)
                    {
                        covWeight[i] += 0.125f;
                        avgXTotal += subPxlX[j];
                        avgYTotal += subPxlY[j];
                        avgNo++;
                    }
                }
                if (avgNo > 0)
                {
                    avgX[i] = avgXTotal / avgNo;
                    avgY[i] = avgYTotal / avgNo;
                }
                else
                {
                    avgX[i] = 0;
                    avgY[i] = 0;
                }
            }
        }

        public void Assign(float pA, float pR, float pG, float pB, byte pC)
        {
            A = pA;
            R = pR;
            G = pG;
            B = pB;
            C = pC;
        }

        public void CoverBy(float pA, float pR, float pG, float pB, byte pC)
        {
            // The old values are replaced outright when there is nothing yet to blend with, or
            // when the new fragment covers every sample and is effectively opaque.
            if (C == 0 || A == 0 || (pC == 0xff && pA > 0.999))
            {
                A = pA;
                R = pR;
                G = pG;
                B = pB;
                C = pC;
                return;
            }

            float cq = 0;
            float cb = 0;

            float a = 0;
            float ma = 0;

            // For samples covered by both fragments, the over rule gives combined alpha a = A + pA
            // - A*pA. The old colour gets weight (1 - pA)A/a and the new colour pA/a, and all
            // three are scaled by this group's coverage weight.
            int bToA = (C & pC);
            if (bToA > 0)
            {
                a = A + pA - A * pA;
                ma = (1 - pA) * A / a;
                cb = pA / a;
                cq = covWeight[bToA];
                a *= cq;
                ma *= cq;
                cb *= cq;
            }

            // C is a byte, so masking with the int ~pC keeps the index within 0..255. Samples
            // covered only by the old pixel keep its alpha and colour weight.
            int aToB = (C & ~pC);
            if (aToB > 0)
            {
                float qAA = covWeight[aToB];
                cq += qAA;
                a += qAA * A;
                ma += qAA;
            }

            // Samples covered only by the new fragment add its alpha and give weight to its
            // colour.
            int pBtoAA = (pC & ~C);
            if (pBtoAA > 0)
            {
                float QpBA = covWeight[pBtoAA];
                cq += QpBA;
                a += QpBA * pA;
                cb += QpBA;
            }

            // cq now equals the coverage weight of the union of both masks, so dividing by it
            // gives the average alpha over the covered samples.
            A = a / cq;
            // The colour weights are renormalised to sum to one. For example, old A = 1 on mask
            // 0x0F and new pA = 1 on 0xF0 share no samples, so each group adds weight 0.5, A ends
            // at 1 and the two colours are averaged equally.
            float m = ma + cb;
            ma /= m;
            cb /= m;
            R = R * ma + pR * cb;
            G = G * ma + pG * cb;
            B = B * ma + pB * cb;
            // The mask becomes the union, so later conversions weigh alpha by the combined
            // coverage.
            C |= pC;
        }
    }
}
