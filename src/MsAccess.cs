/*
 * Access databases (.mdb, .lan) through ODBC with the Access driver, in the same way as
 * MSSQLServer works with SQL Server: every Execute call closes the connection it was given, and a
 * failure is logged and thrown as MyException with a translated message. Values of new SQL are
 * passed as parameters, one "?" each, in order.
 */
using System;
using System.Data;
using System.Data.Odbc;

public class MsAccess
{
    /// <summary>
    /// Returns an open connection, or null when no path is given.
    /// </summary>
    public static OdbcConnection ConnectDatabase(string sPath, string sPassword)
    {
        if (sPath.Trim() == "")
        {
            return null;
        }
        OdbcConnection cn = new OdbcConnection();
        try
        {
            cn.ConnectionString = "Driver={Microsoft Access Driver (*.mdb)};Dbq=" + sPath.Trim() + ";Pwd=" + sPassword + ";";
            cn.Open();
            return cn;
        }
        catch (Exception e)
        {
            Debug.Errdeal(e, "[Can not connect to the database " + sPath + "]");
            throw new MyException(Language.SetStringLanguage("Err_ConnectDatabase"), e);
        }
    }

    private static OdbcCommand MakeCommand(OdbcConnection Cn, string sql, object[] values)
    {
        OdbcCommand cmd = new OdbcCommand(sql, Cn);
        foreach (object value in values)
        {
            cmd.Parameters.AddWithValue("?", value ?? DBNull.Value);
        }
        return cmd;
    }

    public static DataView ExecuteQueryForDataView(OdbcConnection Cn, string sql, params object[] values)
    {
        if (Cn != null && Cn.State != ConnectionState.Closed)
        {
            try
            {
                OdbcDataAdapter da = new OdbcDataAdapter(MakeCommand(Cn, sql, values));
                DataSet objDataSet = new DataSet();
                da.Fill(objDataSet, "tbl");
                return new DataView(objDataSet.Tables["tbl"]);
            }
            catch (Exception e)
            {
                Debug.Errdeal(e, "[" + sql + "]");
                throw new MyException(Language.SetStringLanguage("Err_ExeQuery"), e);
            }
            finally
            {
                Cn.Close();
            }
        }
        return null;
    }

    public static int ExecuteUpdate(OdbcConnection Cn, string sql, params object[] values)
    {
        if (Cn != null && Cn.State != ConnectionState.Closed)
        {
            try
            {
                MakeCommand(Cn, sql, values).ExecuteNonQuery();
                return 0;
            }
            catch (Exception e)
            {
                Debug.Errdeal(e, "[" + sql + "]");
                throw new MyException(Language.SetStringLanguage("Err_ExeQuery"), e);
            }
            finally
            {
                Cn.Close();
            }
        }
        return -1;
    }
}
