/*
 * Defines a scheduler view that lays out dates against times of day, and the holder for its
 * client-side event handlers. On the server the view only stores settings. In PreRender it adds
 * itself to its Scheduler's Views. When it renders, it outputs its script files, an empty span and
 * a startup script. The scripts go through OnLoad registration when a ScriptManager exists;
 * otherwise they are written inline once per page. The startup script waits for two client
 * globals, creates the client object, and loads the settings that PopulateClientProperties
 * serialized. It then initializes the object and renders it into the span.
 */
namespace ComponentArt.Web.UI {
    using System;
    using System.ComponentModel;
    using System.Text;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    /// <summary>
    /// Nearly every public property passes straight through to a private field with no checks.
    /// Nothing here keeps StartTime below EndTime or EndDate on or after StartDate; whatever is
    /// stored is sent to the client as is.
    /// </summary>
    [ParseChildren(true)] // Treat nested properties as properties, not controls.
    [PersistChildren(false)]
    public sealed class SchedulerGridView : SchedulerViewBase {
        #region Public Properties

        /// <summary>
        /// Sent to the client as a bare number. Defaults to 0.
        /// </summary>
        public int AppointmentHorizontalSpacing {
            get {
                return _appointmentHorizontalSpacing;
            }
            set {
                _appointmentHorizontalSpacing = value;
            }
        }

        public string AppointmentCssClass {
            get {
                return _appointmentCssClass;
            }
            set {
                _appointmentCssClass = value;
            }
        }

        public string AppointmentFocusCssClass {
            get {
                return _appointmentFocusCssClass;
            }
            set {
                _appointmentFocusCssClass = value;
            }
        }

        /// <summary>
        /// Sent as the text of its total milliseconds. The default of midnight (zero) becomes "0".
        /// </summary>
        public TimeSpan StartTime {
            get {
                return _startTime;
            }
            set {
                _startTime = value;
            }
        }

        /// <summary>
        /// Sent as total milliseconds. The default of 24 hours becomes "86400000".
        /// </summary>
        public TimeSpan EndTime {
            get {
                return _endTime;
            }
            set {
                _endTime = value;
            }
        }

        public DateTime StartDate {
            get {
                return _startDate;
            }
            set {
                _startDate = value;
            }
        }

        public DateTime EndDate {
            get {
                return _endDate;
            }
            set {
                _endDate = value;
            }
        }

        /// <summary>
        /// Derived, not stored. It counts whole days from StartDate to EndDate, counting both ends.
        /// With the defaults (today to today plus six days) it gives 6 + 1 = 7. Days truncates, so
        /// time-of-day parts on the two dates can shift the count.
        /// </summary>
        public int DateCount {
            get {
                return (EndDate - StartDate).Days + 1;
            }
            // Only EndDate moves: setting 7 makes EndDate StartDate plus 6 days. EndDate is stored
            // as an absolute date, so changing StartDate later changes the count; set StartDate
            // first. A value of 0 puts EndDate one day before StartDate, and the getter then
            // returns 0.
            set {
                EndDate = 
                    StartDate 
                    + TimeSpan.FromDays(value - 1) 
                    ;
            }
        }

        public string RowCssClass {
            get {
                return _rowCssClass;
            }
            set {
                _rowCssClass = value;
            }
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public SchedulerGridViewClientEvents ClientEvents {
            get {
                // Created on first read so that nested markup can fill in the existing instance.
                // PopulateClientProperties reads the backing field directly, so it passes null if
                // this getter was never called.
                if (_clientEvents == null) { _clientEvents = new SchedulerGridViewClientEvents(); }
                return _clientEvents;
            }
        }

        public string ColumnCssClass {
            get {
                return _columnCssClass;
            }
            set {
                _columnCssClass = value;
            }
        }

        public string TodayColumnCssClass {
            get {
                return _todayColumnCssClass;
            }
            set {
                _todayColumnCssClass = value;
            }
        }

        /// <summary>
        /// Length of one grid row. Sent as milliseconds, so the one-hour default becomes "3600000".
        /// </summary>
        public TimeSpan RowTime {
            get {
                return _rowTime;
            }
            set {
                _rowTime = value;
            }
        }

        public string ColumnHeaderCssClass {
            get {
                return _columnHeaderCssClass;
            }
            set {
                _columnHeaderCssClass = value;
            }
        }

        /// <summary>
        /// Serialized for the client with ClientTemplate.TextToJsString. Null unless set.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ClientTemplate ColumnHeaderCellClientTemplate {
            get {
                return _columnHeaderCellClientTemplate;
            }
            set {
                _columnHeaderCellClientTemplate = value;
            }
        }

        public string ColumnHeaderCellCssClass {
            get {
                return _columnHeaderCellCssClass;
            }
            set {
                _columnHeaderCellCssClass = value;
            }
        }

        public string TodayColumnHeaderCellCssClass {
            get {
                return _todayColumnHeaderCellCssClass;
            }
            set {
                _todayColumnHeaderCellCssClass = value;
            }
        }

        public Unit ColumnHeaderHeight {
            get {
                return _columnHeaderHeight;
            }
            set {
                _columnHeaderHeight = value;
            }
        }

        /// <summary>
        /// Stored as a plain integer but wrapped as a pixel Unit before it is sent, so a value of 4
        /// reaches the client as a 4-pixel unit.
        /// </summary>
        public int ColumnPaddingLeft {
            get {
                return _columnPaddingLeft;
            }
            set {
                _columnPaddingLeft = value;
            }
        }

        public int ColumnPaddingRight {
            get {
                return _columnPaddingRight;
            }
            set {
                _columnPaddingRight = value;
            }
        }

        public string RowHeaderCssClass {
            get {
                return _rowHeaderCssClass;
            }
            set {
                _rowHeaderCssClass = value;
            }
        }

        public string RowHeaderCellCssClass {
            get {
                return _rowHeaderCellCssClass;
            }
            set {
                _rowHeaderCellCssClass = value;
            }
        }

        public Unit RowHeaderWidth {
            get {
                return _rowHeaderWidth;
            }
            set {
                _rowHeaderWidth = value;
            }
        }

        /// <summary>
        /// Passed to the client as a string, with a default of "h:mm".
        /// </summary>
        public string RowHeaderTimeFormat {
            get {
                return _rowHeaderTimeFormat;
            }
            set {
                _rowHeaderTimeFormat = value;
            }
        }

        /// <summary>
        /// Passed to the client as a string, with a default of "ddd M/d".
        /// </summary>
        public string ColumnHeaderDateFormat {
            get {
                return _columnHeaderDateFormat;
            }
            set {
                _columnHeaderDateFormat = value;
            }
        }

        /// <summary>
        /// Overridden to use this class's own private field. PopulateClientProperties sends this
        /// value, not any stored by the base control.
        /// </summary>
        public override Unit Width {
            get {
                return _width;
            }
            set {
                _width = value;
            }
        }

        public override Unit Height {
            get {
                return _height;
            }
            set {
                _height = value;
            }
        }

        /// <summary>
        /// Sent to the client separately from Width. Both stay Unit.Empty unless set.
        /// </summary>
        public Unit GridWidth {
            get {
                return _gridWidth;
            }
            set {
                _gridWidth = value;
            }
        }

        public Unit GridHeight {
            get {
                return _gridHeight;
            }
            set {
                _gridHeight = value;
            }
        }

        public Unit ColumnWidth {
            get {
                return _columnWidth;
            }
            set {
                _columnWidth = value;
            }
        }

        public Unit RowHeight {
            get {
                return _rowHeight;
            }
            set {
                _rowHeight = value;
            }
        }

        /// <summary>
        /// Sent as total milliseconds. The default of TimeSpan.Zero becomes "0".
        /// </summary>
        public TimeSpan Precision {
            get {
                return _precision;
            }
            set {
                _precision = value;
            }
        }

        public string GridCssClass {
            get {
                return _gridCssClass;
            }
            set {
                _gridCssClass = value;
            }
        }

        public string CssClass {
            get {
                return _cssClass;
            }
            set {
                _cssClass = value;
            }
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ClientTemplate RowHeaderCellClientTemplate {
            get {
                return _rowHeaderCellClientTemplate;
            }
            set {
                _rowHeaderCellClientTemplate = value;
            }
        }

        #endregion                

        #region Protected Methods

        /// <summary>
        /// IsDownLevel always returns false in this class, so whether anything is written depends
        /// only on Page being non-null. Without a Page this method writes nothing.
        /// </summary>
        protected override void ComponentArtRender(HtmlTextWriter output) {
            if (!IsDownLevel() && (Page != null)) {
                ScriptManager sm = ScriptManager.GetCurrent(Page);

                // With no ScriptManager, the four script files are written inline. Each is guarded
                // by registering its name with an empty body, which acts only as a marker so that
                // several views on one page write each file once. The two general files come
                // before the two scheduler files.
                if (sm == null) {
                    if (!Page.IsClientScriptBlockRegistered("A573G988.js")) {
                        Page.RegisterClientScriptBlock("A573G988.js", "");
                        WriteGlobalClientScript(
                            output,
                            "ComponentArt.Web.UI.client_scripts",
                            "A573G988.js");
                    }
                if (!Page.IsClientScriptBlockRegistered("A573P290.js")) {
                        Page.RegisterClientScriptBlock("A573P290.js", "");
                        WriteGlobalClientScript(
                            output,
                            "ComponentArt.Web.UI.client_scripts",
                            "A573P290.js");
                    }
                if (!Page.IsClientScriptBlockRegistered("A577AB35.js")) {
                        Page.RegisterClientScriptBlock("A577AB35.js", "");
                        WriteGlobalClientScript(
                            output,
                            "ComponentArt.Web.UI.Scheduler.client_scripts",
                            "A577AB35.js");
                    }
                if (!Page.IsClientScriptBlockRegistered("A577AB36.js")) {
                        Page.RegisterClientScriptBlock("A577AB36.js", "");
                        WriteGlobalClientScript(
                            output,
                            "ComponentArt.Web.UI.Scheduler.client_scripts",
                            "A577AB36.js");
                    }
                }

                // The span is an empty placeholder. The same sanitized id names the client object,
                // its instantiate function and the ElementID property, which ties them together.
                string clientControlId = GetSaneId();
                output.Write("<span");
                output.Write(" id=\"" + clientControlId + "\"");
                output.Write(">");
                output.Write("</span>");
                WriteStartupScript(output, GenerateClientSideIntializationScript(clientControlId));
            }
        }

        /// <summary>
        /// Each PreRender adds this view to its parent Scheduler's Views. A view with no Scheduler
        /// skips this and still renders on its own.
        /// </summary>
        protected override void OnPreRender(EventArgs e) {
            base.OnPreRender(e);

            if (Scheduler != null) {
                Scheduler.Views.Add(this);
            }
        }

        #endregion                

        #region Internal Methods

        /// <summary>
        /// Runs the base properties first, then adds each setting as client-ready text. Strings go
        /// through ConvertStringToJSString, Units through ConvertUnitToJSComponentArtUnit and dates
        /// through ConvertDateTimeToJsDate. TimeSpans become the text of their total milliseconds.
        /// </summary>
        internal override void PopulateClientProperties() {
            base.PopulateClientProperties();
            this.ClientProperties.Add("AppointmentHorizontalSpacing", AppointmentHorizontalSpacing);
            this.ClientProperties.Add("AppointmentCssClass", Utils.ConvertStringToJSString(AppointmentCssClass));
            this.ClientProperties.Add("AppointmentFocusCssClass", Utils.ConvertStringToJSString(AppointmentFocusCssClass));
            // Uses the backing field rather than the ClientEvents getter, so nothing is created
            // here when no handlers were declared.
            this.ClientProperties.Add("ClientEvents", Utils.ConvertClientEventsToJsObject(_clientEvents));
            this.ClientProperties.Add("ColumnCssClass", Utils.ConvertStringToJSString(ColumnCssClass));
            this.ClientProperties.Add("ColumnHeaderCellClientTemplate", ClientTemplate.TextToJsString(ColumnHeaderCellClientTemplate));
            this.ClientProperties.Add("ColumnHeaderCellCssClass", Utils.ConvertStringToJSString(ColumnHeaderCellCssClass));
            this.ClientProperties.Add("ColumnHeaderCssClass", Utils.ConvertStringToJSString(ColumnHeaderCssClass));
            this.ClientProperties.Add("ColumnHeaderDateFormat", Utils.ConvertStringToJSString(ColumnHeaderDateFormat));
            this.ClientProperties.Add("ColumnHeaderHeight", Utils.ConvertUnitToJSComponentArtUnit(ColumnHeaderHeight));
            this.ClientProperties.Add("ColumnPaddingLeft", Utils.ConvertUnitToJSComponentArtUnit(Unit.Pixel(ColumnPaddingLeft)));
            this.ClientProperties.Add("ColumnPaddingRight", Utils.ConvertUnitToJSComponentArtUnit(Unit.Pixel(ColumnPaddingRight)));
            this.ClientProperties.Add("ColumnWidth", Utils.ConvertUnitToJSComponentArtUnit(ColumnWidth));
            this.ClientProperties.Add("CssClass", Utils.ConvertStringToJSString(CssClass));
            this.ClientProperties.Add("EndDate", Utils.ConvertDateTimeToJsDate(EndDate));
            // Convert.ToString of the millisecond total. With the 24-hour default the value is
            // "86400000".
            this.ClientProperties.Add("EndTime", Convert.ToString(EndTime.TotalMilliseconds));
            this.ClientProperties.Add("GridCssClass", Utils.ConvertStringToJSString(GridCssClass));
            this.ClientProperties.Add("GridHeight", Utils.ConvertUnitToJSComponentArtUnit(GridHeight));
            this.ClientProperties.Add("GridWidth", Utils.ConvertUnitToJSComponentArtUnit(GridWidth));
            this.ClientProperties.Add("Height", Utils.ConvertUnitToJSComponentArtUnit(Height));
            this.ClientProperties.Add("Precision", Convert.ToString(Precision.TotalMilliseconds));
            this.ClientProperties.Add("RowCssClass", Utils.ConvertStringToJSString(RowCssClass));
            this.ClientProperties.Add("RowHeaderCellCssClass", Utils.ConvertStringToJSString(RowHeaderCellCssClass));
            this.ClientProperties.Add("RowHeaderCellClientTemplate", ClientTemplate.TextToJsString(RowHeaderCellClientTemplate));
            this.ClientProperties.Add("RowHeaderCssClass", Utils.ConvertStringToJSString(RowHeaderCssClass));
            this.ClientProperties.Add("RowHeaderTimeFormat", Utils.ConvertStringToJSString(RowHeaderTimeFormat));
            this.ClientProperties.Add("RowHeaderWidth", Utils.ConvertUnitToJSComponentArtUnit(RowHeaderWidth));
            this.ClientProperties.Add("RowHeight", Utils.ConvertUnitToJSComponentArtUnit(RowHeight));
            this.ClientProperties.Add("RowTime", Convert.ToString(RowTime.TotalMilliseconds));
            this.ClientProperties.Add("StartDate", Utils.ConvertDateTimeToJsDate(StartDate));
            this.ClientProperties.Add("StartTime", Convert.ToString(StartTime.TotalMilliseconds));
            this.ClientProperties.Add("TodayColumnCssClass", Utils.ConvertStringToJSString(TodayColumnCssClass));
            this.ClientProperties.Add("TodayColumnHeaderCellCssClass", Utils.ConvertStringToJSString(TodayColumnHeaderCellCssClass));
            this.ClientProperties.Add("Width", Utils.ConvertUnitToJSComponentArtUnit(Width));

            // Uses the same GetSaneId value as the rendered span, so the client object can find
            // its element.
            this.ClientProperties.Add("ElementID", Utils.ConvertStringToJSString(GetSaneId()));

        }

        /// <summary>
        /// Builds a function named after the client id, appends a call to it, and returns the whole
        /// script wrapped by DemarcateClientScript.
        /// </summary>
        private string GenerateClientSideIntializationScript(string clientControlId) {
            StringBuilder script = new StringBuilder();
            script.Append("window.ComponentArt_Instantiate_" + clientControlId + " = function() {\n");

            // Delay between readiness checks. The value is placed into the setTimeout call as
            // text.
            int WAIT_TIME_MILLISECONDS = 100;
            const string READY_CONDITIONS_MET =
                "(" +
                    "window.cart_schedulergridview_utils_loaded && " +
                    "window.cart_schedulergridview_loaded" +
                ")";

            // If either global flag is missing, the function reschedules itself by name after 100
            // ms and returns. It retries with no limit until both flags exist.
            script.Append("if (!" + READY_CONDITIONS_MET + ")\n");
            script.Append("{\n\t" +
                          "setTimeout('ComponentArt_Instantiate_" + clientControlId + "()', " + WAIT_TIME_MILLISECONDS.ToString() + ");\n" +
                          "\treturn;\n" +
                          "}\n");

            // The client object is stored on window under the sanitized id, which later lines use
            // to call it.
            script.Append("window." + clientControlId + " = new ComponentArt_SchedulerView();\n");
            // Postback wraps the page's postback reference for this control. It is left out when
            // there is no Page.
            if (Page != null) { script.Append(clientControlId + ".Postback = function() { " + Page.GetPostBackEventReference(this) + " };\n"); }

            // When the server ID differs from the sanitized id, the object is also exposed as
            // window[ID]. This happens only if that name is still free, and the alias is recorded
            // in GlobalAlias.
            if (this.ID != clientControlId) {
                script.Append(
                    "if(!window['" + ID + "']) { " +
                      "window['" + ID + "'] = " +
                      "window." + clientControlId + "; " +
                      clientControlId + ".GlobalAlias = '" + ID + "'; }\n");
            }

            // Properties are collected here, during render. Settings changed at any point before
            // render are the ones sent.
            PopulateClientProperties();
            // GeneratePropertyStorage turns the ClientProperties filled just above into the
            // argument for LoadProperties. The order is load, then Initialize, then render.
            script.Append(clientControlId + ".LoadProperties(" + GeneratePropertyStorage() + ");\n");
            script.Append(clientControlId + ".Initialize();\n");

            script.Append(clientControlId + ".render();\n");

            // The loaded flag is set only after render has run, so it marks a fully drawn view.
            script.Append("window." + clientControlId + "_loaded = true;\n");
            script.Append("}\n");

            script.Append("ComponentArt_Instantiate_" + clientControlId + "();");

            // The marker name combines the client id and VersionString, so each view's startup
            // block is labelled separately.
            return (DemarcateClientScript(
                script.ToString(),
                "ComponentArt_SchedulerGridView_Startup_" + clientControlId + " " + VersionString()));
        }

        /// <summary>
        /// Fixed to false, so ComponentArtRender never treats this view as down-level.
        /// </summary>
        protected override bool IsDownLevel() {
            return false;
        }

        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);

            // When a ScriptManager exists, the same four files are registered here by full
            // resource name. ComponentArtRender then skips its inline branch, so each file is
            // delivered only one way.
            if (ScriptManager.GetCurrent(Page) != null) {
                RegisterScriptForAtlas("ComponentArt.Web.UI.client_scripts.A573G988.js");
                RegisterScriptForAtlas("ComponentArt.Web.UI.client_scripts.A573P290.js");
                RegisterScriptForAtlas("ComponentArt.Web.UI.Scheduler.client_scripts.A577AB35.js");
                RegisterScriptForAtlas("ComponentArt.Web.UI.Scheduler.client_scripts.A577AB36.js");
            }
        }

        #endregion

        #region Private Fields

		/// <summary>
		/// Defaults below: null strings and templates, Unit.Empty sizes, and zero spacing, padding
		/// and precision.
		/// </summary>
		private int _appointmentHorizontalSpacing = 0;
		private string _appointmentCssClass = null;
		private string _appointmentFocusCssClass = null;
		private TimeSpan _startTime = TimeSpan.FromHours(0);
		private TimeSpan _endTime = TimeSpan.FromHours(24);
		/// <summary>
		/// DateTime.Today is read when the control is constructed. By default the view covers seven
		/// days starting on that day, so DateCount is 7.
		/// </summary>
		private DateTime _startDate = DateTime.Today;
		private DateTime _endDate = DateTime.Today + TimeSpan.FromDays(6);
		private string _rowCssClass = null;
		/// <summary>
		/// Stays null until the ClientEvents getter is read.
		/// </summary>
		private SchedulerGridViewClientEvents _clientEvents = null;
		private string _columnCssClass = null;
		private string _todayColumnCssClass = null;
		private TimeSpan _rowTime = TimeSpan.FromHours(1);
		private string _columnHeaderCssClass = null;
		private ClientTemplate _columnHeaderCellClientTemplate = null;
		private string _columnHeaderCellCssClass = null;
		private string _todayColumnHeaderCellCssClass = null;
		private Unit _columnHeaderHeight = Unit.Empty;
		private int _columnPaddingLeft = 0;
		private int _columnPaddingRight = 0;
		private string _rowHeaderCssClass = null;
		private string _rowHeaderCellCssClass = null;
		private Unit _rowHeaderWidth = Unit.Empty;
		private string _rowHeaderTimeFormat = "h:mm";
		private string _columnHeaderDateFormat = "ddd M/d";
		private Unit _width = Unit.Empty;
		private Unit _height = Unit.Empty;
		private Unit _gridWidth = Unit.Empty;
		private Unit _gridHeight = Unit.Empty;
		private Unit _columnWidth = Unit.Empty;
		private Unit _rowHeight = Unit.Empty;
		private TimeSpan _precision = TimeSpan.Zero;
		private string _gridCssClass = null;
		private string _cssClass = null;
		private ClientTemplate _rowHeaderCellClientTemplate = null;

        #endregion
    }

    /// <summary>
    /// Each handler is stored under a string key equal to its property name, through GetValue and
    /// SetValue. The converter attribute decides how the object is handled in designers and markup.
    /// </summary>
    [TypeConverter(typeof(ClientEventsConverter))]
    public class SchedulerGridViewClientEvents : ClientEvents {
        /// <summary>
        /// Stored and read under the key "AppointmentAddOpen". Its default value is null.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DefaultValue((string)null)]
        [NotifyParentProperty(true)]
        public ClientEvent AppointmentAddOpen {
            get {
                return GetValue("AppointmentAddOpen");
            }
            set {
                SetValue("AppointmentAddOpen", value);
            }
        }

        /// <summary>
        /// Stored under the key "AppointmentModifyOpen". It has the same null default and
        /// nested-markup persistence as the other handlers.
        /// </summary>
        [DefaultValue((string)null)]
        [NotifyParentProperty(true)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ClientEvent AppointmentModifyOpen {
            get {
                return GetValue("AppointmentModifyOpen");
            }
            set {
                SetValue("AppointmentModifyOpen", value);
            }
        }

        /// <summary>
        /// Stored under the key "Load". NotifyParentProperty reports changes to the owning
        /// ClientEvents property.
        /// </summary>
        [NotifyParentProperty(true)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DefaultValue((string)null)]
        public ClientEvent Load {
            get {
                return GetValue("Load");
            }
            set {
                SetValue("Load", value);
            }
        }
    }
}
