namespace ComponentArt.Web.UI {
    using System.Collections.Specialized;

    /// <summary>
    /// Base of a control's client events (part 013): each event is kept under its name, in the
    /// order the events were set.
    /// </summary>
    public class ClientEvents {
        protected ClientEvent GetValue(string name) {
            return (ClientEvent)_events[name];
        }

        protected void SetValue(string name, ClientEvent value) {
            if (value == null) {
                _events.Remove(name);
            } else {
                _events[name] = value;
            }
        }

        internal ListDictionary Events {
            get {
                return _events;
            }
        }

        private ListDictionary _events = new ListDictionary();
    }
}
