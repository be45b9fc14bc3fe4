/*
 * Runs a real WCF round trip. A ServiceHost serves CityService, a subclass of the server-side base
 * service, and a channel built from the aliased input assembly's copy of the contract sends select
 * requests shaped the way the ComboBox shapes them. CityService stores each request it receives in
 * a static field, so the test can inspect what arrived after the reply. Select turns the
 * contract's Begin/End pair into a blocking call with a time limit. A second test checks that the
 * two operand enums agree by number and name, which the integer cast in Request relies on.
 */
extern alias input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using ComponentArt.SOA.UI;
using Xunit;
using C = input::ComponentArt.SOA.UI;
using Input = input::ComponentArt.Silverlight.UI.Input;

namespace Tests.P006
{
    // Part 006's ComboBox service contract and request types (the client side of the ComboBox's
    // SOA mode) calling part 016's base service, subclassed the way a user does and hosted in WCF
    // on 127.0.0.1.
    public class SoaComboBoxClientTests
    {
        /// <summary>
        /// Answers a select by applying each filter to the fixed city list in turn. Contains
        /// matches anywhere in the name and every other operand is treated as starts-with, both
        /// ignoring case. All matches are counted before paging, so ItemCount is the total number
        /// of matches, not the size of the page.
        /// </summary>
        public class CityService : SoaComboBoxService
        {
            internal static readonly string[] Cities = { "Berlin", "Bern", "Bordeaux", "Boston", "Lisbon", "Oslo" };
            /// <summary>
            /// Static because WCF creates the service instance itself, so the test has no instance
            /// to read from; every call overwrites it.
            /// </summary>
            internal static SoaComboBoxSelectRequest LastRequest;

            public override SoaComboBoxSelectResponse Select(SoaComboBoxSelectRequest request)
            {
                LastRequest = request;
                // Single throws unless exactly one column is requested; that column's name becomes
                // the key of each returned row dictionary.
                string column = request.Columns.Single().Name;
                IEnumerable<string> matches = Cities;
                foreach (SoaComboBoxDataCondition filter in request.Filters)
                {
                    // Declared inside the loop, so each lazy Where lambda captures its own value;
                    // they only run later, at ToList.
                    string value = (string)filter.DataFieldValue;
                    matches = filter.Operand == SoaComboBoxDataConditionOperand.Contains
                        ? matches.Where(c => c.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0)
                        : matches.Where(c => c.StartsWith(value, StringComparison.OrdinalIgnoreCase));
                }
                // Materialising here runs the filters once, so the same list gives both the total
                // count and the page.
                List<string> all = matches.ToList();
                return new SoaComboBoxSelectResponse
                {
                    Tag = request.Tag,
                    ItemCount = all.Count,
                    Data = all.Skip(request.Offset).Take(request.Count)
                        .Select(c => new Dictionary<string, object> { { column, c } }).ToList()
                };
            }
        }

        /// <summary>
        /// Begins the call with no callback and waits up to 20 seconds on the wait handle, so a
        /// lost reply fails the test with "no reply" instead of hanging it; EndSelect then gives
        /// the response or rethrows the call's failure.
        /// </summary>
        static C.SoaComboBoxSelectResponse Select(C.ISoaComboBoxService channel, C.SoaComboBoxSelectRequest request)
        {
            IAsyncResult result = channel.BeginSelect(request, null, null);
            Assert.True(result.AsyncWaitHandle.WaitOne(20000), "no reply");
            return channel.EndSelect(result);
        }

        /// <summary>
        /// The operand is cast through int from the input enum to the contract enum, so it arrives
        /// as the service operand with the same number.
        /// </summary>
        static C.SoaComboBoxSelectRequest Request(string text, Input.ComboBoxDataConditionOperand operand, int offset, int count)
        {
            // As the ComboBox builds it: the text column, the typed text, the page.
            return new C.SoaComboBoxSelectRequest
            {
                Columns = new ObservableCollection<C.SoaComboBoxColumn> { new C.SoaComboBoxColumn { Name = "City" } },
                Filters = new ObservableCollection<C.SoaComboBoxDataCondition>
                {
                    new C.SoaComboBoxDataCondition { DataFieldName = "City", DataFieldValue = text, Operand = (C.SoaComboBoxDataConditionOperand)(int)operand }
                },
                Offset = offset,
                Count = count,
                Tag = "cities"
            };
        }

        [Fact]
        public void ComboBoxRequestGetsAPageOfMatchingRows()
        {
            // The host publishes the server-side interface, while the client factory uses the
            // input assembly's copy of it; the call only works if both produce the same messages.
            ServiceHost host = new ServiceHost(typeof(CityService), new Uri("http://127.0.0.1:8766/Cities"));
            host.AddServiceEndpoint(typeof(ISoaComboBoxService), new BasicHttpBinding(), "");
            host.Open();
            ChannelFactory<C.ISoaComboBoxService> factory = new ChannelFactory<C.ISoaComboBoxService>(
                new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue }, new EndpointAddress("http://127.0.0.1:8766/Cities"));
            try
            {
                C.ISoaComboBoxService channel = factory.CreateChannel();

                // "b" as starts-with matches Berlin, Bern, Bordeaux and Boston, so the count is 4;
                // offset 1 and count 2 then leave Bern and Bordeaux.
                C.SoaComboBoxSelectResponse page = Select(channel, Request("b", Input.ComboBoxDataConditionOperand.StartsWith, 1, 2));
                Assert.Equal(4, page.ItemCount);
                Assert.Equal(new[] { "Bern", "Bordeaux" }, page.Data.Select(row => (string)row["City"]));
                Assert.Equal("cities", page.Tag);
                Assert.Equal("City", CityService.LastRequest.Filters.Single().DataFieldName);
                Assert.Equal(SoaComboBoxDataConditionOperand.StartsWith, CityService.LastRequest.Filters.Single().Operand);

                // "bo" as contains, ignoring case, matches Bordeaux, Boston and Lisbon, but not
                // Oslo; a count of 10 returns every match.
                C.SoaComboBoxSelectResponse contains = Select(channel, Request("bo", Input.ComboBoxDataConditionOperand.Contains, 0, 10));
                Assert.Equal(new[] { "Bordeaux", "Boston", "Lisbon" }, contains.Data.Select(row => (string)row["City"]));
            }
            finally
            {
                // Abort does not throw on a faulted factory the way Close can, so the host is
                // still closed and its port released.
                factory.Abort();
                host.Close();
            }
        }

        [Fact]
        public void ComboBoxOperandsArriveAsTheServiceOperandsOfTheSameName()
        {
            // The ComboBox casts its operand to the service's through their numbers.
            foreach (SoaComboBoxDataConditionOperand serviceOperand in Enum.GetValues(typeof(SoaComboBoxDataConditionOperand)))
            {
                // Enum.Parse throws if the input enum lacks any name that the service enum has, so
                // every service operand must exist on the input side; the cast through int must
                // then give back the same name.
                Input.ComboBoxDataConditionOperand operand = (Input.ComboBoxDataConditionOperand)Enum.Parse(typeof(Input.ComboBoxDataConditionOperand), serviceOperand.ToString());
                Assert.Equal(serviceOperand.ToString(), ((C.SoaComboBoxDataConditionOperand)(int)operand).ToString());
            }
        }
    }
}
