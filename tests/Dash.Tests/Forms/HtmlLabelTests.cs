/*
 * Checks TrimHtml: text past the limit ends in an ellipsis, tags still open at the cut are closed
 * innermost first, and a br tag is not closed.
 */
using Dash.Forms.CustomRenderers;
using Xunit;

namespace Dash.Tests.Forms
{
    public class HtmlLabelTests
    {
        [Fact]
        public void LongHtmlIsCutAtAWordWithAnEllipsisAndItsOpenTagsClosedButLineBreaks()
        {
            var trimmed = HtmlLabel.TrimHtml("<p>Hello <b>brave new world</b>, this is long.</p>", 8);
            Assert.StartsWith("<p>Hello <b>brave", trimmed);
            Assert.EndsWith(" w...</b></p>", trimmed);

            var withBreak = HtmlLabel.TrimHtml("<p>Line<br>two and three and four</p>", 10);
            Assert.StartsWith("<p>Line<br>two", withBreak);
            Assert.EndsWith("...</p>", withBreak);

            // Text with no tags is cut the same way and gains only the ellipsis.
            Assert.Equal("Plain text that is rather long...", HtmlLabel.TrimHtml("Plain text that is rather long for the label here.", 20));
        }
    }
}
