/*
 * Plays the recordings of a saved record search one at a time in a web page. On the first load the
 * page builds an AudioPlayer from the query in Session["lastsql"] and the file named in the
 * "fullname" query string, normalises the saved amplification, fills the controls and plays the
 * current record. The previous and next buttons move that same session player. Each play asks the
 * player for the path of the file to play at the chosen amplification, shows the record's details,
 * sets WavTarget and the download link, and rebinds the page. The player, the amplification, the
 * played file path and the abandon setting live in Session, so they survive postbacks.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public class RecordPlayer1 : System.Web.UI.Page
{
    protected HtmlHead Head1;
    protected Label lblPlayerTitle;
    protected Label lblChannel;
    protected Label lblChannelInfo;
    protected Label lblRecordType;
    protected Label lblRecordTypeInfo;
    protected Label lblStartTime;
    protected Label lblStartTimeInfo;
    protected Label lblDuration;
    protected Label lblDurationInfo;
    protected Label lblShowMessage;
    protected CheckBox chkAbandoneUselessVoice;
    protected CheckBox chkImportRecord;
    protected HyperLink hplDownloadWavFile;
    protected Label lblRemark;
    protected TextBox txtRemark;
    protected Button btnSave;
    protected Label lblVoiceAmplification;
    protected RadioButton rdoVoiceAmplification0_5;
    protected RadioButton rdoVoiceAmplification0_75;
    protected RadioButton rdoVoiceAmplification1;
    protected RadioButton rdoVoiceAmplification2;
    protected RadioButton rdoVoiceAmplification3;
    protected RadioButton rdoVoiceAmplification4;
    protected RadioButton rdoVoiceAmplification5;
    protected RadioButton rdoVoiceAmplification6;
    protected CheckBox chkAutoPlay;
    protected Button btnPlayPrevious;
    protected Button btnPlayNext;
    protected Button btnCloseWindow;
    protected HiddenField HiddenField1;
    protected HtmlForm form1;

    /// <summary>
    /// Path of the played file under the site, "tmpplay//" plus its file name, set by PlayVoice and
    /// left empty when no file could be played.
    /// </summary>
    public string WavTarget = "";
    /// <summary>
    /// Seconds by which the record's Duration exceeds its pbx_duration, never negative; set by
    /// SetSeekDuration.
    /// </summary>
    public long seek_duration;
    /// <summary>
    /// True when the played file is encrypted, so the key check script was registered for it.
    /// </summary>
    public bool needkey;

  #region method
     /// <summary>
    /// 获取当前播放器 
    /// </summary>
    /// <returns></returns>
    private AudioPlayer GetPlayer()
    {
        // Returns the AudioPlayer kept in Session["userplayer"]. When there is none it reports
        // Err_NoPlayer and returns null; when the stored object cannot be cast it reports
        // Err_PlayerErr and also returns null.
        AudioPlayer thePlayer;
        if (Session["userplayer"] != null)
        {
            try { thePlayer = (AudioPlayer)Session["userplayer"]; }
            catch (Exception ex) { Debug.Errdeal(ex); Debug.ShowError(new MyException(Language.SetStringLanguage("Err_PlayerErr"))); thePlayer = null; }
        }
        else
        {
            Debug.ShowError(new MyException (Language.SetStringLanguage("Err_NoPlayer")));
            return null;
        }
        return thePlayer;
    }
    
    /// <summary>
    /// 设置音频播放器
    /// </summary>
    private void SetPlayer()
    {
        // Needs both the query saved in Session["lastsql"] and the "fullname" query string; if
        // either is empty after trimming it throws MyException, which InitParas catches. A failing
        // AudioPlayer constructor is reported here and leaves whatever player the session held
        // before.
        string sql = MyUtil.NoNullString(Session["lastsql"]).Trim();
        string name = MyUtil.NoNullString(Request.QueryString["fullname"]).Trim();

        if (sql == "" || name == "")
            throw new MyException(Language.SetStringLanguage("Err_NoDataPlay"));

        try { Session["userplayer"] = new AudioPlayer(sql, name); }
        catch (Exception ex) 
        { 
            Debug.Errdeal(ex); 
            Debug.ShowError(new MyException(Language.SetStringLanguage("Err_IniPlayer"))); 
        }
    }
    /// <summary>
    /// Gives only the file name, without folder, of the file last played
    /// (Session["playwavtarget"]), or an empty string when none was played or the file no longer
    /// exists; e.g. a target of "D:\tmp\a.wav" gives "a.wav".
    /// </summary>
    public string GetCurrentTargetName()
    {
        string target;
        target = MyUtil.NoNullString(Session["playwavtarget"]);
        if (target != "" && File.Exists(target))
        {
            FileInfo fi = new System.IO.FileInfo(target);
            string fullname = fi.Name;
            return fullname;
        }
        return "";
    }
    /// <summary>
    /// 显示时初始化数据
    /// </summary>
    private void InitControls()
    {
        // Runs on the first load only, after InitParas has normalised
        // Session["voiceamplification"].
        lblShowMessage.Text = "";
        lblChannelInfo.Text = "";
        lblRecordTypeInfo.Text = "";
        lblStartTimeInfo.Text = "";
        lblDurationInfo.Text = "";
        txtRemark.Text = "";

        //播放倍率
        SetVoiceAmplificationGroup(MyUtil.NoNullDouble(Session["voiceamplification"]));
        // With one GroupName the browser lets only one of the eight buttons be checked, which
        // GetVoiceAmplification relies on when it returns the first checked one.
        rdoVoiceAmplification0_5.GroupName = "VoiceAmplification";
        rdoVoiceAmplification0_75.GroupName = "VoiceAmplification";
        rdoVoiceAmplification1.GroupName = "VoiceAmplification";
        rdoVoiceAmplification2.GroupName = "VoiceAmplification";
        rdoVoiceAmplification3.GroupName = "VoiceAmplification";
        rdoVoiceAmplification4.GroupName = "VoiceAmplification";
        rdoVoiceAmplification5.GroupName = "VoiceAmplification";
        rdoVoiceAmplification6.GroupName = "VoiceAmplification";

        if (Session["currentuser"] != null)
        {
            try
            {
                Security.UserSecurityInfo userinfo = (Security.UserSecurityInfo)Session["currentuser"];
                // The remark box is disabled only for "N" in any case; any other value, and a
                // session object that cannot be read as UserSecurityInfo, leave it enabled.
                if (userinfo.UpdateRemark.ToUpper().Equals("N"))
                {
                    txtRemark.Enabled = false;
                }
                else
                {
                    txtRemark.Enabled = true;
                }

                // Unlike the remark test this compare is case-sensitive: only an exact "Y" enables
                // the download link. When the user info is missing or unreadable the link keeps
                // the enabled state it already had.
                if (userinfo.AllowPickupRecordFile.Equals("Y"))
                {
                    this.hplDownloadWavFile.Enabled = true;
                }
                else
                {
                    this.hplDownloadWavFile.Enabled = false;
                }

                Session["currentuser"] = userinfo;
            }
            catch (Exception)
            {
                txtRemark.Enabled = true;
            }
        }
        else 
        {
            Log.SaveLog("player session null SESSION_USER_INFO");
            txtRemark.Enabled = true;
        }
    }
    /// <summary>
    /// Runs before InitControls on the first load. Because SetPlayer throws when data is missing,
    /// the catch then also skips the normalisation below.
    /// </summary>
    private void InitParas()
    {
        try
        {
            WavTarget = "";
            SetPlayer();

            double spd = MyUtil.ParseToDouble(MyUtil.NoNullString(Session["voiceamplification"]));
            // Any value that is not one of the eight offered factors is replaced; e.g. a stored
            // 1.5 is saved back as 1.0.
            if (spd != 0.5 && spd != 0.75 && spd != 1.0 && spd != 2.0 && spd != 3.0
                && spd != 4.0 && spd != 5.0 && spd != 6.0)
                spd = 1.0;

            Session["voiceamplification"] = spd;
        }
        catch (MyException ex) { Debug.ShowError(ex); }
    }
    
    /// <summary>
    /// 设置录音放大倍数
    /// </summary>
    private void SetVoiceAmplificationGroup(double voice)
    {
        // Compares exactly with the eight offered factors and checks the 1.0 button for anything
        // else.
        if (voice == 0.5)
        { rdoVoiceAmplification0_5.Checked = true; return; }
        if (voice == 0.75)
        { rdoVoiceAmplification0_75.Checked = true; return; }
        if (voice == 1.0)
        { rdoVoiceAmplification1.Checked = true; return; }
        if (voice == 2.0)
        { rdoVoiceAmplification2.Checked = true; return; }
        if (voice == 3.0)
        { rdoVoiceAmplification3.Checked = true; return; }
        if (voice == 4.0)
        { rdoVoiceAmplification4.Checked = true; return; }
        if (voice == 5.0)
        { rdoVoiceAmplification5.Checked = true; return; }
        if (voice == 6.0)
        { rdoVoiceAmplification6.Checked = true; return; }

        rdoVoiceAmplification1.Checked = true;
    }
    /// <summary>
    /// Save最近使用的放大倍数
    /// </summary>
    public void SaveVoiceAmplificationValue()
    {
        // Called by Page_Load on every request, postbacks included, so the button the user checked
        // is in Session before any click handler runs and is offered again on the next first load.
        Session["voiceamplification"] = GetVoiceAmplification();
    }
    /// <summary>
    /// Lower-cased text of Session["keeptmpfile"], which btnSave_Click sets to true.
    /// </summary>
    public string KeepTmpVoice()
    {
        return MyUtil.NoNullString(Session["keeptmpfile"]).ToLower();
    }
    /// <summary>
    /// 获取录音放大倍数
    /// </summary>
    private double GetVoiceAmplification()
    {
        // Reads the factor back from whichever button is checked, testing from 0.5 upward, and
        // gives 1.0 if none is.
        if (rdoVoiceAmplification0_5.Checked)
        { return 0.5 ; }
        if (rdoVoiceAmplification0_75.Checked)
        { return 0.75 ; }
        if (rdoVoiceAmplification1.Checked)
        { return 1.0 ; }
        if (rdoVoiceAmplification2.Checked)
        { return 2.0 ; }
        if (rdoVoiceAmplification3.Checked)
        { return 3.0 ; }
        if (rdoVoiceAmplification4.Checked)
        { return 4.0 ; }
        if (rdoVoiceAmplification5.Checked)
        { return 5.0 ; }
        if (rdoVoiceAmplification6.Checked)
        { return 6.0; }
        return 1.0;
    }

    private void SetDownloadPath(string path)
    {
        // Points the download link at MyTmpPage.aspx with p1 "c002" and the URL-encoded file name
        // as p2, opened in a new window; only the name is passed, not its folder.
        hplDownloadWavFile.NavigateUrl = "MyTmpPage.aspx?p1="
                                        + "c002"
                                        + "&p2=" 
                                        + HttpUtility.UrlEncode(path.Trim());
        hplDownloadWavFile.Target = "_blank";
    }
    /// <summary>
    /// 检查加密钥匙
    /// </summary>
    /// <returns></returns>
    private bool CheckUsbKey()
    {
        // Registers a deferred script that calls CheckKey() on the element MyCheckDeKey1 in the
        // browser. That script runs only after this response arrives, so the HiddenField1 test
        // below sees the value the field holds on the server at this moment, not the script's
        // outcome. Any exception is reported and gives false.
        string js = string.Empty;
        try
        {
            js = "<script type='text/javascript' defer=true>\r\n";
            js += "document.getElementById('MyCheckDeKey1').CheckKey();\r\n";
            js += "</script>";
            ClientScript.RegisterStartupScript(this.GetType(), "checkkey", js);

            if (HiddenField1.Value.Equals("true"))
                return true;
            else
                return false;
        }
        catch (Exception ex)
        {
            Debug.Errdeal(ex);
            Debug.ShowError(new MyException("check usb key"));
            return false;
        }
    }
    private void PlayVoice(string target)
    {
        // Clears the previous target and rebinds first, so nothing of the previous record stays
        // bound when this one has no file.
        WavTarget = "";
        Session["playwavtarget"] = "";
        this.DataBind();
        lblShowMessage.Text = "";

        if (target != "" && File.Exists(target))
        {
            // For encrypted files the page clears HiddenField1 and leaves the key check to the
            // browser; otherwise it marks the key as passed and opens RecordPlayer.aspx once for
            // the current record's file name.
            if (MyUtil.NoNullBool(HttpContext.Current.Session["isencryptfile"]))
            {
                needkey = true;
                HiddenField1.Value = "";
                CheckUsbKey();
            }
            else
            {
                needkey = false;
                HiddenField1.Value = "true";
                AudioPlayer.AudioInfo info = GetPlayer().GetCurrentAudioInfo();
                MyServer.OpenUrlOnce(Page, "RecordPlayer.aspx?fullname=" + HttpUtility.UrlEncode(info.FileName));
            }

            FileInfo fi = new FileInfo(target);
            string fullname = fi.Name;
            // The page gets the path under tmpplay, while the session keeps the full path that
            // GetCurrentTargetName reads back.
            string origtarget = "tmpplay//" + fullname;
            WavTarget = origtarget;
            Session["playwavtarget"] = target;
            SetDownloadPath(fullname);
            this.DataBind();
        }
        else 
        {
            // With auto play checked, a record without a file is skipped by moving on to the next
            // one, which calls back into this method; otherwise the user is told the file is
            // missing.
            if (chkAutoPlay.Checked)
            {
                PlayNext();
            }
            else
            {
                lblShowMessage.Text = Language.SetStringLanguage("Msg_NoRecordFile");
            }
        }
    }
    private void PlayCurrent()
    {
        // Each move passes the factor checked now, so a changed amplification applies from the
        // next play, previous or next click. Details are shown before PlayVoice so they are in
        // place even when the file is missing.
        string target = GetPlayer().GotoCurrent(GetVoiceAmplification()).Trim();

        GetCurrentVoiceInfo();
        PlayVoice(target);
    }
    private void PlayNext()
    {
        string target = GetPlayer().GotoNext(GetVoiceAmplification()).Trim();

        GetCurrentVoiceInfo();
        PlayVoice(target);
    }
    private void PlayPrevious()
    {
        string target = GetPlayer().GotoPrevious(GetVoiceAmplification()).Trim();

        GetCurrentVoiceInfo();
        PlayVoice(target);
    }
    private void GetCurrentVoiceInfo()
    {
        // The details and the abandon box are only set when the player reports OK; the seek
        // duration is updated in either case. The abandon box shows
        // Session["abandoneuselessvoice"], which its CheckedChanged handler keeps.
        AudioPlayer.AudioInfo info = GetPlayer().GetCurrentAudioInfo();
        if (info.OK)
        {
            lblChannelInfo.Text = info.Channel;
            lblDurationInfo.Text = info.Duration;
            lblRecordTypeInfo.Text = info.Type;
            lblStartTimeInfo.Text = info.StartTime;
            txtRemark.Text = info.Remark;
            chkImportRecord.Checked = info.Import;
            chkAbandoneUselessVoice.Checked = MyUtil.ParseToBool(Session["abandoneuselessvoice"]);
        }
        SetSeekDuration(info);
    }
    private void SetSeekDuration(AudioPlayer.AudioInfo info)
    {
        if (info.OK)
        {
            long pbx_sec = info.pbx_duration;
            // Duration must be "HH:MM:SS": characters 0-1, 3-4 and 6-7 are read as hours, minutes
            // and seconds, so "00:02:05" gives 125. A shorter or non-numeric string throws here,
            // and nothing in this method catches it.
            long media_sec = int.Parse(info.Duration.Substring(0,2)) * 3600 
                                + int.Parse(info.Duration.Substring(3,2)) * 60 
                                + int.Parse(info.Duration.Substring(6,2));
            // With a media length of 125 and a pbx_duration of 120 the seek duration is 5. A
            // pbx_duration of 0 or less gives 0, and a media length shorter than pbx_duration is
            // raised to 0 below.
            if (pbx_sec > 0)
            {
                //媒体暂停的时长
                seek_duration = media_sec - pbx_sec;
            }
            else
            {
                seek_duration = 0;
                return;
            }

            if (seek_duration < 0)
            {
                seek_duration = 0;
            }
        }
        else
        {
            seek_duration = 0;
        }
    }
#endregion

#region event
    protected void Page_Load(object sender, EventArgs e)
    {
        // The player is built and the first record played only on the first request; later
        // postbacks keep the session player and move it through the button handlers.
        if (!Page.IsPostBack)
        {
            InitParas();
            InitControls();
            Language.SetInterfaceLanguage(Page);
            PlayCurrent();
        }
        SaveVoiceAmplificationValue();
        Page.Title = Language.SetStringLanguage("Title_Player");
        
    }
    protected void btnPlayNext_Click(object sender, EventArgs e)
    {
        PlayNext();
    }
    protected void btnPlayPrevious_Click(object sender, EventArgs e)
    {
        PlayPrevious();
    }
    protected void btnSave_Click(object sender, System.EventArgs e)
    {
        // Set before anything is saved, so it stays true even when no record is current or the
        // save fails.
        Session["keeptmpfile"] = true;
        // Only OK, Import, FileName and Remark are filled in. The player's cached info is replaced
        // only when SaveAudioInfo returns 0, so a failed save leaves the cache as it was.
        AudioPlayer.AudioInfo toChangeInfo = new AudioPlayer.AudioInfo(0);
        AudioPlayer.AudioInfo current = GetPlayer().GetCurrentAudioInfo();
        if (current.OK)
        {
            toChangeInfo.OK = true;
            toChangeInfo.Import = chkImportRecord.Checked;
            toChangeInfo.FileName = current.FileName;
            toChangeInfo.Remark = txtRemark.Text.Trim();
            try
            {
                if (Record.SaveAudioInfo(toChangeInfo) == 0)
                {
                    GetPlayer().SetCurrentAudioInfo(toChangeInfo);
                }
            }
            catch (MyException ex) { Debug.ShowError(new MyException(Language.SetStringLanguage("Err_SaveRecordInfo"), ex)); }
        }
    }
    protected void btnCloseWindow_Click(object sender, EventArgs e)
    {
        MyServer.CloseWindow();
    }
    protected void chkAbandoneUselessVoice_CheckedChanged(object sender, EventArgs e)
    {
        // Kept in Session so GetCurrentVoiceInfo shows the same choice for every following record.
        Session["abandoneuselessvoice"]= chkAbandoneUselessVoice.Checked;
    }
    protected void Button1_Click(object sender, EventArgs e)
    {
 
    }
    protected void txtRemark_TextChanged(object sender, EventArgs e)
    {

    }
#endregion    
}
