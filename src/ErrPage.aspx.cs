/*
 * Shows the error message passed in the query string, HTML-encoded, on a localized page, and its
 * return button sends the user back through MyServer.ReturnLastPage.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class ErrPage : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!Page.IsPostBack)
        {
            lblShowMessage.Text = HttpUtility.HtmlEncode(MyUtil.NoNullString(Request.QueryString["message"]));
            Language.SetInterfaceLanguage(Page);
        }
        // The title is set on every request, postbacks included.
        Page.Title = Language.SetStringLanguage("Title_Error");
    }
    protected void btnReturn_Click(object sender, EventArgs e)
    {
        MyServer.ReturnLastPage(Page);
    }
}
