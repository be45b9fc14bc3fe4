/*
 * Runs the example grid and tree services in WCF on local ports and checks their results through
 * the service contracts. Each test hosts one service with Program.Host, opens a client with
 * Program.Connect on the same port and name, sends one request, and asserts on the response. Each
 * test uses its own port, and its host lives only inside a using block.
 */
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using ComponentArt.SOA.UI;
using SoaServicesExample;
using Xunit;

namespace Tests.P016
{
    // The example's subclasses of the base services, hosted in WCF on 127.0.0.1 and called through the contracts.
    public class SoaServicesTests
    {
        [Fact]
        public void SelectAppliesFiltersSortingAndPagingOverWcf()
        {
            // The host is disposed when the block ends, so it stays open only for this test's
            // calls.
            using (ServiceHost host = Program.Host<ProductGridService, ISoaDataGridService>(8761, "DataGrid"))
            {
                // Offset 1 and Count 2 ask for the second and third rows of the filtered, sorted
                // set; Tag is sent only to be checked in the reply.
                SoaDataGridSelectRequest request = new SoaDataGridSelectRequest { Offset = 1, Count = 2, Tag = "page 2" };
                request.Columns.Add(new SoaDataGridColumn("Name"));
                // Matches rows whose Category is Fruit or whose Name is O'Hara's Tea, so the
                // apostrophe must reach the service intact.
                request.Filters.Add(new SoaDataGridCompoundDataCondition
                {
                    DataFieldName = "Category", DataFieldValue = "Fruit", Operand = SoaDataGridDataConditionOperand.Equals,
                    CompoundOperator = SoaDataGridDataConditionLogicalOperator.Or,
                    CompoundCondition = new SoaDataGridDataCondition("Name", "O'Hara's Tea")
                });
                request.Sortings.Add(new SoaDataGridSorting(new SoaDataGridColumn("Price"), SoaSortDirection.Ascending));

                SoaDataGridSelectResponse response = Program.Connect<ISoaDataGridService>(8761, "DataGrid").Select(request);

                // ItemCount is all four matching rows before paging, while Data holds just the two
                // rows of the requested page.
                Assert.Equal(4, response.ItemCount);
                Assert.Equal(new[] { "Apple", "O'Hara's Tea" }, response.Data.Select(row => (string)row[0]));
                Assert.Equal("page 2", response.Tag);
            }
        }

        [Fact]
        public void CompoundOrKeepsItsMeaningBesideAnotherFilterOverWcf()
        {
            using (ServiceHost host = Program.Host<ProductGridService, ISoaDataGridService>(8763, "DataGrid"))
            {
                SoaDataGridSelectRequest request = new SoaDataGridSelectRequest();
                request.Columns.Add(new SoaDataGridColumn("Name"));
                request.Filters.Add(new SoaDataGridCompoundDataCondition
                {
                    DataFieldName = "Category", DataFieldValue = "Fruit", Operand = SoaDataGridDataConditionOperand.Equals,
                    CompoundOperator = SoaDataGridDataConditionLogicalOperator.Or,
                    CompoundCondition = new SoaDataGridDataCondition("Category", "Drink")
                });
                // The expected three names are the rows where (Fruit or Drink) holds and Price is
                // at least 3, so the OR must be grouped as one filter beside this one.
                request.Filters.Add(new SoaDataGridDataCondition("Price", 3, SoaDataGridDataConditionOperand.GreaterThanOrEqual));

                SoaDataGridSelectResponse response = Program.Connect<ISoaDataGridService>(8763, "DataGrid").Select(request);

                Assert.Equal(new[] { "Apple", "Cherry", "O'Hara's Tea" }, response.Data.Select(row => (string)row[0]));
            }
        }

        [Fact]
        public void GetNodesReturnsTheRequestedParentsChildrenOverWcf()
        {
            using (ServiceHost host = Program.Host<CategoryTreeService, ISoaTreeViewService>(8762, "TreeView"))
            {
                ISoaTreeViewService client = Program.Connect<ISoaTreeViewService>(8762, "TreeView");
                // A request with no ParentNode returns the top-level nodes.
                List<SoaTreeViewNode> roots = client.GetNodes(new SoaTreeViewGetNodesRequest()).Nodes;
                Assert.Equal(new[] { "Fruit", "Vegetable" }, roots.Select(n => n.Text));
                Assert.True(roots[0].IsLoadOnDemandEnabled);

                // Sending a returned root back as ParentNode asks for its children, and the reply
                // carries that parent back with Id Vegetable.
                SoaTreeViewGetNodesResponse children = client.GetNodes(new SoaTreeViewGetNodesRequest { ParentNode = roots[1] });
                Assert.Equal(new[] { "Carrot", "Leek" }, children.Nodes.Select(n => n.Text));
                Assert.Equal("Vegetable", children.ParentNode.Id);
            }
        }
    }
}
