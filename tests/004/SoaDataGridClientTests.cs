/*
 * Serves a fixed table of four orders from a SoaDataGridService subclass over basic HTTP on the
 * loopback address and calls it through the DataGrid's generated client, whose Select, Group and
 * Update calls each finish on a Completed event. Wait turns that event pattern into a blocking
 * call, and Host and Connect pair a service and a client on one port. The checks cover paging and
 * sorting after a compound filter, ordered groups, a refused update and an unreachable endpoint,
 * plus the conversion of grid conditions into their service form.
 */
extern alias datagrid;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using ComponentArt.SOA.UI;
using Xunit;
using C = datagrid::ComponentArt.SOA.UI;
using Client = datagrid::ComponentArt.SOA.Client;
using G = datagrid::ComponentArt.Silverlight.UI.Data;

namespace Tests.P004
{
    // Part 004's DataGrid service client (the Silverlight side, as the DataGrid's server mode sends
    // its requests) calling a subclass of part 016's base service hosted in WCF on 127.0.0.1.
    public class SoaDataGridClientTests
    {
        /// <summary>
        /// Its answers depend only on the request and the static rows, so it keeps no state between
        /// calls.
        /// </summary>
        public class OrderGridService : SoaDataGridService
        {
            // Rows of (Id, Customer, Total); filters and sortings are those of the request.
            static readonly object[][] Orders =
            {
                new object[] { 1, "Ann", 30 }, new object[] { 2, "Bob", 10 },
                new object[] { 3, "Ann", 20 }, new object[] { 4, "Cy", 40 }
            };

            /// <summary>
            /// Evaluates one condition and, for a compound one, the rest of its chain, joining them
            /// right to left: A Or B And C becomes A Or (B And C).
            /// </summary>
            static bool Passes(SoaDataGridDataCondition c, object[] row)
            {
                // Any field name other than Customer or Total reads the Id column.
                object value = row[c.DataFieldName == "Customer" ? 1 : c.DataFieldName == "Total" ? 2 : 0];
                // GreaterThan compares as integers through Convert, whatever numeric type the
                // value arrives in; every other operand is treated as equality.
                bool match = c.Operand == SoaDataGridDataConditionOperand.GreaterThan
                    ? Convert.ToInt32(value) > Convert.ToInt32(c.DataFieldValue)
                    : object.Equals(value, c.DataFieldValue);
                SoaDataGridCompoundDataCondition compound = c as SoaDataGridCompoundDataCondition;
                if (compound == null || compound.CompoundCondition == null)
                    return match;
                bool next = Passes(compound.CompoundCondition, row);
                return compound.CompoundOperator == SoaDataGridDataConditionLogicalOperator.Or ? match || next : match && next;
            }

            public override SoaDataGridSelectResponse Select(SoaDataGridSelectRequest request)
            {
                // Every top-level filter must pass; with none, All is true and every row is kept.
                IEnumerable<object[]> rows = Orders.Where(r => request.Filters.All(f => Passes(f, r)));
                // Only the first sorting is used, and it always orders by Total whatever column it
                // names.
                if (request.Sortings.Count > 0)
                    rows = request.Sortings[0].Direction == SoaSortDirection.Descending ? rows.OrderByDescending(r => (int)r[2]) : rows.OrderBy(r => (int)r[2]);
                // ItemCount is the filtered count before paging, while Data holds only the slice
                // from Offset of at most Count rows, each sent as a list.
                List<object[]> all = rows.ToList();
                return new SoaDataGridSelectResponse
                {
                    Tag = request.Tag,
                    ItemCount = all.Count,
                    Data = all.Skip(request.Offset).Take(request.Count).Select(r => r.ToList()).ToList()
                };
            }

            public override SoaDataGridGroupResponse Group(SoaDataGridGroupRequest request)
            {
                // Echoes the first grouping's direction as the tag and ignores Count and Filters;
                // the request needs at least one grouping, since it is indexed directly.
                SoaDataGridGroupResponse response = new SoaDataGridGroupResponse { Tag = request.Groupings[0].Direction.ToString() };
                // GroupBy keeps the order in which customers first appear (Ann, Bob, Cy), so
                // Descending is just that order reversed.
                IEnumerable<IGrouping<object, object[]>> groups = Orders.GroupBy(r => r[1]);
                if (request.Groupings[0].Direction == SoaSortDirection.Descending)
                    groups = groups.Reverse();
                foreach (IGrouping<object, object[]> g in groups)
                    response.Groups.Add(new SoaDataGridGroup { Column = request.Groupings[0].Column.Name, GroupValue = g.Key, Items = g.Select(r => r[0]).ToList() });
                response.GroupCount = response.Groups.Count;
                return response;
            }

            public override SoaDataGridUpdateResponse Update(SoaDataGridUpdateRequest request)
            {
                // Refuses a negative total, naming the column it was given in.
                int total = Convert.ToInt32(request.Values[2]);
                // For Values {2, "Bob", -5} and columns Id, Customer, Total this gives Cancel, the
                // message "Total < 0" and the tag 2.
                return new SoaDataGridUpdateResponse { Cancel = total < 0, Message = total < 0 ? request.Columns[2].Name + " < 0" : "", Tag = request.Values[0] };
            }
        }

        /// <summary>
        /// Subscribes before starting the call so a quick reply cannot be missed, then blocks up to
        /// 20 seconds for the Completed event and returns its arguments; a timeout fails the test.
        /// </summary>
        static T Wait<T>(Action<EventHandler<T>> subscribe, Action call) where T : EventArgs
        {
            T result = null;
            ManualResetEvent done = new ManualResetEvent(false);
            subscribe((s, e) => { result = e; done.Set(); });
            call();
            Assert.True(done.WaitOne(20000), "no reply");
            return result;
        }

        static Client.SoaDataGridServiceClient Connect(int port)
        {
            // As the DataGrid builds it for an http address.
            return new Client.SoaDataGridServiceClient(new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue },
                new EndpointAddress("http://127.0.0.1:" + port + "/DataGrid"));
        }

        /// <summary>
        /// The endpoint's empty relative address puts it at the base address itself, which is the
        /// address Connect dials.
        /// </summary>
        static ServiceHost Host(int port)
        {
            ServiceHost host = new ServiceHost(typeof(OrderGridService), new Uri("http://127.0.0.1:" + port + "/DataGrid"));
            host.AddServiceEndpoint(typeof(ISoaDataGridService), new BasicHttpBinding(), "");
            host.Open();
            return host;
        }

        [Fact]
        public void ClientSelectsGroupsAndUpdatesThroughTheService()
        {
            // Disposing the host closes it, which frees the port.
            using (Host(8781))
            {
                Client.SoaDataGridServiceClient client = Connect(8781);

                // The grid's search filter: a chain of conditions joined with Or, sent in its SOA form.
                G.DataGridCompoundDataCondition filter = new G.DataGridCompoundDataCondition("Customer", "Ann");
                filter.CompoundOperator = G.DataGridDataConditionLogicalOperator.Or;
                filter.CompoundCondition = new G.DataGridDataCondition("Total", 35, G.DataGridDataConditionOperand.GreaterThan);
                C.SoaDataGridSelectRequest select = new C.SoaDataGridSelectRequest
                {
                    Offset = 0, Count = 2, Tag = "page 1",
                    Columns = new ObservableCollection<C.SoaDataGridColumn> { new C.SoaDataGridColumn { Name = "Id" } },
                    Filters = new ObservableCollection<C.SoaDataGridDataCondition> { filter.ToSoaObject() },
                    Sortings = new ObservableCollection<C.SoaDataGridSorting> { new C.SoaDataGridSorting { Column = new C.SoaDataGridColumn { Name = "Total" }, Direction = C.SoaSortDirection.Descending } }
                };
                C.SoaDataGridSelectCompletedEventArgs selected = Wait<C.SoaDataGridSelectCompletedEventArgs>(h => client.SelectCompleted += h,
                    () => client.SelectAsync(select, "grid"));
                Assert.Null(selected.Error);
                Assert.Equal("grid", selected.UserState);
                Assert.Equal("page 1", selected.Result.Tag);
                // Ann's 30 and 20 pass the first condition and Cy's 40 passes Total > 35, while
                // Bob's 10 passes neither, so three rows match.
                Assert.Equal(3, selected.Result.ItemCount);
                // Sorting by Total descending gives 4 (40), 1 (30), 3 (20); a Count of 2 keeps ids
                // 4 and 1.
                Assert.Equal(new[] { 4, 1 }, selected.Result.Data.Select(row => (int)row[0]));

                C.SoaDataGridGroupRequest group = new C.SoaDataGridGroupRequest
                {
                    Count = 10,
                    Filters = new ObservableCollection<C.SoaDataGridDataCondition>(),
                    Groupings = new ObservableCollection<C.SoaDataGridGrouping> { new C.SoaDataGridGrouping { Column = new C.SoaDataGridColumn { Name = "Customer" }, Direction = C.SoaSortDirection.Descending } }
                };
                C.SoaDataGridGroupCompletedEventArgs grouped = Wait<C.SoaDataGridGroupCompletedEventArgs>(h => client.GroupCompleted += h,
                    () => client.GroupAsync(group));
                Assert.Null(grouped.Error);
                Assert.Equal("Descending", grouped.Result.Tag);
                Assert.Equal(3, grouped.Result.GroupCount);
                Assert.Equal(new object[] { "Cy", "Bob", "Ann" }, grouped.Result.Groups.Select(g => g.GroupValue));
                // The last group is Ann's, holding the ids of her two orders.
                Assert.Equal(new object[] { 1, 3 }, grouped.Result.Groups[2].Items);

                C.SoaDataGridUpdateRequest update = new C.SoaDataGridUpdateRequest
                {
                    Columns = new ObservableCollection<C.SoaDataGridColumn> { new C.SoaDataGridColumn { Name = "Id" }, new C.SoaDataGridColumn { Name = "Customer" }, new C.SoaDataGridColumn { Name = "Total" } },
                    Values = new ObservableCollection<object> { 2, "Bob", -5 }
                };
                C.SoaDataGridUpdateCompletedEventArgs updated = Wait<C.SoaDataGridUpdateCompletedEventArgs>(h => client.UpdateCompleted += h,
                    () => client.UpdateAsync(update));
                Assert.Null(updated.Error);
                Assert.True(updated.Result.Cancel);
                Assert.Equal("Total < 0", updated.Result.Message);
                // The tag is the first value, the row's Id.
                Assert.Equal(2, updated.Result.Tag);
            }
        }

        [Fact]
        public void ClientReportsAnUnreachableServiceAsTheCallsError()
        {
            // No host listens on this port, so the call fails at the transport.
            Client.SoaDataGridServiceClient client = Connect(8789);
            C.SoaDataGridSelectCompletedEventArgs selected = Wait<C.SoaDataGridSelectCompletedEventArgs>(h => client.SelectCompleted += h,
                () => client.SelectAsync(new C.SoaDataGridSelectRequest()));
            Assert.NotNull(selected.Error);
            // A failed call's Result does not return null; the generated event arguments rethrow
            // the error wrapped in a TargetInvocationException.
            Assert.Throws<System.Reflection.TargetInvocationException>(() => selected.Result);
        }

        [Fact]
        public void ConditionsConvertToTheirServiceFormKeepingOperandsAndTheChain()
        {
            G.DataGridCompoundDataCondition head = new G.DataGridCompoundDataCondition("Name", "a", G.DataGridDataConditionOperand.StartsWith);
            G.DataGridCompoundDataCondition middle = new G.DataGridCompoundDataCondition("Code", 7, G.DataGridDataConditionOperand.NotEqualTo);
            head.CompoundCondition = middle;
            head.CompoundOperator = G.DataGridDataConditionLogicalOperator.Or;
            middle.CompoundCondition = new G.DataGridDataCondition("Size", 3, G.DataGridDataConditionOperand.LessThanOrEqual);
            middle.CompoundOperator = G.DataGridDataConditionLogicalOperator.And;

            // The chain is Name starts with a, Or, Code is not 7, And, Size at most 3; each
            // compound link must stay compound in its service form and the plain tail must stay
            // plain.
            C.SoaDataGridCompoundDataCondition soa = Assert.IsType<C.SoaDataGridCompoundDataCondition>(head.ToSoaObject());
            Assert.Equal(C.SoaDataGridDataConditionOperand.StartsWith, soa.Operand);
            Assert.Equal(C.SoaDataGridDataConditionLogicalOperator.Or, soa.CompoundOperator);
            C.SoaDataGridCompoundDataCondition second = Assert.IsType<C.SoaDataGridCompoundDataCondition>(soa.CompoundCondition);
            Assert.Equal(7, second.DataFieldValue);
            Assert.Equal(C.SoaDataGridDataConditionOperand.NotEqualTo, second.Operand);
            Assert.Equal(C.SoaDataGridDataConditionLogicalOperator.And, second.CompoundOperator);
            C.SoaDataGridDataCondition last = second.CompoundCondition;
            // IsType demands the exact type, so the tail must not have been turned into a compound
            // condition.
            Assert.IsType<C.SoaDataGridDataCondition>(last);
            Assert.Equal("Size", last.DataFieldName);
            Assert.Equal(C.SoaDataGridDataConditionOperand.LessThanOrEqual, last.Operand);
        }
    }
}
