/*
 * Drives the login page through the test browser and checks what follows a login: the record
 * listing, refusal messages, account expiry, the recorder files that any login needs, language
 * switching, the site list, the saved SQL Server choice and logout cleanup. Tests seed or change
 * accounts, database rows and site files through Site, and use a finally block where a change
 * would leak into later tests. The "site" collection makes these classes run one at a time, and
 * these shared changes depend on that. The static Rows, Channels and Times helpers read the record
 * grid and are reused by the other test classes.
 */
using Xunit;

[Collection("site")]
public class LoginTests
{
    private readonly Site site;
    public LoginTests(Site site) { this.site = site; }

    /// <summary>
    /// Replaces the named account with a fresh row whose password is pw. The delete runs first so
    /// that a rerun finds no row with the same name. channels is a range list, date1 and t1 control
    /// expiry as the expiry test shows, and queryTime bounds the record times the account may see.
    /// </summary>
    private void Account(string name, string channels, string date1, string t1, string queryTime) =>
        site.Sql("mdr/SecurityV1.mdb", $"delete from SysAccount where Username = '{name}'; insert into SysAccount values " +
            $"('{name}', 'pw', '{channels}', '', '', 'N', '', '{date1}', '{t1}', '{queryTime}', '', 'Y', 'N', 0, 'Y', 'Y')");

    [Fact]
    public void LogsInAndListsTheRecords()
    {
        var browser = new Browser(site).Login("admin", "admin");
        Assert.EndsWith("/Default.aspx", browser.Address);
        Assert.Contains("record(s) found", browser.Text("lblShowMessage"));
        // 09:23:28 is the earliest of today's seeded records, so finding it shows that the listing
        // reaches back to the start of the day.
        Assert.Contains("09:23:28", Times(browser));
    }

    [Fact]
    public void WrongPasswordIsRefused()
    {
        var browser = new Browser(site).Login("admin", "wrong");
        Assert.EndsWith("/Login.aspx", browser.Address);
        Assert.Equal("Wrong user name or password.", browser.Text("lblMessage"));
    }

    [Fact]
    public void ExpiryIsADateOrANumberOfDays()
    {
        // Four accounts cover the cases: t1 as a past end date, as 30 days from a past start, as
        // 30 days from today, and as 30 days from a start two days ahead. Only the third gets in.
        string today = DateTime.Now.ToString("yyyy-MM-dd");
        Account("expired", "", "2020-01-01", "2020-12-31", "");
        Assert.Equal("This account has expired.", new Browser(site).Login("expired", "pw").Text("lblMessage"));
        Account("expireddays", "", "2020-01-01", "30", "");
        Assert.Equal("This account has expired.", new Browser(site).Login("expireddays", "pw").Text("lblMessage"));
        Account("validdays", "", today, "30", "");
        Assert.EndsWith("/Default.aspx", new Browser(site).Login("validdays", "pw").Address);
        // A start that is still in the future gets the same expired message.
        Account("notyet", "", DateTime.Now.AddDays(2).ToString("yyyy-MM-dd"), "30", "");
        Assert.Equal("This account has expired.", new Browser(site).Login("notyet", "pw").Text("lblMessage"));
    }

    [Fact]
    public void WithoutTheRecorderFilesTheLoginIsNotPermitted()
    {
        // rcdmark.mk must exist and mdr.cfg must hold the right text for any login to pass. Each
        // case below breaks one of them.
        string mark = site.SitePath("mdr", "rcdmark.mk"), cfg = site.SitePath("mdr", "mdr.cfg");
        try
        {
            File.Move(mark, mark + ".away");
            Assert.Equal("Operation Not Permitted.", new Browser(site).Login("admin", "admin").Text("lblMessage"));
            File.Move(mark + ".away", mark);
            // With the marker back, a config holding other text than the one restored below is
            // still refused, and so is an empty config.
            File.WriteAllText(cfg, "card PCI1908");
            Assert.Equal("Operation Not Permitted.", new Browser(site).Login("admin", "admin").Text("lblMessage"));
            File.WriteAllText(cfg, "");
            Assert.Equal("Operation Not Permitted.", new Browser(site).Login("admin", "admin").Text("lblMessage"));
        }
        finally
        {
            // Moves the marker back only if it is still away, then writes the config text the rest
            // of the suite logs in with.
            if (File.Exists(mark + ".away")) File.Move(mark + ".away", mark);
            File.WriteAllText(cfg, "recorder");
        }
    }

    [Fact]
    public void ChoosingALanguageTranslatesThePage()
    {
        var browser = new Browser(site).Get("Login.aspx");
        Assert.Equal("Login", browser.Page.GetElementById("btnLogin").GetAttribute("value"));
        // Changing the list posts the page back, and the button and the prompt change with each
        // choice.
        browser.Event("ddlLanguage", "", ("ddlLanguage", "CHS"));
        Assert.Equal("登录", browser.Page.GetElementById("btnLogin").GetAttribute("value"));
        Assert.StartsWith("请", browser.Text("lblMessage"));
        browser.Event("ddlLanguage", "", ("ddlLanguage", "CHT"));
        Assert.Equal("登錄", browser.Page.GetElementById("btnLogin").GetAttribute("value"));
        browser.Event("ddlLanguage", "", ("ddlLanguage", "FRE"));
        Assert.Equal("Connexion", browser.Page.GetElementById("btnLogin").GetAttribute("value"));
        Assert.Equal("Système d’enregistrement des appels  1.00A56", browser.Text("lblSystemName"));
        // The French choice stays in effect for the failed login that follows.
        browser.Post("btnLogin", ("txtUserName", "admin"), ("txtPassword", "wrong"));
        Assert.Equal("Nom d’utilisateur ou mot de passe incorrect.", browser.Text("lblMessage"));
    }

    [Fact]
    public void TheSiteListRedirectsToTheChosenSite()
    {
        // The new entry points back at this site's error page, so following it needs no other
        // server. The finally deletes it by name.
        site.Sql("WebParas.mdb", $"insert into ServerList values ('This one', '{site.Url}ErrPage.aspx?message=arrived', '')");
        try
        {
            var browser = new Browser(site).Get("Login.aspx");
            var names = browser.Page.GetElementById("ddlServerList").Children.Select(o => o.TextContent);
            // The two seeded entries come first, and the added one comes last.
            Assert.Equal(new[] { "Local recorder", "Branch office", "This one" }, names);
            browser.Event("ddlServerList", "", ("ddlServerList", site.Url + "ErrPage.aspx?message=arrived"));
            Assert.Equal("arrived", browser.Text("lblShowMessage"));
        }
        finally { site.Sql("WebParas.mdb", "delete from ServerList where WebName = 'This one'"); }
    }

    [Fact]
    public void TheSqlServerBoxIsSavedByALogin()
    {
        // A failed login with the box ticked still leaves 0 stored, so only a successful login
        // saves the flag.
        var browser = new Browser(site).Get("Login.aspx").Post("btnLogin", ("txtUserName", "admin"), ("txtPassword", "wrong"), ("chkUseSQLServer", "on"));
        Assert.Equal("0", site.Sql("WebParas.mdb", "select UseSQLServerDatabse from WebMisc"));
        browser.Get("Login.aspx").Post("btnLogin", ("txtUserName", "admin"), ("txtPassword", "admin"), ("chkUseSQLServer", "on"));
        Assert.Equal("1", site.Sql("WebParas.mdb", "select UseSQLServerDatabse from WebMisc"));
        Assert.EndsWith("/Default.aspx", browser.Address);
        // Passing null for the box stores 0 again, which also resets the shared setting for later
        // tests.
        new Browser(site).Get("Login.aspx").Post("btnLogin", ("txtUserName", "admin"), ("txtPassword", "admin"), ("chkUseSQLServer", null));
        Assert.Equal("0", site.Sql("WebParas.mdb", "select UseSQLServerDatabse from WebMisc"));
    }

    [Fact]
    public void BothLanguagePacksLoadFromTheirOwnFiles()
    {
        string lan = site.SitePath("Language.lan");
        // The apostrophe is doubled inside the SQL literal. The finally puts back the usual text.
        site.Sql("USER.lan", "update Language set USR = 'Pas d''enregistrement.' where LanguageID = 'Msg_NoData'");
        try
        {
            // the main pack is found missing once and read again
            File.Move(lan, lan + ".away");
            // The inner finally returns the file whether or not Restart throws.
            try { site.Restart(); }
            finally { File.Move(lan + ".away", lan); }
            var browser = new Browser(site).Get("Login.aspx").Event("ddlLanguage", "", ("ddlLanguage", "CHS"));
            Assert.Equal("登录", browser.Page.GetElementById("btnLogin").GetAttribute("value"));
            // a translation with an apostrophe stays whole in a message box
            browser.Event("ddlLanguage", "", ("ddlLanguage", "FRE")).Post("btnLogin", ("txtUserName", "admin"), ("txtPassword", "admin"));
            // Searching a year with no records and exporting the empty list raises the no-data
            // text as an alert, and that text must keep its apostrophe.
            browser.Post("btnShowResult", ("ddlRecordStartYear", "2025"), ("ddlRecordEndYear", "2025")).Post("btnExportExcel");
            Assert.Equal("Pas d'enregistrement.", browser.Alert());
        }
        finally { site.Sql("USER.lan", "update Language set USR = 'Aucune donnée.' where LanguageID = 'Msg_NoData'"); }
    }

    [Fact]
    public void AccountChannelRangesAndDateLimitsHold()
    {
        // 1-2;4 gives channels 1, 2 and 4, shown two-digit. Distinct and OrderBy ignore order and
        // repeats.
        Account("ranges", "1-2;4", "", "", "");
        var channels = Channels(new Browser(site).Login("ranges", "pw"));
        Assert.Equal(new[] { "01", "02", "04" }, channels.Distinct().OrderBy(c => c));
        string today = DateTime.Now.ToString("yyyy-MM-dd");
        // Two times joined by a semicolon bound what the account sees: from 11:00:00 to 13:30:00,
        // which leaves 11:00, 12:00 and 13:00.
        Account("dated", "", "", "", $"{today} 11:00:00;{today} 13:30:00");
        var browser = new Browser(site).Login("dated", "pw");
        Assert.Equal(new[] { "11:00:00", "12:00:00", "13:00:00" }, Times(browser).OrderBy(t => t));
    }

    /// <summary>The cells of the record grid's rows (header, pager and "no record" rows left out).</summary>
    public static List<string[]> Rows(Browser browser) =>
        browser.Page.QuerySelectorAll("#grdRecord tr").Skip(1).Where(r => r.Children.Length == 12)
            .Select(r => r.Children.Select(c => c.TextContent.Trim()).ToArray()).ToList();

    /// <summary>
    /// Cell 1 of a row is the channel.
    /// </summary>
    public static List<string> Channels(Browser browser) => Rows(browser).Select(r => r[1]).ToList();

    /// <summary>
    /// Cell 4 holds yyyy-MM-dd HH:mm:ss. Skipping its first 11 characters, the date and the space,
    /// leaves the time, such as 09:23:28.
    /// </summary>
    public static List<string> Times(Browser browser) => Rows(browser).Select(r => r[4][11..]).ToList();

    [Fact]
    public void LogoutClearsTheFilesAndReturnsToTheLoginPage()
    {
        var browser = new Browser(site).Login("admin", "admin");
        string export = browser.Post("btnExportExcel").Opened();
        browser.Bytes(export);
        // The export address's p2 value is the file name under tmpdownload.
        string file = site.SitePath("tmpdownload", export.Split("p2=")[1]);
        Assert.True(File.Exists(file));
        browser.Event("lbtnLogout", "");
        Assert.False(File.Exists(file));
        Assert.EndsWith("/Login.aspx", browser.Address);
        // After logout, a request for Default.aspx ends up back on the login page.
        Assert.Contains("Login.aspx", browser.Get("Default.aspx").Address);
        // The search SQL goes both to RunLog.txt and to the dated file under RecordRunlog.
        Assert.Contains("show data sql", File.ReadAllText(site.SitePath("RunLog.txt")));
        Assert.Contains("show data sql", File.ReadAllText(site.SitePath("RecordRunlog", $"RunLog({DateTime.Now:yyyyMMdd}).txt")));
    }
}
