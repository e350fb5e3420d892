/*
 * Requests the error page with an encoded tag in its message value and checks that the markup
 * holds it HTML-encoded while the label's text reads as the literal tag.
 */
using System.Net;
using Xunit;

[Collection("site")]
public class ErrPageTests
{
    private readonly Site site;
    public ErrPageTests(Site site) { this.site = site; }

    [Fact]
    public void ShowsTheMessageHtmlEncoded()
    {
        var browser = new Browser(site).Get("ErrPage.aspx?message=%3Cb%3Ex%3C%2Fb%3E");
        Assert.Equal(HttpStatusCode.OK, browser.Status);
        Assert.Contains("&lt;b&gt;x&lt;/b&gt;", browser.Html);
        Assert.Equal("<b>x</b>", browser.Text("lblShowMessage"));
    }
}
