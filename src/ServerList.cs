/*
 * Reads and edits rows of the ServerList table in the WebParas.mdb Access database at the site
 * root; each row carries a web name, an address and a note, mapped onto ServerInfo. Methods that
 * take names build SQL text, with SqlQuote doubling single quotes, and run it through MsAccess. A
 * MyException from that layer is rewrapped with a localized message, while other exception types
 * pass through. The database path is cached in a static field by CheckParaPath, so each query
 * relies on CheckParaPath or GetServerInfo having run first.
 */
using Microsoft.VisualBasic;
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data;

using System.Collections;
/// <summary>
/// ServerList 的摘要说明
/// </summary>
public class ServerList
{
    /// <summary>
    /// OK is set true only when the fields were filled from a database row. The int constructor
    /// ignores its argument and gives empty strings. The parameterless form leaves all three
    /// strings null, and AddNewServer's Trim calls throw on null.
    /// </summary>
    public struct ServerInfo
    {
        public ServerInfo(int x)
        {
            OK = false;
            ServerName = "";
            ServerAddress = "";
            Note = "";
        }
        /// <summary>
        /// 是否正确
        /// </summary>
        public bool OK;
        /// <summary>
        /// 站点名称
        /// </summary>
        public string ServerName;
        /// <summary>
        /// 站点地址
        /// </summary>
        public string ServerAddress;
        /// <summary>
        /// 备注
        /// </summary>
        public string Note;
    }

    /// <summary>
    /// Empty until CheckParaPath first fills it; after that the path is never recomputed.
    /// </summary>
    private static string sWebParaPath = "";
    /// <summary>
    /// 检查参数数据库路径
    /// </summary>
    private static Boolean CheckParaPath()
    {
        if (sWebParaPath == "")
        {
            sWebParaPath = MyServer.GetPath("~/") + "\\WebParas.mdb";
        }
        // Returns whether the file exists; the path stays cached either way.
        return System.IO.File.Exists(sWebParaPath);
    }

    /// <summary>
    /// 转义SQL字符串中的单引号
    /// </summary>
    private static string SqlQuote(string value)
    {
        // null becomes an empty string, and a'b becomes a''b, so the value stays inside one quoted
        // SQL literal.
        if (value == null)
        {
            return "";
        }
        return value.Replace("'", "''");
    }

    public static ArrayList GetServerList()
    {
        ArrayList siteList = new ArrayList();
        if (CheckParaPath())
        {
            string sql = "select * from ServerList";
            try
            {
                // A null view or an empty table returns an empty list, not an error.
                DataView myView = MsAccess.ExecuteQueryForDataView(MsAccess.ConnectDatabase(sWebParaPath, ""), sql);
                if (myView != null && myView.Count > 0)
                {
                    for (int j = 0; j < myView.Count; j++)
                    {
                        ServerList.ServerInfo info = new ServerList.ServerInfo();
                        // Each row yields a struct with OK set true, and NoNullString is applied
                        // to each column value.
                        info.OK = true;
                        info.ServerName = MyUtil.NoNullString(myView.Table.Rows[j]["WebName"]);
                        info.ServerAddress = MyUtil.NoNullString(myView.Table.Rows[j]["WebAddress"]);
                        info.Note = MyUtil.NoNullString(myView.Table.Rows[j]["Note"]);
                        siteList.Add(info);
                    }
                }
                return siteList;
            }
            catch (MyException ex)
            {
                throw new MyException(Language.SetStringLanguage("Err_GetWebSite"), ex);
            }
        }
        else
        {
            Log.SaveLog("Can not find WebPara database");
            // A missing database is logged and then reported as a localized MyException.
            throw new MyException(Language.SetStringLanguage("Err_DatabaseLoss_WebPara"));
        }
    }

    public static ServerList.ServerInfo GetServerInfo(string servername)
    {
        ServerList.ServerInfo info = new ServerList.ServerInfo();
        // A null name throws at Trim; an empty or blank name returns OK false without any query.
        string ServerName = servername.Trim();
        if (ServerName != "")
        {
            try
            {
                // Called here only to fill the cached path; its existence result is ignored.
                CheckParaPath();
                string sql = "select * from serverlist where [webname] = '" + SqlQuote(ServerName) + "'";
                System.Data.DataView myView = MsAccess.ExecuteQueryForDataView(MsAccess.ConnectDatabase(sWebParaPath, ""), sql);
                // Exactly one matching row is required; zero rows or several rows both give OK
                // false.
                if (myView != null && myView.Count == 1)
                {
                    info.OK = true;
                    info.ServerName = MyUtil.NoNullString(myView.Table.Rows[0]["WebName"]);
                    info.ServerAddress = MyUtil.NoNullString(myView.Table.Rows[0]["WebAddress"]);
                    info.Note = MyUtil.NoNullString(myView.Table.Rows[0]["Note"]);
                }
                else
                {
                    info.OK = false;
                }
                return info;
            }
            catch (MyException ex)
            {
                throw new MyException(Language.SetStringLanguage("Err_GetSiteInfo"), ex);
            }
        }
        else
        {
            info.OK = false;
            return info;
        }
    }

    public static int AddNewServer(ServerList.ServerInfo server)
    {
        string ServerName = server.ServerName.Trim();
        string ServerAddress = server.ServerAddress.Trim();
        string Note = server.Note.Trim();
        string sql = "";
        try
        {
            // GetServerInfo runs first in this condition and fills the cached path used below. An
            // empty name or address, or a name that already exists, returns -1 without touching
            // the table.
            if ((ServerName != "") && (ServerAddress != "") && !GetServerInfo(ServerName).OK)
            {
                // The same name is queried a second time, and only a null or empty result lets the
                // insert run.
                sql = "select * from serverlist where [webname] = '" + SqlQuote(ServerName) + "'";
                DataView myView = MsAccess.ExecuteQueryForDataView(MsAccess.ConnectDatabase(sWebParaPath, ""), sql);
                if ((myView == null) || (myView.Count == 0))
                {
                    sql = "insert into serverlist([WebName],[WebAddress],[Note]) values('" +
                        SqlQuote(ServerName) + "','" + SqlQuote(ServerAddress) + "','" + SqlQuote(Note) + "')";
                    // Returns whatever ExecuteUpdate reports for the insert.
                    return MsAccess.ExecuteUpdate(MsAccess.ConnectDatabase(sWebParaPath, ""), sql);
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                return -1;
            }
        }
        catch (MyException ex)
        {
            throw new MyException(Language.SetStringLanguage("Err_AddSite"), ex);
        }
    }

    /// <summary>
    /// Runs the caller's SQL text unchanged against the parameter database; no quoting is applied
    /// here.
    /// </summary>
    public static DataView GetServerData(string sql)
    {
        if (CheckParaPath())
        {
            try
            {
                return MsAccess.ExecuteQueryForDataView(MsAccess.ConnectDatabase(sWebParaPath, ""), sql);
            }
            catch (MyException ex)
            {
                throw new MyException(Language.SetStringLanguage("Err_GetSiteInfo"), ex);
            }
        }
        else
        {
            Log.SaveLog("Can not find WebPara database");
            throw new MyException(Language.SetStringLanguage("Err_DatabaseLoss_WebPara"));
        }
    }

    public static int DeleteServer(string webname)
    {
        // A blank name returns -1 before the database is checked; otherwise every row whose
        // webname matches is deleted.
        string ServerName = webname.Trim();
        if (ServerName != "")
        {
            if (CheckParaPath())
            {               
                try
                {
                    string sql = "delete from serverlist where [webname] = '" + SqlQuote(ServerName) + "'";
                    return MsAccess.ExecuteUpdate(MsAccess.ConnectDatabase(sWebParaPath, ""), sql);
                }
                catch (MyException ex)
                {
                    throw new MyException(Language.SetStringLanguage("Err_DeleSite"), ex);
                }
            }
            else
            {
                Log.SaveLog("Can not find WebPara database");
                throw new MyException(Language.SetStringLanguage("Err_DatabaseLoss_WebPara"));
            }
        }
        else
        {
            return -1;
        }
    }

    public static int UpdateServerInfo(string webname, ServerList.ServerInfo info)
    {
        string ServerName = webname.Trim();
        string sql = "";
        if (ServerName != "")
        {
            if (CheckParaPath())
            {
                try
                {
                    // Only a ServerInfo with OK true and a non-empty name and address is written.
                    // Its fields are not trimmed, while webname is.
                    if (
                       (info.OK == true) &&
                       (info.ServerName != "") &&
                       (info.ServerAddress != "")
                       )
                    {
                        // A rename first checks that the new name is free. With webname a and
                        // info.ServerName b, any existing row named b gives -1 and nothing
                        // changes.
                        if (info.ServerName != ServerName)
                        {
                            sql = "select * from serverlist where [webname] = '" + SqlQuote(info.ServerName) + "'";
                            DataView myView = MsAccess.ExecuteQueryForDataView(MsAccess.ConnectDatabase(sWebParaPath, ""), sql);
                            if ((myView != null) && (myView.Count == 0))
                            {
                                sql = "update serverlist set [webname] = '" + SqlQuote(info.ServerName) +
                                                    "',[webaddress] = '" + SqlQuote(info.ServerAddress) +
                                                    "',[note] = '" + SqlQuote(info.Note) + "'" +
                                                    " where [webname] = '" + SqlQuote(ServerName) + "'";
                                return MsAccess.ExecuteUpdate(MsAccess.ConnectDatabase(sWebParaPath, ""), sql);
                            }
                            else
                            {
                                return -1;
                            }
                        }
                        else
                        {
                            // When the name is unchanged, only the address and note are updated
                            // for rows matching webname.
                            sql = "update serverlist set [webaddress] = '" + SqlQuote(info.ServerAddress) +
                                                   "', [note] = '" + SqlQuote(info.Note) + "'" +
                                                   " where [webname] = '" + SqlQuote(ServerName) + "'";
                            return MsAccess.ExecuteUpdate(MsAccess.ConnectDatabase(sWebParaPath, ""), sql);
                        }
                    }
                    else
                    {
                        return -1;
                    }
                }
                catch (MyException ex)
                {
                    throw new MyException(Language.SetStringLanguage("Err_UpdateSite"), ex);
                }
            }
            else
            {
                Log.SaveLog("Can not find WebPara database");
                throw new MyException(Language.SetStringLanguage("Err_DatabaseLoss_WebPara"));
            }
        }
        else
        {
            return -1;
        }
    }
}
