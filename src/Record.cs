/*
 * The record table written by the recorder: the Access file mdr/RecordV1.mdb, or the SQL Server
 * database of the site settings when WebMisc's UseSQLServerDatabse is set. Besides reading, it
 * builds the SQL text the pages extend: GetRefreshSQL ends in "where 1=1", and MakeCondition and
 * MakeUserSecurityCondition return further " and ..." conditions, with dates written in the
 * dialect of the database in use (#...# for Access, quoted for SQL Server).
 */
using System;
using System.Collections;
using System.Data;

public class Record
{
    private const string PATH_RECORD = "/mdr/RecordV1.mdb";

    private static bool UseSQLServer()
    {
        return WebMisc.Instance().Misc.UseSQLServerDatabse;
    }

    private static System.Data.SqlClient.SqlConnection ConnectSQLServer()
    {
        WebMisc.MiscInfo misc = WebMisc.Instance().Misc;
        return MSSQLServer.ConnectDatabase(misc.SQLServerAddress, misc.SQLServerDatabaseName, misc.SQLServerUserName, misc.SQLServerPassword);
    }

    private static System.Data.Odbc.OdbcConnection ConnectAccess()
    {
        return MsAccess.ConnectDatabase(MyServer.GetPath(PATH_RECORD), "");
    }

    public static DataView GetRecordData(string sql)
    {
        if (UseSQLServer())
            return MSSQLServer.ExecuteQueryForDataView(ConnectSQLServer(), sql);
        return MsAccess.ExecuteQueryForDataView(ConnectAccess(), sql);
    }

    public static string GetRefreshSQL()
    {
        return "select * from record where 1=1";
    }

    public static string GetRefreshSQL(int top)
    {
        return "select top " + top + " * from record where 1=1";
    }

    /// <summary>
    /// A date and time as a literal of the database in use.
    /// </summary>
    private static string DateLiteral(string datetime)
    {
        string value = MyUtil.SqlEscape(datetime);
        return UseSQLServer() ? "'" + value + "'" : "#" + value + "#";
    }

    /// <summary>
    /// " and [field] in ('a','b')" from a comma separated list, or "" for an empty list.
    /// </summary>
    private static string InList(string field, string list)
    {
        string values = "";
        foreach (string one in list.Split(','))
        {
            if (one.Trim() != "")
            {
                values += (values == "" ? "'" : ",'") + MyUtil.SqlEscape(one.Trim()) + "'";
            }
        }
        return (values == "") ? "" : " and [" + field + "] in (" + values + ")";
    }

    private static string Like(string field, string text)
    {
        return (text.Trim() == "") ? "" : " and [" + field + "] like '%" + MyUtil.SqlEscape(text) + "%'";
    }

    public static string MakeCondition(Define.RecordSearchConditionInfo info)
    {
        string sql = GetRefreshSQL();

        if (info.ChannelNumber != "")
            sql += " and [telno] = '" + MyUtil.SqlEscape(info.ChannelNumber) + "'";
        if (info.Channel != "")
            sql += " and [chnl] in (" + info.Channel + ")";
        if (info.Ext.ToUpper() == "NULL")
            sql += " and [ext] is null";
        else if (info.Ext != "")
            sql += " and [ext] in (" + info.Ext + ")";
        sql += Like("dtmf", info.DialNumber) + Like("username", info.UserName) + Like("dept", info.Department) + Like("remark", info.Note);

        if (MyString.IsDateTime(info.RecordStartDate + " " + info.RecordStartTime) && MyString.IsDateTime(info.RecordEndDate + " " + info.RecordEndTime))
            sql += " and [time] between " + DateLiteral(info.RecordStartDate + " " + info.RecordStartTime) + " and " + DateLiteral(info.RecordEndDate + " " + info.RecordEndTime);

        long duration = MyDateTime.FormatDurationToSec(info.RecordDurationOver);
        if (duration >= 0 && (info.DurationCompare == ">=" || info.DurationCompare == "<=" || info.DurationCompare == "="))
            sql += " and [duration] " + info.DurationCompare + " " + DateLiteral(MyDateTime.FormatSecToDuration(duration));

        string types = (info.CallIn ? ",IN" : "") + (info.CallOut ? ",OUT" : "") + (info.NoAnswer ? ",NOANSWER" : "")
            + (info.OutNoAnswer ? ",OUTNOANSWER" : "") + (info.Audio ? ",AUDIO" : "");
        sql += (types == "") ? " and 1=0" : InList("type", types);

        if (info.ImportRecord && !info.NormalRecord)
            sql += " and [keep] = 'Y'";
        else if (!info.ImportRecord && info.NormalRecord)
            sql += " and ([keep] is null or [keep] <> 'Y')";
        else if (!info.ImportRecord && !info.NormalRecord)
            sql += " and 1=0";

        return sql;
    }

    /// <summary>
    /// The limits of an account, kept in Session["userquerylimit"] and added to every record query.
    /// </summary>
    public static string MakeUserSecurityCondition(Security.UserSecurityInfo user)
    {
        string sql = InList("chnl", user.UserChannels) + InList("ext", user.UserExts) + InList("dept", user.UserDepartment)
            + InList("username", user.QueryUsername) + InList("telno", user.UserTelNumber);

        if (!user.NoDateLimit)
            sql += " and [time] between " + DateLiteral(user.UserDataStartDate.ToString("yyyy-MM-dd HH:mm:ss")) + " and " + DateLiteral(user.UserDataEndDate.ToString("yyyy-MM-dd HH:mm:ss"));
        if (!user.bAllowCallin)
            sql += " and [type] <> 'IN'";
        if (!user.bAllowCallout)
            sql += " and [type] <> 'OUT'";
        if (user.lRcdInDays > 0)
            sql += " and [time] >= " + DateLiteral(DateTime.Now.AddDays(-user.lRcdInDays).ToString("yyyy-MM-dd HH:mm:ss"));

        return sql;
    }

    /// <summary>
    /// The channel numbers (telno) found in the records the limit lets through.
    /// </summary>
    public static ArrayList GetExistChannelNumbers(string limit)
    {
        ArrayList list = new ArrayList();
        DataView dv = GetRecordData("select distinct [telno] from record where 1=1" + limit + " order by [telno]");
        for (int i = 0; dv != null && i < dv.Count; i++)
        {
            string telno = MyUtil.NoNullString(dv.Table.Rows[i]["telno"]).Trim();
            if (telno != "")
                list.Add(telno);
        }
        return list;
    }

    /// <summary>
    /// Stores remark and important flag of the record whose fullname is info.FileName.
    /// </summary>
    public static int SaveAudioInfo(AudioPlayer.AudioInfo info)
    {
        string sql = "update record set [remark] = {0}, [keep] = {1} where [fullname] = {2}";
        object[] values = new object[] { info.Remark, info.Import ? "Y" : "N", info.FileName };
        if (UseSQLServer())
            return MSSQLServer.ExecuteUpdate(ConnectSQLServer(), string.Format(sql, "@p0", "@p1", "@p2"), values);
        return MsAccess.ExecuteUpdate(ConnectAccess(), string.Format(sql, "?", "?", "?"), values);
    }
}
