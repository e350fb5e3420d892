/*
 * Runs the login page: on first load it sets the session language from the server's local
 * language, fills the language and server drop-downs and applies localized text. A language change
 * stores a code in Session["language"] and re-applies localization, while picking a server with a
 * non-empty value redirects to that address. Login first checks two configuration files, then
 * validates credentials and the account's use period. On success it saves the SQL Server checkbox
 * setting, stores the user and query limit in session, sets a non-persistent forms authentication
 * cookie and redirects to Default.aspx.
 */
using System;
using System.Collections;
using System.Linq;
using System.Web;
using System.Web.Profile;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

public partial class MyLogin : System.Web.UI.Page
{
    #region Private MethodsInitialize
    /// <summary>
    /// The language items are added in a fixed order that must match the index mapping in the
    /// switch below and in ddlLanguage_SelectedIndexChanged.
    /// </summary>
    private void InitControls()
    {
        lblMessage.ForeColor = System.Drawing.Color.Blue;
        txtUserName.Text = "";
        txtPassword.Text = "";
        txtPassword.TextMode = TextBoxMode.Password;
        ddlLanguage.Items.Clear();
        ddlLanguage.Items.Add("AUTO");
        ddlLanguage.Items.Add("ENG");
        ddlLanguage.Items.Add("CHS");
        ddlLanguage.Items.Add("CHT");
        ddlLanguage.Items.Add("USER");
        ddlLanguage.Items.Add("FRE");

        // A null or unknown session code falls to the default case and selects AUTO; "FRE" and
        // "USER" both select index 4.
        switch ((string)Session["language"])
        {
            case "AUTO":
                ddlLanguage.SelectedIndex = 0;
                break;
            case "ENG":
                ddlLanguage.SelectedIndex = 1;
                break;
            case "CHS":
                ddlLanguage.SelectedIndex = 2;
                break;
            case "CHT":
                ddlLanguage.SelectedIndex = 3;
                break;
            case "FRE":
            case "USER":
                ddlLanguage.SelectedIndex = 4;
                break;
            default:
                ddlLanguage.SelectedIndex = 0;
                break;
        }
        ddlServerList.Items.Clear();
        #region Set Checkbox using SQL Server Database
        // The checkbox shows the stored setting, and a successful login writes the checkbox value
        // back.
        chkUseSQLServer.Checked = WebMisc.Instance().Misc.UseSQLServerDatabse;
        #endregion
    }
    private void LoadServerList()
    {
        try
        {
            ArrayList list = ServerList.GetServerList();
            ddlServerList.Items.Clear();

            // The first entry is the local server, named "default" when the settings are not OK or
            // the stored name is blank.
            string servername = "default";
            try
            {
                if (WebMisc.Instance().Misc.OK)
                {
                    servername = WebMisc.Instance().Misc.LocalServerName;
                    if (servername.Trim() == "")
                    {
                        servername = "default";
                    }
                }
                else
                {
                    servername = "default";
                }
            }
            catch (Exception ex)
            {
                // If reading the settings throws, the exception message becomes the text of the
                // first entry.
                servername = ex.Message;
            }
            ddlServerList.Items.Add(servername);
            // An empty value marks the local entry, so selecting it causes no redirect.
            ddlServerList.Items[0].Value = "";

            if (list.Count > 0)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    ServerList.ServerInfo info = (ServerList.ServerInfo)list[i];
                    // Only servers flagged OK are listed, and each item's value is the address
                    // used for the redirect.
                    if (info.OK)
                    {
                        ddlServerList.Items.Add(info.ServerName);
                        ddlServerList.Items[ddlServerList.Items.Count - 1].Value = info.ServerAddress;
                    }
                }
            }
        }
        catch (MyException ex)
        {
            // Only MyException is handled here; any other exception propagates.
            Debug.ShowError(ex);
        }
    }
    #endregion

    #region Page Events
    protected void Page_Load(object sender, EventArgs e)
    {
        // Runs only on the first request, so postbacks keep the values the user entered.
        if (!this.Page.IsPostBack)
        {
            // This must run before InitControls, which reads Session["language"] to choose the
            // selected item.
            Session["language"] = Language.GetMyLanuageType(MyServer.GetLocalLanguage());

            InitControls();

            LoadServerList();

            Language.SetInterfaceLanguage(this.Page);
            lblMessage.Text = Language.SetStringLanguage("Msg_InputNamePas");
            lblSystemName.Text += "  " + MyVersion.VERSION;
        }
        // The title is set on every request, including postbacks.
        this.Page.Title = Language.SetStringLanguage("Title_Login");
    }
    protected void ddlLanguage_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Indexes 4 and 5 both store "USER"; with no default case, any other index leaves the
        // session value unchanged.
        switch (ddlLanguage.SelectedIndex)
        {
            case 0:
                Session["language"] = "AUTO";
                break;
            case 1:
                Session["language"] = "ENG";
                break;
            case 2:
                Session["language"] = "CHS";
                break;
            case 3:
                Session["language"] = "CHT";
                break;
            case 4:
            case 5:
                Session["language"] = "USER";
                break;
        }
        Language.SetInterfaceLanguage(this.Page);
        // Each language change appends the version to the label's current text again.
        lblSystemName.Text += "  " + MyVersion.VERSION;

        this.Page.Title = Language.SetStringLanguage("Title_Login");
        lblMessage.Text = Language.SetStringLanguage("Msg_InputNamePas");
    }
    protected void ddlServerList_SelectedIndexChanged(object sender, EventArgs e)
    {
        string serverpath = ddlServerList.SelectedValue;
        if (serverpath != "")
        {
            Response.Redirect(serverpath);
        }
    }
    protected void btnLogin_Click(object sender, EventArgs e)
    {
        // Login is refused unless useweb confirms both configuration files exist and the
        // configuration content passes its check.
        if (!useweb())
        {
            lblMessage.Text = "Operation Not Permitted.";
            return;
        } 

        Security.UserSecurityInfo sec;
        string inputname = txtUserName.Text.Trim();
        // Both inputs are trimmed, so leading and trailing spaces in the password are ignored.
        string inputpassword = txtPassword.Text.Trim();
        try
        {
            sec = Security.GetUserSecurity(inputname, inputpassword);
            if (sec.OK)
            {
                // NoExpired skips the date check; otherwise both bounds are inclusive, so a login
                // exactly at EndUseDate still passes.
                if (sec.NoExpired || ((DateTime.Now >= sec.StartUseDate) && (DateTime.Now <= sec.EndUseDate)))
                {
                    //Use SQL Server Database
                    WebMisc.Instance().Misc.UseSQLServerDatabse = chkUseSQLServer.Checked;
                    // The checkbox value is saved to the shared settings instance for every user
                    // before the session is set up.
                    WebMisc.Instance().SaveWebMisc();

                    Session["currentuser"] = sec;
                    Session["userquerylimit"] = Record.MakeUserSecurityCondition(sec);
                    // Passing false makes the authentication cookie non-persistent.
                    FormsAuthentication.SetAuthCookie(sec.UserName, false);

                    Response.Redirect("Default.aspx");
                }
                else
                {
                    lblMessage.Text = Language.SetStringLanguage("Msg_AcntOutDate");
                }
            }
            else
            {
                lblMessage.Text = Language.SetStringLanguage("Msg_WrongNameOrPas");
            }
        }
        catch (MyException ex)
        {
            Debug.ShowError(ex);
        }
    }//btnLogin_Click

    private Boolean useweb()
    {
        string serverfile = MyServer.GetPath(@"//mdr//mdr.cfg");
        string rcdmarkfile = MyServer.GetPath(@"//mdr//rcdmark.mk");
        if (System.IO.File.Exists(serverfile) && System.IO.File.Exists(rcdmarkfile))
        {
            string content = MyFileAccess.ReadTextFileContent(serverfile);
            // Returns false when the configuration is empty or contains "PCI1908", and also when
            // either file is missing.
            if(content.Equals("") || content.Contains("PCI1908"))
            {
                return false;
            }
            else
            {
                return true;
            }
            
        }
        return false;
    }

    #endregion
}//end class
