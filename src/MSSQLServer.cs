/*
 * Opens SQL Server connections through SqlClient and runs queries and parameterized commands on
 * them. ConnectDatabase builds its connection string with GetSQLServerConnectionString and returns
 * an open connection. ExecuteQueryForDataSet, ExecuteQueryForDataView and ExecuteUpdate each close
 * the passed connection in their finally block, so one opened connection serves exactly one such
 * call. Failures are logged through Debug.Errdeal and rethrown as MyException, which carries a
 * localized message and the original exception. Missing arguments or a closed connection instead
 * produce null or -1.
 */
using System;
using System.Data;

using System.Data.SqlClient;

/// <summary>
/// SQLServer 的摘要说明
/// </summary>
public class MSSQLServer
{
    /// <summary>
    /// Builds a string only when server, database and user name are non-empty after trimming; the
    /// password may be empty. For example, " srv ", "db", "sa", "" gives Data Source=srv;Initial
    /// Catalog=db;User ID=sa;Password=;User Instance=False;. Otherwise it returns "", which
    /// ConnectDatabase reads as missing arguments. A null argument throws at Trim.
    /// </summary>
    public static string GetSQLServerConnectionString(string sServer, string sDatabase, string sUsername, string sPassword)
    {
        string retval = "";
        string v_server = sServer.Trim();
        string v_database = sDatabase.Trim();
        string v_username = sUsername.Trim();
        string v_password = sPassword.Trim();

        if (v_server == "" || v_database == "" || v_username == "")
        {
            retval = "";
        }
        else
        {
            retval = "Data Source=" + v_server + ";Initial Catalog=" + v_database + ";User ID=" + v_username + ";Password=" + v_password + ";User Instance=False;";
        }

        return retval;
    }

    /// <summary> 
    /// 连接SQLserver 
    /// 2/1/09 Add 
    /// </summary> 
    /// <param name="sServer">服务器地址</param> 
    /// <param name="sDatabase">数据库名称</param> 
    /// <param name="sUsername">用户名</param> 
    /// <param name="sPassword">密码</param> 
    /// <returns>返回已打开的连接，参数不全时返回null</returns> 
    public static SqlConnection ConnectDatabase(string sServer, string sDatabase, string sUsername, string sPassword)
    {
        string sConn = GetSQLServerConnectionString(sServer, sDatabase, sUsername, sPassword);
        // An empty string means required arguments were missing, so null is returned without any
        // attempt to connect; callers must check for null before use.
        if (sConn != "")
        {
            SqlConnection cn = new SqlConnection();
            try
            {
                cn.ConnectionString = sConn;
                cn.Open();
                return cn;
            }
            catch (Exception e)
            {
                // The open failure is logged first, then wrapped so the caller sees the localized
                // message, with the original exception as the inner exception.
                Debug.Errdeal(e, "[Can not connect to the sqlserver.]");
                throw new MyException(Language.SetStringLanguage("Err_ConnectDatabase"), e);
            }
        }
        else
        {
            return null;
        }
    }


    /// <summary> 
    /// 关闭一个SQLserver的连接 
    /// 2/1/09 Add 
    /// </summary> 
    /// <param name="Cn">已经连接的SQLserver数据库</param> 
    /// <returns></returns> 
    public static int CloseConnection(SqlConnection Cn)
    {
        // Returns 0 when it closed the connection and also when there was nothing to close (null
        // or already closed). It returns -1 only when Close throws, and that error is logged, not
        // rethrown.
        if (Cn != null)
        {
            if (IsConnect(Cn))
            {
                try
                {
                    Cn.Close();
                    Cn = null;
                    return 0;
                }
                catch (Exception e)
                {
                    Debug.Errdeal(e);
                    return -1;
                }
            }
            else
            {
                return 0;
            }
        }
        else
        {
            return 0;
        }
    }


    /// <summary> 
    /// 判断SQLserver连接是否处于开启状态 
    /// 2/1/09 Add 
    /// </summary> 
    /// <param name="Cn">已经连接的SQLserver数据库</param> 
    /// <returns></returns> 
    public static bool IsConnect(SqlConnection Cn)
    {
        if (Cn != null)
        {
            // Any state other than Closed counts as connected, so Connecting, Executing, Fetching
            // and Broken all return true.
            if (Cn.State != ConnectionState.Closed)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }

    /// <summary> 
    /// 执行只有查询作用的SQL语句 
    /// 2/1/09 Add 
    /// </summary> 
    /// <param name="Cn">已经连接的SQLserver数据库</param> 
    /// <param name="sql">执行语句</param> 
    /// <returns>返回一个查询语句得到的数据数组</returns> 
    public static DataSet ExecuteQueryForDataSet(SqlConnection Cn, string sql)
    {
        // A null or closed connection gives null rather than an exception, so callers must tell
        // null apart from an empty result.
        if (Cn != null && IsConnect(Cn))
        {
            try
            {
                SqlDataAdapter da = new SqlDataAdapter(sql, Cn);
                DataSet objDataSet = new DataSet();
                // Fill puts the first result set in a table named "tbl"; further result sets of a
                // batch go into extra tables named from "tbl".
                da.Fill(objDataSet, "tbl");
                return objDataSet;
            }
            catch (Exception e)
            {
                // The SQL text is added to the log entry so the failing statement can be
                // identified.
                Debug.Errdeal(e, "[" + sql + "]");
                throw new MyException(Language.SetStringLanguage("Err_ExeQuery"), e);
            }
            finally
            {
                // Runs on success and on failure, so the connection is already closed when the
                // DataSet is returned; the DataSet stays readable because it holds its own copy of
                // the rows.
                CloseConnection(Cn);
            }
        }
        else
        {
            return null;
        }
    }

    /// <summary> 
    /// 执行只有查询作用的SQL语句 
    /// 2/1/09 Add 
    /// </summary> 
    /// <param name="Cn">已经连接的SQLserver数据库</param> 
    /// <param name="sql">执行语句</param> 
    /// <returns>返回一个查询语句得到的数据数组</returns> 
    public static DataView ExecuteQueryForDataView(SqlConnection Cn, string sql)
    {
        if (Cn != null && IsConnect(Cn))
        {
            try
            {
                SqlDataAdapter da = new SqlDataAdapter(sql, Cn);
                DataSet objDataSet = new DataSet();
                da.Fill(objDataSet, "tbl");
                // Only the "tbl" table is wrapped, so any further result sets of a batch are
                // dropped.
                DataView objDataView = new DataView(objDataSet.Tables["tbl"]);
                return objDataView;
            }
            catch (Exception e)
            {
                Debug.Errdeal(e, "[" + sql + "]");
                throw new MyException(Language.SetStringLanguage("Err_ExeQuery"), e);
            }
            finally
            {
                CloseConnection(Cn);
            }
        }
        else
        {
            return null;
        }
    }

    /// <summary> 
    /// 执行对数据库进行改变的SQL语句，例如插入，跟新或删除 
    /// 2/1/09 Add 
    /// </summary> 
    /// <param name="Cn">已经连接的数据库</param> 
    /// <param name="sql">执行语句</param> 
    /// <param name="values">values of the parameters @p0, @p1, ... in sql</param> 
    /// <returns></returns> 
    public static int ExecuteUpdate(SqlConnection Cn, string sql, params object[] values)
    {
        // Returns -1 for a null or closed connection and 0 on success; the affected-row count from
        // ExecuteNonQuery is not passed on.
        if (Cn != null && IsConnect(Cn))
        {
            try
            {
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = Cn;
                cmd.CommandText = sql;
                // Parameters bind by position: values[0] to @p0, values[1] to @p1, and so on, so
                // the SQL must use these names. A null element is sent as DBNull.Value. With no
                // extra arguments the array is empty and nothing is bound.
                for (int i = 0; i < values.Length; i++)
                {
                    cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                }
                cmd.ExecuteNonQuery();
                return 0;
            }
            catch (Exception e)
            {
                Debug.Errdeal(e, "[" + sql + "]");
                throw new MyException(Language.SetStringLanguage("Err_ExeQuery"), e);
            }
            finally
            {
                CloseConnection(Cn);
            }
        }
        else
        {
            return -1;
        }
    }


    // 2009-06-15 测试 Sql server 连接
    public static int TestSQLServer(string sServer, string sDatabase, string sUsername, string sPassword)
    {
        try
        {
            // A failed connect throws MyException, which is caught below and reported as -1. A
            // null result (-2) means required arguments were empty, and 0 means a connection
            // opened and was closed again.
            SqlConnection Cn = MSSQLServer.ConnectDatabase(sServer, sDatabase, sUsername,sPassword);
            int ret = (Cn == null) ? (-2) : 0;
            // CloseConnection returns 0 on null, so the -2 path needs no separate check.
            CloseConnection(Cn);
            return ret;
        }
        catch (Exception e)
        {
            // The error goes only to the console and is not rethrown or logged.
            Console.WriteLine(e.Message);
            return -1;
        }
    }
}
