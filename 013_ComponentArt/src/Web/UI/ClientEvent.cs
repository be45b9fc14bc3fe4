namespace ComponentArt.Web.UI {
    using System.ComponentModel;

    /// <summary>
    /// One client event: the name of the script function that handles it (part 013).
    /// </summary>
    public class ClientEvent {
        [DefaultValue((string)null)]
        public string EventHandler {
            get {
                return _eventHandler;
            }
            set {
                _eventHandler = value;
            }
        }

        private string _eventHandler = null;
    }
}
