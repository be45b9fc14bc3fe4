/*
 * Hosts a rich text editor that runs in the browser page, shown through two HtmlPanels for the
 * toolbar and the editing area. When the template is applied, the control registers itself for
 * script access under its Name and adds two embedded scripts to the page. It then adds an init
 * script that creates a global script object with the same Name. C# drives that object through
 * Window.Eval and Window.Invoke calls. The browser reports back through the scriptable members,
 * which resize the toolbar row, update the word and character counts and push edited content into
 * HtmlContent. Name therefore ties both sides together and must be set before OnApplyTemplate
 * runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.IO;
using System.Reflection;
using System.Windows.Browser;
using System.ComponentModel;
using ComponentArt.Silverlight.UI.Layout;

namespace ComponentArt.Silverlight.UI.Input
{
    /// <summary>
    /// ScriptableType, together with the RegisterScriptableObject call in OnApplyTemplate, lets
    /// page script call the ScriptableMember methods below.
    /// </summary>
    [ScriptableType]
    public class HtmlEditor : Control, IControl, IDisposable
    {
        //PUBLIC FIELDDS

        public HtmlPanel EditorHtmlPanel;
        public HtmlPanel ToolBarHtmlPanel;

        //INTERNAL FIELDS

        internal Grid LayoutRoot;
        internal Border FooterBorder;
        internal Border EditorBorder;
        internal RowDefinition ToolBarRow;
        internal RowDefinition EditorRow;
        internal RowDefinition FooterRow;

        private bool Loaded = false;
        internal TextBlock WordCountBlock { get; set; }
        internal TextBlock CharacterCountBlock;

        //PUBLIC PROPERTIES

        public string Fonts { get; set; }
        public double ToolBarHeight { get; set; }
        public bool ShowFooter { get; set; }
        public int CharacterCount { get; set; }
        public int WordCount { get; set; }

        /// <summary>
        /// Each of these calls a global page function and passes Name to it, so the value comes
        /// from the browser-side editor and is only available after the injected scripts have
        /// loaded.
        /// </summary>
        public string SelectedHtml { get { return (string)HtmlPage.Window.Invoke("cart_getselectionhtml", this.Name); } }
        public string SelectedText { get { return (string)HtmlPage.Window.Invoke("cart_getselectiontext", this.Name); } }
        public string TextContent { get { return (string)HtmlPage.Window.Invoke("cart_getcontenttext", this.Name); } }

        //PUBLIC DEPENDENCY PROPERTIES

        public Uri ToolBarUri
        {
            get { return GetValue(ToolBarUriProperty) as Uri; }
            set { SetValue(ToolBarUriProperty, value); }
        }

        public Uri SupportUri
        {
            get { return GetValue(SupportUriProperty) as Uri; }
            set { SetValue(SupportUriProperty, value); }
        }

        public string HtmlContent
        {
            get { return GetValue(HtmlContentProperty) as string; }
            set { SetValue(HtmlContentProperty, value); }        
        }

        public Theme Theme
        {
            get { return GetValue(ThemeProperty) as Theme; }
            set { SetValue(ThemeProperty, value); }        
        }

        //DEPENDENCY PROPERTIES
        public static readonly DependencyProperty ToolBarUriProperty = DependencyProperty.Register(
            "ToolBarUri",
            typeof(Uri),
            typeof(HtmlEditor),
            new PropertyMetadata(
                new PropertyChangedCallback(OnToolBarUriPropertyChanged)));

        public static readonly DependencyProperty SupportUriProperty = DependencyProperty.Register(
            "SupportUri",
            typeof(Uri),
            typeof(HtmlEditor),
            new PropertyMetadata(
                new PropertyChangedCallback(OnSupportUriPropertyChanged)));

        public static readonly DependencyProperty HtmlContentProperty = DependencyProperty.Register(
            "HtmlContent",
            typeof(string),
            typeof(HtmlEditor),
            new PropertyMetadata(
                new PropertyChangedCallback(OnHtmlContentPropertyChanged)));

        public static readonly DependencyProperty ThemeProperty = DependencyProperty.Register(
            "Theme",
            typeof(Theme),
            typeof(HtmlEditor),
            new PropertyMetadata(
                new PropertyChangedCallback(OnThemePropertyChanged)));

        //STATIC HANDLERS

        private static void OnSupportUriPropertyChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {

        }

        private static void OnToolBarUriPropertyChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            
        }

        private static void OnThemePropertyChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // The callback is registered only for HtmlEditor, so the cast holds. When Theme is set
            // to null, the current Style is left unchanged.
            HtmlEditor htmlEditor = (HtmlEditor)d;
            if (htmlEditor != null && htmlEditor.Theme != null)
            {
                // Replaces the whole Style with the resource that Theming returns for this theme
                // and type.
                htmlEditor.Style = (Style)Theming.GetResource(htmlEditor.Theme, typeof(HtmlEditor));
            }
        }

        private static void OnHtmlContentPropertyChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {

        }

        //EVENTS

        public event EventHandler<EventArgs> HtmlContentChanged;

        //CONSTRUCTOR
        public HtmlEditor()
        {
            // ShowFooter is read only in OnApplyTemplate and in the size handler. Changing it
            // later affects the footer row height at the next size change, but does not change the
            // border's Visibility.
            ShowFooter = true;
            this.DefaultStyleKey = typeof(HtmlEditor);
        }

        //OVERRIDES
        public override void OnApplyTemplate()
        {
            // In design mode the method returns before anything is wired: no template parts are
            // fetched, no script is injected and no handlers are attached.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }
            
            // The same Name also names the script globals built below, Name_Init and the editor
            // object.
            HtmlPage.RegisterScriptableObject(this.Name, this);

            base.OnApplyTemplate();

            //get template components
            LayoutRoot = (Grid)this.GetTemplateChild("LayoutRoot");

            EditorHtmlPanel = (HtmlPanel)GetTemplateChild("EditorHtmlPanel");
            ToolBarHtmlPanel = (HtmlPanel)GetTemplateChild("ToolBarHtmlPanel");

            EditorBorder = (Border)GetTemplateChild("EditorBorder");
            FooterBorder = (Border)GetTemplateChild("FooterBorder");
         
            // Collapses the border once, here. The footer row height is handled separately in the
            // size handler.
            if (!ShowFooter)
            {
                FooterBorder.Visibility = System.Windows.Visibility.Collapsed;
            }

            ToolBarRow = (RowDefinition)GetTemplateChild("ToolBarRow");
            EditorRow = (RowDefinition)GetTemplateChild("EditorRow");
            FooterRow = (RowDefinition)GetTemplateChild("FooterRow");

            WordCountBlock = (TextBlock)GetTemplateChild("WordCountBlock");
            CharacterCountBlock = (TextBlock)GetTemplateChild("CharacterCountBlock");

            //inject javascript
            Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("ComponentArt.Silverlight.UI.Input.HtmlEditor.Silverlight.js");
            StreamReader sr = new StreamReader(s);
            string js = sr.ReadToEnd();
            sr.Dispose();
            // Appending the script to the document element makes the browser run it. Both library
            // scripts are appended before the init script, so whatever they define exists when
            // that script runs.
            HtmlElement scriptElement = HtmlPage.Document.CreateElement("script");
            scriptElement.SetAttribute("type", "text/javascript");
            scriptElement.SetProperty("text",js);
            HtmlPage.Document.DocumentElement.AppendChild(scriptElement);

            s = Assembly.GetExecutingAssembly().GetManifestResourceStream("ComponentArt.Silverlight.UI.Input.HtmlEditor.HtmlEditor.js");
            sr = new StreamReader(s);
            js = sr.ReadToEnd();
            sr.Dispose();
            HtmlElement scriptElement2 = HtmlPage.Document.CreateElement("script");
            scriptElement2.SetAttribute("type", "text/javascript");
            scriptElement2.SetProperty("text", js);
            HtmlPage.Document.DocumentElement.AppendChild(scriptElement2);

            HtmlElement scriptElement3 = HtmlPage.Document.CreateElement("script");
            scriptElement3.SetAttribute("type", "text/javascript");
            
            string _fonts;
            if (Fonts != null)
            {
                // Turns the comma list into a quoted, pipe-separated script literal. For example,
                // Arial,Verdana becomes "Arial|Verdana". A null Fonts value becomes the bare
                // literal null.
                _fonts = "\"" + Fonts.Replace(',', '|') + "\"";
            }
            else
            {
                _fonts = "null";
            }

            // Each URI is wrapped in single quotes as a script string, or passed as null when it
            // is unset.
            string _support = SupportUri != null ? "'" + SupportUri.ToString() + "'" : "null";
            string _toolbar = ToolBarUri != null ? "'" + ToolBarUri.ToString() + "'" : "null";

            // Defines a global Name_Init function and calls it straight away. The function retries
            // every 250 ms until the editor panel's content element exists in the DOM, then
            // assigns a new ComponentArt_HtmlEditor to a global named Name. HtmlContent goes into
            // a double-quoted literal. Backslashes are escaped first so the escapes added
            // afterwards are not doubled; for example, a"b becomes "a\"b".
            string js2 = "function " + this.Name + "_Init(){ " + 
                "if (!document.getElementById('" + EditorHtmlPanel.ClientContentID + "')) { setTimeout('" + this.Name + "_Init()',250); return; }" + 
                this.Name + " = new ComponentArt_HtmlEditor('" + this.Name + "','" + HtmlPage.Plugin.Id + "','" + EditorHtmlPanel.ClientID + "','" + ToolBarHtmlPanel.ClientID + "'," +
                             _support + "," + _toolbar + ",\"" + (HtmlContent ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r") + "\"," + _fonts + "); }" + this.Name + "_Init();";

            scriptElement3.SetProperty("text", js2);
            HtmlPage.Document.DocumentElement.AppendChild(scriptElement3);
            
            // The LayoutUpdated handler does nothing. Only SizeChanged recalculates the rows.
            this.LayoutUpdated += new EventHandler(HtmlEditor_LayoutUpdated);
            this.SizeChanged += new SizeChangedEventHandler(HtmlEditor_SizeChanged);

            Licensing.VerifyLicense(this);
        }

        void HtmlEditor_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            if (EditorBorder != null)
            {
                // The toolbar row is fixed at ToolBarHeight, the editor row takes the remaining
                // space with one star, and the footer row matches the footer border's rendered
                // height, or is 0 when the footer is hidden.
                ToolBarRow.Height = new GridLength(ToolBarHeight);
                EditorRow.Height = new GridLength(1, GridUnitType.Star);
                if (ShowFooter == false)
                {
                    FooterRow.Height = new GridLength(0);
                }
                else
                {
                    FooterRow.Height = new GridLength(FooterBorder.ActualHeight);
                }
            }
        }

        void HtmlEditor_LayoutUpdated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Escapes a value for use inside a quoted script literal, handling backslashes first. For
        /// example, it's becomes it\'s. Null comes back as null, and string concatenation then
        /// inserts nothing between the quotes.
        /// </summary>
        private static string EscapeScriptString(string text)
        {
            if (text == null)
            {
                return null;
            }
            return text.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        /// <summary>
        /// Runs execCommand on the editor_doc of the script object named Name. The showui flag
        /// becomes a lowercase true or false literal. Any exception gives false, so true only means
        /// the script ran without throwing.
        /// </summary>
        public bool ExecCommand(string command, string value, bool showui)
        {
            try
            {
                HtmlPage.Window.Eval(this.Name + ".editor_doc.execCommand('" + EscapeScriptString(command) + "', " + showui.ToString().ToLower() + ", '" + EscapeScriptString(value) + "');");
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool PasteHtml(string html)
        {
            try
            {
                // html is placed in a single-quoted literal, so double quotes are left as they
                // are. A null html throws inside the try and gives false.
                HtmlPage.Window.Eval(this.Name + ".PasteHtml('" + html.Replace("\\", "\\\\").Replace("'","\\'").Replace("\n","\\n").Replace("\r","\\r") + "');");
                return true;
            }
            catch
            {
                return false;
            }
        }

        //SCRIPTABLE MEMBERS

        [ScriptableMember]
        public void UpdateToolBarHeight(int count)
        {
            // Called from script with a count of toolbar rows; each row is 30 pixels, so a count
            // of 2 gives 60. Row heights are reapplied only once the template has been applied.
            ToolBarHeight = count * 30;
            if (EditorBorder != null)
            {
                ToolBarRow.Height = new GridLength(ToolBarHeight);
                EditorRow.Height = new GridLength(1, GridUnitType.Star);
                FooterRow.Height = new GridLength(FooterBorder.ActualHeight);
            }
        }

        [ScriptableMember]
        public void UpdateCounts(string text)
        {
            // Words are counted by splitting on single spaces. A double space therefore adds an
            // empty entry, so "a  b" counts 3, and an empty string counts 1. The character count
            // leaves out line breaks.
            WordCount = text.Split(' ').Length;
            CharacterCount = text.Replace("\n", "").Replace("\r","").Length;

            WordCountBlock.Text = "Words: " + WordCount;
            CharacterCountBlock.Text = "Chars: " + CharacterCount;
        }

        [ScriptableMember]
        public void UpdateContent(string text)
        {
            // HtmlContentChanged is raised only when the text really differs. Setting HtmlContent
            // here sends nothing back to the browser, because its change callback is empty.
            if (HtmlContent != text)
            {
                HtmlContent = text;
                if (HtmlContentChanged != null)
                {
                    HtmlContentChanged(this, new EventArgs());
                }
            }
        }

        //INTERFACE SUPPPORT

        public void TreatAsUnlicensed()
        {
            // Disposes both panels before showing the warning, so the editor and toolbar are no
            // longer shown.
            ToolBarHtmlPanel.Dispose();
            EditorHtmlPanel.Dispose();
            Licensing.ShowWarning(this);
        }

        public void Dispose()
        {
            // Releases the two HtmlPanels that were fetched from the template.
            ToolBarHtmlPanel.Dispose();
            EditorHtmlPanel.Dispose();
        }
    }
}
