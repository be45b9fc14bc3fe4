/*
 * Checks that ASP.NET's page parser treats a control's literal content differently under the
 * ticker line's control builder. Whitespace-only content is dropped and HTML entities are decoded,
 * while the same markup under the default builder stays as written. The test writes an .aspx file
 * into the shared app's folder and fetches the rendered page through its runner.
 */
using System.IO;
using System.Web.UI;
using ComponentArt.Web.UI;
using Xunit;

namespace Tests.P013
{
    /// <summary>A control whose literal content the ticker line's builder parses.</summary>
    [ControlBuilder(typeof(TickerLineControlBuilder)), ParseChildren(false)]
    public class TickerLineHolder : Control { }

    /// <summary>The same control with ASP.NET's default builder.</summary>
    [ParseChildren(false)]
    public class PlainHolder : Control { }

    [Collection("P013 app")]
    public class TickerLineControlBuilderTests
    {
        private readonly AspNetApp app;

        public TickerLineControlBuilderTests(AspNetApp app) { this.app = app; }

        [Fact]
        public void PageParserDropsWhitespaceAndDecodesEntitiesInATickerLine()
        {
            File.WriteAllText(Path.Combine(app.Folder, "ticker.aspx"),
                "<%@ Page Language=\"C#\" %><%@ Register TagPrefix=\"t\" Namespace=\"Tests.P013\" Assembly=\"Tests\" %>" +
                "<t:TickerLineHolder runat=\"server\">  \n </t:TickerLineHolder>|<t:TickerLineHolder runat=\"server\">a &amp; b</t:TickerLineHolder>|" +
                "<t:PlainHolder runat=\"server\">  \n </t:PlainHolder>|<t:PlainHolder runat=\"server\">a &amp; b</t:PlainHolder>");

            // Each holder renders its content between the pipes: nothing, "a & b", the untouched
            // whitespace, then the entity left encoded.
            Assert.Equal("|a & b|  \n |a &amp; b", app.Runner.Get("ticker.aspx"));
        }
    }
}
