/*
 * Renders anti-aliased chart graphics into a sparse canvas. Each pixel stores a float ARGB color
 * plus an 8-bit mask of which of eight subsamples it covers. Pixel blends new coverage into
 * existing coverage region by region and turns color and mask into bytes, scaling alpha by the
 * fraction of covered subsamples. PixelArray keeps pixels in 16×16 pages that are created only
 * when first touched, so untouched areas come out transparent. Drawing code writes through CoverBy
 * or Assign, canvases merge with Ovelay, and GetBitmap or GetBitmapSource copies the pages into a
 * WPF bitmap.
 */
using System;
using System.Windows.Media.Imaging;
using SysWM = System.Windows.Media;

namespace ComponentArt.Win.DataVisualization.Charting
{
    // The subpixel structure
    struct Pixel
    {
        public static byte[] covMask = new byte[] { 0x01, 0x02, 0x04, 0x08, 0x10, 0x20, 0x40, 0x80 };
        /// <summary>
        /// Subsample j (bit j of a mask) sits at offset (subPxlX[j], subPxlY[j]) from the pixel
        /// center, in a 3-2-3 pattern of rows.
        /// </summary>
        public static float[] subPxlX = new float[] { -0.333f, 0, 0.333f, -0.167f, 0.167f, -0.333f, 0, 0.333f };
        public static float[] subPxlY = new float[] { 0.333f, 0.333f, 0.333f, 0, 0, -0.333f, -0.333f, -0.333f };
        /// <summary>
        /// Indexed by a coverage mask: the mean offset of its set subsamples, or 0 for an empty
        /// mask; e.g. mask 0x07 (top row) gives avgX 0 and avgY 0.333.
        /// </summary>
        public static float[] avgX = new float[256];
        public static float[] avgY = new float[256];
        /// <summary>
        /// Fraction of subsamples set in a mask, 0.125 per bit, so 0x0F gives 0.5 and 0xFF gives 1.
        /// </summary>
        private static float[] covWeight = new float[256];

        /// <summary>
        /// Channels are floats nominally in 0..1; every output method clamps them to 0..255 after
        /// scaling.
        /// </summary>
        public float A, R, G, B;
        public byte C;

        /// <summary>
        /// Static field initializers run before this body, so subPxlX and subPxlY are already
        /// filled when the tables are built.
        /// </summary>
        static Pixel()
        {
            ComputeSubpixelData();
        }
        public Pixel(SysWM.Color c, byte coverage)
        {
            A = c.A / 255f;
            R = c.R / 255f;
            G = c.G / 255f;
            B = c.B / 255f;
            C = coverage;
        }
        /// <summary>
        /// Weight a0 goes to p0 and 1 − a0 to p1; e.g. a0 = 0.25 gives a quarter of p0 plus three
        /// quarters of p1. Coverage C is left unchanged.
        /// </summary>
        public void Interpolate(Pixel p0, float a0, Pixel p1)
        {
            float a1 = 1 - a0;
            A = p0.A * a0 + p1.A * a1;
            R = p0.R * a0 + p1.R * a1;
            G = p0.G * a0 + p1.G * a1;
            B = p0.B * a0 + p1.B * a1;
        }
        /// <summary>
        /// Returns straight (non-premultiplied) color; only alpha is scaled by coverage, e.g. A = 1
        /// with C = 0x0F gives alpha 127 because 127.5 is truncated.
        /// </summary>
        public SysWM.Color GetColor()
        {
            float w = covWeight[C];
            float aw = A * w;

            byte b = (byte)(Math.Min(255f, Math.Max(0, B * 255)));
            byte g = (byte)(Math.Min(255f, Math.Max(0, G * 255)));
            byte r = (byte)(Math.Min(255f, Math.Max(0, R * 255)));
            byte a = (byte)(Math.Min(255f, Math.Max(0, aw * 255)));
            return SysWM.Color.FromArgb(a, r, g, b);
        }
        /// <summary>
        /// Packs premultiplied ARGB as Pbgra32 expects: each color channel is scaled by the
        /// coverage-adjusted alpha, e.g. R = 1 at alpha 127 gives 255·127/255 = 127.
        /// </summary>
        public int GetIntColor()
        {
            float w = covWeight[C];
            float aw = A * w;

            int b = (int)(Math.Min(255f, Math.Max(0, B * 255)));
            int g = (int)(Math.Min(255f, Math.Max(0, G * 255)));
            int r = (int)(Math.Min(255f, Math.Max(0, R * 255)));
            int a = (int)(Math.Min(255f, Math.Max(0, aw * 255)));
            r = r * a / 255;
            g = g * a / 255;
            b = b * a / 255;

            return a << 24 | r << 16 | g << 8 | b;
        }
        /// <summary>
        /// Writes four straight bytes in B, G, R, A order and advances offset by 4, matching one
        /// Bgra32 pixel.
        /// </summary>
        public void GetBytes(byte[] bytes, ref int offset) {
            float w = covWeight[C];
            float aw = A * w;

            bytes[offset++] = (byte)(Math.Min(255f, Math.Max(0, B * 255)));
            bytes[offset++] = (byte)(Math.Min(255f, Math.Max(0, G * 255)));
            bytes[offset++] = (byte)(Math.Min(255f, Math.Max(0, R * 255)));
            bytes[offset++] = (byte)(Math.Min(255f, Math.Max(0, aw * 255)));
        }
        public void GetColorData(out byte AA, out byte RR, out byte GG, out byte BB)
        {
            float w = covWeight[C];
            float aw = A * w;

            AA = (byte)(Math.Min(255f, Math.Max(0, aw * 255)));
            RR = (byte)(Math.Min(255f, Math.Max(0, R * 255)));
            GG = (byte)(Math.Min(255f, Math.Max(0, G * 255)));
            BB = (byte)(Math.Min(255f, Math.Max(0, B * 255)));
        }

        /// <summary>
        /// For each of the 256 masks, counts set bits to get the coverage weight and averages the
        /// offsets of those subsamples. The local mask table hides the static byte field of the
        /// same name.
        /// </summary>
        internal static void ComputeSubpixelData()
        {
            // Covarage => Color weight
            int[] covMask = new int[]{
                0x00000001,        0x00000002,        0x00000004,        0x00000008,
                0x00000010,        0x00000020,        0x00000040,        0x00000080
            };
            // bit numbering
            // 76543210
            for (int i = 0; i < 256; i++)
            {
                covWeight[i] = 0;
                float c = 0;
                float ax = 0;
                float ay = 0;
                for (int j = 0; j < 8; j++)
                {
                    if ((i & covMask[j]) != 0)
                    {
                        covWeight[i] += 0.125f;
                        ax += subPxlX[j];
                        ay += subPxlY[j];
                        c++;
                    }
                }
                if (c > 0)
                {
                    avgX[i] = ax / c;
                    avgY[i] = ay / c;
                }
                else
                {
                    avgX[i] = 0;
                    avgY[i] = 0;
                }
            }
        }

        /// <summary>
        /// Assigns the source color and its covarage
        /// </summary>
        public void Assign(float pA, float pR, float pG, float pB, byte pC)
        {
            A = pA;
            R = pR;
            G = pG;
            B = pB;
            C = pC;
        }

        /// <summary>
        /// Cover the pixel by the source color and its covarage
        /// </summary>
        public void CoverBy(float pA, float pR, float pG, float pB, byte pC)
        {
            // To avoid the double blending if the source is an opaque
            // color, we assign it instead of covering
            
            if (C == 0 || A == 0.0f || (pC == 255 && pA > 0.999) )
            {
                // Taken when nothing lies underneath (no coverage or zero alpha) or when the
                // source covers all eight subsamples nearly opaque; the source then replaces both
                // color and coverage.
                A = pA;
                R = pR;
                G = pG;
                B = pB;
                C = pC;
                return;
            }

            // Covaranes
            float k1 = 0;
            // The pixel is split into three subsample regions: both covered, surface only, and
            // source only. Each region adds its weight to TotalWeight, its weight times its alpha
            // to NewAlpha, and a color weight to k1 (surface) or k2 (source).
            float k2 = 0;
            // C is nonzero past the early return, so the intersection or the surface-only region
            // is non-empty and TotalWeight ends positive.
            float TotalWeight = 0;
            float NewAlpha = 0;

            // Intersection
            int iCoverage = (C) & pC;

            // Where both cover, source-over gives alpha pA + A − A·pA and color weights A(1 − pA)
            // and pA, each divided by that alpha, then everything is scaled by the region's
            // coverage weight.
            if (iCoverage > 0)
            {
                NewAlpha = pA + A - (A * pA);
                // surface
                k1 = A * (1 - pA) / NewAlpha;
                // source
                k2 = pA / NewAlpha;

                TotalWeight = covWeight[iCoverage];
                NewAlpha = NewAlpha * TotalWeight;
                k1 = k1 * TotalWeight;
                k2 = k2 * TotalWeight;
            }
            //------------------------
            // Uncovered by the source part of the surface
            int oCoverage = C & (255 - pC);
            if (oCoverage > 0)
            {
                float w = covWeight[oCoverage];
                TotalWeight += w;
                NewAlpha += w * A;
                k1 += w;
            }
            //------------------------
            // Uncovered by the surfice part of the source
            int iiCoverage = (255 - C) & pC;
            if (iiCoverage > 0)
            {
                float w = covWeight[iiCoverage];
                TotalWeight += w;
                NewAlpha += w * pA;
                k2 += w;
            }

            // Calculate new opacity
            A = NewAlpha / TotalWeight;

            //calculate new color
            float sum = k1 + k2;
            // A above is the coverage-weighted mean alpha over the union of both masks; here the
            // color weights are normalized to sum to 1. Example: C = 0x0F, A = 1, pC = 0x3C, pA =
            // 0.5. Shared 0x0C gives NewAlpha 0.25 and k1 = k2 = 0.125. Surface-only 0x03 adds
            // 0.25 to NewAlpha and to k1. Source-only 0x30 adds 0.125 to NewAlpha and 0.25 to k2.
            // TotalWeight 0.75 yields A ≈ 0.833 and k1 = k2 = 0.5, and C becomes 0x3F.
            k1 = k1 / sum;
            k2 = k2 / sum;

            R = R * k1 + pR * k2;
            G = G * k1 + pG * k2;
            B = B * k1 + pB * k2;

            // set new coverage
            C = (byte)(C | pC);
        }
    }
    
    /// <summary>
    /// Sparse canvas of nx × ny pixels split into square pages; a null page reads as transparent
    /// and is allocated on first access.
    /// </summary>
    class PixelArray
    {
        /// <summary>
        /// Page side is 1 &lt;&lt; powSize = 16; for non-negative coordinates, ix &gt;&gt; 4 is the
        /// page index and ix % 16 the position inside it.
        /// </summary>
        private static int powSize = 4;

        private static int pageSize = 1 << powSize;

        private class Page
        {
            internal Pixel[,] pixels;
            internal Page()
            {
                pixels = new Pixel[pageSize, pageSize];
            }
            /// <summary>
            /// Pixel is a struct, so copying element by element yields an independent page.
            /// </summary>
            internal Page Copy()
            {
                Page p = new Page();
                for (int i = 0; i < pageSize; i++)
                {
                    for (int j = 0; j < pageSize; j++)
                    {
                        p.pixels[i, j] = pixels[i, j];
                    }
                }
                return p;
            }
            /// <summary>
            /// Composites the given page over this one pixel by pixel, with the argument acting as
            /// the source.
            /// </summary>
            internal void Overlay(Page page)
            {
                for (int i = 0; i < pageSize; i++)
                {
                    for (int j = 0; j < pageSize; j++)
                    {
                        pixels[i, j].CoverBy(
                            page.pixels[i, j].A,
                            page.pixels[i, j].R,
                            page.pixels[i, j].G,
                            page.pixels[i, j].B, 
                            page.pixels[i, j].C);
                    }
                }
            }
        }
        
        private int nx; // width
        private int ny; // height
        private Page[,] pages;

        private int npx; // width in pages
        private int npy; // height in pages

        /// <summary>
        /// Page counts round up, e.g. a width of 40 gives (39 / 16) + 1 = 3 page columns, the last
        /// one only half used.
        /// </summary>
        internal PixelArray(int nx, int ny)
        {
            this.nx = Math.Max(1, nx);
            this.ny = Math.Max(1, ny);

            npx = (nx - 1) / pageSize + 1;
            npy = (ny - 1) / pageSize + 1;

            pages = new Page[npx, npy];
        }
        /// <summary>
        /// Returns a copy of the stored struct, so changing the result leaves the array untouched;
        /// writes go through CoverBy or Assign. Reading from an empty page still allocates it.
        /// </summary>
        internal Pixel this[int ix, int iy]
        {
            get
            {
                int px = ix >> powSize;
                int py = iy >> powSize;
                if (pages[px, py] == null)
                    pages[px, py] = new Page();
                return pages[px, py].pixels[ix % pageSize, iy % pageSize];
            }
        }
        /// <summary>
        /// Dropping the pages resets the canvas; later writes allocate fresh pages of default
        /// pixels with zero coverage.
        /// </summary>
        internal void Clear()
        {
            for (int x = 0; x < npx; x++)
            {
                for (int y = 0; y < npy; y++)
                {
                    pages[x, y] = null;
                }
            }
        }
        internal void CoverBy(int ix, int iy, float pA, float pR, float pG, float pB, byte pC)
        {
            int px = ix >> powSize;
            int py = iy >> powSize;

            // A new page holds a blank pixel, so assigning gives the same result CoverBy would
            // reach through its early return.
            if (pages[px, py] == null)
            {
                pages[px, py] = new Page();
                pages[px, py].pixels[ix % pageSize, iy % pageSize]
                    .Assign(pA, pR, pG, pB, pC);
            }
            else
            {
                pages[px, py].pixels[ix % pageSize, iy % pageSize]
                    .CoverBy(pA, pR, pG, pB, pC);
            }
        }
        internal void Assign(int ix, int iy, Pixel p)
        {
            int px = ix >> powSize;
            int py = iy >> powSize;
            
            if (pages[px, py] == null)
            {
                pages[px, py] = new Page();
            }

            // Writing through a ref updates the array element in place; assigning through the
            // indexer would only change a copy.
            ref Pixel pixel = ref pages[px, py].pixels[ix % pageSize, iy % pageSize];
            pixel = p;
        }
        /// <summary>
        /// Merges another canvas over this one on the page grid both share. Pages missing here are
        /// copied, pages missing there leave this one as is, and pages present in both are blended
        /// pixel by pixel.
        /// </summary>
        internal void Ovelay(PixelArray pixelArray)
        {
            // make sure we do not exceed the dimentions
            // of either canvas
            int mx = Math.Min(npx, pixelArray.npx);
            int my = Math.Min(npy, pixelArray.npy);
            int px = 0;
            int py = 0;
            

            
            for (px = 0; px < mx; px++)
            {
                for (py = 0; py < my; py++)
                {
                    if (pages[px, py] == null)
                    {
                        // Copy the page
                        if (pixelArray.pages[px, py] != null)
                        {
                            pages[px, py] = pixelArray.pages[px, py].Copy();
                        }
                    }
                    else
                    {
                        if (pixelArray.pages[px, py] != null)
                        {
                            pages[px, py].Overlay(pixelArray.pages[px, py]);
                        }
                    }
                }
            }
        }

        public WriteableBitmap GetBitmap(bool invertY)
        {
            // The buffer holds one 16-pixel-wide strip of full height; each page column is filled
            // and written to the bitmap in turn.
            int[] bytes = new int[pageSize * ny];
            WriteableBitmap b = new WriteableBitmap(nx, ny, 96, 96, SysWM.PixelFormats.Pbgra32, null);

            Page page;

            for (int px = 0; px < npx; px++)
            {
                int offset = 0;
                for (int py = 0; py < npy; py++)
                {
                    page = pages[px, py];
                    for (int y = 0; y < pageSize; y++)
                    {
                        // offset counts canvas rows down the strip; with invertY, canvas row 0
                        // lands on the bitmap's bottom row.
                        int ay = invertY ? ny - offset - 1 : offset;
                        int offsetIndex = ay * pageSize;
                        for (int x = 0; x < pageSize; x++)
                        {
                            if (page != null)
                            {
                                // Premultiplied output matches the Pbgra32 format; missing pages
                                // write zeros, which are transparent.
                                bytes[offsetIndex++] = page.pixels[x, y].GetIntColor();
                            }
                            else
                            {
                                bytes[offsetIndex++] = 0;
                            }
                        }
                        offset++;
                        // Stops at the canvas height, because the last page row may extend past
                        // ny.
                        if (offset >= ny)
                            break;
                    }
                }
                int startx = px * pageSize;
                // The last column can be narrower, e.g. nx = 40 gives startx 32 and lenx 8. The
                // stride of 64 bytes still matches the 16-wide buffer while WritePixels copies
                // only lenx pixels per row into column startx.
                int lenx = Math.Min(pageSize, nx - startx);
                b.WritePixels(new System.Windows.Int32Rect(0, 0, lenx, ny), bytes, pageSize * 4, startx, 0);
            }

            return b;
        }
        public System.Windows.Media.Imaging.BitmapSource GetBitmapSource(bool invertY)
        {
            // Builds one straight-alpha Bgra32 byte buffer for the whole image; null pages are
            // skipped and their bytes stay zero, i.e. transparent.
            int lineStride = nx * 4;
            byte[] bytes = new byte[lineStride * ny];


            for (int py = 0; py < npy; py++)
            {
                // yloc is the bitmap row for the page's first row. With invertY, rows count down
                // from there, e.g. ny = 20 and py = 1 start at row 3, write rows 3 to 0, then stop
                // below zero.
                int yloc = invertY ? (ny - py * pageSize - 1) : (py * pageSize);

                for (int px = 0; px < npx; px++)
                {
                    int offset;
                    Page page = pages[px, py];
                    if (page != null)
                    {
                        int xloc = px * pageSize;
                        int offsetIndex = yloc;
                        for (int y = 0; y < pageSize; y++)
                        {
                            // Clips pages in the last column at the right edge of the canvas.
                            int lenx = Math.Min(pageSize, nx - xloc);
                            offset = offsetIndex * lineStride + xloc * 4;
                            for (int x = 0; x < lenx; x++)
                            {
                                page.pixels[x, y].GetBytes(bytes, ref offset);
                            }

                            if (invertY)
                            {
                                offsetIndex--;
                                if (offsetIndex < 0)
                                    break;
                            }
                            else
                            {
                                offsetIndex++;
                                if (offsetIndex >= ny)
                                    break;
                            }
                        }
                    }
                }
            }
            return System.Windows.Media.Imaging.BitmapSource.Create(nx, ny, 96, 96, SysWM.PixelFormats.Bgra32, null, bytes, lineStride);
        }
    }
}
