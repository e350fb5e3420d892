/*
 * Runs an admin page that lists serverlist entries in an editable, pageable GridView and edits
 * site settings held by the WebMisc singleton. The grid handlers change the grid's edit or page
 * index, or call ServerList to update, delete or add an entry. They then call ShowServers to
 * requery and rebind, because a GridView's DataSource is not kept across postbacks. The settings
 * buttons write form values into WebMisc.Instance().Misc and persist them with SaveWebMisc.
 * Several handlers catch MyException and show it through Debug.ShowError.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public class ServerManager : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    #region "Controls----------"
    protected GridView grdServerList;
    protected Label lblWebName;
    protected TextBox txtWebName;
    protected Label lblShowMessage;
    protected Label lblWebAddress;
    protected TextBox txtWebAddress;
    protected Label lblNote;
    protected TextBox txtNote;
    protected Button btnAddNewWebSite;
    protected Button btnCloseWindow;
    protected Label lblLocalSiteName;
    protected TextBox txtLocalSiteName;
    protected Button btnSave;
    protected CheckBox chkUseSQLServer;
    protected Label lblSQLServerAddress;
    protected TextBox txtSQLServerAddress;
    protected Label lblSQLServerDatabaseName;
    protected TextBox txtSQLServerDatabaseName;
    protected Label lblSQLServerUserName;
    protected TextBox txtSQLServerUserName;
    protected Label lblSQLServerPassword;
    protected TextBox txtSQLServerPassword;
    protected Button btnSaveSQLServerSettings;
    protected Label Label1;
    protected TextBox txtBackupDirectory;
    protected Button btnSaveBackupDir;
    protected HtmlForm form1;
    #endregion

    #region "Property----------"

    /// <summary>
    /// These typed accessors hide the base Profile and ApplicationInstance members with casts of
    /// the current context's objects.
    /// </summary>
    protected new System.Web.Profile.DefaultProfile Profile
    {
        get { return ((System.Web.Profile.DefaultProfile)(this.Context.Profile)); }
    }
    protected new ASP.global_asax ApplicationInstance
    {
        get { return ((ASP.global_asax)(this.Context.ApplicationInstance)); }
    }
    #endregion

    #region "local------------"

    /// <summary>
    /// Prepares the form on first load. It clears the new-site fields and shows the entry prompt.
    /// It copies the saved settings into the settings controls only when the WebMisc record reports
    /// OK; otherwise those controls keep their markup values.
    /// </summary>
    private void InitControls()
    {
        this.txtWebName.Text = "";
        this.txtWebAddress.Text = "";

        lblShowMessage.Text = Language.SetStringLanguage("Msg_InputNewWebName");

        try
        {
            if (WebMisc.Instance().Misc.OK == true)
            {
                txtLocalSiteName.Text = WebMisc.Instance().Misc.LocalServerName;
                chkUseSQLServer.Checked = WebMisc.Instance().Misc.UseSQLServerDatabse;
                txtSQLServerAddress.Text = WebMisc.Instance().Misc.SQLServerAddress;
                txtSQLServerDatabaseName.Text = WebMisc.Instance().Misc.SQLServerDatabaseName;
                txtSQLServerUserName.Text = WebMisc.Instance().Misc.SQLServerUserName;
                txtSQLServerPassword.Text = WebMisc.Instance().Misc.SQLServerPassword;
                this.txtBackupDirectory.Text = WebMisc.Instance().Misc.backupdirectory;
            }
        }
        catch (MyException ex)
        {
            Debug.ShowError(ex);
        }
    }


    /// <summary>
    /// When the query returns rows, WebName becomes the data key that the update and delete
    /// handlers read. When it returns none, a blank row is bound so the grid renders a body, and
    /// that row's cells are merged into one cell holding the no-server message; for example, five
    /// cells become one cell with ColumnSpan 5. A null view leaves the grid unchanged.
    /// </summary>
    private void BindRecord(string sql)
    {
        try
        {
            DataView theDataView = ServerList.GetServerData(sql);
            int ColumnCount;

            if (theDataView != null)
            {
                if (theDataView.Count > 0)
                {
                    grdServerList.DataSource = theDataView;
                    grdServerList.DataKeyNames = new string[] { "WebName" };
                    grdServerList.DataBind();
                }
                else
                {
                    theDataView.Table.Rows.Add(theDataView.Table.NewRow());
                    grdServerList.DataSource = theDataView;
                    grdServerList.DataBind();
                    ColumnCount = grdServerList.Rows[0].Cells.Count;
                    grdServerList.Rows[0].Cells.Clear();
                    grdServerList.Rows[0].Cells.Add(new TableCell());
                    grdServerList.Rows[0].Cells[0].ColumnSpan = ColumnCount;
                    grdServerList.Rows[0].Cells[0].Text = Language.SetStringLanguage("Msg_NoServer");
                }
            }
        }
        catch (MyException ex)
        {
            Debug.ShowError(ex);
        }
    }

    private void ShowServers()
    {
        // Rows are sorted by web name, so paging walks the sites in name order.
        string aSql = "select [webname],[webaddress],[Note] from serverlist order by [webname]";

        BindRecord(aSql);
    }

    /// <summary>
    /// Sets OK only when the trimmed name and address are both non-empty and GetServerInfo finds no
    /// entry with that name. On failure it writes the reason to lblShowMessage. The note may be
    /// empty, and a MyException from the lookup reaches the caller.
    /// </summary>
    private ServerList.ServerInfo CheckAndReturnNewServerInfo() //throw MyException
    {
        ServerList.ServerInfo aResult = new ServerList.ServerInfo();
        aResult.ServerName = this.txtWebName.Text.Trim();
        aResult.ServerAddress = this.txtWebAddress.Text.Trim();
        aResult.Note = this.txtNote.Text.Trim();
        
        try
        {
            if (aResult.ServerName != "" && aResult.ServerAddress != "")
            {
                if (ServerList.GetServerInfo(aResult.ServerName).OK)
                {
                    lblShowMessage.Text = Language.SetStringLanguage("Msg_WebSiteExists");
                    aResult.OK = false;
                }
                else
                {
                    aResult.OK = true;
                }
            }
            else
            {
                lblShowMessage.Text = Language.SetStringLanguage("Msg_WebSiteNameAddressCanNotBeEmpty");
                aResult.OK = false;
            }
        }
        catch (MyException ex)
        {
            throw ex;
        }

        return aResult;
    }

    /// <summary>
    /// Starts from the current shared settings and replaces only LocalServerName, so every other
    /// setting is carried through to btnSave as it was.
    /// </summary>
    private WebMisc.MiscInfo GatherWebMiscInfo()
    {
        WebMisc.MiscInfo aResult = WebMisc.Instance().Misc;
        aResult.LocalServerName = this.txtLocalSiteName.Text.Trim();

        return aResult;
    }

    #endregion

    #region "event --------------"

    protected void Page_Load(object sender, EventArgs e)
    {
        // Setup runs only on the first request; postbacks rely on view state and on the handlers
        // that rebind the grid.
        if (!this.Page.IsPostBack)
        {
            InitControls();
            ShowServers();
            Language.SetInterfaceLanguage(this.Page);
        }

        // The title is set on every request, postbacks included.
        this.Page.Title = Language.SetStringLanguage("Title_ServerManager");
    }

    protected void grdServerList_RowEditing(object sender, GridViewEditEventArgs e)
    {
        // A new EditIndex shows only after a rebind, so each change of edit state requeries.
        grdServerList.EditIndex = e.NewEditIndex;
        ShowServers();
    }
    protected void grdServerList_RowCancelingEdit(object sender, GridViewCancelEditEventArgs e)
    {
        // -1 leaves edit mode.
        grdServerList.EditIndex = -1;
        ShowServers();
    }
    protected void grdServerList_RowUpdating(object sender, GridViewUpdateEventArgs e)
    {
        string webname;
        string webaddress;
        string note;
        ServerList.ServerInfo info;

        try
        {
            // In edit mode the first control in cells 0, 1 and 2 is the TextBox for name, address
            // and note, so these casts depend on the grid's column order.
            webname = ((TextBox)grdServerList.Rows[e.RowIndex].Cells[0].Controls[0]).Text.Trim();
            webaddress = ((TextBox)grdServerList.Rows[e.RowIndex].Cells[1].Controls[0]).Text.Trim();
            note = ((TextBox)grdServerList.Rows[e.RowIndex].Cells[2].Controls[0]).Text.Trim();

            // If the name or address is empty, the update is skipped without a message, but edit
            // mode is still closed below.
            if (webname != "" && webaddress != "" )
            {
                info = new ServerList.ServerInfo();
                info.OK = true;
                info.ServerName = webname;
                info.ServerAddress = webaddress;
                info.Note = note;

                // The key is the WebName stored when the row was bound, so an entry whose name was
                // edited is still found by its old name.
                ServerList.UpdateServerInfo(grdServerList.DataKeys[e.RowIndex].Value.ToString(), info);

            }

            grdServerList.EditIndex = -1;

            ShowServers();
        }
        catch (MyException ex)
        {
            Debug.ShowError(ex);
        }


    }
    protected void grdServerList_RowDeleting(object sender, GridViewDeleteEventArgs e)
    {
        string webname;

        try
        {
            // The entry to delete is found by the bound key, not by the displayed cell text.
            webname = grdServerList.DataKeys[e.RowIndex].Value.ToString();
            ServerList.DeleteServer(webname);

            ShowServers();
        }
        catch (MyException ex)
        {
            Debug.ShowError(ex);
        }
    }
    protected void grdServerList_SelectedIndexChanged(object sender, EventArgs e)
    {

    }
    protected void grdServerList_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        // Only display rows, normal or alternate, get the prompt; rows in edit state are left out.
        // Cell 4 must hold the delete LinkButton, and when confirm returns false the postback is
        // cancelled.
        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            if (e.Row.RowState == DataControlRowState.Normal || e.Row.RowState == DataControlRowState.Alternate)
            {
                ((LinkButton)e.Row.Cells[4].Controls[0]).Attributes.Add("onclick", "javascript:return confirm('" + Language.SetStringLanguage("Msg_ConfirmDelete") + "');");
            }
        }

    }
    protected void grdServerList_RowCommand(object sender, GridViewCommandEventArgs e)
    {
        if (e.CommandName == "OpenWebSite")
        {
            string webaddress;
            // CommandArgument carries the index of the clicked row among the grid's current rows.
            int index = MyUtil.ParseToInteger(e.CommandArgument);

            // Bound cell text is HTML-encoded, so it is decoded first, then JavaScriptStringEncode
            // escapes it for the quoted window.open argument.
            webaddress = HttpUtility.HtmlDecode(grdServerList.Rows[index].Cells[1].Text).Trim();
            Response.Write("<script>window.open('" + HttpUtility.JavaScriptStringEncode(webaddress) + "');</Script>");
        }
    }

    protected void btnCloseWindow_Click(object sender, EventArgs e)
    {
        MyServer.CloseWindow();
    }
    protected void btnAddNewWebSite_Click(object sender, EventArgs e)
    {
        try
        {
            ServerList.ServerInfo info = CheckAndReturnNewServerInfo();

            if (info.OK)
            {
                // The prompt is reset only when AddNewServer returns 0; any other value leaves the
                // current message. The grid is requeried in both cases.
                if (ServerList.AddNewServer(info) == 0)
                {
                    lblShowMessage.Text = Language.SetStringLanguage("Msg_InputNewWebName");
                }

                ShowServers();
            }
        }
        catch (MyException ex)
        {
            Debug.ShowError(ex);
        }
    }
    protected void grdServerList_PageIndexChanging(object sender, GridViewPageEventArgs e)
    {
        try
        {
            // Negative indexes are ignored. The page index is set before the requery so the bind
            // shows the new page, and the selection is cleared after it.
            if (e.NewPageIndex >= 0)
            {
                this.grdServerList.PageIndex = e.NewPageIndex;
                this.ShowServers();
                this.grdServerList.SelectedIndex = -1;
            }
        }
        catch (Exception ex)
        {
            // Any exception here, not only MyException, is logged through Errdeal and then
            // replaced by a localized message.
            Debug.Errdeal(ex);
            Debug.ShowError(new MyException(Language.SetStringLanguage("Err_ChangeGrdIndex")));
        }
    }
    protected void btnSave_Click(object sender, EventArgs e)
    {
        try
        {
            WebMisc.MiscInfo misc = GatherWebMiscInfo();

            // Nothing is stored or saved when the gathered settings report not OK.
            if (misc.OK)
            {
                WebMisc.Instance().Misc = misc;
                WebMisc.Instance().SaveWebMisc();
            }
        }
        catch (MyException ex)
        {
            Debug.ShowError(ex);
        }
    }
    protected void btnSaveSQLServerSettings_Click(object sender, EventArgs e)
    {
        try
        {
            // Each field is written straight into the shared settings before a single SaveWebMisc
            // call. The password is kept untrimmed, unlike the other fields.
            WebMisc.Instance().Misc.UseSQLServerDatabse = chkUseSQLServer.Checked;
            WebMisc.Instance().Misc.SQLServerAddress = txtSQLServerAddress.Text.Trim();
            WebMisc.Instance().Misc.SQLServerDatabaseName = txtSQLServerDatabaseName.Text.Trim();
            WebMisc.Instance().Misc.SQLServerUserName = txtSQLServerUserName.Text.Trim();
            WebMisc.Instance().Misc.SQLServerPassword = txtSQLServerPassword.Text;
            WebMisc.Instance().SaveWebMisc();
            // After the save, the session's query condition is rebuilt from the user stored under
            // currentuser, so it reflects the new database settings.
            Session["userquerylimit"] = Record.MakeUserSecurityCondition((Security.UserSecurityInfo)Session["currentuser"]);
        }
        catch (MyException ex)
        {
            Debug.ShowError(ex);
        }

    }
    protected void btnSaveBackupDir_Click(object sender, EventArgs e)
    {
        // Writes the trimmed directory into the shared settings and persists it with one
        // SaveWebMisc call.
        WebMisc.Instance().Misc.backupdirectory = this.txtBackupDirectory.Text.Trim();
        WebMisc.Instance().SaveWebMisc();
    }
    protected void btnRefreshSysInfo_Click(object sender, EventArgs e)
    {
        
    }
    #endregion
}
