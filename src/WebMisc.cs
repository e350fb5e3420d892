/*
 * Loads and saves the site-wide settings row with SN = 1 in the WebParas.mdb Access database in
 * the site root. A single shared instance loads the row once in its constructor and keeps it in
 * the public Misc field, which other code reads, for example AudioPlayer for the backup folder. To
 * change settings, edit Misc and then call SaveWebMisc, which writes every field back. The SQL
 * Server password is stored encrypted through MyEncrypt and decrypted on load.
 */
using System;
using System.IO;
using System.Data;
using System.Web.UI.WebControls;

public class WebMisc {
    /// <summary>
    /// OK is true only after a settings row was actually read. SaveWebMisc refuses to write while
    /// OK is false.
    /// </summary>
    public struct MiscInfo
    {
        public bool OK;
        public String LocalServerName;  // Record server name
        public bool UseSQLServerDatabse;
        public String SQLServerAddress;
        public String SQLServerDatabaseName;
        public String SQLServerUserName;
        public String SQLServerPassword;
        public String backupdirectory;

        /// <summary>
        /// x is unused. This constructor sets the strings to empty, whereas new MiscInfo(), as used
        /// below, leaves them null.
        /// </summary>
        public MiscInfo(Int32 x)
        {
            this.OK = false;
            this.LocalServerName = "";
            this.UseSQLServerDatabse = false;
            this.SQLServerAddress = "";
            this.SQLServerDatabaseName = "";
            this.SQLServerUserName = "";
            this.SQLServerPassword = "";
            this.backupdirectory = "";
        }
    };

    // Single instance
    private static WebMisc _instance = null;

    public MiscInfo Misc = new MiscInfo();
    private static string sWebParaPath = "";

    /// <summary>
    /// The first call creates the instance, which reads the database and throws if WebParas.mdb is
    /// missing. Every later call returns that same instance.
    /// </summary>
    public static WebMisc Instance() {
        if (_instance == null) {
            _instance = new WebMisc();
        }
        return _instance;
    }

    // Constructor of class WebMisc
    public WebMisc() {
        Misc = LoadWebMisc();
    }

    private bool CheckParaPath() {
        // Resolved once and shared by all instances through the static field.
        if (sWebParaPath == "") {
            sWebParaPath = MyServer.GetPath("~/") + "\\WebParas.mdb";
        } 
        return File.Exists(sWebParaPath);
    }


    public MiscInfo LoadWebMisc() {
        // Starts with null strings and OK false, so a table without the SN = 1 row returns OK
        // false rather than throwing.
        MiscInfo HTinfo = new MiscInfo();
        if (CheckParaPath()) {
            String strSQL = "select * from WebMisc where SN = 1";
            try {
                System.Data.DataView dv = MsAccess.ExecuteQueryForDataView(MsAccess.ConnectDatabase(WebMisc.sWebParaPath, ""), strSQL);
                if ((dv != null) && (dv.Count > 0)) {
                    HTinfo.OK = true;
                    HTinfo.LocalServerName = MyUtil.NoNullString(dv.Table.Rows[0]["LocalSiteName"]);
                    HTinfo.UseSQLServerDatabse = MyUtil.NoNullBool(dv.Table.Rows[0]["UseSQLServerDatabse"]);
                    HTinfo.SQLServerAddress = MyUtil.NoNullString(dv.Table.Rows[0]["SQLServerAddress"]);
                    HTinfo.SQLServerDatabaseName = MyUtil.NoNullString(dv.Table.Rows[0]["SQLServerDatabaseName"]);
                    HTinfo.SQLServerUserName = MyUtil.NoNullString(dv.Table.Rows[0]["SQLServerUserName"]);
                    // Decrypted with the same MyEncrypt key argument that SaveWebMisc uses to
                    // encrypt, so the two calls must be changed together.
                    HTinfo.SQLServerPassword = MyEncrypt.DecryptString(MyUtil.NoNullString(dv.Table.Rows[0]["SQLServerPassword"]), "");
                    HTinfo.backupdirectory = MyUtil.NoNullString(dv.Table.Rows[0]["backupdirectory"]);
                }
            } catch (MyException e) {
                throw new MyException(Language.SetStringLanguage("Err_LoadWebMisc"), e);
            }
        } else {
            Log.SaveLog("Can not load web misc");
            throw new MyException(Language.SetStringLanguage("Err_DatabaseLoss_WebPara"));
        }
        return HTinfo;
    }

    public Int32 SaveWebMisc() {
        if (CheckParaPath()) {
            // Returns -1 without writing when Misc was never loaded successfully.
            if (Misc.OK) {
                try {
                    // All text values pass through SqlEscape, and the boolean is written as the
                    // literal True or False. The password is encrypted before it is escaped.
                    String strSQL = "update WebMisc set LocalSiteName = '" + MyUtil.SqlEscape(Misc.LocalServerName) + "',UseSQLServerDatabse = " + ((Misc.UseSQLServerDatabse) ? "True" : "False") +
                        ",SQLServerAddress = '" + MyUtil.SqlEscape(Misc.SQLServerAddress) + "',SQLServerDatabaseName = '" + MyUtil.SqlEscape(Misc.SQLServerDatabaseName) +
                        "',SQLServerUserName = '" + MyUtil.SqlEscape(Misc.SQLServerUserName) + "',SQLServerPassword = '" + MyUtil.SqlEscape(MyEncrypt.EncryptString(Misc.SQLServerPassword, "")) + "',backupdirectory = '" + MyUtil.SqlEscape(Misc.backupdirectory) + "' where [SN] = 1";
                    return MsAccess.ExecuteUpdate(MsAccess.ConnectDatabase(WebMisc.sWebParaPath, ""), strSQL);
                } catch (MyException e) {
                    throw new MyException(Language.SetStringLanguage("Err_SaveWebMisc"), e);
                }
            } else {
                return -1;
            }
        } else {
            Log.SaveLog("Can not load web misc");
            throw new MyException(Language.SetStringLanguage("Err_DatabaseLoss_WebPara"));
        }
    }
}
