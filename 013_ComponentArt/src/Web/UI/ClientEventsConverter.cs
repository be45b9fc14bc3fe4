namespace ComponentArt.Web.UI {
    using System.ComponentModel;

    /// <summary>
    /// Shows a control's client events as expandable sub-properties in a property grid (part 013).
    /// </summary>
    public class ClientEventsConverter : ExpandableObjectConverter {
    }
}
