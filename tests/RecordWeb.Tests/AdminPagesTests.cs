/*
 * End-to-end tests of the administration pages and two public endpoints. They run through a
 * Browser that logs in and posts forms against a Site shared by the "site" collection. Each test
 * seeds or changes rows in the site's .mdb databases or files, then checks the rendered HTML,
 * messages or XML. Anything other tests read is put back, several times in finally blocks. The
 * checks cover password change validation, the server list grid, site settings, the play log
 * search, recorder status and the data service.
 */
using System.Xml.Linq;
using Xunit;

[Collection("site")]
public class AdminPagesTests
{
    private readonly Site site;
    public AdminPagesTests(Site site) { this.site = site; }

    /// <summary>
    /// Today's date as yyyy-MM-dd, computed once for the class; it seeds and matches the play log
    /// rows.
    /// </summary>
    private static readonly string Today = DateTime.Now.ToString("yyyy-MM-dd");

    [Fact]
    public void ChangePasswordChecksEachInput()
    {
        // Recreates the pw account with password "old" so each run starts from the same row.
        site.Sql("mdr/SecurityV1.mdb", "delete from SysAccount where Username = 'pw'; insert into SysAccount (Username, Password, S1) values ('pw', 'old', '')");
        var page = new Browser(site).Login("admin", "admin").Get("UpdatePassword.aspx");
        (string, string) Field(string name, string value) => (name, value);
        page.Post("btnUpdate", Field("txtPassword", "old"), Field("txtNewPassword", "new"), Field("txtRepeatNewPassword", "new"));
        Assert.Equal("* Please enter the user name.", page.Text("lblMsg1"));
        page.Post("btnUpdate", Field("txtUserName", "pw"), Field("txtNewPassword", "new"), Field("txtRepeatNewPassword", "new"));
        Assert.Equal("* Please enter the password.", page.Text("lblMsg2"));
        page.Post("btnUpdate", Field("txtUserName", "pw"), Field("txtPassword", "bad"), Field("txtNewPassword", "new"), Field("txtRepeatNewPassword", "new"));
        Assert.Equal("* Wrong user name or password.", page.Text("lblMsg2"));
        page.Post("btnUpdate", Field("txtUserName", "pw"), Field("txtPassword", "old"));
        Assert.Equal("* The new password can not be empty.", page.Text("lblMsg3"));
        page.Post("btnUpdate", Field("txtUserName", "pw"), Field("txtPassword", "old"), Field("txtNewPassword", "new"), Field("txtRepeatNewPassword", "other"));
        Assert.Equal("* The repeated password is different.", page.Text("lblMsg4"));
        // None of the refused posts changed the stored password.
        Assert.Equal("old", site.Sql("mdr/SecurityV1.mdb", "select Password from SysAccount where Username = 'pw'"));
        page.Post("btnUpdate", Field("txtUserName", "pw"), Field("txtPassword", "old"), Field("txtNewPassword", "new"), Field("txtRepeatNewPassword", "new"));
        Assert.Contains("alert('Done.')", page.Html);
        Assert.Equal("new", site.Sql("mdr/SecurityV1.mdb", "select Password from SysAccount where Username = 'pw'"));
    }

    /// <summary>
    /// Text of the first three cells of each grid row after the header, cells joined by "|" and
    /// rows by ";".
    /// </summary>
    private static string Sites(Browser page) =>
        string.Join(";", page.Page.QuerySelectorAll("#grdServerList tr").Skip(1).Select(r => string.Join("|", r.Children.Take(3).Select(c => c.TextContent.Trim()))));

    [Fact]
    public void ServerManagerAddsEditsDeletesAndOpensSites()
    {
        var page = new Browser(site).Login("admin", "admin").Get("ServerManager.aspx");
        // Starts from the one site the test data holds.
        Assert.Equal("Branch office|http://branch-office.example/Login.aspx|recorder of the branch office", Sites(page));
        page.Post("btnAddNewWebSite", ("txtWebName", "North"), ("txtWebAddress", ""));
        Assert.Equal("Name and address can not be empty.", page.Text("lblShowMessage"));
        page.Post("btnAddNewWebSite", ("txtWebName", "Branch office"), ("txtWebAddress", "http://other.example/"));
        Assert.Equal("A site of this name exists already.", page.Text("lblShowMessage"));
        page.Post("btnAddNewWebSite", ("txtWebName", "North"), ("txtWebAddress", "http://north.example/"), ("txtNote", "n"));
        Assert.Equal("Branch office|http://branch-office.example/Login.aspx|recorder of the branch office;North|http://north.example/|n", Sites(page));
        // renaming to a name in use is refused
        page.Event("grdServerList", "Edit$1");
        // The name of the edit row's first text box, with "ctl00" removed, is the prefix of that
        // row's controls: ctl00 name, ctl01 address, ctl02 note and ctl03 the control whose
        // postback saves the row.
        string row = page.Page.QuerySelector("#grdServerList input[type=text]").GetAttribute("name").Replace("ctl00", "");
        // Renaming the second row to the existing "Branch office" is refused, so the row keeps
        // North.
        page.Event(row + "ctl03", "", (row + "ctl00", "Branch office"), (row + "ctl01", "http://north2.example/"));
        Assert.Contains("North|http://north.example/|n", Sites(page));
        page.Event("grdServerList", "Edit$1");
        page.Event(row + "ctl03", "", (row + "ctl00", "South"), (row + "ctl01", "http://south.example/"), (row + "ctl02", "s"));
        Assert.Equal("Branch office|http://branch-office.example/Login.aspx|recorder of the branch office;South|http://south.example/|s", Sites(page));
        // The OpenWebSite command of a row answers with a script that opens its address.
        Assert.Contains("window.open('http://south.example/');", page.Event("grdServerList", "OpenWebSite$1").Html);
        page.Event("grdServerList", "Delete$1");
        Assert.Equal("Branch office|http://branch-office.example/Login.aspx|recorder of the branch office", Sites(page));
        // The delete reached the database, not only the grid.
        Assert.Equal("1", site.Sql("WebParas.mdb", "select count(*) from ServerList"));
    }

    [Fact]
    public void ServerManagerSavesTheSiteSettings()
    {
        var page = new Browser(site).Login("admin", "admin").Get("ServerManager.aspx");
        // The finally block puts back the default site name, empty database settings and an empty
        // backup folder, so later tests and logins see them.
        try
        {
            page.Post("btnSave", ("txtLocalSiteName", "Head office"));
            // A new, logged-out browser shows the saved name as the first site in the login page
            // list.
            Assert.Equal("Head office", new Browser(site).Get("Login.aspx").Page.QuerySelector("#ddlServerList option").TextContent);
            page.Post("btnSaveSQLServerSettings", ("chkUseSQLServer", null), ("txtSQLServerAddress", "db.example"), ("txtSQLServerDatabaseName", "records"),
                ("txtSQLServerUserName", "sa"), ("txtSQLServerPassword", "secret"));
            var row = site.Sql("WebParas.mdb", "select LocalSiteName, UseSQLServerDatabse, SQLServerAddress, SQLServerDatabaseName, SQLServerUserName, SQLServerPassword from WebMisc").Split('|');
            // row[..5] is the first five columns; posting the check box with null leaves
            // UseSQLServerDatabse at 0.
            Assert.Equal(new[] { "Head office", "0", "db.example", "records", "sa" }, row[..5]);
            // The password is stored as 16 upper-case hex digits rather than as typed, yet the
            // settings page shows "secret" again when reloaded.
            Assert.Matches("^[0-9A-F]{16}$", row[5]);
            Assert.Equal("secret", new Browser(site).Login("admin", "admin").Get("ServerManager.aspx").Page.GetElementById("txtSQLServerPassword").GetAttribute("value"));
            page.Post("btnSaveBackupDir", ("txtBackupDirectory", "/srv/backup"));
            Assert.Equal("/srv/backup", site.Sql("WebParas.mdb", "select backupdirectory from WebMisc"));
        }
        finally
        {
            page.Post("btnSave", ("txtLocalSiteName", "Local recorder"));
            page.Post("btnSaveSQLServerSettings", ("chkUseSQLServer", null), ("txtSQLServerAddress", ""), ("txtSQLServerDatabaseName", ""),
                ("txtSQLServerUserName", ""), ("txtSQLServerPassword", ""));
            page.Post("btnSaveBackupDir", ("txtBackupDirectory", ""));
        }
    }

    [Fact]
    public void PlayLogListsTodayAllAndASearch()
    {
        string yesterday = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd");
        // Three entries on channel pl: one just after midnight today and two yesterday, at 08:00
        // and 20:00. The rows are deleted first so reruns do not add up.
        site.Sql("pl.mdb", "delete from pllist where channelid = 'pl'; insert into pllist (pl_time, username, channelid) values " +
            $"('{Today} 00:00:01', 'alice', 'pl'), ('{yesterday} 08:00:00', 'bob', 'pl'), ('{yesterday} 20:00:00', 'bob', 'pl')");
        var page = new Browser(site).Login("admin", "admin").Get("PlayLogManager.aspx");
        // Keeps only rows of channel pl and formats each as user and time, so rows left by other
        // tests do not matter.
        List<string> Rows() => page.Page.QuerySelectorAll("#grdPlaylogList tr").Skip(1).Where(r => r.Children[2].TextContent == "pl")
            .Select(r => r.Children[1].TextContent + " " + r.Children[0].TextContent).ToList();
        // The page opens on today's entries only.
        Assert.Equal(new[] { $"alice {Today} 00:00:01" }, Rows());
        page.Post("btnRefresh");
        Assert.Equal(3, Rows().Count);
        var day = DateTime.Now.AddDays(-1);
        // Searching for bob from 12:00 yesterday, with yesterday as end day, leaves out the 08:00
        // entry.
        page.Post("btnShowResult", ("txtUsername", "bob"), ("ddlOperationStartYear", day.Year.ToString()), ("ddlOperationStartMonth", day.ToString("MM")),
            ("ddlOperationStartDay", day.ToString("dd")), ("ddlOperationStartHour", "12"), ("ddlOperationEndYear", day.Year.ToString()),
            ("ddlOperationEndMonth", day.ToString("MM")), ("ddlOperationEndDay", day.ToString("dd")));
        Assert.Equal(new[] { $"bob {yesterday} 20:00:00" }, Rows());
        // Only a user name that matches nothing is given.
        page.Post("btnShowResult", ("txtUsername", "nobody"));
        Assert.Equal("0 record(s) found.", page.Text("lblShowMessage"));
    }

    /// <summary>
    /// Fetches the recorder status XML that the channel status page loads.
    /// </summary>
    private XElement Status() => XElement.Parse(new Browser(site).Login("admin", "admin").Get("_default.aspx?rcdname=refreshme").Html);

    [Fact]
    public void ChannelStatusShowsTheRecorderRunningStaleOrAbsent()
    {
        var page = new Browser(site).Login("admin", "admin").Get("ChannelStatus.aspx?rcdname=refreshme");
        Assert.Contains("_default.aspx?rcdname=refreshme", page.Html);
        Assert.Equal(System.Net.HttpStatusCode.OK, new Browser(site).Login("admin", "admin").Get("_default.aspx").Status);
        var status = Status();
        Assert.Equal("yes", status.Element("rcd").Element("run").Value);
        // The seeded recorder reports four channels in this order, the first drawn in red.
        Assert.Equal(new[] { "recording", "ring", "idle", "open" }, status.Elements("ch").Select(c => c.Element("state").Value));
        Assert.Equal("#FF0000", status.Element("ch").Element("forecolor").Value);
        // st_web.txt begins with a 19-character "yyyy-MM-dd HH:mm:ss" time; the test rewrites only
        // that part and restores the file in finally.
        string file = site.SitePath("mdr", "st_web.txt"), running = File.ReadAllText(file);
        try
        {
            // A time four minutes old gives run "no_2" and no channels. Text that is not a time
            // gives "no_1", and a missing file gives an empty run and ch_count 0.
            File.WriteAllText(file, DateTime.Now.AddMinutes(-4).ToString("yyyy-MM-dd HH:mm:ss") + running.Substring(19));
            status = Status();
            Assert.Equal("no_2", status.Element("rcd").Element("run").Value);
            Assert.Empty(status.Elements("ch"));
            File.WriteAllText(file, "not a time" + running.Substring(19));
            Assert.Equal("no_1", Status().Element("rcd").Element("run").Value);
            File.Delete(file);
            status = Status();
            Assert.Equal("", status.Element("rcd").Element("run").Value);
            Assert.Equal("0", status.Element("rcd").Element("ch_count").Value);
        }
        finally { File.WriteAllText(file, running); }
    }

    [Fact]
    public void DataServiceAnswersTheRecordsBetweenTwoTimesWithoutLogin()
    {
        string day = DateTime.Now.ToString("yyyyMMdd");
        // The ampersand checks that the XML carries the text escaped and reads back as "R&D"; the
        // finally restores Sales before the assertions run.
        site.Sql("mdr/RecordV1.mdb", $"update record set dept = 'R&D' where fullname = '{day}093015_ch02.mp3'");
        XElement records;
        try { records = XDocument.Parse(new Browser(site).Get($"public_DataCollection.aspx?dt1={day}093000&dt2={day}120000").Html).Root; }
        finally { site.Sql("mdr/RecordV1.mdb", $"update record set dept = 'Sales' where fullname = '{day}093015_ch02.mp3'"); }
        Assert.Equal("R&D", records.Elements("record").Single(r => r.Element("filename").Value == day + "093015_ch02.mp3").Element("dept").Value);
        // Four records start between 09:30:00 and 12:00:00 today; sorted by file name, each gives
        // ch, direction, dial number and duration.
        Assert.Equal("4", records.Attribute("count").Value);
        Assert.Equal(new[] { "02|0|13900000002|45", "03|1||20", "01|1||120", "02|0|13900000005|30" },
            records.Elements("record").OrderBy(r => r.Element("filename").Value)
                .Select(r => string.Join("|", r.Element("ch").Value, r.Element("direction").Value, r.Element("dialnumber").Value, r.Element("duration").Value)));
        // A dt1 too short for the expected digits makes the service answer, without a login, with
        // the exception's message and stack trace as XML.
        var error = XElement.Parse(new Browser(site).Get("public_DataCollection.aspx?dt1=2026&dt2=20261218").Html);
        Assert.StartsWith("Index and length must refer to a location within the string.", error.Element("message").Value);
        Assert.NotEmpty(error.Element("StackTrace").Value);
    }

    [Fact]
    public void StartingTheApplicationEmptiesTheTemporaryFolders()
    {
        // Leaves a file in tmpdownload, restarts the site and expects it gone; tmpplay is only
        // checked for a file named left.WAV.
        Directory.CreateDirectory(site.SitePath("tmpdownload"));
        File.WriteAllText(site.SitePath("tmpdownload", "left.csv"), "x");
        site.Restart();
        Assert.False(File.Exists(site.SitePath("tmpplay", "left.WAV")));
        Assert.False(File.Exists(site.SitePath("tmpdownload", "left.csv")));
    }
}
