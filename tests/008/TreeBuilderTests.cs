/*
 * Checks that TreeBuilder turns a list of records into a tree. The tree has one level per named
 * category, a node for each distinct value under its parent, and the records themselves at the
 * leaves.
 */
using System.Linq;
using ComponentArt.Win.DataVisualization.Common;
using Xunit;

namespace Tests.P008
{
    public class TreeBuilderTests
    {
        private class Sale
        {
            public string Region { get; set; }
            public string City { get; set; }
            public double Amount { get; set; }
        }

        /// <summary>
        /// East/Boston appears twice, and East's cities arrive Boston before Albany, so both
        /// grouping and order can be checked.
        /// </summary>
        private static readonly Sale[] Sales =
        {
            new Sale { Region = "East", City = "Boston", Amount = 1 },
            new Sale { Region = "West", City = "Denver", Amount = 2 },
            new Sale { Region = "East", City = "Albany", Amount = 3 },
            new Sale { Region = "East", City = "Boston", Amount = 4 },
        };

        [Fact]
        public void CategoriesBecomeLevelsWithOneNodePerDistinctValue()
        {
            GenericTreeNode root = TreeBuilder.BuildFromCategories(new[] { "Region", "City" }, Sales);

            Assert.Equal(new object[] { "East", "West" }, root.Children.Select(c => c.Id).ToArray());
            GenericTreeNode east = root.GetChildById("East");
            // Children keep the order in which values first appear, not alphabetical order.
            Assert.Equal(new object[] { "Boston", "Albany" }, east.Children.Select(c => c.Id).ToArray());
            // Boston is two levels below the root, and its Path lists the ids from the root down.
            Assert.Equal(2, east.GetChildById("Boston").Depth);
            Assert.Equal(new object[] { "East", "Boston" }, east.GetChildById("Boston").Path);
        }

        [Fact]
        public void LeavesHoldTheItemsOfTheirGroup()
        {
            GenericTreeNode root = TreeBuilder.BuildFromCategories(new[] { "Region", "City" }, Sales);

            var boston = root.GetDescedantByPath(new object[] { "East", "Boston" });
            var amounts = boston.GetDataAtLeaves().Cast<Sale>().Select(s => s.Amount).ToArray();

            // Boston's leaves hold its two records in input order, and the root's leaves hold all
            // four records.
            Assert.Equal(new double[] { 1, 4 }, amounts);
            Assert.Equal(4, root.GetDataAtLeaves().Cast<object>().Count());
        }
    }
}
