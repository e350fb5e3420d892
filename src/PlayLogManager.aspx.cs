/*
 * Lists play-log operation records in a grid, filtered by a time range and, optionally, a
 * username. On the first request it fills the start and end date-time dropdowns with defaults
 * covering the current day and shows today's records. On later postbacks one button builds a
 * filtered query from the dropdowns and the username box, and the other lists every record. Each
 * path builds a SQL string and passes it to Bindpllist, which fetches a DataView through
 * Playlog.getplaylogdata, binds the grid and writes the record count into the message label.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public class PlayLogManager : System.Web.UI.Page
{
    protected GridView grdPlaylogList;
    protected Label lblShowMessage;
    protected Label Label1;
    protected TextBox txtUsername;
    protected Label Label2;
    protected DropDownList ddlOperationStartYear;
    protected DropDownList ddlOperationStartMonth;
    protected DropDownList ddlOperationStartDay;
    protected Label Label4;
    protected DropDownList ddlOperationStartHour;
    protected DropDownList ddlOperationStartMin;
    protected DropDownList ddlOperationStartSec;
    protected Label Label3;
    protected DropDownList ddlOperationEndYear;
    protected DropDownList ddlOperationEndMonth;
    protected DropDownList ddlOperationEndDay;
    protected Label Label5;
    protected DropDownList ddlOperationEndHour;
    protected DropDownList ddlOperationEndMin;
    protected DropDownList ddlOperationEndSec;
    protected Button btnRefresh;
    protected Button btnShowResult;
    protected HtmlForm form1;

    protected void Page_Load(object sender, EventArgs e)
    {
        // Only the first request builds the dropdowns and the default list. On postbacks the
        // controls keep their items and selections, so rebuilding them here would reset what the
        // user picked.
        if (!Page.IsPostBack)
        {
            inicontrols();
            showtodaylist();
            Language.SetInterfaceLanguage(Page);
        }
        // The title is set on every request, including postbacks.
        Page.Title = Language.SetStringLanguage("Title_Default");
    }
    private void inicontrols()
    {
        ddlOperationStartYear.Items.Clear();
        ddlOperationEndYear.Items.Clear();
        for (int year = 1990; year <= 2050; year++)
        {
            ddlOperationStartYear.Items.Add(year.ToString());
            ddlOperationEndYear.Items.Add(year.ToString());
        }
        // The current year must be one of the listed years (1990 to 2050), or setting
        // SelectedValue fails.
        ddlOperationStartYear.SelectedValue = DateTime.Now.Year.ToString();
        ddlOperationEndYear.SelectedValue = DateTime.Now.Year.ToString();
        ddlOperationStartMonth.Items.Clear();
        ddlOperationEndMonth.Items.Clear();
        for (int i = 1; i <= 12; i++)
        {
            ddlOperationStartMonth.Items.Add(i.ToString("00"));
            ddlOperationEndMonth.Items.Add(i.ToString("00"));
        }
        // Items start at "01", so month m is at index m - 1. For example, March (3) selects index
        // 2.
        ddlOperationStartMonth.SelectedIndex = DateTime.Now.Month - 1;
        ddlOperationEndMonth.SelectedIndex = DateTime.Now.Month - 1;
        ddlOperationStartDay.Items.Clear();
        ddlOperationEndDay.Items.Clear();
        // Every month gets days 01 to 31. The query builder later clamps days that don't exist in
        // the chosen month.
        for (int i = 1; i <= 31; i++)
        {
            ddlOperationStartDay.Items.Add(i.ToString("00"));
            ddlOperationEndDay.Items.Add(i.ToString("00"));
        }
        ddlOperationStartDay.SelectedIndex = DateTime.Now.Day - 1;
        ddlOperationEndDay.SelectedIndex = DateTime.Now.Day - 1;
        ddlOperationStartHour.Items.Clear();
        ddlOperationEndHour.Items.Clear();
        for (int i = 0; i < 24; i++)
        {
            ddlOperationStartHour.Items.Add(i.ToString("00"));
            ddlOperationEndHour.Items.Add(i.ToString("00"));
        }
        // Start defaults to 00:00:00 and end to 23:59:59, so the default range is the whole day.
        ddlOperationStartHour.SelectedIndex = 0;
        ddlOperationEndHour.SelectedIndex = 23;
        ddlOperationStartMin.Items.Clear();
        ddlOperationEndMin.Items.Clear();
        for (int i = 0; i < 60; i++)
        {
            ddlOperationStartMin.Items.Add(i.ToString("00"));
            ddlOperationEndMin.Items.Add(i.ToString("00"));
        }
        ddlOperationStartMin.SelectedIndex = 0;
        ddlOperationEndMin.SelectedIndex = 59;
        ddlOperationStartSec.Items.Clear();
        ddlOperationEndSec.Items.Clear();
        for (int i = 0; i < 60; i++)
        {
            ddlOperationStartSec.Items.Add(i.ToString("00"));
            ddlOperationEndSec.Items.Add(i.ToString("00"));
        }
        ddlOperationStartSec.SelectedIndex = 0;
        ddlOperationEndSec.SelectedIndex = 59;
    }
    /// <summary>
    /// 构造查询操作
    /// </summary>
    private string makeplquerycondition()
    {
        string username=txtUsername.Text.Trim();
        string timestart;
        // a day past the end of the month is the month's last day
        timestart = ddlOperationStartYear.SelectedValue + "-" + ddlOperationStartMonth.SelectedValue + "-" + Math.Min(int.Parse(ddlOperationStartDay.SelectedValue), DateTime.DaysInMonth(int.Parse(ddlOperationStartYear.SelectedValue), int.Parse(ddlOperationStartMonth.SelectedValue))).ToString("00");
        string hourstart;
        hourstart = ddlOperationStartHour.SelectedValue + ":" + ddlOperationStartMin.SelectedValue + ":" + ddlOperationStartSec.SelectedValue;
        string timeend;
        // For example, an end date of 2024-02-31 gives Math.Min(31, DaysInMonth(2024, 2) = 29),
        // which produces "2024-02-29".
        timeend = ddlOperationEndYear.SelectedValue + "-" + ddlOperationEndMonth.SelectedValue + "-" + Math.Min(int.Parse(ddlOperationEndDay.SelectedValue), DateTime.DaysInMonth(int.Parse(ddlOperationEndYear.SelectedValue), int.Parse(ddlOperationEndMonth.SelectedValue))).ToString("00");
        string hourend;
        hourend = ddlOperationEndHour.SelectedValue + ":" + ddlOperationEndMin.SelectedValue + ":" + ddlOperationEndSec.SelectedValue;
        string sqlstr;
        sqlstr = "select * from pllist where 1=1";
        // Both bounds are inclusive and are wrapped in # delimiters. For example, the default
        // range on 5 March 2024 gives pl_time >= #2024-03-05 00:00:00# and pl_time <= #2024-03-05
        // 23:59:59#.
        sqlstr = sqlstr + " and pl_time >= #" + timestart + " " + hourstart + "# and pl_time <= #" + timeend + " " + hourend + "# ";
        // An empty or whitespace-only username adds no user filter.
        if (!username.Equals("")) 
        {
            // Single quotes are doubled so the name stays inside the string literal. For example,
            // O'Neil becomes 'O''Neil'.
            sqlstr = sqlstr + " and username = '" + username.Replace("'", "''") + "'" ; 
        }
        sqlstr += " order by pl_time desc";
        return sqlstr;
    }

    private void showresulte()
    {
        Bindpllist(makeplquerycondition());
    }
    private void showall()
    {
        Bindpllist("select * from pllist order by pl_time desc");
    }
    private void showtodaylist()
    {
        string sqlstr;
        // Unlike the filtered query, these bounds are quoted strings, and the date is taken from
        // the clock rather than from the dropdowns.
        sqlstr = "select * from pllist where pl_time >= '" + DateTime.Now.ToString("yyyy-MM-dd") + " 00:00:00' and pl_time<= '" + DateTime.Now.ToString("yyyy-MM-dd") + " 23:59:59'";
        sqlstr +=" order by pl_time desc";
        Bindpllist(sqlstr);
    }

    /// <summary>
    /// 绑定播出单操作记录列表
    /// </summary>
    private void Bindpllist(string sql)
    {
        try
        {
            DataView pllist = Playlog.getplaylogdata(sql);
            int recordcount = 0;
            // If the fetch returns null, the grid is left unchanged and the label still reports 0.
            if (pllist != null)
            {
                if (pllist.Count > 0)
                {
                    grdPlaylogList.DataSource = pllist;
                    // The data keys are set only when there are rows to bind.
                    grdPlaylogList.DataKeyNames = new string[] { "op_id" };
                    grdPlaylogList.DataBind();
                    recordcount = pllist.Count;
                }
                else
                {
                    // With no rows, a blank row is added to the underlying table so the grid
                    // renders one row. That row's cells are then merged into a single cell
                    // spanning all columns, which shows the no-record message, and recordcount
                    // stays 0.
                    pllist.Table.Rows.Add(pllist.Table.NewRow());
                    grdPlaylogList.DataSource = pllist;
                    grdPlaylogList.DataBind();
                    int columncount = grdPlaylogList.Rows[0].Cells.Count;
                    grdPlaylogList.Rows[0].Cells.Clear();
                    grdPlaylogList.Rows[0].Cells.Add(new TableCell());
                    grdPlaylogList.Rows[0].Cells[0].ColumnSpan = columncount;
                    grdPlaylogList.Rows[0].Cells[0].Text = Language.SetStringLanguage("Msg_NoRecord");
                }
                // Each new query goes back to the first page and clears any selected row.
                if (grdPlaylogList.PageCount > 0)
                {
                    grdPlaylogList.PageIndex = 0;
                    grdPlaylogList.SelectedIndex = -1;
                }
            }
            // The count is the number of rows in the view, not the number of rows on the current
            // grid page.
            lblShowMessage.Text = recordcount.ToString() + " " + Language.SetStringLanguage("Msg_RecordFound");
        }

        catch (MyException ex)
        {
            // Only MyException is handled here. Any other exception type propagates out of the
            // page.
            Debug.ShowError(ex);
        }
    }



    #region 事件处理

    protected void btnShowResult_Click(object sender, EventArgs e)
    {
        // Applies the time range and the username filter.
        showresulte();
    }
    protected void btnRefresh_Click(object sender, EventArgs e)
    {
        // Lists every record, newest first, with no time or user filter.
        showall();
    }
    #endregion
    #region 属性
    /// <summary>
    /// 用户配置对象
    /// </summary>
    protected System.Web.Profile.DefaultProfile Profile
    {
        get
        {

            // Casts the request's profile to DefaultProfile. The cast fails if the context holds a
            // different profile type.
            return (System.Web.Profile.DefaultProfile)this.Context.Profile;
        }
    }
    /// <summary>
    /// 应用程序对象
    /// </summary>
    protected ASP.global_asax ApplicationInstance
    {
        get
        {
            // Casts the running application object to the site's global_asax class.
            return (ASP.global_asax)this.Context.ApplicationInstance;
        }
    }
    #endregion
}
