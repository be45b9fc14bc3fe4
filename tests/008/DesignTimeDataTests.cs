using Xunit;

namespace Tests.P008
{
    // Part 008's design-time data: sample objects generated for the controls' item types.
    public class DesignTimeDataTests
    {
        public class SampleNode
        {
            public string Name { get; set; }
            public SampleNode Next { get; set; }
            public SampleLink Link { get; set; }
        }

        public class SampleLink
        {
            public double Weight { get; set; }
            public SampleNode Back { get; set; }
        }

        [Fact]
        public void FillsATypeThatRefersToItself()
        {
            // TypeToObject is what GenerateDesignTimeData calls for each record; the public method
            // also names a WPF type, which Mono cannot load.
            var node = (SampleNode)ComponentArt.Win.DataVisualization.DesignTimeData.TypeToObject(typeof(SampleNode), 1, 1, 2);

            Assert.Equal("Sample_01.00", node.Name);
            Assert.Null(node.Next);
            Assert.Equal(1.0, node.Link.Weight);
            Assert.Null(node.Link.Back);
        }
    }
}
