/*
 * Tests the record list page: today's default listing, refresh, each search condition, paging,
 * account limits, CSV export, the channel and number reports, the buttons that open windows, and
 * the date syntax written to the run log. Rows are read with the LoginTests helpers. The seeded
 * data holds eight records of today, from 09:23:28 to 15:00:00. Tests that add rows tag them with
 * VocPath 'extra' and remove them in a finally block, so other tests still count eight.
 */
using System.Text;
using Xunit;

[Collection("site")]
public class RecordListTests
{
    private readonly Site site;
    public RecordListTests(Site site) { this.site = site; }

    /// <summary>
    /// Today's date in the yyyy-MM-dd form that the grid and the SQL use.
    /// </summary>
    private static readonly string Today = DateTime.Now.ToString("yyyy-MM-dd");

    /// <summary>Adds n records of channel 01 today, at 08:00, 08:01, ...; returns what removes them.</summary>
    private string AddRecords(int n)
    {
        // For n = 25, names run from day+080000 to day+082400 and times from 08:00:00 to 08:24:00.
        // Minutes come from i, so n must stay at most 60. All inserts go to Site.Sql as one
        // string.
        var sql = new StringBuilder();
        for (int i = 0; i < n; i++)
            sql.Append($"insert into record (Fullname, VocPath, chnl, type, TypeText, Duration, Time, telno, Keep) values " +
                $"('{DateTime.Now:yyyyMMdd}08{i:00}00_ch01.wav', 'extra', '01', 'IN', 'Call in', '00:00:05', '{Today} 08:{i:00}:00', '8001', 'N');");
        site.Sql("mdr/RecordV1.mdb", sql.ToString());
        return "delete from record where VocPath = 'extra'";
    }

    [Fact]
    public void OpeningListsTodaysRecords()
    {
        var browser = new Browser(site).Login("admin", "admin");
        var rows = LoginTests.Rows(browser);
        // rows[7] is the oldest, the 09:23:28 record, with all 12 cells. Its first cell shows >.
        Assert.Equal(8, rows.Count);
        Assert.All(rows, r => Assert.StartsWith(Today, r[4]));
        Assert.Equal(new[] { ">", "01", "8001", "", Today + " 09:23:28", "00:01:30", "Call in", "alice", "11", "Sales", "N", "" }, rows[7]);
        Assert.Equal("8 record(s) found.", browser.Text("lblShowMessage"));
    }

    [Fact]
    public void RefreshListsTheNewest20OfToday()
    {
        // 25 added plus 8 seeded make 33 records today. Refresh lists 20, and the newest,
        // 15:00:00, comes first.
        string remove = AddRecords(25);
        try
        {
            var browser = new Browser(site).Login("admin", "admin").Post("btnRefresh");
            Assert.Equal("20 record(s) found.", browser.Text("lblShowMessage"));
            Assert.Equal("15:00:00", LoginTests.Times(browser)[0]);
        }
        finally { site.Sql("mdr/RecordV1.mdb", remove); }
    }

    [Theory]
    [InlineData("09:23:28 09:30:15 11:00:00 12:00:00 13:00:00 15:00:00", "txtChannel", "1-2;4")]
    [InlineData("09:30:15 13:00:00", "txtExt", "12,14")]
    [InlineData("12:00:00", "txtExt", "null")]
    [InlineData("10:10:10 14:00:00", "ddlChannelNumber", "8003")]
    [InlineData("12:00:00", "txtDialNumber", "0005")]
    [InlineData("10:10:10 14:00:00", "txtUserName", "aro")]
    [InlineData("10:10:10 12:00:00 13:00:00 14:00:00", "txtDepartment", "Serv")]
    [InlineData("09:30:15", "txtNote", "back")]
    [InlineData("10:10:10 11:00:00 12:00:00", "ddlRecordStartHour", "10", "ddlRecordEndHour", "12", "ddlRecordEndMin", "30")]
    [InlineData("", "ddlRecordStartYear", "2025", "ddlRecordEndYear", "2025")]
    [InlineData("09:23:28 11:00:00", "ddlCompare", ">=", "ddlDurationMin", "01")]
    [InlineData("13:00:00 14:00:00", "ddlCompare", "<=", "ddlDurationSec", "15")]
    [InlineData("10:10:10", "ddlCompare", "=", "ddlDurationSec", "20")]
    [InlineData("10:10:10", "chkCallIn", null, "chkCallOut", null, "chkAudio", null)]
    [InlineData("", "chkCallIn", null, "chkCallOut", null, "chkNoAnswer", null, "chkAudio", null)]
    [InlineData("09:30:15", "chkNormalRecord", null)]
    [InlineData("09:23:28 10:10:10 11:00:00 12:00:00 13:00:00 14:00:00 15:00:00", "chkImportRecord", null)]
    [InlineData("09:23:28 11:00:00", "txtChannel", "1", "ddlCompare", ">=", "ddlDurationMin", "01", "chkAudio", null)]
    public void SearchAppliesEachCondition(string times, params string[] fields)
    {
        // Chunk(2) pairs the flat list, so ddlCompare, >=, ddlDurationMin, 01 becomes two fields.
        // The checkboxes are given null values.
        var changes = fields.Chunk(2).Select(f => (f[0], f[1])).ToArray();
        var browser = new Browser(site).Login("admin", "admin").Post("btnShowResult", changes);
        // The sorted times joined by spaces must equal the expected string, where an empty string
        // means no rows.
        Assert.Equal(times, string.Join(" ", LoginTests.Times(browser).OrderBy(t => t)));
        if (times == "")
        {
            Assert.Equal("0 record(s) found.", browser.Text("lblShowMessage"));
            // Row 1, after the header, then holds the No record. text.
            Assert.Equal("No record.", browser.Page.QuerySelectorAll("#grdRecord tr")[1].TextContent.Trim());
        }
    }

    [Fact]
    public void PagingRerunsTheSearch()
    {
        string remove = AddRecords(25);
        try
        {
            // Channel 1 matches the 25 added rows and 3 seeded ones, 28 in all. With 20 on page 1,
            // page 2 holds the last 8, all on channel 01, which shows the filter runs again.
            var browser = new Browser(site).Login("admin", "admin").Post("btnShowResult", ("txtChannel", "1"));
            Assert.Equal("28 record(s) found.", browser.Text("lblShowMessage"));
            browser.Event("grdRecord", "Page$2");
            Assert.Equal(8, LoginTests.Channels(browser).Count);
            Assert.All(LoginTests.Channels(browser), c => Assert.Equal("01", c));
        }
        finally { site.Sql("mdr/RecordV1.mdb", remove); }
    }

    [Fact]
    public void TheAccountLimitsHoldInEveryList()
    {
        // The user account sees three records. The limits hold again after refresh, after a search
        // for channels 1 to 4, in the export, in the channel number list and on the server list
        // button.
        var browser = new Browser(site).Login("user", "1234");
        Assert.Equal(new[] { "09:23:28", "11:00:00", "15:00:00" }, LoginTests.Times(browser).OrderBy(t => t));
        browser.Post("btnRefresh");
        Assert.Equal(3, LoginTests.Times(browser).Count);
        browser.Post("btnShowResult", ("txtChannel", "1-4"));
        Assert.Equal(new[] { "01", "01", "01" }, LoginTests.Channels(browser));
        string csv = Encoding.UTF8.GetString(browser.Post("btnExportExcel").Bytes(browser.Opened()));
        // Four lines: the header and the three records.
        Assert.Equal(4, csv.Trim().Split('\n').Length);
        Assert.DoesNotContain("Call out", csv);
        Assert.Equal(new[] { "8001" }, browser.Page.GetElementById("ddlChannelNumber").Children.Select(o => o.TextContent).Where(t => t != ""));
        browser.Post("btnEditServerList");
        Assert.Equal("only the web-admin have permission to access this page", browser.Text("lblShowMessage"));
    }

    [Fact]
    public void ExportWritesTheListedRecordsAsCsv()
    {
        string record = $"where fullname = '{DateTime.Now:yyyyMMdd}093015_ch02.mp3'";
        // The remark gets a comma and quotes. It is put back once the export file exists but
        // before that file is read.
        site.Sql("mdr/RecordV1.mdb", "update record set remark = 'call back, \"soon\"' " + record);
        var browser = new Browser(site).Login("admin", "admin").Post("btnShowResult", ("txtChannel", "2"));
        string url = browser.Post("btnExportExcel").Opened();
        site.Sql("mdr/RecordV1.mdb", "update record set remark = 'call back' " + record);
        Assert.StartsWith("MyTmpPage.aspx?p1=c003&p2=RecordData", url);
        // A leading byte order mark and the line ends are trimmed, leaving a header and two
        // channel 02 records.
        var lines = Encoding.UTF8.GetString(browser.Bytes(url)).TrimStart('\uFEFF').Trim().Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
        Assert.Equal("Channel,Channel number,Dial number,Time,Duration,Call type,User name,Extension,Department,Important,Remark", lines[0]);
        Assert.Equal(3, lines.Length);
        // A remark holding a comma is quoted, and its inner quotes are doubled.
        Assert.EndsWith(",00:00:45,Call out,bob,12,Sales,Y,\"call back, \"\"soon\"\"\"", lines[2]);
        Assert.StartsWith("02,8002,13900000002,", lines[2]);
    }

    /// <summary>
    /// Parses a report page and returns the cell texts of each row.
    /// </summary>
    private static List<string[]> Table(byte[] html) =>
        new AngleSharp.Html.Parser.HtmlParser().ParseDocument(Encoding.UTF8.GetString(html)).QuerySelectorAll("tr")
            .Select(r => r.Children.Select(c => c.TextContent).ToArray()).ToList();

    [Fact]
    public void ChannelReportCountsAndTotalsPerChannel()
    {
        var browser = new Browser(site).Login("admin", "admin").Post("btnShowResult", ("txtChannel", "1-2"));
        string url = browser.Post("btnGetChannelReport").Opened();
        Assert.StartsWith("MyTmpPage.aspx?p1=c003&p2=ChannelReport", url);
        var rows = Table(browser.Bytes(url));
        Assert.Equal(new[] { "Channel", "Channel number", "Count", "Duration", "Remark" }, rows[0]);
        // Per-channel totals add up: 00:03:55 plus 00:01:15 gives 00:05:10, over 3 + 2 records.
        // rows[3] is not checked.
        Assert.Equal(new[] { "01", "8001", "3", "00:03:55", "" }, rows[1]);
        Assert.Equal(new[] { "02", "8002", "2", "00:01:15", "" }, rows[2]);
        Assert.Equal(new[] { "Total", "", "5", "00:05:10", "" }, rows[4]);
    }

    [Fact]
    public void NumberReportCountsAndTotalsPerNumber()
    {
        var browser = new Browser(site).Login("admin", "admin").Post("btnShowResult", ("txtChannel", "2-4"));
        string url = browser.Post("btnGetNumberReport").Opened();
        Assert.StartsWith("MyTmpPage.aspx?p1=c003&p2=NumberReport", url);
        var rows = Table(browser.Bytes(url));
        Assert.Equal(new[] { "Channel number", "Channel", "Count", "Duration", "Remark" }, rows[0]);
        // the record without a number (channel 04) is counted with the number that follows it
        Assert.Equal(new[] { "8002", "02", "3", "00:01:25", "" }, rows[1]);
        Assert.Equal(new[] { "8003", "03", "2", "00:00:35", "" }, rows[2]);
        // 00:01:25 plus 00:00:35 gives 00:02:00, over 3 + 2 records.
        Assert.Equal(new[] { "Total", "", "5", "00:02:00", "" }, rows[4]);
    }

    [Fact]
    public void ButtonsOpenTheirWindows()
    {
        var browser = new Browser(site).Login("admin", "admin");
        Assert.Equal("UpdatePassword.aspx", browser.Post("btnChangePassword").Opened());
        Assert.Equal("ServerManager.aspx", browser.Post("btnEditServerList").Opened());
        Assert.Equal("ChannelStatus.aspx?rcdname=refreshme", browser.Post("btnChannelState").Opened());
        // The plain 15:00:00 record opens RecordPlayer.aspx, and the encrypted 14:00:00 one opens
        // RecordPlayer1.aspx.
        Assert.Equal($"RecordPlayer.aspx?fullname={DateTime.Now:yyyyMMdd}150000_ch01.wav", browser.Event("grdRecord", "Select$0").Opened());
        Assert.Equal($"RecordPlayer1.aspx?fullname={DateTime.Now:yyyyMMdd}140000_ch03E.wav", browser.Event("grdRecord", "Select$1").Opened());
    }

    [Fact]
    public void DatesAreWrittenInTheDialectOfTheDatabase()
    {
        // This session logs in before the switch. A second login turns SQL Server use on, this
        // session then searches, and the finally turns it off again for later tests.
        var browser = new Browser(site).Login("admin", "admin");
        try
        {
            new Browser(site).Get("Login.aspx").Post("btnLogin", ("txtUserName", "admin"), ("txtPassword", "admin"), ("chkUseSQLServer", "on"));
            browser.Post("btnShowResult");
        }
        finally
        {
            new Browser(site).Get("Login.aspx").Post("btnLogin", ("txtUserName", "admin"), ("txtPassword", "admin"), ("chkUseSQLServer", null));
        }
        string log = File.ReadAllText(site.SitePath("RunLog.txt"));
        // The log holds the day's range twice, once delimited by # and once by quotes.
        Assert.Contains($"[time] between #{Today} 00:00:00# and #{Today} 23:59:59#", log);
        Assert.Contains($"[time] between '{Today} 00:00:00' and '{Today} 23:59:59'", log);
    }
}
