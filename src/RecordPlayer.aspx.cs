/*
 * Plays the records of the last search one at a time, through an AudioPlayer kept in
 * Session["userplayer"] and built on the first request from Session["lastsql"] and the fullname
 * query value. The first load runs InitParas before InitControls, because InitControls unboxes the
 * double that InitParas writes to Session["voiceamplification"], and then plays the current
 * record. Every later step asks the player for a file path, shows that record's details and
 * publishes the file through WavTarget, Session["playwavtarget"] and the download link. Every
 * request also stores the checked amplification back to the session.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;

public class RecordPlayer : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    #region "Controls ------------------"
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
    #endregion

    #region "Property ------------------"
    /// <summary>
    /// Web path of the prepared file, tmpplay// followed by the file name. PlayVoice empties it
    /// before each attempt, so a record without a file keeps no path from the one before.
    /// </summary>
    public string WavTarget = "";
    /// <summary>
    /// Seconds to skip at the start of playback. SetSeekDuration sets it and never leaves it
    /// negative.
    /// </summary>
    public long seek_duration = 0;
    public bool needkey = false;

    protected new System.Web.Profile.DefaultProfile Profile
    {
        get { return ((System.Web.Profile.DefaultProfile)(this.Context.Profile)); }
    }
    protected new ASP.global_asax ApplicationInstance
    {
        get { return ((ASP.global_asax)(this.Context.ApplicationInstance)); }
    }
    #endregion

    #region "local --------------------"

    /// <summary>
    /// Returns the AudioPlayer from Session["userplayer"]. When the session holds none, or holds an
    /// object of another type, it shows an error and returns null.
    /// </summary>
    private AudioPlayer GetPlayer()
    {
        AudioPlayer aPlayer;

        if (Session["userplayer"] != null)
        {
            try
            {
                aPlayer = (AudioPlayer)Session["userplayer"];
            }
            catch (Exception ex)
            {
                Debug.Errdeal(ex);
                Debug.ShowError(new MyException(Language.SetStringLanguage("Err_PlayerErr")));
                aPlayer = null;
            }
        }
        else
        {
            Debug.ShowError(new MyException(Language.SetStringLanguage("Err_NoPlayer")));
            return null;
        }

        return aPlayer;
    }

    /// <summary>
    /// Throws MyException when there is no last search SQL or no fullname, and InitParas catches
    /// and shows it. Any other failure of the AudioPlayer constructor is logged and shown, and
    /// Session["userplayer"] then keeps whatever it held before.
    /// </summary>
    private void SetPlayer()
    {
        string source = MyUtil.NoNullString(Session["lastsql"]).Trim();
        string fullname = MyUtil.NoNullString(Request.QueryString["fullname"]).Trim();
        AudioPlayer aPlayer;

        Log.SaveLog("sql = [" + source + "]");
        Log.SaveLog("name = [" + fullname + "]");

        if (source == "" || fullname == "" )
        {
            throw new MyException(Language.SetStringLanguage("Err_NoDataPlay"));
        }

        try
        {
            aPlayer = new AudioPlayer(source, fullname);
            Session["userplayer"] = aPlayer;
        }
        catch (Exception ex)
        {
            Debug.Errdeal(ex);
            Debug.ShowError(new MyException(Language.SetStringLanguage("Err_IniPlayer")));
        }
    }

    /// <summary>
    /// The bare file name of the file being played. It is an empty string when the session records
    /// no file or the file no longer exists on disk.
    /// </summary>
    public string GetCurrentTargetName()
    {
        string target = MyUtil.NoNullString(Session["playwavtarget"]);

        if (target != "" && File.Exists(target))
        {
            FileInfo fi = new FileInfo(target);

            return fi.Name;
        }

        return "";
    }


    private void InitControls()
    {
        lblShowMessage.Text = "";
        lblChannelInfo.Text = "";
        lblRecordTypeInfo.Text = "";
        lblStartTimeInfo.Text = "";
        lblDurationInfo.Text = "";
        this.txtRemark.Text = "";

        // NoNullDouble unboxes, so this relies on InitParas having stored a double. Any other
        // value selects amplification 1.
        SetVoiceAmplificationGroup(MyUtil.NoNullDouble(Session["voiceamplification"]));
        // A shared GroupName makes the eight radio buttons mutually exclusive.
        this.rdoVoiceAmplification0_5.GroupName = "VoiceAmplification";
        this.rdoVoiceAmplification0_75.GroupName = "VoiceAmplification";
        this.rdoVoiceAmplification1.GroupName = "VoiceAmplification";
        this.rdoVoiceAmplification2.GroupName = "VoiceAmplification";
        this.rdoVoiceAmplification3.GroupName = "VoiceAmplification";
        this.rdoVoiceAmplification4.GroupName = "VoiceAmplification";
        this.rdoVoiceAmplification5.GroupName = "VoiceAmplification";
        this.rdoVoiceAmplification6.GroupName = "VoiceAmplification";

        if (Session["currentuser"] != null)
        {
            try
            {
                // UpdateRemark N, in any letter case, locks the remark box, while the download
                // link needs AllowPickupRecordFile to be exactly Y. If the session object is not a
                // UserSecurityInfo, the remark box stays editable and the link is left unchanged.
                Security.UserSecurityInfo userinfo = (Security.UserSecurityInfo)Session["currentuser"];

                if (userinfo.UpdateRemark.ToUpper().Equals("N"))
                {
                    this.txtRemark.Enabled = false;
                }
                else
                {
                    this.txtRemark.Enabled = true;
                }
                if(userinfo.AllowPickupRecordFile.Equals("Y"))
                {
                    this.hplDownloadWavFile.Enabled = true;
                }
                else
                {
                    this.hplDownloadWavFile.Enabled = false;
                }
                Session["currentuser"] = userinfo;
            }
            catch(Exception)
            {
                this.txtRemark.Enabled = true;
            }
        }
        else
        {
            Log.SaveLog("player session null SESSION_USER_INFO");
            this.txtRemark.Enabled = true;
        }
    }

    private void InitParas()
    {
        double voiceamplification;
        // Must stay in ascending order, because Array.BinarySearch only finds values in a sorted
        // array.
        double[] defaamplificationarray = new double[] { 0.5, 0.75, 1, 2, 3, 4, 5, 6 };

        try
        {
            WavTarget = "";
            
            SetPlayer();

            // The session value goes to text and back. A missing value gives an empty string,
            // which fails the parse and yields 0, and a value outside the list, such as 1.5, gets
            // a negative search result; both fall back to 1.
            voiceamplification = MyUtil.ParseToDouble(MyUtil.NoNullString(Session["voiceamplification"]));
            if(Array.BinarySearch(defaamplificationarray, voiceamplification) < 0)
            {
                voiceamplification = 1;
            }
            Session["voiceamplification"] = voiceamplification;
            
        }
        catch (MyException ex)
        {
            Debug.ShowError(ex);
        }
    }

    /// <summary>
    /// Checks the radio button for one of the eight allowed factors, or 1 for any other value,
    /// which makes it the inverse of GetVoiceAmplification.
    /// </summary>
    private void SetVoiceAmplificationGroup(double voice)
    {
        if (voice == 0.5)
        {
            this.rdoVoiceAmplification0_5.Checked = true;
        }
        else if (voice == 0.75)
        {
            this.rdoVoiceAmplification0_75.Checked = true;
        }
        else if (voice == 1)
        {
            this.rdoVoiceAmplification1.Checked = true;
        }
        else if (voice == 2)
        {
            this.rdoVoiceAmplification2.Checked = true;
        }
        else if (voice == 3)
        {
            this.rdoVoiceAmplification3.Checked = true;
        }
        else if (voice == 4)
        {
            this.rdoVoiceAmplification4.Checked = true;
        }
        else if (voice == 5)
        {
            this.rdoVoiceAmplification5.Checked = true;
        }
        else if (voice == 6)
        {
            this.rdoVoiceAmplification6.Checked = true;
        }
        else
        {
            this.rdoVoiceAmplification1.Checked = true;
        }

    }

    public void SaveVoiceAmplificationValue()
    {
        Session["voiceamplification"] = GetVoiceAmplification();
    }

    /// <summary>
    /// Lowercase text of Session["keeptmpfile"]. btnSave stores the bool true there, so after a
    /// save this returns true; before one it returns an empty string.
    /// </summary>
    public string KeepTmpVoice()
    {
        return MyUtil.NoNullString(Session["keeptmpfile"]).ToLower();
    }

    /// <summary>
    /// Reads the factor from the checked radio button, or 1 if none is checked. PlayCurrent,
    /// PlayNext and PlayPrevious pass it to the player's Goto methods.
    /// </summary>
    private double GetVoiceAmplification()
    {
        double aResult;

        if (this.rdoVoiceAmplification0_5.Checked)
        {
            aResult = 0.5;
        }
        else if (this.rdoVoiceAmplification0_75.Checked)
        {
            aResult = 0.75;
        }
        else if (this.rdoVoiceAmplification1.Checked)
        {
            aResult = 1;
        }
        else if (this.rdoVoiceAmplification2.Checked)
        {
            aResult = 2;
        }
        else if (this.rdoVoiceAmplification3.Checked)
        {
            aResult = 3;
        }
        else if (this.rdoVoiceAmplification4.Checked)
        {
            aResult = 4;
        }
        else if (this.rdoVoiceAmplification5.Checked)
        {
            aResult = 5;
        }
        else if (this.rdoVoiceAmplification6.Checked)
        {
            aResult = 6;
        }
        else
        {
            aResult = 1;
        }

        return aResult;

    }




    private void SetDownloadPath(string path)
    {
        // The link carries only the URL-encoded file name, not the full path, and opens in a new
        // window.
        this.hplDownloadWavFile.NavigateUrl = "MyTmpPage.aspx?p1=" + "c002" + "&p2=" + HttpUtility.UrlEncode(path.Trim());
        this.hplDownloadWavFile.Target = "_blank";

        Log.SaveLog("set download path [" + this.hplDownloadWavFile.NavigateUrl + "]");
    }

    /// <summary>
    /// Registers a script that runs CheckKey in the browser after this response loads. The returned
    /// value is therefore what HiddenField1 held when this request was posted, not the result of
    /// the script just registered.
    /// </summary>
    private bool CheckUsbKey()
    {
        string aScript = string.Empty;

        try
        {
            aScript = "<script type='text/javascript' defer=true>\r\n";
            aScript += "document.getElementById('MyCheckDeKey1').CheckKey();\r\n";
            aScript += "</script>";
            ClientScript.RegisterStartupScript(this.GetType(), "checkkey", aScript);

            return HiddenField1.Value.Equals("true");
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
        AudioPlayer.AudioInfo aInfo;
        string source;

        // Clearing both the field and the session entry and binding again first means a record
        // without a file shows nothing left over from the one before.
        WavTarget = "";
        Session["playwavtarget"] = "";
        this.DataBind();
        lblShowMessage.Text = "";

        if (target != "" && File.Exists(target))
        {
            // When the session marks files as encrypted, the record's name is opened once in
            // RecordPlayer1.aspx. Otherwise needkey is cleared and the hidden field is set to
            // true.
            if(MyUtil.NoNullBool(HttpContext.Current.Session["isencryptfile"]) == true)
            {
                aInfo = GetPlayer().GetCurrentAudioInfo();
                MyServer.OpenUrlOnce(this.Page, "RecordPlayer1.aspx?fullname=" + HttpUtility.UrlEncode(aInfo.FileName));
            }
            else
            {
                this.needkey = false;
                HiddenField1.Value = "true";
            }         
            source = new FileInfo(target).Name;

            WavTarget = "tmpplay//" + source;
            Session["playwavtarget"] = target;

            SetDownloadPath(source);

            this.DataBind();
            return;
        }

        // With auto play on, a missing file moves on to the next record, and PlayNext comes back
        // here. Missing files are thus skipped one after another for as long as GotoNext returns
        // paths that do not exist.
        if (chkAutoPlay.Checked)
        {
            PlayNext();
            return;
        }

        lblShowMessage.Text = Language.SetStringLanguage("Msg_NoRecordFile");
    }
    private void PlayCurrent()
    {
        string target;

        target = GetPlayer().GotoCurrent(GetVoiceAmplification());
        target = target.Trim();

        // The labels are filled before PlayVoice, so they show the newly selected record even when
        // its file is missing.
        GetCurrentVoiceInfo();
        PlayVoice(target);
    }

    private void PlayNext()
    {
        string target;

        target = GetPlayer().GotoNext(GetVoiceAmplification());
        target = target.Trim();

        GetCurrentVoiceInfo();
        PlayVoice(target);
    }

    private void PlayPrevious()
    {
        string target;

        target = GetPlayer().GotoPrevious(GetVoiceAmplification());
        target = target.Trim();

        GetCurrentVoiceInfo();
        PlayVoice(target);
    }

    private void GetCurrentVoiceInfo()
    {
        AudioPlayer.AudioInfo aInfo;

        aInfo = GetPlayer().GetCurrentAudioInfo();

        if (aInfo.OK)
        {
            this.lblChannelInfo.Text = aInfo.Channel;
            this.lblDurationInfo.Text = aInfo.Duration;
            this.lblRecordTypeInfo.Text = aInfo.Type;
            this.lblStartTimeInfo.Text = aInfo.StartTime;
            this.txtRemark.Text = aInfo.Remark;
            this.chkImportRecord.Checked = aInfo.Import;

            // ParseToBool gives false, after logging, when the session entry is missing.
            this.chkAbandoneUselessVoice.Checked = MyUtil.ParseToBool(Session["abandoneuselessvoice"]);
        }

        // Runs even when the info is not OK, and in that case it resets seek_duration to 0.
        SetSeekDuration(aInfo);

    }

    private void SetSeekDuration(AudioPlayer.AudioInfo info)
    {
        if(info.OK)
        {
            Int64 pbx_duration = info.pbx_duration;
            // Duration must be HH:mm:ss text of at least eight characters, or Substring or Parse
            // throws. Example: 00:02:05 is 125 seconds; with pbx_duration 100 the seek is 25, with
            // 150 it would be -25 and is clamped to 0, and with 0 no seek is made.
            Int64 record_duration = Int32.Parse(info.Duration.Substring(0, 2)) * 3600 + Int32.Parse(info.Duration.Substring(3, 2)) * 60 + Int32.Parse(info.Duration.Substring(6, 2));

            if (pbx_duration > 0)
                seek_duration = record_duration - pbx_duration;
            else
                seek_duration = 0;

            if (seek_duration < 0)
                seek_duration = 0;
        }
        else
        {
            seek_duration = 0;
        }
    }


    #endregion

    #region "event -------------------"

    protected void Page_Load(object sender, EventArgs e)
    {
        // Setup and the first play happen only on the first request. Postbacks reuse the player
        // held in the session and act through the button handlers.
        if (!this.Page.IsPostBack)
        {
            InitParas();
            InitControls();
            Language.SetInterfaceLanguage(this.Page);
            PlayCurrent();
        }

        // Runs on every request, so the session keeps the checked amplification for the next time
        // the page is first opened.
        SaveVoiceAmplificationValue();

        this.Page.Title = Language.SetStringLanguage("Title_Player");
    }

    protected void btnPlayNext_Click(object sender, EventArgs e)
    {
        PlayNext();
    }

    protected void btnPlayPrevious_Click(object sender, EventArgs e)
    {
        PlayPrevious();
    }

    protected void btnSave_Click(object sender, EventArgs e)
    {
        AudioPlayer.AudioInfo aResult = new AudioPlayer.AudioInfo(0);

        // Marks the temporary file to be kept, which KeepTmpVoice then reports as true.
        Session["keeptmpfile"] = true;

        AudioPlayer.AudioInfo aInfo = GetPlayer().GetCurrentAudioInfo();
        if (aInfo.OK)
        {
            aResult.OK = true;
            aResult.Import = this.chkImportRecord.Checked;
            aResult.FileName = aInfo.FileName;
            aResult.Remark = this.txtRemark.Text.Trim();

            try
            {
                // The player's cached info is replaced only when SaveAudioInfo returns 0. Only
                // MyException is caught here.
                if (Record.SaveAudioInfo(aResult) == 0)
                {
                    GetPlayer().SetCurrentAudioInfo(aResult);
                }
            }
            catch (MyException ex)
            {
                Debug.ShowError(new MyException(Language.SetStringLanguage("Err_SaveRecordInfo"), ex));
            }
        }
    }

    protected void btnCloseWindow_Click(object sender, EventArgs e)
    {
        MyServer.CloseWindow();
    }

    protected void chkAbandoneUselessVoice_CheckedChanged(object sender, EventArgs e)
    {
        // Kept in the session so GetCurrentVoiceInfo restores the box for each later record.
        Session["abandoneuselessvoice"] = this.chkAbandoneUselessVoice.Checked;
    }

    protected void Button1_Click(object sender, EventArgs e)
    {
        
    }
    protected void txtRemark_TextChanged(object sender, EventArgs e)
    {

    }
    #endregion

}
