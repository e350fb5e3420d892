/*
 * Tests the record player: logging in and selecting a grid row opens a player page that plays a
 * copy of the recording placed under tmpplay. The tests compare that copy with the stored file and
 * also check the labels, the play log in pl.mdb, next and previous moves, the backup folder, file
 * layout modes, amplification, encrypted records, saved remarks, downloads and the deletion of
 * copies. Rows run newest first, so row 0 is the 15:00:00 record and row 7 the 09:23:28 one.
 * Recordings sit in per-day folders under mdr and are named with the day stamp, then the time and
 * channel.
 */
using Xunit;

[Collection("site")]
public class PlayerTests
{
    private readonly Site site;
    public PlayerTests(Site site) { this.site = site; }

    /// <summary>
    /// Computed once for the class, this yyyyMMdd stamp names today's recording folders and files.
    /// </summary>
    private static readonly string Day = DateTime.Now.ToString("yyyyMMdd");

    /// <summary>Logs in, lists today's records (newest first) and opens the player on one of them.</summary>
    private Browser Player(int row, string user = "admin", string password = "admin")
    {
        var browser = new Browser(site).Login(user, password);
        // Selecting the row yields the player's address, which is then loaded in the same session.
        return browser.Get(browser.Event("grdRecord", "Select$" + row).Opened());
    }

    private string Playing(Browser player) => player.Page.GetElementById("player").GetAttribute("src");

    /// <summary>
    /// The player's src is tmpplay// plus the file name. Dropping that prefix gives the copy's path
    /// on disk.
    /// </summary>
    private string TmpFile(Browser player) => site.SitePath("tmpplay", Playing(player).Replace("tmpplay//", ""));

    /// <summary>
    /// Reads the stored recording at mdr/folder/day/day+name, the layout that is found when no
    /// filemode.txt exists.
    /// </summary>
    private byte[] Recording(string name, string folder = "voc") => File.ReadAllBytes(site.SitePath("mdr", folder, Day, Day + name));

    /// <summary>Sets the backup folder as the administrator does, in the server manager.</summary>
    private void BackupFolder(string folder) =>
        new Browser(site).Login("admin", "admin").Get("ServerManager.aspx").Post("btnSaveBackupDir", ("txtBackupDirectory", folder));

    [Fact]
    public void PlaysTheSelectedRecordAndLogsIt()
    {
        // Counting first keeps the check valid whatever earlier tests logged.
        int logged = int.Parse(site.Sql("pl.mdb", "select count(*) from pllist"));
        var player = Player(7);
        // The copy's name is tmp, then the day, time and channel with the extension's dot dropped.
        // Only this start is fixed.
        Assert.StartsWith($"tmpplay//tmp{Day}092328_ch01wav", Playing(player));
        Assert.Equal(Recording("092328_ch01.wav"), File.ReadAllBytes(TmpFile(player)));
        Assert.Equal(new[] { "01", "IN", DateTime.Now.ToString("yyyy-MM-dd") + " 09:23:28", "00:01:30" },
            new[] { "lblChannelInfo", "lblRecordTypeInfo", "lblStartTimeInfo", "lblDurationInfo" }.Select(player.Text));
        Assert.Equal(logged + 1, int.Parse(site.Sql("pl.mdb", "select count(*) from pllist")));
        // Site.Sql returns the row's columns joined by |. The stored path joins the voc folder,
        // the day folder and the file with backslashes.
        Assert.Equal($"admin|01|8001|{site.SitePath("mdr", "voc")}\\{Day}\\{Day}092328_ch01.wav|IN|00:01:30",
            site.Sql("pl.mdb", "select username, channelid, telnumber, filepath, calltype, duration from pllist order by op_id desc limit 1"));
    }

    [Fact]
    public void NextAndPreviousWrapAroundAndDeleteThePreviousCopy()
    {
        // The 15:00:00 recording is found only through the backup folder, so that folder must be
        // set for this test. The finally clears it.
        BackupFolder(site.SitePath("mdr", "backup"));
        try
        {
            var player = Player(7);
            string first = TmpFile(player);
            // Next from the last row wraps to the newest record, and the copy of the record just
            // left is deleted.
            player.Post("btnPlayNext");
            Assert.EndsWith("15:00:00", player.Text("lblStartTimeInfo"));
            Assert.Equal(Recording("150000_ch01.wav", "backup"), File.ReadAllBytes(TmpFile(player)));
            Assert.False(File.Exists(first));
            player.Post("btnPlayPrevious");
            Assert.EndsWith("09:23:28", player.Text("lblStartTimeInfo"));
            // Previous from the newest wraps to the oldest, then moves up to 09:30:15, whose copy
            // ends in .Mp3.
            player.Post("btnPlayPrevious");
            Assert.EndsWith("09:30:15", player.Text("lblStartTimeInfo"));
            Assert.EndsWith(".Mp3", Playing(player));
        }
        finally { BackupFolder(""); }
    }

    [Fact]
    public void MissingFilesAreReportedOrSkippedByAutoPlay()
    {
        var player = Player(7);
        // Without the backup folder the 15:00:00 file is missing. The player stays on that record,
        // reports the missing file and plays nothing.
        player.Post("btnPlayNext");
        Assert.EndsWith("15:00:00", player.Text("lblStartTimeInfo"));
        Assert.Equal("The recording file was not found.", player.Text("lblShowMessage"));
        Assert.Equal("", Playing(player));
        player = Player(7);
        // With auto play on, the missing record is skipped and the encrypted 14:00:00 record opens
        // in the other player page.
        player.Post("btnPlayNext", ("chkAutoPlay", "on"));
        Assert.EndsWith("14:00:00", player.Text("lblStartTimeInfo"));
        Assert.Equal($"RecordPlayer1.aspx?fullname={Day}140000_ch03E.wav", player.Opened());
    }

    [Theory]
    [InlineData("1", "{0}")]
    [InlineData("2", "{0}/0923")]
    [InlineData("3", "0923/{0}")]
    [InlineData("4", "{0}/8001")]
    public void EachFileModeLayoutIsFound(string mode, string folder)
    {
        // {0} becomes the day, and 0923 and 8001 match the record's time and channel number. dir
        // is where the mode looks, and plain is the usual location.
        string dir = site.SitePath("mdr", "voc", string.Format(folder, Day)), file = Path.Combine(dir, Day + "092328_ch01.wav");
        string plain = site.SitePath("mdr", "voc", Day, Day + "092328_ch01.wav"), moved = plain + ".away";
        File.Move(plain, moved);
        // filemode.txt holds the mode number and a line break.
        File.WriteAllText(site.SitePath("mdr", "filemode.txt"), mode + "\r\n");
        try
        {
            // Before the copy is placed in the mode's layout, the record plays nothing, which
            // shows the usual location is not used.
            Assert.Equal("", Playing(Player(7)));
            Site.Copy(moved, file);
            Assert.Equal(File.ReadAllBytes(moved), File.ReadAllBytes(TmpFile(Player(7))));
        }
        finally
        {
            // Deleting filemode.txt and the copy, then moving the original back, leaves the layout
            // that the other tests expect.
            File.Delete(site.SitePath("mdr", "filemode.txt"));
            File.Delete(file);
            File.Move(moved, plain);
        }
    }

    [Fact]
    public void AmplificationScalesTheConvertedRecording()
    {
        var player = Player(3);
        // Without amplification, the copy of the 12:00:00 record is byte for byte the stored .fh2
        // file.
        Assert.Equal(Recording("120000_ch02.fh2"), File.ReadAllBytes(TmpFile(player)));
        // The radio choice is posted together with Next, so the 11:00:00 .ntc record is converted
        // with it.
        player.Post("btnPlayNext", ("VoiceAmplification", "rdoVoiceAmplification2"));
        Assert.EndsWith("11:00:00", player.Text("lblStartTimeInfo"));
        byte[] boosted = File.ReadAllBytes(TmpFile(player)), source = Recording("110000_ch01.ntc");
        // The first 44 bytes equal the source, and the bytes after them are compared with fixed
        // expected values.
        Assert.Equal(source[..44], boosted[..44]);
        Assert.Equal(new byte[] { 0x00, 0x20, 0x00, 0x20 }, boosted[44..48]);
        Assert.Equal(new byte[] { 0x00, 0xe0 }, boosted[52..54]);
    }

    [Fact]
    public void AnEncryptedRecordIsDecryptedAndWaitsForTheUsbKey()
    {
        var player = Player(1);
        // The encrypted 14:00:00 record, with E before its extension, opens RecordPlayer1.aspx.
        Assert.StartsWith($"RecordPlayer1.aspx?fullname={Day}140000_ch03E.wav", player.Address.Split('/').Last());
        // A detmp_ file for the record appears in tmpplay, and the playable copy equals the stored
        // file.
        Assert.Contains(Directory.GetFiles(site.SitePath("tmpplay")), f => f.Contains($"detmp_{Day}140000_ch03E.wav_"));
        Assert.Equal(Recording("140000_ch03E.wav"), File.ReadAllBytes(TmpFile(player)));
        // The page then waits for the key check: the control and its CheckKey call are present,
        // HiddenField1 is still empty and the player is hidden.
        Assert.NotNull(player.Page.GetElementById("MyCheckDeKey1"));
        Assert.Contains("document.getElementById('MyCheckDeKey1').CheckKey();", player.Html);
        Assert.True(string.IsNullOrEmpty(player.Page.GetElementById("HiddenField1").GetAttribute("value")));
        Assert.Equal("display: none", player.Page.GetElementById("player").GetAttribute("style"));
    }

    [Fact]
    public void ANameWithAnApostropheAndAnAmpersandKeepsItsAddresses()
    {
        // The name holds characters that need escaping in SQL, URLs and script, and the encrypted
        // recording is copied under it.
        string name = Day + "160000_ch01_O'Brien&CoE.wav", file = site.SitePath("mdr", "voc", Day, name);
        Site.Copy(site.SitePath("mdr", "voc", Day, Day + "140000_ch03E.wav"), file);
        // Doubling the apostrophe keeps the literal whole. At 16:00:00 today this record is the
        // newest, so it is row 0.
        site.Sql("mdr/RecordV1.mdb", "insert into record (Fullname, VocPath, chnl, type, TypeText, Duration, Time, telno, Keep) values " +
            $"('{name.Replace("'", "''")}', '{site.SitePath("mdr", "voc")}', '01', 'IN', 'Call in', '00:00:05', '{DateTime.Now:yyyy-MM-dd} 16:00:00', '8001', 'N')");
        try
        {
            var browser = new Browser(site).Login("admin", "admin");
            string opened = browser.Event("grdRecord", "Select$0").Opened();
            // The decoded query of the opened address must give back the exact name, and the
            // download link's p2 value must give the copy's file name.
            Assert.Equal(name, System.Web.HttpUtility.ParseQueryString(opened.Split('?')[1])["fullname"]);
            var player = browser.Get(opened);
            Assert.EndsWith("16:00:00", player.Text("lblStartTimeInfo"));
            string link = player.Page.GetElementById("hplDownloadWavFile").GetAttribute("href");
            Assert.Equal(Path.GetFileName(TmpFile(player)), System.Web.HttpUtility.ParseQueryString(link.Split('?')[1])["p2"]);
        }
        finally
        {
            site.Sql("mdr/RecordV1.mdb", $"delete from record where fullname = '{name.Replace("'", "''")}'");
            File.Delete(file);
        }
    }

    [Fact]
    public void SaveStoresTheRemarkAndTheImportantFlag()
    {
        // Row 5 is the 10:10:10 .vc2 record that the query below reads. The finally resets its
        // remark and flag.
        var player = Player(5);
        try
        {
            player.Post("btnSave", ("txtRemark", "客户回电 call again"), ("chkImportRecord", "on"));
            // Mixed Chinese and Latin text must survive, and the ticked box is stored as keep Y.
            Assert.Equal("客户回电 call again|Y", site.Sql("mdr/RecordV1.mdb", $"select remark, keep from record where fullname = '{Day}101010_ch03.vc2'"));
            // Moving away and back reloads the record, so the remark shown is read back from the
            // database.
            player.Post("btnPlayNext").Post("btnPlayPrevious");
            Assert.Equal("客户回电 call again", player.Page.GetElementById("txtRemark").GetAttribute("value"));
        }
        finally { site.Sql("mdr/RecordV1.mdb", $"update record set remark = '', keep = 'N' where fullname = '{Day}101010_ch03.vc2'"); }
    }

    [Fact]
    public void DownloadSendsTheCopyWhenTheAccountMayPickUpFiles()
    {
        var player = Player(7);
        string link = player.Page.GetElementById("hplDownloadWavFile").GetAttribute("href");
        // The link serves the same bytes as the tmpplay copy. The limited user account gets a link
        // with no href.
        Assert.Equal(File.ReadAllBytes(TmpFile(player)), player.Bytes(link));
        var limited = Player(0, "user", "1234");
        Assert.Null(limited.Page.GetElementById("hplDownloadWavFile").GetAttribute("href"));
    }

    [Fact]
    public void LeavingThePlayerDeletesTheCopyUnlessItWasKept()
    {
        var player = Player(7);
        string file = TmpFile(player), name = Path.GetFileName(file);
        // The page script builds the leave address with the name passed through
        // encodeURIComponent.
        Assert.Contains($"MyTmpPage.aspx?p1=c001&p2=' + encodeURIComponent('{name}')", player.Html);
        player.Post("btnSave");
        // After Save, the first leave request keeps the copy and the second one deletes it.
        player.Get("MyTmpPage.aspx?p1=c001&p2=" + name);
        Assert.True(File.Exists(file));
        player.Get("MyTmpPage.aspx?p1=c001&p2=" + name);
        Assert.False(File.Exists(file));
    }

    [Fact]
    public void TheTemporaryPageServesOnlyItsOwnFolders()
    {
        var browser = new Browser(site).Login("admin", "admin");
        // c002 and c003 with a path that steps out of their folder answer that the file does not
        // exist. c001 with such a path leaves RunLog.txt in place.
        browser.Get("MyTmpPage.aspx?p1=c002&p2=../Web.config");
        Assert.Equal("The file to download does not exist.", browser.Text("lblShowMessage"));
        browser.Get("MyTmpPage.aspx?p1=c003&p2=../pl.mdb");
        Assert.Equal("The file to download does not exist.", browser.Text("lblShowMessage"));
        browser.Get("MyTmpPage.aspx?p1=c001&p2=../RunLog.txt");
        Assert.True(File.Exists(site.SitePath("RunLog.txt")));
    }

    [Fact]
    public void TheEndOfASessionDeletesItsFiles()
    {
        var player = Player(7);
        player.Bytes(player.Page.GetElementById("hplDownloadWavFile").GetAttribute("href"));
        string file = TmpFile(player);
        // other visitors keep the site busy meanwhile, as on a site in use
        for (int i = 0; File.Exists(file) && i < 40; i++)
        {
            // At most 40 waits of 5 seconds, 200 seconds in all, and the loop stops once the copy
            // is gone.
            Thread.Sleep(5000);
            new Browser(site).Get("ErrPage.aspx");
        }
        Assert.False(File.Exists(file));
    }
}
