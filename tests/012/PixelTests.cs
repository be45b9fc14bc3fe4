using ComponentArt.Win.DataVisualization.Charting;
using Xunit;

namespace Tests.P012
{
    // The sub-pixel blending that the bitmap rasterizer draws with.
    public class PixelTests
    {
        [Fact]
        public void CoverBy_HalfCoverOverTheSameHalf_StoresTheOverAlpha()
        {
            // Both cover the four samples of mask 0x0F at alpha 0.5: over gives 0.5 + 0.5 - 0.25.
            Pixel p = new Pixel();
            p.Assign(0.5f, 1, 0, 0, 0x0F);
            p.CoverBy(0.5f, 0, 0, 1, 0x0F);
            Assert.Equal(0.75, p.A, 5);
            Assert.Equal(0x0F, p.C);
        }
    }
}
