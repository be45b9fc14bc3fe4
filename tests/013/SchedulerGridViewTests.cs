/*
 * Runs part 013's scheduler views both outside a request and inside an in-process ASP.NET
 * application. AspNetApp fills a temporary folder's bin and hosts an AppRunner in a new domain
 * through ApplicationHost. Tests call that runner across the domain boundary, and Dispose unloads
 * the domain before removing the folder. SchedulerPage builds a form holding a scheduler and a
 * grid view, and the runner drives it through ProcessRequest with HttpContext.Current set. The
 * tests compare markup, script includes and ScriptManager registrations, and fetch each linked
 * WebResource.axd script to compare it with the assembly's embedded resource.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using ComponentArt.Web.UI;
using Xunit;

namespace Tests.P013
{
    /// <summary>
    /// An ASP.NET application in a temporary folder, run in process by Mono's System.Web; its bin
    /// holds this assembly and part 013's.
    /// </summary>
    public class AspNetApp : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps the shared application and any extra one, such as the
        /// licence-file one, in separate folders.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "p013-" + Guid.NewGuid().ToString("N"));
        public readonly AppRunner Runner;

        public AspNetApp() : this(null) { }

        /// <summary>With a bin/ComponentArt.Web.UI.lic of the given text when it is not null.</summary>
        internal AspNetApp(string licenceFile)
        {
            // bin must exist before the licence file and the assemblies are written into it.
            Directory.CreateDirectory(Path.Combine(Folder, "bin"));
            if (licenceFile != null)
                File.WriteAllText(Path.Combine(Folder, "bin", "ComponentArt.Web.UI.lic"), licenceFile);
            // AppRunner is created inside the new domain, so this assembly is copied into bin
            // alongside part 013's.
            foreach (string assembly in new[] { typeof(AppRunner).Assembly.Location, typeof(SchedulerGridView).Assembly.Location })
                File.Copy(assembly, Path.Combine(Folder, "bin", Path.GetFileName(assembly)));
            // Creates the application's domain rooted at Folder and returns a proxy to the
            // AppRunner inside it; the cast works because AppRunner is a MarshalByRefObject.
            Runner = (AppRunner)ApplicationHost.CreateApplicationHost(typeof(AppRunner), "/", Folder);
        }

        public void Dispose()
        {
            // The domain is unloaded first, since it loaded the copied assemblies from bin. If the
            // delete still fails with IOException, the folder is left in the temp path.
            AppDomain.Unload(Runner.Domain);
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }

    /// <summary>Runs requests inside the application's domain.</summary>
    public class AppRunner : MarshalByRefObject
    {
        /// <summary>
        /// Read through the proxy, this is the application's domain, not the caller's; Dispose
        /// unloads it.
        /// </summary>
        public AppDomain Domain { get { return AppDomain.CurrentDomain; } }

        /// <summary>A request for the named file (an .aspx page, WebResource.axd); returns the response text.</summary>
        public string Get(string page, string query = "")
        {
            // The worker request writes its output into this StringWriter, whose text is returned.
            StringWriter response = new StringWriter();
            HttpRuntime.ProcessRequest(new SimpleWorkerRequest(page, query, response));
            return response.ToString();
        }

        /// <summary>
        /// Runs a SchedulerPage through its whole life cycle; returns the number of views its
        /// scheduler holds afterwards, the keys the ScriptManager holds for part 013's scripts,
        /// and the markup.
        /// </summary>
        public string[] RunSchedulerPage(bool withScriptManager)
        {
            StringWriter response = new StringWriter();
            HttpContext context = new HttpContext(new SimpleWorkerRequest("default.aspx", "", response));
            // HttpContext.Current stays set through the page life cycle and the ScriptManager read
            // after it, and is cleared before returning.
            HttpContext.Current = context;
            SchedulerPage page = new SchedulerPage(withScriptManager);
            page.ProcessRequest(context);
            // Flush pushes the buffered page output into the StringWriter before it is read.
            context.Response.Flush();
            string registered = "";
            // Only script blocks registered under the SchedulerViewBase type are collected, each
            // key followed by ';'.
            if (withScriptManager)
                foreach (RegisteredScript script in ScriptManager.GetCurrent(page).GetRegisteredClientScriptBlocks())
                    if (script.Type == typeof(SchedulerViewBase)) registered += script.Key + ";";
            HttpContext.Current = null;
            // Strings only, so the result crosses the domain boundary by value.
            return new[] { page.Scheduler.Views.Count.ToString(), registered, response.ToString() };
        }

        /// <summary>The run-time licence key for the type inside a request, or null for none.</summary>
        public string LicenseKeyInRequest(Type type)
        {
            // The licence lookup runs inside a request context, which is cleared in finally even
            // if GetLicense throws.
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("default.aspx", "", new StringWriter()));
            try
            {
                System.ComponentModel.License license = new ComponentArt.Licensing.Providers.RegistryFileLicenseProvider()
                    .GetLicense(new System.ComponentModel.LicenseContext(), type, null, false);
                // No licence gives null; otherwise its key, which may be empty.
                return license == null ? null : license.LicenseKey;
            }
            finally { HttpContext.Current = null; }
        }
    }

    /// <summary>A form holding a scheduler and a view that names it, as a page author builds one.</summary>
    public class SchedulerPage : Page
    {
        /// <summary>
        /// Created with the page so RunSchedulerPage can read its Views once the request is over.
        /// </summary>
        public readonly Scheduler Scheduler = new Scheduler();
        private readonly bool withScriptManager;

        public SchedulerPage(bool withScriptManager) { this.withScriptManager = withScriptManager; }

        /// <summary>
        /// The controls are built in FrameworkInitialize, before the life cycle starts, so they
        /// take part in every stage.
        /// </summary>
        protected override void FrameworkInitialize()
        {
            base.FrameworkInitialize();
            HtmlForm form = new HtmlForm();
            form.ID = "form1";
            Controls.Add(form);
            if (withScriptManager) form.Controls.Add(new ScriptManager());
            Scheduler.ID = "sched";
            form.Controls.Add(Scheduler);
            SchedulerGridView view = new SchedulerGridView();
            view.ID = "week";
            // The view names its scheduler; after the request, the scheduler is expected to hold
            // this one view.
            view.Scheduler = Scheduler;
            form.Controls.Add(view);
        }
    }

    /// <summary>
    /// xunit creates one AspNetApp for every class in the "P013 app" collection and disposes it
    /// after them.
    /// </summary>
    [CollectionDefinition("P013 app")]
    public class AspNetAppCollection : ICollectionFixture<AspNetApp> { }

    [Collection("P013 app")]
    public class SchedulerGridViewTests
    {
        private readonly AspNetApp app;

        public SchedulerGridViewTests(AspNetApp app) { this.app = app; }

        /// <summary>
        /// Renders a control directly, with no request or page life cycle.
        /// </summary>
        private static string Render(Control control)
        {
            StringWriter markup = new StringWriter();
            control.RenderControl(new HtmlTextWriter(markup));
            return markup.ToString();
        }

        private static int ScriptIncludes(string markup)
        {
            // Counts script tags that load a file, not inline scripts.
            return Regex.Matches(markup, "<script src=").Count;
        }

        [Fact]
        public void RenderedViewCarriesItsPropertiesAndASecondViewSkipsTheGlobalScripts()
        {
            // A bare Page outside any request, just enough for the views to render on.
            Page page = new Page();
            SchedulerGridView week = new SchedulerGridView();
            week.ID = "week";
            week.AppointmentCssClass = "appt";
            week.StartDate = new DateTime(2024, 1, 29);
            week.DateCount = 5;
            week.RowTime = TimeSpan.FromMinutes(30);
            week.Width = Unit.Pixel(600);
            week.GridHeight = Unit.Percentage(50);
            // The apostrophe and newline check escaping: the markup must hold \' and \n inside the
            // quoted string.
            week.ColumnHeaderCellClientTemplate = new ClientTemplate { Text = "<b>it's ## Date ##</b>\n" };
            week.ClientEvents.Load = new ClientEvent { EventHandler = "onWeekLoad" };
            page.Controls.Add(week);

            // A naming container, so the client id of the view inside it becomes box_day.
            Control container = new NamingBox();
            container.ID = "box";
            SchedulerGridView day = new SchedulerGridView();
            day.ID = "day";
            container.Controls.Add(day);
            page.Controls.Add(container);

            string first = Render(week);
            // The first view rendered on the page writes the four script includes; the second, on
            // the same page, writes none.
            Assert.Equal(4, ScriptIncludes(first));
            Assert.Contains("<span id=\"week\"></span>", first);
            Assert.Contains("window.week = new ComponentArt_SchedulerView();", first);
            // StartDate 29 January with DateCount 5 gives EndDate 2 February; JavaScript months
            // start at 0, hence (2024,0,29) and (2024,1,2). RowTime of 30 minutes is 1,800,000 ms.
            foreach (string property in new[] {
                "['AppointmentCssClass','appt']",
                "['StartDate',new Date(2024,0,29,0,0,0,0)]",
                "['EndDate',new Date(2024,1,2,0,0,0,0)]",
                "['RowTime',1800000]",
                "['Width',{Value:600,Type:'px'}]",
                "['GridHeight',{Value:50,Type:'%'}]",
                "['ColumnHeaderCellClientTemplate','<b>it\\'s ## Date ##</b>\\n']",
                "['RowHeaderCellClientTemplate',null]",
                "['ClientEvents',{'Load':onWeekLoad}]",
                "['ElementID','week']" })
                Assert.Contains(property, first);
            // ID and client id agree for this view, so no alias is written.
            Assert.DoesNotContain("GlobalAlias", first);

            // The second view writes no script include; inside a naming container its client id
            // differs from its ID, so it is also published under its ID.
            string second = Render(day);
            Assert.Equal(0, ScriptIncludes(second));
            Assert.Contains("<span id=\"box_day\"></span>", second);
            Assert.Contains("['ElementID','box_day']", second);
            // The alias is set only when window['day'] is still unset, so an existing global of
            // that name is kept.
            Assert.Contains("if(!window['day']) { window['day'] = window.box_day; box_day.GlobalAlias = 'day'; }", second);
        }

        private class NamingBox : Control, INamingContainer { }

        [Fact]
        public void InARequestTheViewJoinsItsSchedulerAndAScriptManagerTakesTheScripts()
        {
            // Without a ScriptManager the four scripts are linked as WebResource.axd script tags,
            // and the view has joined its scheduler, giving a Views count of 1.
            string[] plain = app.Runner.RunSchedulerPage(false);
            Assert.Equal("1", plain[0]);
            Assert.Equal(4, Regex.Matches(plain[2], "<script src=\"/WebResource.axd").Count);

            // With a ScriptManager the same four scripts are registered with it instead, in this
            // order.
            string[] managed = app.Runner.RunSchedulerPage(true);
            Assert.Equal("1", managed[0]);
            Assert.Equal(
                "ComponentArt.Web.UI.client_scripts.A573G988.js;ComponentArt.Web.UI.client_scripts.A573P290.js;" +
                "ComponentArt.Web.UI.Scheduler.client_scripts.A577AB35.js;ComponentArt.Web.UI.Scheduler.client_scripts.A577AB36.js;",
                managed[1]);
            // The scheduler's span, the view's span, then the view's inline script.
            Assert.Contains("<span id=\"sched\"></span><span id=\"week\"></span><script type=\"text/javascript\">", managed[2]);
        }

        [Fact]
        public void EachScriptThePageLinksIsServedFromPart013()
        {
            // Each link's query string is requested from WebResource.axd inside the application.
            string markup = app.Runner.RunSchedulerPage(false)[2];
            List<string> served = new List<string>();
            foreach (Match link in Regex.Matches(markup, "<script src=\"/WebResource.axd\\?([^\"]*)\""))
                served.Add(app.Runner.Get("WebResource.axd", link.Groups[1].Value));

            List<string> scripts = new List<string>();
            // The same four resources read straight from the assembly, in the order the page links
            // them.
            foreach (string name in new[] {
                "ComponentArt.Web.UI.client_scripts.A573G988.js", "ComponentArt.Web.UI.client_scripts.A573P290.js",
                "ComponentArt.Web.UI.Scheduler.client_scripts.A577AB35.js", "ComponentArt.Web.UI.Scheduler.client_scripts.A577AB36.js" })
                using (StreamReader script = new StreamReader(typeof(SchedulerGridView).Assembly.GetManifestResourceStream(name)))
                    scripts.Add(script.ReadToEnd());
            // Equal lists show each link serves its own script, in link order.
            Assert.Equal(scripts, served);
        }
    }
}
