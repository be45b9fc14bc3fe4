/*
 * Hosts subclasses of SoaMenuService, SoaTabStripService and SoaToolBarService over basic HTTP on
 * the loopback address, each on its own port and path, and calls each through its generated
 * client. Every service returns a fixed set of items and echoes the request's Tag, so each test
 * checks that the tag and the item fields survive the trip through serialization. Wait blocks on
 * the client's Completed event until the reply arrives.
 */
extern alias client;
using System;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using ComponentArt.SOA.UI;
using Xunit;
using C = client::ComponentArt.SOA.UI;

namespace Tests.P005
{
    // Part 005's service clients (the Silverlight side) calling part 016's base services, subclassed
    // the way a user does and hosted in WCF on 127.0.0.1. The tree and NavBar clients are not here:
    // their DTOs (SoaTreeViewNode, SoaNavBarItem) hold a link to the WPF control, so they do not
    // load where PresentationFramework is absent (Mono).
    public class SoaNavigationClientsTests
    {
        /// <summary>
        /// Returns one File item holding an Open item and then a separator, so that nesting, order
        /// and the separator flag can be checked.
        /// </summary>
        public class MainMenuService : SoaMenuService
        {
            public override SoaMenuGetItemsResponse GetItems(SoaMenuGetItemsRequest request)
            {
                SoaMenuGetItemsResponse response = new SoaMenuGetItemsResponse { Tag = request.Tag };
                SoaMenuItem file = new SoaMenuItem("File");
                file.Items.Add(new SoaMenuItem("Open"));
                file.Items.Add(new SoaMenuItem { IsSeparator = true });
                response.Items.Add(file);
                return response;
            }
        }

        /// <summary>
        /// Home is selected and Help disabled; Home leaves IsEnabled unset, so the test expects its
        /// default to read as true.
        /// </summary>
        public class EditorTabsService : SoaTabStripService
        {
            public override SoaTabStripGetTabsResponse GetTabs(SoaTabStripGetTabsRequest request)
            {
                SoaTabStripGetTabsResponse response = new SoaTabStripGetTabsResponse { Tag = request.Tag };
                response.Tabs.Add(new SoaTabStripTab { Id = "home", Text = "Home", IsSelected = true });
                response.Tabs.Add(new SoaTabStripTab { Id = "help", Text = "Help", IsEnabled = false });
                return response;
            }
        }

        /// <summary>
        /// One checked image-only radio item in group align, then a separator 4 wide; each field
        /// set here is one the test reads back.
        /// </summary>
        public class FormatToolBarService : SoaToolBarService
        {
            public override SoaToolBarGetItemsResponse GetItems(SoaToolBarGetItemsRequest request)
            {
                SoaToolBarGetItemsResponse response = new SoaToolBarGetItemsResponse { Tag = request.Tag };
                response.Items.Add(new SoaToolBarItem { Id = "left", ItemType = SoaToolBarItemType.Radio, GroupName = "align", IsChecked = true, ImageTextRelation = SoaToolBarImageTextRelation.ImageOnly });
                response.Items.Add(new SoaToolBarItem { ItemType = SoaToolBarItemType.Separator, Width = 4 });
                return response;
            }
        }

        /// <summary>
        /// TService is the class WCF instantiates and TContract the interface the endpoint exposes;
        /// the empty relative address puts the endpoint at the base address, which is the address
        /// the client dials.
        /// </summary>
        static ServiceHost Host<TService, TContract>(int port, string path)
        {
            ServiceHost host = new ServiceHost(typeof(TService), new Uri("http://127.0.0.1:" + port + "/" + path));
            host.AddServiceEndpoint(typeof(TContract), new BasicHttpBinding(), "");
            host.Open();
            return host;
        }

        /// <summary>
        /// Only the client side raises its incoming message limit to int.MaxValue; the host keeps
        /// the binding's default limits.
        /// </summary>
        static BasicHttpBinding Binding()
        {
            // As the controls build it.
            return new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue };
        }

        /// <summary>
        /// Subscribes before calling so an early reply is not lost, then waits up to 20 seconds; a
        /// missing reply fails the test with "no reply".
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

        [Fact]
        public void MenuClientGetsItemsWithTheirTag()
        {
            // Each test uses its own port, so the hosts do not collide, and the using block closes
            // each host.
            using (Host<MainMenuService, ISoaMenuService>(8772, "Menu"))
            {
                C.SoaMenuServiceClient menu = new C.SoaMenuServiceClient(Binding(), new EndpointAddress("http://127.0.0.1:8772/Menu"));
                C.MenuGetItemsCompletedEventArgs got = Wait<C.MenuGetItemsCompletedEventArgs>(h => menu.GetItemsCompleted += h,
                    () => menu.GetItemsAsync(new C.SoaMenuGetItemsRequest { Tag = "main" }));
                Assert.Null(got.Error);
                Assert.Equal("main", got.Result.Tag);
                C.SoaMenuItem file = got.Result.Items.Single();
                Assert.Equal("File", file.Text);
                // The Open item comes first and the separator second, in the order the service
                // added them.
                Assert.Equal(new[] { false, true }, file.Items.Select(i => i.IsSeparator));
            }
        }

        [Fact]
        public void TabStripClientGetsTabsWithTheirState()
        {
            using (Host<EditorTabsService, ISoaTabStripService>(8774, "Tabs"))
            {
                C.SoaTabStripServiceClient tabs = new C.SoaTabStripServiceClient(Binding(), new EndpointAddress("http://127.0.0.1:8774/Tabs"));
                C.GetTabsCompletedEventArgs got = Wait<C.GetTabsCompletedEventArgs>(h => tabs.GetTabsCompleted += h,
                    () => tabs.GetTabsAsync(new C.SoaTabStripGetTabsRequest { Tag = "editor" }));
                Assert.Null(got.Error);
                Assert.Equal("editor", got.Result.Tag);
                Assert.Equal(new[] { "home", "help" }, got.Result.Tabs.Select(t => t.Id));
                Assert.True(got.Result.Tabs[0].IsSelected);
                // IsEnabled is compared for both tabs, so the disabled flag and the default must
                // each arrive intact.
                Assert.Equal(new[] { true, false }, got.Result.Tabs.Select(t => t.IsEnabled));
            }
        }

        [Fact]
        public void ToolBarClientGetsItemsWithTheirKinds()
        {
            using (Host<FormatToolBarService, ISoaToolBarService>(8775, "ToolBar"))
            {
                C.SoaToolBarServiceClient toolBar = new C.SoaToolBarServiceClient(Binding(), new EndpointAddress("http://127.0.0.1:8775/ToolBar"));
                C.GetToolBarItemsCompletedEventArgs got = Wait<C.GetToolBarItemsCompletedEventArgs>(h => toolBar.GetItemsCompleted += h,
                    () => toolBar.GetItemsAsync(new C.SoaToolBarGetItemsRequest { Tag = "format" }));
                Assert.Null(got.Error);
                Assert.Equal("format", got.Result.Tag);
                C.SoaToolBarItem radio = got.Result.Items[0];
                Assert.Equal(C.SoaToolBarItemType.Radio, radio.ItemType);
                Assert.Equal("align", radio.GroupName);
                Assert.True(radio.IsChecked);
                Assert.Equal(C.SoaToolBarImageTextRelation.ImageOnly, radio.ImageTextRelation);
                Assert.Equal(C.SoaToolBarItemType.Separator, got.Result.Items[1].ItemType);
                // Width is read from the second item, which also confirms the items kept their
                // order.
                Assert.Equal(4, got.Result.Items[1].Width);
            }
        }
    }
}
