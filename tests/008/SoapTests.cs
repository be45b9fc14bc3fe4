/*
 * Checks that a SOAP method response exposes its method name and its unescaped return value, and
 * writes its result element once when turned back into text. Also checks that the WCF service data
 * provider subscribes a single reply handler on its client across repeated queries. The reply
 * tests parse XML from strings, while the provider test drives the non-public BeginQuery through
 * reflection.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Linq;
using ComponentArt.Win.DataVisualization.Data;
using ComponentArt.Win.DataVisualization.Data.Soap;
using Xunit;

namespace Tests.P008
{
    // Part 008's SOAP reply parsing: a simple return value arrives as its text. The service data
    // provider listens for each reply once.
    public class SoapTests
    {
        [Fact]
        public void ASimpleReturnValueArrivesUnescaped()
        {
            // XElement.Parse has already turned &lt; and &amp; into characters. The method name
            // comes from the element named GetDataResponse.
            var response = new SoapMethodResponse(XElement.Parse("<GetDataResponse xmlns='urn:p008'><GetDataResult>1 &lt; 2 &amp; 3</GetDataResult></GetDataResponse>"));
            Assert.Equal("GetData", response.MethodName);
            Assert.Equal("1 < 2 & 3", response.ReturnValue);
        }

        [Fact]
        public void AParsedResponseWritesItsResultOnce()
        {
            var response = new SoapMethodResponse(XElement.Parse("<GetDataResponse xmlns='urn:p008'><GetDataResult>7</GetDataResult><rows>2</rows></GetDataResponse>"));
            // Single fails unless the serialized text holds exactly one GetData element in
            // urn:p008. Its children must be GetDataResult and then rows, in that order.
            var method = XElement.Parse(response.ToString()).Descendants(XName.Get("GetData", "urn:p008")).Single();
            Assert.Equal(new[] { "GetDataResult", "rows" }, method.Elements().Select(e => e.Name.LocalName).ToArray());
            Assert.Equal("7", method.Elements().First().Value);
        }

        public class FakeClient
        {
            public event EventHandler<EventArgs> GetDataCompleted;
            /// <summary>
            /// This method does nothing, so no reply ever arrives; the test only counts
            /// subscriptions.
            /// </summary>
            public void GetDataAsync(int userState) { }
            /// <summary>
            /// GetInvocationList throws on an event that has no handler, so this count also proves
            /// there is at least one subscription.
            /// </summary>
            public int Listeners { get { return GetDataCompleted.GetInvocationList().Length; } }
        }

        [Fact]
        public void ServiceProviderListensOnceForRepliesOfSeveralQueries()
        {
            // The provider's base constructor needs WPF, which Mono lacks: it is left unconstructed
            // and given only the fields its query reads.
            var provider = (WcfServiceDataProvider)FormatterServices.GetUninitializedObject(typeof(WcfServiceDataProvider));
            // GetField returns null for a name that does not exist. A renamed field therefore
            // fails here with a NullReferenceException.
            typeof(ObjectDataProvider).GetField("instanceLock", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(provider, new object());
            typeof(ObjectDataProvider).GetField("methodParams", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(provider, new ObservableCollection<object>());
            var client = new FakeClient();
            provider.ObjectInstance = client;
            provider.MethodName = "GetData";
            provider.IsAsynchronous = true;
            MethodInfo beginQuery = typeof(WcfServiceDataProvider).GetMethod("BeginQuery", BindingFlags.NonPublic | BindingFlags.Instance);

            beginQuery.Invoke(provider, null);
            // A second query on the same client must not add another handler.
            beginQuery.Invoke(provider, null);

            Assert.Equal(1, client.Listeners);
        }
    }
}
