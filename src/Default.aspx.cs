/*
 * Lets a signed-in user browse call recording records in a grid, search them by many conditions,
 * page through them, open a player for one record, and export the results as a CSV file or as
 * per-channel and per-number spreadsheet reports. ShowToday, ShowTop20 and ShowResult each build a
 * SQL string, and each appends the session's "userquerylimit" fragment. BindRecord then loads the
 * query, binds the grid and stores the SQL in Session["lastsql"], which paging and CSV export
 * reuse. GatherSearchConditions copies the form controls into one condition object, which
 * ShowResult and both report exports turn into SQL through Record.MakeCondition. On the first
 * request, today's records are bound before InitControls fills the search controls.
 */
using System;
using System.Data;
using System.Collections;
using System.IO;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;


public partial class _Default : System.Web.UI.Page
{
    #region function

    /// <summary>
    /// one CSV field: quoted, with its quotes doubled, when it holds a comma, a quote or a line break
    /// </summary>
    private static string CsvField(string value)
    {
        // A value holding any of these characters is wrapped in quotes, with each inner quote
        // doubled. For example, a"b becomes "a""b", and abc comes back unchanged. Every caller in
        // this page passes either a grid header text or a value taken through MyUtil.NoNullString.
        if (value.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) >= 0)
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        return value;
    }

    /// <summary>
    /// binding gridview with query condition
    /// </summary>
    private void BindRecord(string sql)
    {
        // The query text is logged before it runs, so the log also holds queries that fail.
        Log.SaveLog("show data sql: [" + sql + "]");
        try
        {
            // When the DataView is null, the grid is left as it was and the message below still
            // reports 0 records.
            DataView dvInfo = Record.GetRecordData(sql);
		    int intCount = 0;
            if (dvInfo != null)
            {
                if (dvInfo.Count > 0)
                {
                    grdRecord.DataSource = dvInfo;
                    // Fullname is the data key that grdRecord_SelectedIndexChanging reads back
                    // through grdRecord.DataKeys to choose the record to play.
                    grdRecord.DataKeyNames = new string[] {"Fullname"};
                    grdRecord.DataBind();
				    intCount = dvInfo.Count;
                }
                else
                {
                    // On an empty result, a blank row is added to the underlying table so the grid
                    // still renders one row. That row's cells are then replaced by a single cell
                    // that spans every column and shows the no-record text, while intCount stays
                    // 0.
                    dvInfo.Table.Rows.Add(dvInfo.Table.NewRow());   
                    grdRecord.DataSource = dvInfo;
                    grdRecord.DataBind();
                    // The column count has to be read after DataBind and before the cells are
                    // cleared, because it sizes the ColumnSpan of the replacement cell.
                    int columncount = grdRecord.Rows[0].Cells.Count;
                    grdRecord.Rows[0].Cells.Clear();
                    TableCell cell = new TableCell();
                    cell.ColumnSpan = columncount;
                    cell.Text = Language.SetStringLanguage("Msg_NoRecord");
                    grdRecord.Rows[0].Cells.Add(cell);
                }
                // Each bind returns the grid to its first page and clears the selection. This is
                // why the paging handlers keep the requested page in the session and restore it
                // afterwards.
                if (grdRecord.PageCount > 0)
                {
                    grdRecord.PageIndex = 0;
                    grdRecord.SelectedIndex = -1;
                }
            }
		    // The count is set only on the non-empty branch, so both an empty result and a null
		    // DataView read "0".
		    lblShowMessage.Text = intCount.ToString() + " " + Language.SetStringLanguage("Msg_RecordFound");
        } 
        catch(MyException err) 
        {
            // Only MyException is caught here, so any other exception propagates to the caller.
            Debug.ShowError(err);
        } 
        finally 
        {
            // The SQL is stored in the finally block, so it is saved even when loading failed, and
            // later paging or export runs the same text again.
            Session["lastsql"] = sql;
        }
    }
    /// <summary>
    /// 20 newest record
    /// </summary>
    private void ShowTop20()
    {
        // The date filter covers the current day from 00:00:00 to 23:59:59 in yyyy-MM-dd form.
        // With SQL Server the literals are quoted, and otherwise they use # delimiters as
        // Access-style SQL does.
        DateTime dtNow=DateTime.Now;
        string strCmd="";

        if (WebMisc.Instance().Misc.UseSQLServerDatabse)
            strCmd = " and [time] >= '" + dtNow.ToString("yyyy-MM-dd") + " 00:00:00" + "' and [time] <= '" + dtNow.ToString("yyyy-MM-dd") + " 23:59:59'  ";
        else
            strCmd = " and [time] >= #" + dtNow.ToString("yyyy-MM-dd") + " 00:00:00" + "# and [time] <= #" + dtNow.ToString("yyyy-MM-dd") + " 23:59:59#  ";
        // The base query, the user limit and the date filter are joined as plain text, and both
        // appended fragments begin with " and". The whole query is wrapped in a subquery so it can
        // be ordered by time descending, and the " t_a" alias is added only for SQL Server.
        string sql= "Select * from (" + Record.GetRefreshSQL(20) + MyUtil.NoNullString(Session["userquerylimit"]) + strCmd + ")" + (WebMisc.Instance().Misc.UseSQLServerDatabse ? " t_a" : "")  + " order by [time] desc" ;       
        BindRecord(sql);
    }
    /// <summary>
    /// today's record
    /// </summary>
    private void ShowToday()
    {
        DateTime dtNow=DateTime.Now;
        string strCmd="";
        if (WebMisc.Instance().Misc.UseSQLServerDatabse)
            strCmd = " and [time] >= '" + dtNow.ToString("yyyy-MM-dd") + " 00:00:00" + "' and [time] <= '" + dtNow.ToString("yyyy-MM-dd") + " 23:59:59'  ";
        else
            strCmd = " and [time] >= #" + dtNow.ToString("yyyy-MM-dd") + " 00:00:00" + "# and [time] <= #" + dtNow.ToString("yyyy-MM-dd") + " 23:59:59#  ";
          // This differs from ShowTop20 only in calling GetRefreshSQL with no argument.
          string sql= "Select * from (" + Record.GetRefreshSQL() + MyUtil.NoNullString(Session["userquerylimit"]) + strCmd + ")" + (WebMisc.Instance().Misc.UseSQLServerDatabse ? " t_a" : "")  +  " order by [time] desc" ;    
        BindRecord(sql);        
    }
    /// <summary>
    /// searching record with plenty of condisins
    /// </summary>
    private void ShowResult()
    {
        Define.RecordSearchConditionInfo rcdConditionInfo=GatherSearchConditions();
        // Conditions are read from the current form on each call. The result is wrapped and
        // ordered the same way as the other list queries, but no date-of-today filter is added.
        string sql= "Select * from (" + Record.MakeCondition(rcdConditionInfo) + MyUtil.NoNullString(Session["userquerylimit"]) + ")" + (WebMisc.Instance().Misc.UseSQLServerDatabse ? " t_a" : "")  +  " order by [time] desc";    
        BindRecord(sql);
    }
    /// <summary>
    /// initilize controls
    /// </summary>
    private void InitControls()
    {
        // The leading empty item stands for "no channel number filter", because
        // GatherSearchConditions skips an empty selection.
        ArrayList channelNumberArray = new ArrayList();
        ddlChannelNumber.Items.Clear();
        ddlChannelNumber.Items.Add("");

        try
        {
            // Only channel numbers allowed by the session's query limit are offered.
            channelNumberArray = Record.GetExistChannelNumbers(MyUtil.NoNullString(Session["userquerylimit"]));
            if (channelNumberArray.Count > 0)
            {
                for (int i = 0; i < channelNumberArray.Count; i++)
                {
                    ddlChannelNumber.Items.Add(channelNumberArray[i].ToString());
                }
            }
        }
        catch (MyException err)
        {
           
            // On failure the stack trace is only logged, and the dropdown keeps just its empty
            // item.
            Log.SaveLog(err.StackTrace);
        }

        txtChannel.Text = "";
        txtDialNumber.Text = "";
        txtExt.Text = "";
        txtUserName.Text = "";
        txtDepartment.Text = "";

        ddlRecordStartYear.Items.Clear();
        ddlRecordEndYear.Items.Clear();
        // Years run from 1990 to 2050, and the current year is then selected by its value.
        for (int i = 1990; i <= 2050; i++)
        {
            ddlRecordStartYear.Items.Add(i.ToString());
            ddlRecordEndYear.Items.Add(i.ToString());
        }
        ddlRecordStartYear.SelectedValue = DateTime.Now.Year.ToString();
        ddlRecordEndYear.SelectedValue = DateTime.Now.Year.ToString();

        ddlRecordStartMonth.Items.Clear();
        ddlRecordEndMonth.Items.Clear();
        for (int i = 1; i <= 12; i++)
        {
            ddlRecordStartMonth.Items.Add(i.ToString("00"));
            ddlRecordEndMonth.Items.Add(i.ToString("00"));
        }
        // The lists hold zero-padded numbers starting at 1, so index Month-1 selects the current
        // month. For example, month 3 gives index 2, which is "03". The days below work the same
        // way.
        ddlRecordStartMonth.SelectedIndex = DateTime.Now.Month - 1;
        ddlRecordEndMonth.SelectedIndex = DateTime.Now.Month - 1;

        ddlRecordStartDay.Items.Clear();
        ddlRecordEndDay.Items.Clear();
        for (int i = 1; i <= 31; i++)
        {
            ddlRecordStartDay.Items.Add(i.ToString("00"));
            ddlRecordEndDay.Items.Add(i.ToString("00"));
        }
        ddlRecordStartDay.SelectedIndex = DateTime.Now.Day - 1;
        ddlRecordEndDay.SelectedIndex = DateTime.Now.Day - 1;

        ddlRecordStartHour.Items.Clear();
        ddlRecordEndHour.Items.Clear();
        ddlDurationHour.Items.Clear();
        for (int i = 0; i < 24; i++)
        {
            ddlRecordStartHour.Items.Add(i.ToString("00"));
            ddlRecordEndHour.Items.Add(i.ToString("00"));
            ddlDurationHour.Items.Add(i.ToString("00"));
        }
        // The default time window runs from 00:00:00 to 23:59:59, and the default duration is
        // 00:00:00.
        ddlRecordStartHour.SelectedIndex = 0;
        ddlRecordEndHour.SelectedIndex = 23;
        ddlDurationHour.SelectedIndex = 0;

        ddlRecordStartMin.Items.Clear();
        ddlRecordEndMin.Items.Clear();
        ddlDurationMin.Items.Clear();
        for (int i = 0; i < 60; i++)
        {
            ddlRecordStartMin.Items.Add(i.ToString("00"));
            ddlRecordEndMin.Items.Add(i.ToString("00"));
            ddlDurationMin.Items.Add(i.ToString("00"));
        }
        ddlRecordStartMin.SelectedIndex = 0;
        ddlRecordEndMin.SelectedIndex = 59;
        ddlDurationMin.SelectedIndex = 0;

        ddlRecordStartSec.Items.Clear();
        ddlRecordEndSec.Items.Clear();
        ddlDurationSec.Items.Clear();
        for (int i = 0; i < 60; i++)
        {
            ddlRecordStartSec.Items.Add(i.ToString("00"));
            ddlRecordEndSec.Items.Add(i.ToString("00"));
            ddlDurationSec.Items.Add(i.ToString("00"));
        }
        ddlRecordStartSec.SelectedIndex = 0;
        ddlRecordEndSec.SelectedIndex = 59;
        ddlDurationSec.SelectedIndex = 0;

        // All record type boxes start checked, so by default no type is excluded.
        chkAudio.Checked = true;
        chkCallIn.Checked = true;
        chkCallOut.Checked = true;
        chkNoAnswer.Checked = true;
        chkImportRecord.Checked = true;
        chkNormalRecord.Checked = true;

        ddlCompare.Items.Clear();
        // The selected operator becomes DurationCompare and is applied to the duration that is
        // built from the three duration dropdowns.
        ddlCompare.Items.Add(">=");
        ddlCompare.Items.Add("<=");
        ddlCompare.Items.Add("=");

        lblMessage.Text = "";

        // Each control is shown only when the upper-cased VERSION equals the given string exactly.
        chkOutNoAnswer.Visible = MyVersion.VERSION.ToUpper().Equals("1.00A49S1");
        btnOperationLog.Visible = MyVersion.VERSION.ToUpper().Equals("1.00A51S1");
    }

    /// <summary>
    /// gather search conditions
    /// </summary>
    private Define.RecordSearchConditionInfo GatherSearchConditions()
    {
        // The channel and extension fields are appended to with +=, and the later checks compare
        // them with "". Both steps work on whatever values this constructor sets.
        Define.RecordSearchConditionInfo rcdConditionInfo=new Define.RecordSearchConditionInfo(1); 
        ArrayList arrSplitIds = new ArrayList();
        
        string strOneCondition="";
        strOneCondition=ddlChannelNumber.SelectedValue.Trim();
		// An empty channel-number selection leaves ChannelNumber as constructed.
		if(strOneCondition!="")
            rcdConditionInfo.ChannelNumber=strOneCondition;
        
        strOneCondition=txtChannel.Text.Trim();
        if(strOneCondition!="") 
        {
            // The channel text is split by MyString.SplitNumberCondition, and each piece is padded
            // through MyString.FillString, quoted and followed by a comma. With two pieces P and Q
            // the field becomes 'P','Q', and the line below strips the final comma to leave
            // 'P','Q'.
            arrSplitIds = MyString.SplitNumberCondition(strOneCondition);
            if (arrSplitIds.Count > 0)
            {
                for (int i = 0; i < arrSplitIds.Count; i++)
                    rcdConditionInfo.Channel += "'"+ MyString.FillString(arrSplitIds[i].ToString(),-1,2,"0") + "'," ;
            }
        }
        if (rcdConditionInfo.Channel!="")
                rcdConditionInfo.Channel= MyString.Left(rcdConditionInfo.Channel,rcdConditionInfo.Channel.Length - 1);

        strOneCondition=txtExt.Text.Trim();
        // The extension filter is skipped completely when VERSION equals this string. Otherwise,
        // typing NULL in any letter case sets Ext to the literal "NULL" instead of a quoted list.
        if(!MyVersion.VERSION.Equals("1.00A48S1") && strOneCondition!="")
        {
            if (!strOneCondition.ToUpper().Equals("NULL"))
            {
                arrSplitIds = MyString.SplitNumberCondition(strOneCondition);
                if (arrSplitIds.Count > 0)
                {
                    for (int i = 0; i < arrSplitIds.Count; i++)
                        rcdConditionInfo.Ext += "'" + MyString.FillString(arrSplitIds[i].ToString(), -1, 2, "0") + "',";
                }
                if (rcdConditionInfo.Ext != "")
                    rcdConditionInfo.Ext = MyString.Left(rcdConditionInfo.Ext, rcdConditionInfo.Ext.Length - 1);
            }
            else{
                rcdConditionInfo.Ext = "NULL";
            }
        }

        rcdConditionInfo.DurationCompare=ddlCompare.SelectedValue;
        // The duration is joined as HH:mm:ss from three zero-padded dropdowns, for example
        // "00:05:00".
        rcdConditionInfo.RecordDurationOver=ddlDurationHour.SelectedValue + ":" + ddlDurationMin.SelectedValue + ":" + ddlDurationSec.SelectedValue;
        rcdConditionInfo.Department = txtDepartment.Text.Trim();
        rcdConditionInfo.UserName = txtUserName.Text.Trim();
        rcdConditionInfo.DialNumber = txtDialNumber.Text.Trim();
        // Unlike the other text fields, the note is passed on untrimmed.
        rcdConditionInfo.Note = txtNote.Text;
        
        // Dates are joined as yyyy-MM-dd from the dropdowns, for example month 3 and day 7 give
        // "-03-07". No check is made that the day exists in the month, so "02-31" is passed on as
        // it is.
        rcdConditionInfo.RecordStartDate=ddlRecordStartYear.SelectedValue + "-" + ddlRecordStartMonth.SelectedValue + "-" + ddlRecordStartDay.SelectedValue;
        rcdConditionInfo.RecordStartTime=ddlRecordStartHour.SelectedValue + ":" + ddlRecordStartMin.SelectedValue + ":" + ddlRecordStartSec.SelectedValue;

        rcdConditionInfo.RecordEndDate = ddlRecordEndYear.SelectedValue + "-" + ddlRecordEndMonth.SelectedValue + "-" + ddlRecordEndDay.SelectedValue;
        rcdConditionInfo.RecordEndTime=ddlRecordEndHour.SelectedValue + ":" + ddlRecordEndMin.SelectedValue + ":" + ddlRecordEndSec.SelectedValue;

        rcdConditionInfo.CallIn=chkCallIn.Checked;
        rcdConditionInfo.CallOut=chkCallOut.Checked;
        rcdConditionInfo.OutNoAnswer = chkOutNoAnswer.Checked;
        rcdConditionInfo.NoAnswer=chkNoAnswer.Checked;
        rcdConditionInfo.Audio=chkAudio.Checked;
        rcdConditionInfo.ImportRecord=chkImportRecord.Checked;
        rcdConditionInfo.NormalRecord=chkNormalRecord.Checked;
        return rcdConditionInfo;
    }
    #endregion
    protected void Page_Load(object sender, EventArgs e)
    {
        // Binding today's records, filling the controls and applying the language happen only on
        // the first request. Postbacks keep the control state through view state, and the version
        // is added to the system name only once.
        if (!IsPostBack)
        {
            ShowToday();
            InitControls();
            Language.SetInterfaceLanguage(this.Page);
            lblSystemName.Text += "  " + MyVersion.VERSION;
        }
        // The title is set on every request, postbacks included.
        this.Page.Title = Language.SetStringLanguage("Title_Default");
    }

    /// <summary>
    /// Logout
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void lbtnLogout_Click(object sender, EventArgs e)
    {
        Security.UserLogOut();
    }
    protected void btnShowResult_Click(object sender, EventArgs e)
    {
        ShowResult();        
    }
    protected void btnRefresh_Click(object sender, EventArgs e)
    {
        ShowTop20();
    }
    protected void btnEditServerList_Click(object sender, EventArgs e)
    {
        if (Session["currentuser"] != null)
        {
            // Access is granted when the current user's WebAdmin flag equals "Y" in any letter
            // case. The refusal text is fixed English rather than a language string.
            if (((Security.UserSecurityInfo)Session["currentuser"]).WebAdmin.ToUpper().Equals("Y"))
                MyServer.OpenUrl(this, "ServerManager.aspx");
            else
                lblShowMessage.Text = "only the web-admin have permission to access this page";
        }
        else
        {
            // With no user in the session, the event is only logged and nothing is shown to the
            // user.
            Log.SaveLog("Main Page session null SESSION_USER_INFO");
        }
    }
    protected void grdRecord_PageIndexChanging(object sender, GridViewPageEventArgs e)
    {
        try
        {
            if (e.NewPageIndex >= 0)
            {
                grdRecord.PageIndex = e.NewPageIndex;
                // The requested page is saved because BindRecord resets PageIndex to 0.
                // grdRecord_PageIndexChanged then restores it from this session value.
                Session["pageindexbeforeplay"] = e.NewPageIndex;
                // the page of the list on show
                string sql = MyUtil.NoNullString(Session["lastsql"]);
                // When no query has been stored yet, ShowResult rebuilds one from the current form
                // and stores it through BindRecord.
                if (sql == "")
                    ShowResult();
                else
                    BindRecord(sql);
                grdRecord.SelectedIndex = -1;
            }
        }

        catch (Exception err)
        {
            // Any failure is logged by Debug.Errdeal and then shown to the user as the localized
            // paging error.
            Debug.Errdeal(err);
            Debug.ShowError(new MyException(Language.SetStringLanguage("Err_ChangeGrdIndex")));
        }
    }
    /// <summary>
    /// Change Password
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void btnChangePassword_Click(object sender, EventArgs e)
    {
        MyServer.OpenUrl(this, "UpdatePassword.aspx");
    }
    protected void grdRecord_SelectedIndexChanging(object sender, GridViewSelectEventArgs e)
    {
        try
        {
            // The key is the Fullname value set in BindRecord. After URL encoding, the first of
            // the last five characters picks the player page. For example, "abcE.wav" has last
            // five "E.wav", so RecordPlayer1.aspx opens. A name shorter than five characters makes
            // Substring throw, which the catch block reports as a play error.
            string strFullname = grdRecord.DataKeys[e.NewSelectedIndex].Value.ToString();
            strFullname = HttpUtility.UrlEncode(strFullname);
            if (strFullname.Substring(strFullname.Length - 5, 1).ToUpper().Equals("E"))
                MyServer.OpenUrlOnce(this, "RecordPlayer1.aspx?fullname=" + strFullname);
            else
                MyServer.OpenUrlOnce(this, "RecordPlayer.aspx?fullname=" + strFullname);
        }
        catch (Exception err)
        {
            Debug.Errdeal(err);
            Debug.ShowError(new MyException(Language.SetStringLanguage("Err_PlayErr"), err));
        }
    }
    protected void grdRecord_PageIndexChanged(object sender, EventArgs e)
    {
        // This puts back the page saved in grdRecord_PageIndexChanging, which the rebind inside
        // that handler had reset to 0.
        grdRecord.PageIndex = (int)Session["pageindexbeforeplay"];
    }
    protected void grdRecord_SelectedIndexChanged(object sender, EventArgs e)
    {

    }
    protected void btnExportExcel_Click(object sender, EventArgs e)
    {
        string strOutput="";
        // The file goes into a tmpdownload folder under the application root. Its name joins a
        // timestamp and a MyUtil.GetRandom value so that files from separate exports differ.
        string strOutputDir=MyServer.GetPath("~/")+ "tmpdownload" ;
        string strFullname="";
        string strOneFilename = "RecordData" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + MyUtil.GetRandom(10000) + ".csv";
        strFullname=strOutputDir + "\\" + strOneFilename ;
        // An empty string from MakeDir is treated as failure to prepare the folder, and no export
        // is attempted.
        if (MyFileAccess.MakeDir(strOutputDir) == "")
            Debug.ShowError(new MyException(Language.SetStringLanguage("Err_PrepareDownDirec")));
        else
        {
            Log.SaveLog("test_msg_time 02 : [" + System.DateTime.Now.ToString("HHmmss") + "]");
            // The last query shown in the grid is reused, so the file matches the grid. If none is
            // stored, the fallback is the 20-record refresh query, ordered by time descending.
            string sql= MyUtil.NoNullString(Session["lastsql"]);   
            if(sql=="")
                sql= "select * from (" + Record.GetRefreshSQL(20) + ")" + (WebMisc.Instance().Misc.UseSQLServerDatabse ? " t_a" : "")  + " order by [time]  desc";
             try
            {
                DataView rcdPubInfo= Record.GetRecordData(sql);  
                Log.SaveLog("test_msg_time 03 : [" + System.DateTime.Now.ToString("HHmmss") + "]");
                if(rcdPubInfo!=null && rcdPubInfo.Count >0)
                {
                    try
                    {
                        // Passing true makes the encoder write a UTF-8 byte-order mark at the
                        // start of the file.
                        System.Text.UTF8Encoding utf8=new System.Text.UTF8Encoding(true);

                        using (System.IO.StreamWriter w = new System.IO.StreamWriter(strFullname, false, utf8))
                        {
                            // Header texts are taken from grid columns 1 onwards, so column 0 is
                            // left out. The last header has no trailing comma.
                            for (int i = 1; i < grdRecord.Columns.Count; i++) {
                                if (i < grdRecord.Columns.Count - 1)
                                    strOutput = strOutput + CsvField(grdRecord.Columns[i].HeaderText) + ",";
                                else
                                    strOutput += CsvField(grdRecord.Columns[i].HeaderText);
                            }
                            w.WriteLine(strOutput);
                            int intCount=0;
                            // At most 65500 rows are written. When there are more, the remainder
                            // is dropped and a message says so.
                            if (rcdPubInfo.Count <= 65500)
                                intCount = rcdPubInfo.Count;
                            else
                            {
                                intCount = 65500; 
                                lblShowMessage.Text = Language.SetStringLanguage("Msg_TooMuchDataExport");
                            }
                            int flgCommitCount = 0;
                            Log.SaveLog("test_msg_time 06 : [" + System.DateTime.Now.ToString("HHmmss") + "]");
                            for (int i = 0; i < intCount; i++)
                            {	
                                // The thread sleeps 1 ms before rows 0, 200, 400 and so on,
                                // because the counter is tested before it is incremented.
                                if (flgCommitCount % 200 == 0)
                                    System.Threading.Thread.Sleep(1);                                
                                flgCommitCount++;
		                        strOutput = "";
                                // Eleven fields are written in a fixed order, while the header row
                                // comes from the grid's columns. Changing either the grid columns
                                // or this list alone can make the header and data columns fall out
                                // of step.
                                strOutput = strOutput + CsvField(MyUtil.NoNullString(rcdPubInfo.Table.Rows[i]["Chnl"])) + ",";
                                strOutput = strOutput + CsvField(MyUtil.NoNullString(rcdPubInfo.Table.Rows[i]["Telno"])) + ",";
                                strOutput = strOutput + CsvField(MyUtil.NoNullString(rcdPubInfo.Table.Rows[i]["DTMF"])) + ",";
                                strOutput = strOutput + CsvField(MyUtil.NoNullString(rcdPubInfo.Table.Rows[i]["Time"])) + ",";
                                // Duration is parsed and rewritten as HH:mm:ss without going
                                // through CsvField, so this output never gets quotes.
                                strOutput = strOutput + MyDateTime.Parse(MyUtil.NoNullString(rcdPubInfo.Table.Rows[i]["Duration"])).ToString("HH:mm:ss") + ",";                              
                                strOutput = strOutput + CsvField(MyUtil.NoNullString(rcdPubInfo.Table.Rows[i]["TypeText"])) + ",";
                                strOutput = strOutput + CsvField(MyUtil.NoNullString(rcdPubInfo.Table.Rows[i]["Username"])) + ",";
                                strOutput = strOutput + CsvField(MyUtil.NoNullString(rcdPubInfo.Table.Rows[i]["EXT"])) + ",";
                                strOutput = strOutput + CsvField(MyUtil.NoNullString(rcdPubInfo.Table.Rows[i]["Dept"])) + ",";
                                strOutput = strOutput + CsvField(MyUtil.NoNullString(rcdPubInfo.Table.Rows[i]["Keep"])) + ",";
                                strOutput += CsvField(MyUtil.NoNullString(rcdPubInfo.Table.Rows[i]["Remark"]));

                                w.WriteLine(strOutput);
                            }
                            Log.SaveLog("test_msg_time 07 : [" + System.DateTime.Now.ToString("HHmmss") + "]");
                            // Flush and Close come before the using block ends, so the file is
                            // complete before the download page is opened.
                            w.Flush();
                            w.Close();
                        }
                          // The download page receives only the file name, not the full path.
                          MyServer.OpenUrl(this, "MyTmpPage.aspx?p1=c003&p2=" + strOneFilename.Trim() );               
                    }
                    catch (Exception err)
                    {
                        // A failure while writing deletes the partial file and rethrows. The outer
                        // catch then shows either the MyException or the localized export error.
                        System.Console.WriteLine("!AppendLine " + err.Message);
                        MyFileAccess.MyDeleteFile(strFullname);
                        throw;
                    }
                }
                else
                {
                    MyServer.Msgbox(this, Language.SetStringLanguage("Msg_NoData"));
                }
            }
            catch (MyException err)
            {
                Debug.ShowError(err);
            }
            catch (Exception err)
            {
                Debug.Errdeal(err);
                Debug.ShowError(new MyException(Language.SetStringLanguage("Err_ExportExcel")));
            }
        }
    }

    /// <summary>
    /// Get Channel Report
    /// </summary>
    protected void exportChannelReport()
    {
        string filepath =MyServer.GetPath("~/")+ "tmpdownload" ;
        string fullname="";
        string aoutputfilename="";

        // The report is built only when MakeDir returns a non-empty value, the same success test
        // used by btnExportExcel_Click.
        if (MyFileAccess.MakeDir(filepath) != "")
        {
            // This query comes from the current form conditions rather than Session["lastsql"].
            // Ordering by chnl keeps each channel's records next to each other, which the grouping
            // loop below depends on.
            string sql = Record.MakeCondition(GatherSearchConditions()) + MyUtil.NoNullString(Session["userquerylimit"])
                + " order by [chnl]";
            try
            {
                DataView rcdPubInfo = Record.GetRecordData(sql);

                if(rcdPubInfo!=null && rcdPubInfo.Count >0)
                {
                    // Row 1 holds five headers, and data rows start at row 2. The Remark column
                    // gets a header but no values.
                    OWC.Spreadsheet spreadSheet = new OWC.Spreadsheet();

                    spreadSheet.ActiveSheet.Cells[1, 1] = Language.SetStringLanguage("Channel");
                    spreadSheet.ActiveSheet.Cells[1, 2] = Language.SetStringLanguage("ChannelNumber");
                    spreadSheet.ActiveSheet.Cells[1, 3] = Language.SetStringLanguage("Count");
                    spreadSheet.ActiveSheet.Cells[1, 4] = Language.SetStringLanguage("Duration");
                    spreadSheet.ActiveSheet.Cells[1, 5] = Language.SetStringLanguage("Remark");

                    string flgChannle="";
                    string flgTelno="";
                    long duration=0;
                    long totalDuration = 0;
                    long count=0;
                    long totalCount = 0;
                    long colIndex=2;
                    for(int i=0;i<rcdPubInfo.Count;i++)
                    {
                        // A new group starts when the channel differs from the previous non-empty
                        // one. The finished group's row is written first, and then the counters
                        // restart from this record. For channels A, A, B lasting 60, 30 and 10 s,
                        // row 2 is A with count 2 and 90 s, and row 3 is B with count 1 and 10 s.
                        // The Total row is 5, with count 3 and 100 s. A record with an empty chnl
                        // never starts a group, so it merges into the next one.
                        if (flgChannle != "" && flgChannle != MyUtil.NoNullString(rcdPubInfo.Table.Rows[i]["chnl"]))
                        {
                            spreadSheet.ActiveSheet.Cells[colIndex, 1] = flgChannle;
                            spreadSheet.ActiveSheet.Cells[colIndex, 2] = flgTelno;
                            spreadSheet.ActiveSheet.Cells[colIndex, 3] = count.ToString();
                            spreadSheet.ActiveSheet.Cells[colIndex, 4] = MyDateTime.FormatSecToDuration(duration);

                            flgChannle=MyUtil.NoNullString(rcdPubInfo.Table.Rows[i]["chnl"]);
                            flgTelno=MyUtil.NoNullString(rcdPubInfo.Table.Rows[i]["Telno"]);
                            // Only the time of day of the duration value is used. For example,
                            // 01:02:03 becomes 1*3600 + 2*60 + 3 = 3723 seconds.
                            DateTime dtOne = (DateTime)rcdPubInfo.Table.Rows[i]["duration"];
                            long intDuration=dtOne.Hour * 3600 + dtOne.Minute * 60 + dtOne.Second;
                            duration = intDuration;
                            totalCount++;
                            count = 1;
                            totalDuration+= duration ;
                            colIndex++;
                        }
                        else
                        {
                            flgChannle = MyUtil.NoNullString(rcdPubInfo.Table.Rows[i]["chnl"]);
                            // The number written for a group is the Telno of its last record.
                            flgTelno = MyUtil.NoNullString(rcdPubInfo.Table.Rows[i]["Telno"]);
                            DateTime dtOne = (DateTime)rcdPubInfo.Table.Rows[i]["duration"];
                            long intDuration=dtOne.Hour * 3600 + dtOne.Minute * 60 + dtOne.Second;
                            duration += intDuration;
                            totalDuration += intDuration;
                            totalCount++;
                            count ++ ;
                        }
                    }
                    // The last group is written after the loop, because the loop writes a group
                    // only when the next one begins. The Total row goes two rows further down,
                    // which leaves one row blank.
                    spreadSheet.ActiveSheet.Cells[colIndex, 1] = flgChannle;
                    spreadSheet.ActiveSheet.Cells[colIndex, 2] = flgTelno;
                    spreadSheet.ActiveSheet.Cells[colIndex, 3] = count.ToString();
                    spreadSheet.ActiveSheet.Cells[colIndex, 4] = MyDateTime.FormatSecToDuration(duration);
                    spreadSheet.ActiveSheet.Cells[colIndex+2, 1] = "Total";
                    spreadSheet.ActiveSheet.Cells[colIndex + 2, 2] = "";
                    spreadSheet.ActiveSheet.Cells[colIndex + 2, 3] = totalCount.ToString();
                    spreadSheet.ActiveSheet.Cells[colIndex + 2, 4] = MyDateTime.FormatSecToDuration(totalDuration);
                    // New names are drawn until one does not exist yet. The first pass always runs
                    // because fullname starts empty.
                    while (fullname == "" || File.Exists(fullname))
                    {
                        aoutputfilename = "ChannelReport" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + MyUtil.GetRandom(10000) + ".xls" ;
                        fullname = filepath + "\\" + aoutputfilename;
                    }
                    // The sheet is written to the server folder, and only the file name is handed
                    // to the download page.
                    spreadSheet.ActiveSheet.Export(fullname, OWC.SheetExportActionEnum.ssExportActionNone);

                    MyServer.OpenUrl(this, "MyTmpPage.aspx?p1=c003&p2=" + aoutputfilename.Trim());              
                }
                else
                {
                    MyServer.Msgbox(this, Language.SetStringLanguage("Msg_NoData"));               
                }
            }
            catch (MyException err) {
                Debug.ShowError(err);
            }
            catch (Exception err) {
                Debug.Errdeal(err);
                Debug.ShowError(new MyException(Language.SetStringLanguage("Err_ExportExcel")));
            }
        }
    }
    protected void btnGetChannelReport_Click(object sender, EventArgs e)
    {
        exportChannelReport();
    }
    protected void btnChannelState_Click(object sender, EventArgs e)
    {        
        MyServer.OpenUrl(this, "ChannelStatus.aspx?rcdname=refreshme");
    }

    /// <summary>
    /// Get Number Report
    /// </summary>
    protected void exportNumberReport()
    {
        string filepath = MyServer.GetPath("~/")+ "tmpdownload" ;
        string fullname="";
        string aoutputfilename="";

        if (MyFileAccess.MakeDir(filepath) != "")
        {
            // Ordering by Telno keeps each number's records together for the grouping loop. This
            // is the same control-break scheme as exportChannelReport, but keyed on the number and
            // with the first two columns swapped.
            string sql = Record.MakeCondition(GatherSearchConditions()) + MyUtil.NoNullString(Session["userquerylimit"])
                + " order by [Telno]" ;
            try
            {
                DataView rcdPubInfo = Record.GetRecordData(sql);

                if (rcdPubInfo != null && rcdPubInfo.Count > 0)
                {
                    OWC.Spreadsheet spreadSheet = new OWC.Spreadsheet();

                    spreadSheet.ActiveSheet.Cells[1, 1] = Language.SetStringLanguage("ChannelNumber");
                    spreadSheet.ActiveSheet.Cells[1, 2] = Language.SetStringLanguage("Channel");
                    spreadSheet.ActiveSheet.Cells[1, 3] = Language.SetStringLanguage("Count");
                    spreadSheet.ActiveSheet.Cells[1, 4] = Language.SetStringLanguage("Duration");
                    spreadSheet.ActiveSheet.Cells[1, 5] = Language.SetStringLanguage("Remark");

                    string flgChannle = "";
                    string flgTelno = "";
                    long duration=0;
                    long totalDuration = 0;
                    long count=0;
                    long totalCount = 0;
                    long colIndex=2;
                    for(int i=0;i<rcdPubInfo.Count;i++)
                    {
                        // A record with an empty Telno never starts a new group, so it is counted
                        // with the group that follows it. The channel written for a group is the
                        // chnl of its last record.
                        if (flgTelno != "" && flgTelno != MyUtil.NoNullString(rcdPubInfo.Table.Rows[i]["Telno"]))
                        {
                            spreadSheet.ActiveSheet.Cells[colIndex, 1] = flgTelno;
                            spreadSheet.ActiveSheet.Cells[colIndex, 2] = flgChannle;
                            spreadSheet.ActiveSheet.Cells[colIndex, 3] = count.ToString();
                            spreadSheet.ActiveSheet.Cells[colIndex, 4] = MyDateTime.FormatSecToDuration(duration);

                            flgChannle=MyUtil.NoNullString(rcdPubInfo.Table.Rows[i]["chnl"]);
                            flgTelno=MyUtil.NoNullString(rcdPubInfo.Table.Rows[i]["Telno"]);
                            // The duration is turned into seconds from its time of day, for
                            // example 00:10:30 becomes 630.
                            DateTime dtOne = (DateTime)rcdPubInfo.Table.Rows[i]["duration"];
                            long intDuration=dtOne.Hour * 3600 + dtOne.Minute * 60 + dtOne.Second;
                            duration = intDuration;
                            totalCount++;
                            count = 1;
                            totalDuration+= duration ;
                            colIndex++;
                        }
                        else
                        {
                            flgChannle = MyUtil.NoNullString(rcdPubInfo.Table.Rows[i]["chnl"]);
                            flgTelno = MyUtil.NoNullString(rcdPubInfo.Table.Rows[i]["Telno"]);
                            DateTime dtOne = (DateTime)rcdPubInfo.Table.Rows[i]["duration"];
                            long intDuration=dtOne.Hour * 3600 + dtOne.Minute * 60 + dtOne.Second;
                            duration += intDuration;
                            totalDuration += intDuration;
                            totalCount++;
                            count += 1;
                        }
                    }
                    // The final group is written after the loop ends. The two cell assignments can
                    // go in either order because they target different columns.
                    spreadSheet.ActiveSheet.Cells[colIndex, 2] = flgChannle;
                    spreadSheet.ActiveSheet.Cells[colIndex, 1] = flgTelno;
                    spreadSheet.ActiveSheet.Cells[colIndex, 3] = count.ToString();
                    spreadSheet.ActiveSheet.Cells[colIndex, 4] = MyDateTime.FormatSecToDuration(duration);
                    spreadSheet.ActiveSheet.Cells[colIndex + 2, 1] = "Total";
                    spreadSheet.ActiveSheet.Cells[colIndex + 2, 2] = "";
                    spreadSheet.ActiveSheet.Cells[colIndex + 2, 3] = totalCount.ToString();
                    spreadSheet.ActiveSheet.Cells[colIndex + 2, 4] = MyDateTime.FormatSecToDuration(totalDuration);
                    // The loop repeats until the name is unused, and it always runs at least once.
                    while (fullname == "" || File.Exists(fullname))
                    {                      
                        aoutputfilename = "NumberReport" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + MyUtil.GetRandom(10000) + ".xls";
                        fullname = filepath + "\\" + aoutputfilename;
                        
                    }
                     spreadSheet.ActiveSheet.Export(fullname, OWC.SheetExportActionEnum.ssExportActionNone);
                    MyServer.OpenUrl(this, "MyTmpPage.aspx?p1=c003&p2=" + aoutputfilename.Trim());      
                }
                else
                {
                    MyServer.Msgbox(this, Language.SetStringLanguage("Msg_NoData"));       
                }
            }
            catch (MyException err) {
                Debug.ShowError(err);
            }
            catch (Exception err) {
                Debug.Errdeal(err);
                Debug.ShowError(new MyException(Language.SetStringLanguage("Err_ExportExcel")));
            }
        }
    }
    protected void btnGetNumberReport_Click(object sender, EventArgs e)
    {
        exportNumberReport();
    }
    protected void btnOperationLog_Click(object sender, EventArgs e)
    {
        if (Session["currentuser"] != null)
        {
            // This uses the same WebAdmin "Y" check and fixed refusal text as
            // btnEditServerList_Click.
            if (((Security.UserSecurityInfo)Session["currentuser"]).WebAdmin.ToUpper().Equals("Y"))
                MyServer.OpenUrl(this, "PlayLogManager.aspx");
            else
                lblShowMessage.Text = "only the web-admin have permission to access this page";
        }
        else
        {
            Log.SaveLog("Main Page session null SESSION_USER_INFO");
        }
    }
    protected void ddlRecordStartYear_SelectedIndexChanged(object sender, EventArgs e)
    {

    }
}
