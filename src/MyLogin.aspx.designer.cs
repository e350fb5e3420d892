// The controls of Login.aspx that MyLogin uses.

public partial class MyLogin
{
    protected global::System.Web.UI.WebControls.Label lblSystemName;
    protected global::System.Web.UI.WebControls.Label lblMessage;
    protected global::System.Web.UI.WebControls.TextBox txtUserName;
    protected global::System.Web.UI.WebControls.TextBox txtPassword;
    protected global::System.Web.UI.WebControls.DropDownList ddlLanguage;
    protected global::System.Web.UI.WebControls.DropDownList ddlServerList;
    protected global::System.Web.UI.WebControls.CheckBox chkUseSQLServer;
}
