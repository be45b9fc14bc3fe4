namespace ComponentArt.Web.UI {
    using System.ComponentModel;
    using System.Web.UI;

    /// <summary>
    /// Markup that the client fills in for each item it renders (part 013); the text inside the
    /// template's tag is its Text.
    /// </summary>
    [ParseChildren(true, "Text")]
    public class ClientTemplate {
        [PersistenceMode(PersistenceMode.InnerDefaultProperty)]
        [DefaultValue((string)null)]
        public string Text {
            get {
                return _text;
            }
            set {
                _text = value;
            }
        }

        /// <summary>
        /// The template's text as a script string, or "null" when there is no template or text.
        /// </summary>
        public static string TextToJsString(ClientTemplate template) {
            if (template == null || template.Text == null) {
                return "null";
            }
            return Utils.ConvertStringToJSString(template.Text);
        }

        private string _text = null;
    }
}
