/*
 * Runs the XMLA client against a local OLAP server. It covers discovering a cube's schema,
 * executing an MDX query and reading its axes, member tree and cells, collapsing members on an
 * axis, building filter queries, and passing server faults back to the caller. OlapServerFixture
 * starts one server for the whole class, and each test reaches it through the Uri taken in the
 * constructor. Load and Execute turn asynchronous callbacks into blocking calls by waiting on an
 * event that the handler sets.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using ComponentArt.Win.DataVisualization.Data.MD;
using ComponentArt.Win.DataVisualization.Data.Olap.Xmla.Client;
using OlapServer;
using Xunit;
using XmlaMD = ComponentArt.Win.DataVisualization.Data.Olap.Xmla.MD;

namespace Tests.P008
{
    // The OLAP server stand-in (stubs/OlapServer) on a free port of 127.0.0.1, one per test class.
    public sealed class OlapServerFixture : IDisposable
    {
        public readonly XmlaServer Server;

        public OlapServerFixture()
        {
            // Port 0 lets the operating system choose a free port. The listener is stopped at once
            // to release that port for the server.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            Server = new XmlaServer(port);
            Server.Start();
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }

    /// <summary>
    /// IClassFixture gives every test in the class the same server, which is disposed after the
    /// last test.
    /// </summary>
    public class XmlaTests : IClassFixture<OlapServerFixture>
    {
        // The query shape part 008's query builder writes: measures on columns, the product
        // hierarchy drilled from All into Bikes on rows, sliced by one country.
        const string Query = "SELECT NON EMPTY { [Measures].[Sales Amount], [Measures].[Units] } ON 0, " +
            "NON EMPTY { HIERARCHIZE( DRILLDOWNMEMBER( { [Product].[Products].[All] }, { [Product].[Products].[All], [Product].[Products].[Category].&[Bikes] }, RECURSIVE ), POST ) } " +
            "DIMENSION PROPERTIES CHILDREN_CARDINALITY, PARENT_UNIQUE_NAME ON 1 FROM [Sales] WHERE [Region].[Regions].[Country].&[USA]";

        readonly Uri uri;

        public XmlaTests(OlapServerFixture fixture)
        {
            uri = fixture.Server.Uri;
            // Replies then arrive on pool threads rather than being posted to the test's context.
            SynchronizationContext.SetSynchronizationContext(null);
        }

        static AsyncCompletedEventArgs Load(XmlaCubeContext context)
        {
            var done = new ManualResetEvent(false);
            AsyncCompletedEventArgs result = null;
            // The handler is attached before LoadAsync, so an early reply cannot be missed. The
            // handler writes result before calling done.Set, so the value is there once WaitOne
            // returns.
            context.LoadCompleted += (s, e) => { result = e; done.Set(); };
            context.LoadAsync();
            // The 30-second timeout fails the test instead of letting it hang.
            Assert.True(done.WaitOne(30000), "no reply from the XMLA server");
            return result;
        }

        XmlaRequestCompletedEventArgs Execute(string statement)
        {
            var method = new XmlaExecuteMethod { Command = statement };
            // Every statement is sent with the Catalog property set to OlapDemo.
            method.Properties.Add(new XmlaMethodParameter { Name = "Catalog", Value = "OlapDemo" });
            var done = new ManualResetEvent(false);
            XmlaRequestCompletedEventArgs result = null;
            method.RequestCompleted += (s, e) => { result = e; done.Set(); };
            // Each request gets its own XmlaClient for the shared server Uri.
            method.BeginRequest(new XmlaClient(uri));
            Assert.True(done.WaitOne(30000), "no reply from the XMLA server");
            return result;
        }

        XmlaMD.MdDataSetReader RunQuery()
        {
            var result = Execute(Query);
            // The error is checked first because reading Result on a failed request throws, as
            // ServerErrorsReachTheCaller shows.
            Assert.Null(result.Error);
            return new XmlaMD.MdDataSetReader(((XmlaExecuteResponse)result.Result).ReturnValue);
        }

        [Fact]
        public void CubeSchemaIsDiscoveredAndBuiltIntoTheModel()
        {
            var context = new XmlaCubeContext(uri, "OlapDemo", "Sales");
            var result = Load(context);

            Assert.Null(result.Error);
            Assert.Equal(CubeContextState.Ready, context.State);
            // The builder reads the context only after the load has completed in the Ready state.
            var cube = new XmlaCubeBuilder(context).Cube;
            Assert.Equal("Sales", cube.Name);
            var measures = cube.Dimensions.OfType<MeasureDimension>().Single();
            Assert.Equal(new[] { "[Measures].[Sales Amount]", "[Measures].[Units]" },
                measures.MeasureGroups.Single().Measures.Select(m => m.UniqueName));
            // Assert.Same checks that each measure points back to the very group that lists it.
            Assert.Same(measures.MeasureGroups[0], measures.Measures[1].ParentMeasureGroup);
            var product = cube.Dimensions.OfType<Dimension>().Single(d => d.UniqueName == "[Product]");
            Assert.Equal("[Product].[Products]", product.DefaultHierarchy);
            // The hierarchy's levels run from (All) through Category to Item.
            Assert.Equal(new[] { "(All)", "Category", "Item" }, product.Hierarchies.Single().Levels.Select(l => l.Name));
        }

        [Fact]
        public void QueryCellsAreReadAlongTheMemberTree()
        {
            var reader = RunQuery();

            // Axis 0 holds the two measures. Axis 1 holds six members: All Products, Bikes and its
            // two children, Accessories and Clothing.
            Assert.Equal(2, reader.GetAxisLength(0));
            Assert.Equal(6, reader.GetAxisLength(1));
            var all = reader.GetMemberTree(1).Single();
            Assert.Equal("All Products", all.Member.Caption);
            Assert.Equal(new[] { "Bikes", "Accessories", "Clothing" }, all.Children.Select(n => n.Member.Caption));
            var bikes = all.Children[0];
            // Bikes was named in DRILLDOWNMEMBER, so its children arrive and it counts as
            // expanded. Accessories was not drilled down, but it can still be expanded.
            Assert.True(bikes.IsExpanded);
            Assert.Equal(new[] { "Road Bike", "Mountain Bike" }, bikes.Children.Select(n => n.Member.Caption));
            Assert.False(all.Children[1].IsExpanded);
            Assert.True(all.Children[1].IsExpandable);
            // Sales in the USA: Road Bike 2400 + Mountain Bike 1500, of 4400 in all.
            Assert.Equal("3900", reader.GetCellData(bikes.Ordinal, 0).Value.Value);
            // Value holds the raw number, while FormattedValue holds the server's formatted text.
            Assert.Equal("3,900.00", reader.GetCellData(bikes.Ordinal, 0).FormattedValue.Value);
            Assert.Equal("4,400.00", reader.GetCellData(all.Ordinal, 0).FormattedValue.Value);
            // Column 1 is Units.
            Assert.Equal("9", reader.GetCellData(bikes.Ordinal, 1).Value.Value);
        }

        [Fact]
        public void CollapsingAMemberNodeMarksTheTriggerAndRaisesHierarchyChanged()
        {
            var axes = new AxisCollection();
            axes.Add(new Axis());
            axes[0].Members = RunQuery().GetMemberTree(1);
            // Members[0] is All Products, and its first child is Bikes.
            var bikes = axes[0].Members[0].Children[0];
            HierarchyChangedEventArgs raised = null;
            int count = 0;
            axes.HierarchyChanged += (s, e) => { raised = e; count++; };

            Assert.Equal(6, axes[0].Length);
            Assert.False(bikes.IsTrigger);      // building the tree marks no trigger
            // Only the first of these two assignments changes the tree. It raises one event that
            // carries Bikes, and it makes Bikes the trigger while All Products is not.
            bikes.IsExpanded = false;
            bikes.IsExpanded = false;           // no change, no event

            Assert.Equal(1, count);
            Assert.Same(bikes, raised.MemberNode);
            Assert.True(bikes.IsTrigger);
            Assert.False(axes[0].Members[0].IsTrigger);
        }

        // Runs the query part 008's query builder writes for a country filter (the countries named
        // unchecked, the others checked) and the given axes. The data source's constructor needs a
        // WPF application, which Mono lacks: the query is built from an unconstructed source given
        // only what the query builder reads.
        XmlaMD.MdDataSetReader RunFilterQuery(AxisCollection axes, params string[] unselected)
        {
            var source = (XmlaMD.MdDataSource)FormatterServices.GetUninitializedObject(typeof(XmlaMD.MdDataSource));
            var filter = new ComponentArt.Win.DataVisualization.Data.MD.MemberFilter { Hierarchy = new Hierarchy { UniqueName = "[Region].[Regions]" } };
            // USA, Canada and France each get an item. Countries named in unselected are marked
            // Unselect, and the rest are marked Select.
            foreach (var country in new[] { "USA", "Canada", "France" })
                filter.Items.Add(new MemberFilterItem
                {
                    Member = new Member { UniqueName = "[Region].[Regions].[Country].&[" + country + "]" },
                    FilterType = unselected.Contains(country) ? MemberFilterType.Unselect : MemberFilterType.Select
                });
            // Axes, Filters and Measures are set through the properties declared on MdDataSource,
            // and Measures is left empty.
            typeof(MdDataSource).GetProperty("Axes").SetValue(source, axes);
            typeof(MdDataSource).GetProperty("Filters").SetValue(source, new FilterCollection { filter });
            typeof(MdDataSource).GetProperty("Measures").SetValue(source, new MeasureCollection());
            source.CubeName = "Sales";

            // XmlaQueryBuilder writes the statement, so the server runs the generated MDX rather
            // than hand-written text.
            var result = Execute(XmlaQueryBuilder.ConstructQuery(source));
            Assert.Null(result.Error);
            return new XmlaMD.MdDataSetReader(((XmlaExecuteResponse)result.Result).ReturnValue);
        }

        [Fact]
        public void FilterZoneSlicesOnTheCheckedMembers()
        {
            // With Canada and France unchecked, only USA is sliced in, so the single cell holds
            // USA's 4,400.00.
            var reader = RunFilterQuery(new AxisCollection { new XmlaMD.Axis { Expression = "[Measures].[Sales Amount]" } }, "Canada", "France");
            Assert.Equal("4,400.00", reader.GetCellData(0).FormattedValue.Value);
        }

        [Fact]
        public void UncheckedRowMemberIsLeftOutOfItsParentsTotal()
        {
            var rows = new XmlaMD.Axis();
            rows.AxisHierarchies.Add(new Hierarchy { UniqueName = "[Region].[Regions]" });
            // Regions are on rows, and only France is unchecked.
            var reader = RunFilterQuery(new AxisCollection { new XmlaMD.Axis { Expression = "[Measures].[Sales Amount]" }, rows }, "France");
            Assert.Equal("All Regions", reader.GetMemberTree(1).Single().Member.Caption);
            // Canada 1,350 + USA 4,400, without France's 1,080.
            Assert.Equal("5,750.00", reader.GetCellData(0).FormattedValue.Value);
        }

        [Fact]
        public void ServerErrorsReachTheCaller()
        {
            var context = new XmlaCubeContext(uri, "OlapDemo", "Nope");
            var load = Load(context);
            // A load failure arrives as the event args' Error, carrying the server's message, and
            // the context's state becomes Error.
            Assert.Equal("Cube 'Nope' not found.", load.Error.Message);
            Assert.Equal(CubeContextState.Error, context.State);

            // A SOAP fault becomes the request's error; reading the result then throws.
            var result = Execute(Query.Replace("FROM [Sales]", "FROM [Nope]"));
            Assert.Contains("Cube [Nope] not found.", result.Error.Message);
            Assert.Throws<TargetInvocationException>(() => result.Result);
        }

        [Fact]
        public void AFaultOnADiscoverStepEndsTheLoadWithTheServersError()
        {
            // An unknown catalog ends the load with the catalog error, not a cube error, and
            // leaves the state at Error.
            var context = new XmlaCubeContext(uri, "Nope", "Sales");
            var load = Load(context);
            Assert.Equal("Catalog 'Nope' not found.", load.Error.Message);
            Assert.Equal(CubeContextState.Error, context.State);
        }
    }
}
