// The views' client scripts, which WriteGlobalClientScript and RegisterScriptForAtlas link.
[assembly: System.Web.UI.WebResource("ComponentArt.Web.UI.client_scripts.A573G988.js", "text/javascript")]
[assembly: System.Web.UI.WebResource("ComponentArt.Web.UI.client_scripts.A573P290.js", "text/javascript")]
[assembly: System.Web.UI.WebResource("ComponentArt.Web.UI.Scheduler.client_scripts.A577AB35.js", "text/javascript")]
[assembly: System.Web.UI.WebResource("ComponentArt.Web.UI.Scheduler.client_scripts.A577AB36.js", "text/javascript")]

namespace ComponentArt.Web.UI {
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    /// <summary>
    /// Base of the scheduler's views (part 013). A view renders an empty element and the startup
    /// script that builds the client view into it from the properties the view gathers.
    /// </summary>
    public abstract class SchedulerViewBase : WebControl {
        #region Public Properties

        /// <summary>
        /// The scheduler this view belongs to; the view adds itself to its Views.
        /// </summary>
        public Scheduler Scheduler {
            get {
                return _scheduler;
            }
            set {
                _scheduler = value;
            }
        }

        #endregion

        #region Protected Methods

        protected override void Render(HtmlTextWriter output) {
            ComponentArtRender(output);
        }

        protected abstract void ComponentArtRender(HtmlTextWriter output);

        protected virtual bool IsDownLevel() {
            return false;
        }

        /// <summary>
        /// Returns the client id with every character that can't stand in a script identifier
        /// replaced by an underscore.
        /// </summary>
        protected string GetSaneId() {
            StringBuilder id = new StringBuilder(ClientID);
            for (int i = 0; i < id.Length; i++) {
                if (!Char.IsLetterOrDigit(id[i]) && id[i] != '_') {
                    id[i] = '_';
                }
            }
            return id.ToString();
        }

        /// <summary>
        /// Writes a script element that loads the named script resource of this assembly.
        /// </summary>
        protected void WriteGlobalClientScript(HtmlTextWriter output, string resourceNamespace, string scriptFileName) {
            string url = Page.ClientScript.GetWebResourceUrl(typeof(SchedulerViewBase), resourceNamespace + "." + scriptFileName);
            output.Write("<script src=\"" + url + "\" type=\"text/javascript\"></script>");
        }

        protected void WriteStartupScript(HtmlTextWriter output, string script) {
            output.Write("<script type=\"text/javascript\">\n//<![CDATA[\n");
            output.Write(script);
            output.Write("\n//]]>\n</script>");
        }

        /// <summary>
        /// Marks the start and end of a script with comments that carry its title.
        /// </summary>
        protected string DemarcateClientScript(string script, string title) {
            return "/*** " + title + " ***/\n" + script + "\n/*** End " + title + " ***/";
        }

        protected string VersionString() {
            return typeof(SchedulerViewBase).Assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// Registers a script resource of this assembly with the page's ScriptManager.
        /// </summary>
        protected void RegisterScriptForAtlas(string scriptName) {
            ScriptManager.RegisterClientScriptResource(this, typeof(SchedulerViewBase), scriptName);
        }

        /// <summary>
        /// Writes the gathered client properties as a script array of [name, value] pairs, in the
        /// order they were added. Values are script text already and are written as they are.
        /// </summary>
        protected string GeneratePropertyStorage() {
            StringBuilder storage = new StringBuilder("[");
            for (int i = 0; i < ClientProperties.Count; i++) {
                if (i > 0) { storage.Append(","); }
                object value = ClientProperties[i].Value;
                storage.Append("['" + ClientProperties[i].Key + "',");
                storage.Append(value == null ? "null" : Convert.ToString(value, CultureInfo.InvariantCulture));
                storage.Append("]");
            }
            storage.Append("]");
            return storage.ToString();
        }

        #endregion

        #region Internal Members

        /// <summary>
        /// Name and script value of each property sent to the client. A name may be added more
        /// than once.
        /// </summary>
        internal ClientPropertyList ClientProperties {
            get {
                return _clientProperties;
            }
        }

        internal virtual void PopulateClientProperties() {
        }

        internal class ClientPropertyList : List<KeyValuePair<string, object>> {
            public void Add(string name, object value) {
                Add(new KeyValuePair<string, object>(name, value));
            }
        }

        #endregion

        #region Private Fields

        private Scheduler _scheduler = null;
        private ClientPropertyList _clientProperties = new ClientPropertyList();

        #endregion
    }
}
