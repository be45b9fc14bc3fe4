namespace ComponentArt.Web.UI {
    using System;
    using System.Collections;
    using System.Globalization;
    using System.Text;
    using System.Web.UI.WebControls;

    /// <summary>
    /// Turns server values into script text for the client properties (part 013).
    /// </summary>
    internal static class Utils {
        /// <summary>
        /// A single-quoted script string, or "null" for null.
        /// </summary>
        public static string ConvertStringToJSString(string text) {
            if (text == null) {
                return "null";
            }
            StringBuilder js = new StringBuilder("'");
            foreach (char c in text) {
                switch (c) {
                    case '\\': js.Append("\\\\"); break;
                    case '\'': js.Append("\\'"); break;
                    case '\r': js.Append("\\r"); break;
                    case '\n': js.Append("\\n"); break;
                    default: js.Append(c); break;
                }
            }
            js.Append("'");
            return js.ToString();
        }

        /// <summary>
        /// A script object with one member per event that has a handler, the handler's name
        /// written as the function it names; "null" when there are no events.
        /// </summary>
        public static string ConvertClientEventsToJsObject(ClientEvents events) {
            if (events == null) {
                return "null";
            }
            StringBuilder js = new StringBuilder("{");
            foreach (DictionaryEntry entry in events.Events) {
                string handler = ((ClientEvent)entry.Value).EventHandler;
                if (handler == null || handler == "") {
                    continue;
                }
                if (js.Length > 1) { js.Append(","); }
                js.Append("'" + entry.Key + "':" + handler);
            }
            js.Append("}");
            return js.ToString();
        }

        /// <summary>
        /// A script object {Value, Type} with the unit's number and its CSS suffix; "null" for an
        /// empty unit.
        /// </summary>
        public static string ConvertUnitToJSComponentArtUnit(Unit unit) {
            if (unit.IsEmpty) {
                return "null";
            }
            string type;
            switch (unit.Type) {
                case UnitType.Percentage: type = "%"; break;
                case UnitType.Point: type = "pt"; break;
                case UnitType.Pica: type = "pc"; break;
                case UnitType.Inch: type = "in"; break;
                case UnitType.Mm: type = "mm"; break;
                case UnitType.Cm: type = "cm"; break;
                case UnitType.Em: type = "em"; break;
                case UnitType.Ex: type = "ex"; break;
                default: type = "px"; break;
            }
            return "{Value:" + unit.Value.ToString(CultureInfo.InvariantCulture) + ",Type:'" + type + "'}";
        }

        /// <summary>
        /// A script Date with the same local date and time (script months count from 0).
        /// </summary>
        public static string ConvertDateTimeToJsDate(DateTime date) {
            return "new Date(" + date.Year + "," + (date.Month - 1) + "," + date.Day + ","
                + date.Hour + "," + date.Minute + "," + date.Second + "," + date.Millisecond + ")";
        }
    }
}
