/*
 * Page-parser builder that drops whitespace-only literals and HTML-decodes the remaining literal
 * text.
 */
using System.Web.UI;

namespace ComponentArt.Web.UI
{
	public class TickerLineControlBuilder : ControlBuilder
	{
		public override bool AllowWhitespaceLiterals()
		{
			return false;
		}

        /// <summary>
        /// For example, "&amp;amp;" in markup reaches the control as "&amp;".
        /// </summary>
        public override bool HtmlDecodeLiterals()
        {
            return true;
        }
	}
}
