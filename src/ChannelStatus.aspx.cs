/*
 * Backs a page that hides its one label on every load. The Profile and ApplicationInstance
 * accessors cast the current context's objects to their typed forms.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public class ChannelStatus : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    #region "Controls----------"
    protected Label Label1;
    protected HtmlForm form1;
    #endregion

    #region "Property----------"

    protected new System.Web.Profile.DefaultProfile Profile
    {
        get { return ((System.Web.Profile.DefaultProfile)(this.Context.Profile)); }
    }
    protected new ASP.global_asax ApplicationInstance
    {
        get { return ((ASP.global_asax)(this.Context.ApplicationInstance)); }
    }
    #endregion
    protected void Page_Load(object sender, EventArgs e)
    {
        // This runs on postbacks too, because there is no IsPostBack check.
        Label1.Visible = false;
    }
}
