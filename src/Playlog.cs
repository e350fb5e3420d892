/*
 * Records who played which recording in the Access database pl.mdb in the site root, and reads
 * that log back with a query from the caller. Both static methods first resolve the database path
 * through CheckParaPath and throw MyException if the file is missing. Database errors reported as
 * MyException are wrapped with a short message.
 */
using System;
using System.IO;
using System.Data;
using System.Web.UI.WebControls;

public class Playlog {
    private const string PL_PASSWORD = "<PL_PASSWORD>";

    private static Playlog _instance = null;
    /// <summary>
    /// Cached for all later calls once resolved. An empty value means the path has not been
    /// computed yet.
    /// </summary>
    private static string sPlLogPath = "";

    
    public static Playlog Instance() {
        if (_instance == null) {
            _instance = new Playlog();
        }
        return _instance;
    }

    public Playlog() {
    }

    private static bool CheckParaPath() {
        // The path is computed once and only its existence is checked afterwards, so a pl.mdb
        // added later is found on the next call.
        if (sPlLogPath == "") {
            sPlLogPath = MyServer.GetPath("~/") + "\\pl.mdb";
        }
        return File.Exists(sPlLogPath);
    }


    /// <summary>
    /// Returns the ExecuteUpdate result, or -1 when the record info or user info is not OK. Throws
    /// when pl.mdb is missing.
    /// </summary>
    public static int saveplaylog(AudioPlayer.AudioInfo rcdinfo,  Security.UserSecurityInfo userinfo) {
        if (CheckParaPath()) {
            if ((rcdinfo.OK) && (userinfo.OK)) {
                try {
                    // Every value goes through SqlEscape. pl_time is the server's current local
                    // time, while rcdtime and duration are the strings already formatted in
                    // AudioInfo.
                    String strSQL = "insert into pllist (pl_time,username,channelid,telnumber,dtmf,dept,rcdtime,callerid,filepath,calltype,duration) values('" +
                            DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "','" + MyUtil.SqlEscape(userinfo.UserName) + "','" + MyUtil.SqlEscape(rcdinfo.Channel) + "','" + 
                            MyUtil.SqlEscape(rcdinfo.telnum) + "','" +
                             MyUtil.SqlEscape(rcdinfo.dtmf) + "','" + MyUtil.SqlEscape(rcdinfo.dept) + "','" + MyUtil.SqlEscape(rcdinfo.StartTime) + "','" + 
                            MyUtil.SqlEscape(rcdinfo.callerid) + "','" +                          
                             MyUtil.SqlEscape(rcdinfo.Path) + "','" + MyUtil.SqlEscape(rcdinfo.Type) + "','" + MyUtil.SqlEscape(rcdinfo.Duration) + "')";
                    return MsAccess.ExecuteUpdate(MsAccess.ConnectDatabase(Playlog.sPlLogPath, PL_PASSWORD), strSQL);
                } catch (MyException e) {
                    throw new MyException("save play log error", e);
                }
            } else {
                return -1;
            }
        } else {
            Log.SaveLog("Can not load pl");
            throw new MyException("can not load pl");
        }
    }

    /// <summary>
    /// The query text is passed to the database unchanged, and the rows come back as a DataView.
    /// </summary>
    public static DataView getplaylogdata(String sql) {
        if (Playlog.CheckParaPath()) {
            try {
                return MsAccess.ExecuteQueryForDataView(MsAccess.ConnectDatabase(Playlog.sPlLogPath, PL_PASSWORD), sql);
            } catch (MyException e) {
                throw new MyException(Language.SetStringLanguage("get pllist error"), e);
            }
        }else {
            Log.SaveLog("Can not find pl database");
            throw new MyException(Language.SetStringLanguage("pl database is not exist"));
        }
    }
}
