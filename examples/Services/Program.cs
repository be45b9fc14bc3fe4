// Example for part 016: a user's subclasses of the base DataGrid and TreeView services, hosted with
// ServiceHost and BasicHttpBinding on 127.0.0.1 and called through the service contracts.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.ServiceModel;
using ComponentArt.SOA.UI;

namespace SoaServicesExample
{
    /// <summary>
    /// Serves grid pages from a fixed in-memory table; Select is the only member overridden here.
    /// </summary>
    public class ProductGridService : SoaDataGridService
    {
        /// <summary>
        /// Built once when the type is initialized and shared by every service instance. Select
        /// only reads it, through a new DataView per request.
        /// </summary>
        static readonly DataTable Products = CreateProducts();

        static DataTable CreateProducts()
        {
            DataTable table = new DataTable("Products");
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Category", typeof(string));
            table.Columns.Add("Price", typeof(int));
            table.Rows.Add("Apple", "Fruit", 3);
            table.Rows.Add("Banana", "Fruit", 2);
            table.Rows.Add("Cherry", "Fruit", 9);
            table.Rows.Add("Carrot", "Vegetable", 1);
            table.Rows.Add("Leek", "Vegetable", 4);
            table.Rows.Add("O'Hara's Tea", "Drink", 5);
            return table;
        }

        // The request's filters and sortings become the view's filter and sort through their ToSqlString.
        public override SoaDataGridSelectResponse Select(SoaDataGridSelectRequest request)
        {
            DataView view = new DataView(Products, request.Filters.ToSqlString(), request.Sortings.ToSqlString(), DataViewRowState.CurrentRows);
            // ItemCount counts the matching rows before paging, so a client learns the total. Tag
            // is sent back unchanged.
            SoaDataGridSelectResponse response = new SoaDataGridSelectResponse { ItemCount = view.Count, Data = new List<List<object>>(), Tag = request.Tag };
            // A Count of zero or less means every row from Offset on. Example: if three rows
            // match, Offset 0 and Count 2 give end = min(3, 0 + 2) = 2, so rows 0 and 1 are
            // returned. An Offset at or past view.Count returns no rows, and a negative Offset
            // makes view[i] throw.
            int end = request.Count > 0 ? Math.Min(view.Count, request.Offset + request.Count) : view.Count;
            for (int i = request.Offset; i < end; i++)
            {
                List<object> row = new List<object>();
                foreach (SoaDataGridColumn column in request.Columns)
                {
                    // Cells follow the order of request.Columns; a column name the table lacks
                    // makes the DataRowView indexer throw.
                    row.Add(view[i][column.Name]);
                }
                response.Data.Add(row);
            }
            return response;
        }
    }

    /// <summary>
    /// Serves a two-level tree one level per request, from the Children map.
    /// </summary>
    public class CategoryTreeService : SoaTreeViewService
    {
        /// <summary>
        /// Keyed by parent id. The empty key stands for no parent and lists the roots; leaves have
        /// no entry.
        /// </summary>
        static readonly Dictionary<string, string[]> Children = new Dictionary<string, string[]>
        {
            { "", new[] { "Fruit", "Vegetable" } },
            { "Fruit", new[] { "Apple", "Banana", "Cherry" } },
            { "Vegetable", new[] { "Carrot", "Leek" } }
        };

        // Load on demand: the children of the requested parent, or the roots when there is none.
        public override SoaTreeViewGetNodesResponse GetNodes(SoaTreeViewGetNodesRequest request)
        {
            SoaTreeViewGetNodesResponse response = new SoaTreeViewGetNodesResponse { ParentNode = request.ParentNode, Tag = request.Tag };
            string[] names;
            // A leaf or an unknown id finds no entry, and the response goes back with no nodes
            // added.
            if (Children.TryGetValue(request.ParentNode == null ? "" : request.ParentNode.Id, out names))
            {
                foreach (string name in names)
                {
                    // Id is the name, so sending this node back as ParentNode finds its children.
                    // Only names with their own entry, here Fruit and Vegetable, are marked as
                    // expandable.
                    response.Nodes.Add(new SoaTreeViewNode { Id = name, Text = name, IsLoadOnDemandEnabled = Children.ContainsKey(name) });
                }
            }
            return response;
        }
    }

    public static class Program
    {
        /// <summary>
        /// Both services share one port and are told apart by path. The empty relative address puts
        /// the endpoint at the base URI. The host is already open when it is returned, and the
        /// caller disposes it.
        /// </summary>
        public static ServiceHost Host<TService, TContract>(int port, string path)
        {
            ServiceHost host = new ServiceHost(typeof(TService), new Uri("http://127.0.0.1:" + port + "/" + path));
            host.AddServiceEndpoint(typeof(TContract), new BasicHttpBinding(), "");
            host.Open();
            return host;
        }

        public static TContract Connect<TContract>(int port, string path)
        {
            // Builds the address the same way as Host, so an equal port and path reach the
            // matching endpoint.
            return new ChannelFactory<TContract>(new BasicHttpBinding(), "http://127.0.0.1:" + port + "/" + path).CreateChannel();
        }

        public static void Main()
        {
            // A missing port setting makes int.Parse throw before any host opens.
            int port = int.Parse(ConfigurationManager.AppSettings["port"]);
            using (ServiceHost grid = Host<ProductGridService, ISoaDataGridService>(port, "DataGrid"))
            using (ServiceHost tree = Host<CategoryTreeService, ISoaTreeViewService>(port, "TreeView"))
            {
                SoaDataGridSelectRequest select = new SoaDataGridSelectRequest { Offset = 0, Count = 2 };
                select.Columns.Add(new SoaDataGridColumn("Name"));
                select.Columns.Add(new SoaDataGridColumn("Price"));
                select.Filters.Add(new SoaDataGridDataCondition("Category", "Fruit"));
                select.Sortings.Add(new SoaDataGridSorting(new SoaDataGridColumn("Price"), SoaSortDirection.Descending));
                SoaDataGridSelectResponse rows = Connect<ISoaDataGridService>(port, "DataGrid").Select(select);
                Console.WriteLine("Select: " + rows.ItemCount + " fruit, first page:");
                foreach (List<object> row in rows.Data)
                {
                    Console.WriteLine("  " + string.Join(", ", row));
                }

                ISoaTreeViewService treeClient = Connect<ISoaTreeViewService>(port, "TreeView");
                // A request without a ParentNode returns the roots. Each root is then sent back as
                // the parent to list its children.
                foreach (SoaTreeViewNode root in treeClient.GetNodes(new SoaTreeViewGetNodesRequest()).Nodes)
                {
                    Console.WriteLine("GetNodes: " + root.Text);
                    foreach (SoaTreeViewNode child in treeClient.GetNodes(new SoaTreeViewGetNodesRequest { ParentNode = root }).Nodes)
                    {
                        Console.WriteLine("  " + child.Text);
                    }
                }
            }
        }
    }
}
