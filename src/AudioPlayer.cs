/*
 * Builds a playlist of recorded calls from a database query and returns playable temporary copies
 * of them one at a time. The constructor makes sure the tmpplay folder exists and loads the query
 * rows into hsRecordList, picking the start index from the selected file name. GotoPrevious,
 * GotoNext and GotoCurrent all go through GetWavFile. GetWavFile finds the real file with
 * getRecordFilePath and the layout mode file, converts it into a uniquely named temporary file and
 * writes a play log entry. The navigation methods share iCurrentIndex and sLastWavPath, and they
 * delete the previous temporary file only after the next one has been produced.
 */
using System;
using System.Collections;


[Serializable]
public class AudioPlayer {
    [Serializable]
    public struct AudioInfo {
        public bool OK;
        public String FileName;
        public String Path;

        public String Channel;
        public String Type;
        public String Duration;
        public bool Import;
        public String StartTime;
        public String Remark;
        public long pbx_duration;
        public String telnum;
        public String vocpath;
        public string dtmf;
        public string dept;
        public string callerid;

        /// <summary>
        /// The int argument is unused. A struct in this language version cannot declare a
        /// parameterless constructor, so this one is how callers get every string set to empty
        /// instead of null.
        /// </summary>
        public AudioInfo(int x) {
            OK = false;
            FileName = "";
            Path = "";

            Channel = "";
            Type = "";
            Duration = "";
            StartTime = "";
            Import = false;
            Remark = "";
            pbx_duration = 0;
            telnum = "";
            vocpath = "";
            dtmf = "";
            dept = "";
            callerid = "";
        }
    };

    /// <summary>
    /// These values match the mode strings that getRecordFilePath compares with the content of
    /// filemode.txt.
    /// </summary>
    private const string PATH_TYPE_DATE = "1";
    private const string PATH_TYPE_DATE_TIME = "2";
    private const string PATH_TYPE_TIME_DATE = "3";
    private const string PATH_TYPE_DATE_LINENUM = "4";

    /// <summary>
    /// Keys are the row positions from the query (0, 1, 2 ...), and every lookup below reads
    /// entries by those integer keys.
    /// </summary>
    private Hashtable hsRecordList = null;                          // record info in web page
    private AudioInfo PlayingFile = new AudioInfo(0);

    /// <summary>
    /// -1 means there is no usable playlist. While it is negative, every public navigation method
    /// returns an empty string and GetCurrentAudioInfo returns an info with OK false.
    /// </summary>
    private int iCurrentIndex = -1;
    private String sDatasource = "";
    private String sTmpdirectry = "";                               // tmp directry
    private String sLastWavPath = "";                               // remember the last file path if specify the same wav file then can not remove this file


    /// <summary>
    /// CheckPath runs first so the temporary folder exists before any playback. A MyException from
    /// the list query reaches the caller wrapped by InitRecordInfoList.
    /// </summary>
    public AudioPlayer(string sql, String selectedfilename) {
        this.sDatasource = sql;

        CheckPath();

        InitRecordInfoList(sql, selectedfilename);
    }

    /// <summary>
    /// This is called again before each conversion, so a tmpplay folder removed while the site runs
    /// is recreated. It returns false only if the folder still does not exist afterwards.
    /// </summary>
    private bool CheckPath() {
        sTmpdirectry = MyServer.GetPath("~/") + "tmpplay";
        MyFileAccess.MakeDir(this.sTmpdirectry);

        return System.IO.Directory.Exists(this.sTmpdirectry);
    }

    /// <summary>
    /// Returns the chosen start index, or -1 when the query yields no rows or no row could be read.
    /// </summary>
    private int InitRecordInfoList(String sql, String selectedfilename) {
        try {
            if (hsRecordList == null) {
                hsRecordList = new Hashtable();
            }
            // Clearing matters when the list is rebuilt on the same instance, so that entries from
            // an earlier query do not remain.
            hsRecordList.Clear();


            System.Data.DataView dv = Record.GetRecordData(sql);
            if ((dv != null) && (dv.Count > 0)) {
                int len = dv.Count;
                bool bFind = false;
                String strSelectedfn = selectedfilename.Trim();
                int iSelPos = -1;
                RecordChannels rchnl = new RecordChannels();

                for (int i = 0; i < len; i++) {
                    AudioInfo HTinfo = new AudioInfo(0);

                    String channel = "";
                    String fn = "";
                    try {
                        channel = MyUtil.NoNullString(dv.Table.Rows[i]["VocPath"]).Trim();
                        // A VocPath of BACKUP, in any letter case, is replaced by the backup
                        // folder stored in the site settings.
                        if (channel.ToUpper().Equals("BACKUP")) {
                            channel = WebMisc.Instance().Misc.backupdirectory.Trim();
                        }
                        fn = MyUtil.NoNullString(dv.Table.Rows[i]["Fullname"]).Trim();

                        // OK is set before the parsing steps. If a later step throws, the row is
                        // still added below with the fields read up to that point.
                        HTinfo.OK = true;
                        HTinfo.FileName = fn;
                        HTinfo.Channel = MyUtil.NoNullString(dv.Table.Rows[i]["chnl"]).Trim();
                        HTinfo.Type = MyUtil.NoNullString(dv.Table.Rows[i]["type"]).Trim();
                        HTinfo.Duration = MyDateTime.Parse(MyUtil.NoNullString(dv.Table.Rows[i]["Duration"]).Trim()).ToString("HH:mm:ss");
                        HTinfo.StartTime = MyDateTime.Parse(MyUtil.NoNullString(dv.Table.Rows[i]["Time"]).Trim()).ToString("yyyy-MM-dd HH:mm:ss");
                        HTinfo.telnum = MyUtil.NoNullString(dv.Table.Rows[i]["telno"]).Trim();
                        // An empty telno falls back to the number configured for the row's
                        // channel. A non-numeric channel becomes 0 through ParseToInteger.
                        if (HTinfo.telnum.Equals("")) {
                            HTinfo.telnum = rchnl.getTelNumber(MyUtil.ParseToInteger(HTinfo.Channel));
                        }

                        HTinfo.dtmf = MyUtil.NoNullString(dv.Table.Rows[i]["dtmf"]).Trim();
                        HTinfo.dept = MyUtil.NoNullString(dv.Table.Rows[i]["dept"]).Trim();
                        HTinfo.callerid = MyUtil.NoNullString(dv.Table.Rows[i]["callerid"]).Trim();
                        HTinfo.Path = "";

                        HTinfo.Remark = MyUtil.NoNullString(dv.Table.Rows[i]["Remark"]).Trim();
                        // Only the exact string Y marks the call as kept, so y or Yes count as
                        // false.
                        HTinfo.Import = (MyUtil.NoNullString(dv.Table.Rows[i]["Keep"]) == "Y") ? true : false;
                        HTinfo.pbx_duration = MyUtil.ParseToInteger(MyUtil.NoNullString(dv.Table.Rows[i]["duration_pbx"]));
                        HTinfo.vocpath = channel;

                        // 确定当前播放文件在列表中的index
                        if ((!bFind) && (fn != "") && (fn == strSelectedfn)) {
                            // Only the first row whose file name equals the trimmed selection is
                            // taken. An empty file name never matches, even when the selection is
                            // empty.
                            bFind = true;
                            iSelPos = i;
                        }
                    } catch (Exception er) {
                        Debug.Errdeal(er, " path = " + channel + " file = " + fn);
                    }
                    if (HTinfo.OK) {
                        hsRecordList.Add(i, HTinfo);
                    }
                }

                // Without a match, for example when the selected file is not in this query result,
                // playback starts at the first row.
                if (hsRecordList.Count > 0) {
                    if (bFind) {
                        iCurrentIndex = iSelPos;
                    } else {
                        iCurrentIndex = 0;
                    }

                } else {
                    iCurrentIndex = -1;
                }
            } else {
                iCurrentIndex = -1;
            }
            return iCurrentIndex;
        } catch (MyException e) {
            iCurrentIndex = -1;
            throw new MyException(Language.SetStringLanguage("Err_GathRecordDateInfo"), e);
        }
    }

    /// <summary>
    /// The first 8 characters of fullname are the date folder, and characters 8 to 11 (hour and
    /// minute) form the time folder for modes 2 and 3. fullname must have at least 8 characters, and 12 when
    /// filemode.txt exists, or Substring throws. GetWavFile catches that and returns empty.
    /// </summary>
    public string getRecordFilePath(String vocpath, string fullname,string telnum) {
        String strPath = "";
        string unknowfile = vocpath + "\\" + fullname.Substring(0, 8) + "\\" + fullname;
        // The mode file's text selects the folder layout. If the file is missing, the date-folder
        // layout is used.
        strPath = MyServer.GetPath("//mdr//filemode.txt");
        if (!vocpath.Equals("") && !fullname.Equals("")) {
            if (System.IO.File.Exists(strPath)) {

                // Only CRLF pairs are removed, so a trailing space or a lone LF leaves a string
                // that falls through to the default layout.
                string mode = MyFileAccess.ReadTextFileContent(strPath).Replace("\r\n", "");
                string date1 = fullname.Substring(0, 8);
                string hourmin = fullname.Substring(8, 4);

                switch (mode) {
                    case PATH_TYPE_DATE:
                        //                    voc\20140102\20140102092328_ch11---xxx---86-10.wav
                        return unknowfile;
                    case PATH_TYPE_DATE_TIME:
                        //                    voc\20140101\0920\20140101092328_ch11---xxx---86-10.wav
                        return (vocpath + "\\" + date1 + "\\" + hourmin + "\\" + fullname);
                    case PATH_TYPE_TIME_DATE:
                        //                    voc\0920\20140102\20140101092328_ch11---xxx---86-10.wav
                        return (vocpath + "\\" + hourmin + "\\" + date1 + "\\" + fullname);
                    case PATH_TYPE_DATE_LINENUM:
                        //                    voc\20140102\111\20140101092328_ch11---xxx---86-10.wav
                        if (!telnum.Trim().Equals(""))
                            return (vocpath + "\\" + date1 + "\\" + telnum.Trim() + "\\" + fullname);
                        // With an empty phone number, mode 4 yields an empty path. That path fails
                        // the File.Exists check in GetWavFile, so this folder candidate is
                        // skipped.
                        break;
                    default:
                        return unknowfile;
                }
                return "";

            } else {
                return unknowfile;
            }
        }
        // Reached when either vocpath or fullname is empty.
        return "";
    }

    /// <summary>
    /// Returns the temporary file for the entry before the current one, or empty when there is no
    /// list. The new file is produced before the old one is deleted.
    /// </summary>
    public String GotoPrevious(double amplification) {
        if ((hsRecordList != null) && (hsRecordList.Count > 0) && (iCurrentIndex >= 0) && (hsRecordList.Count > iCurrentIndex)) {
            // Wraps around: with 5 entries and current index 0, iNext is 4. With a single entry,
            // iNext equals the current index.
            int iNext = ((iCurrentIndex - 1) < 0) ? (hsRecordList.Count - 1) : iCurrentIndex - 1;
            String sFilePath = GetWavFile(iNext, amplification);
            // The old file is deleted only when moving to another entry. With one entry,
            // GetWavFile returns sLastWavPath itself, and deleting it would remove the file just
            // handed back.
            if (iNext != iCurrentIndex) {
                MyFileAccess.MyDeleteFile(sLastWavPath);
                Log.SaveLog("GotoPrevious delete file [" + sLastWavPath + "]");
            }
            iCurrentIndex = iNext;
            sLastWavPath = sFilePath;
            return sFilePath;
        }
        return "";
    }

    public String GotoNext(double amplification) {
        if ((hsRecordList != null) && (hsRecordList.Count > 0) && (iCurrentIndex >= 0) && (hsRecordList.Count > iCurrentIndex)) {
            // Moves forward with wrap-around: with 5 entries and index 4, iNext becomes 0.
            // Otherwise it works the same as GotoPrevious.
            int iNext = ((iCurrentIndex + 1) > (hsRecordList.Count - 1)) ? 0 : iCurrentIndex + 1;
            String sFilePath = GetWavFile(iNext, amplification);
            if (iNext != iCurrentIndex) {
                MyFileAccess.MyDeleteFile(sLastWavPath);
                Log.SaveLog("GotoNext delete file [" + sLastWavPath + "]");
            }
            iCurrentIndex = iNext;
            sLastWavPath = sFilePath;
            return sFilePath;
        }
        return "";
    }

    /// <summary>
    /// Deletes nothing. When the current entry already has an existing temporary file, GetWavFile
    /// returns that same path instead of converting again.
    /// </summary>
    public String GotoCurrent(double amplification) {
        if ((hsRecordList != null) && (hsRecordList.Count > 0) && (iCurrentIndex >= 0) && (hsRecordList.Count > iCurrentIndex)) {
            String sFilePath = GetWavFile(iCurrentIndex, amplification);
            sLastWavPath = sFilePath;
            return sFilePath;
        }
        return "";
    }

    /// <summary>
    /// Maps drive Z: to the network share of the site settings (ShareAddress, ShareUser,
    /// SharePassword in Web.config) only when Z: is absent, then creates the folder. A non-zero
    /// connection result throws with that code and nothing is created.
    /// </summary>
    public static bool CreateDirectory(String path) {
        uint Result = 0;
        if (!System.IO.Directory.Exists("Z:")) {
            System.Collections.Specialized.NameValueCollection settings = System.Configuration.ConfigurationManager.AppSettings;
            Result = WNetHelper.WNetAddConnection(settings["ShareUser"], settings["SharePassword"], settings["ShareAddress"], "Z:");
        }
        if (Result.Equals(0)) {
            System.IO.Directory.CreateDirectory(path);
            return true;
        } else {
            throw new Exception("添加网络驱动器错误，错误号：" + Result);
        }

    }

    // get wav file
    private String GetWavFile(int index, double amplification) {
        // Returns a path to a playable temporary copy of the entry at index, or empty on any
        // failure. It tries each folder that SplitPathStringCondition yields from vocpath, in
        // order, and converts the first file found.
        ArrayList list;
        if (CheckPath() == false) {
            return "";
        }
        AudioInfo HTinfo;
        if ((hsRecordList != null) && (hsRecordList.Count > 0) && (index >= 0) && (hsRecordList.Count > index)) {
            // Asking for the current entry again reuses its existing temporary file, so a replay
            // does not convert twice or write a second play log entry.
            if (!((index == iCurrentIndex) && (sLastWavPath != "") && System.IO.File.Exists(sLastWavPath))) {
                try {
                    // HTinfo is a copy, so the Path set below goes to the play log but is never
                    // stored back in hsRecordList.
                    HTinfo = (AudioInfo)hsRecordList[index];
                    list = MyString.SplitPathStringCondition(HTinfo.vocpath);
                    for (int j = 0; j < list.Count; j++) {
                        // When VERSION equals one specific build string, every candidate is
                        // replaced by the voc folder on mapped drive P:, so each loop pass checks
                        // the same path.
                        if (MyVersion.VERSION.ToUpper().Equals("1.00A49S2")) {
                            // play back record file from remote recorder
                            LogonImpersonate li = new LogonImpersonate("user_rcd", "<REMOTE_PASSWORD>");
                            if (!System.IO.Directory.Exists("P:")) {
                                WNetHelper.WNetAddConnection("vb\\user_rcd", "<REMOTE_PASSWORD>", @"\\203.0.113.18\usb10", "P:");
                            }
                            HTinfo.Path = getRecordFilePath("P:\\voc", HTinfo.FileName, HTinfo.telnum);
                        } else {
                            HTinfo.Path = getRecordFilePath(list[j].ToString(), HTinfo.FileName, HTinfo.telnum);
                        }
                        // A missing file is logged and the loop moves on to the next candidate
                        // folder. The first existing file ends the loop through one of the returns
                        // below.
                        if (System.IO.File.Exists(HTinfo.Path)) {
                            // do not replace file name
                            string tmstr = "";
                            // Repeats until a name is found that does not exist yet. The 1 ms
                            // sleep changes the clock ticks that GetRandom uses as its seed, so
                            // each try can produce a different number.
                            while (tmstr == "" || System.IO.File.Exists(tmstr)) {
                                System.Threading.Thread.Sleep(1);
                                string ext = "";
                                // The extension follows the source: .Mp3 for an MP3 source and
                                // .WAV otherwise. One specific build string always uses .MP3.
                                if (MyVersion.VERSION.ToUpper().Equals("1.00A49S3")) {
                                    ext = ".MP3";
                                } else {
                                    if ((new System.IO.FileInfo(HTinfo.Path).Extension.ToUpper().Equals(".MP3"))) {
                                        ext = ".Mp3";
                                    } else
                                        ext = ".WAV";
                                }
                                // The name joins tmp, the recording's file name with its dots
                                // removed, a random number below 10000 formatted by FillString,
                                // and the chosen extension.
                                tmstr = sTmpdirectry + "\\tmp" + HTinfo.FileName.Replace(".", "") + MyString.FillString(MyUtil.GetRandom(10000).ToString(), -1, 5, "0") + ext;
                                // # and * are removed before the loop condition runs, so
                                // File.Exists tests the final name.
                                tmstr = tmstr.Replace("#", "");
                                tmstr = tmstr.Replace("*", "");

                            }
                            // Stores in the session whether the source is encrypted, as judged by
                            // DecryptFile from the fifth character from the end of the path.
                            System.Web.HttpContext.Current.Session["isencryptfile"] = DecryptFile.needDecriptFile(HTinfo.Path);

                            // Only a return of 0 counts as success. Any other value returns empty
                            // with no log entry, and the remaining candidate folders are not
                            // tried.
                            int retvalue = RecordVoice.ConvertFile(HTinfo.Path, tmstr, amplification);
                            if (retvalue == 0) {
                                // The play log records the current session user. Playlog throws
                                // when its database is missing; the converted copy is deleted
                                // and the catch below turns that into an empty result.
                                try {
                                    Playlog.saveplaylog(HTinfo, (Security.UserSecurityInfo)System.Web.HttpContext.Current.Session["currentuser"]);
                                } catch (Exception) {
                                    MyFileAccess.MyDeleteFile(tmstr);
                                    throw;
                                }
                                return tmstr;
                            } else {
                                return "";
                            }
                        } else {
                            Log.SaveLog("Source file not found [" + HTinfo.Path + "]");
                        }
                    }
                    // No candidate folder held the file.
                    return "";
                } catch (Exception e) {
                    Debug.Errdeal(e);
                    return "";
                }
            } else {
                return sLastWavPath;
            }
        } else {
            return "";
        }
    }

    /// <summary>
    /// Looks up one recording by file name with its own query. Zero matches or several matches give
    /// OK false.
    /// </summary>
    public AudioInfo GetRecordInfoByFullname1(string fullname) {
        AudioInfo HTinfo = new AudioInfo(0);
        string strFullname = fullname.Trim();
        if (strFullname != "") {
            String strSQL = "select * from [record] where [fullname] = '" + MyUtil.SqlEscape(strFullname) + "'";
            try {
                System.Data.DataView dv = Record.GetRecordData(strSQL);
                if ((dv != null) && (dv.Count == 1)) {
                    String sPath = "";
                    String sFileName = "";
                    try {
                        sPath = MyUtil.NoNullString(dv.Table.Rows[0]["VocPath"]).Trim();
                        sFileName = MyUtil.NoNullString(dv.Table.Rows[0]["Fullname"]).Trim();

                        HTinfo.OK = true;
                        HTinfo.FileName = sFileName;
                        // Path is built with the date-folder layout only, not through
                        // getRecordFilePath. telnum, dtmf, dept and callerid stay empty.
                        HTinfo.Path = sPath + "\\" + MyString.Left(sFileName, 8) + "\\" + sFileName;
                        HTinfo.Channel = MyUtil.NoNullString(dv.Table.Rows[0]["chnl"]).Trim();
                        HTinfo.Type = MyUtil.NoNullString(dv.Table.Rows[0]["type"]).Trim();
                        HTinfo.Duration = MyDateTime.Parse(MyUtil.NoNullString(dv.Table.Rows[0]["Duration"]).Trim()).ToString("HH:mm:ss");
                        HTinfo.StartTime = MyDateTime.Parse(MyUtil.NoNullString(dv.Table.Rows[0]["Time"]).Trim()).ToString("yyyy-MM-dd HH:mm:ss");
                        HTinfo.Remark = MyUtil.NoNullString(dv.Table.Rows[0]["Remark"]).Trim();
                        HTinfo.Import = (MyUtil.NoNullString(dv.Table.Rows[0]["Keep"]) == "Y") ? true : false;
                        HTinfo.pbx_duration = MyUtil.ParseToInteger(MyUtil.NoNullString(dv.Table.Rows[0]["duration_pbx"]));

                    } catch (Exception e) {
                        Debug.Errdeal(e, " path = " + sPath + " file = " + sFileName);
                        HTinfo.OK = false;
                    }
                } else {
                    HTinfo.OK = false;
                }

            } catch (MyException e) {
                throw new MyException("Get voice information error", e);
            }
        } else {
            HTinfo.OK = false;
        }

        return HTinfo;
    }

    /// <summary>
    /// Returns a copy of the current entry. Changes to it reach the list only through
    /// SetCurrentAudioInfo.
    /// </summary>
    public AudioInfo GetCurrentAudioInfo() {
        AudioInfo HTinfo = new AudioInfo(0);

        if ((hsRecordList != null) && (hsRecordList.Count > 0) && (iCurrentIndex >= 0) && (hsRecordList.Count > iCurrentIndex)) {
            try {
                HTinfo = (AudioInfo)hsRecordList[iCurrentIndex];
            } catch (Exception e) {
                Debug.Errdeal(e);
                HTinfo.OK = false;
            }
        } else {
            HTinfo.OK = false;
        }

        return HTinfo;
    }

    /// <summary>
    /// Copies only Remark and Import from newinfo into the current entry. Returns 0 on success and
    /// -1 when there is no current entry, when newinfo.OK is false or when the update throws.
    /// </summary>
    public int SetCurrentAudioInfo(AudioInfo newinfo) {
        if ((hsRecordList != null) && (hsRecordList.Count > 0) && (iCurrentIndex >= 0) && (hsRecordList.Count > iCurrentIndex) && (newinfo.OK)) {
            AudioInfo HTinfo;
            try {
                HTinfo = (AudioInfo)hsRecordList[iCurrentIndex];
                HTinfo.Remark = newinfo.Remark;
                HTinfo.Import = newinfo.Import;
                // The modified copy has to be assigned back, because the Hashtable holds its own
                // boxed copy of the struct.
                hsRecordList[iCurrentIndex] = HTinfo;
                return 0;
            } catch (Exception e) {
                Debug.Errdeal(e);
                return -1;
            }
        } else {
            return -1;
        }
    }
}
