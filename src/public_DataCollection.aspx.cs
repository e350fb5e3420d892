/*
 * Answers a GET request with an XML list of records whose time lies between two query-string
 * timestamps, dt1 and dt2. Page_Load reformats each compact timestamp into a dashed form.
 * getResponse parses it again, builds a date-range query for whichever database the settings
 * select, and turns each returned row into a record element. A failure is written back as an error
 * element holding the escaped message and stack trace instead of the list.
 */
using System;
using System.Data;
using System.Globalization;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls; 

public partial class public_DataCollection : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!Page.IsPostBack)
        {
            string dt1 = MyUtil.NoNullString(Request.QueryString["dt1"]).Trim();
            string dt2 = MyUtil.NoNullString(Request.QueryString["dt2"]).Trim();
            
            string result,strMsg;
            try
            {
                // Each value must have at least 14 characters laid out as yyyyMMddHHmmss, and any
                // characters past the fourteenth are ignored; a shorter value makes Substring
                // throw, which lands in the catch below.
                dt1 = dt1.Substring(0, 4) + "-" + dt1.Substring(4,2) + "-" + dt1.Substring(6,2)+" "+dt1.Substring(8,2)+":"+dt1.Substring(10,2)+":"+dt1.Substring(12,2);
                dt2 = dt2.Substring(0, 4) + "-" + dt2.Substring(4, 2) + "-" + dt2.Substring(6, 2) + " " + dt2.Substring(8, 2) + ":" + dt2.Substring(10, 2) + ":"+dt2.Substring(12,2);
               
               result = getResponse(dt1,dt2);
               Response.Write(result);
            }
            catch (Exception se)
            {
                System.Console.Write(se.StackTrace);
                // This response carries no XML declaration, only the error element.
                strMsg = "<error><message>" + System.Security.SecurityElement.Escape(se.Message) + "</message><StackTrace>" + System.Security.SecurityElement.Escape(se.StackTrace) + "</StackTrace></error>";
                Response.Write( strMsg);
            }
        }
    }

    /// <summary>
    /// 查询结果。
    /// </summary>
    /// <param name="dt1">开始时间YYYY-MM-dd hh:mm:ss</param>
    /// <param name="dt2">结束时间YYYY-MM-dd hh:mm:ss</param>
    /// <returns>查询结果Xml</returns>
    private String getResponse(String dt1, String dt2)
    {
        String result = "<?xml version='1.0' encoding='utf-8'?><recordlist count = \"0\">";
        try
        {
            String sql = "";

            // Parsing and reformatting with the invariant culture lets only a real date in exactly
            // this layout reach the SQL text. A bad value such as month 13 throws FormatException,
            // which is not a MyException, so it is handled in Page_Load.
            dt1 = DateTime.ParseExact(dt1, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            dt2 = DateTime.ParseExact(dt2, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

            // The SQL Server branch quotes the timestamps as strings, while the other branch wraps
            // them in # delimiters.
            if (WebMisc.Instance().Misc.UseSQLServerDatabse)
            {
                sql = "select * from record where [time] >='" + dt1 + "' and [time]<='"+dt2+"'";
            }
            else
            {
                sql = "select * from record where [time] >=#" + dt1 + "# and [time]<=#" + dt2 + "#";
            }
            DataView dv = Record.GetRecordData(sql);

            // With a null view the header keeps count 0, and the output is an empty recordlist.
            if (dv != null)
            {
                result = "<?xml version='1.0' encoding='utf-8'?><recordlist count = \"" + dv.Count.ToString() + "\">";
                String fragement = "";
                for (int i = 0; i < dv.Count; i++)
                {
                    fragement = "<record>";
                    // Text fields are escaped with SecurityElement.Escape so that characters such
                    // as < and & do not break the XML.
                    fragement += "<ch>" + System.Security.SecurityElement.Escape(MyUtil.NoNullString(dv.Table.Rows[i]["chnl"])) + "</ch>";
                    fragement += "<dept>" + System.Security.SecurityElement.Escape(MyUtil.NoNullString(dv.Table.Rows[i]["dept"])) + "</dept>";
                    //in out direction.0 is out ,1 is in ,in is default.
                    fragement += "<direction>" + (MyUtil.NoNullString(dv.Table.Rows[i]["type"]).Equals("OUT") ? "0" : "1") + "</direction>";
                    fragement += "<channelnumber>" + System.Security.SecurityElement.Escape(MyUtil.NoNullString(dv.Table.Rows[i]["telno"])) + "</channelnumber>";
                    fragement += "<dialnumber>" + System.Security.SecurityElement.Escape(MyUtil.NoNullString(dv.Table.Rows[i]["dtmf"])) + "</dialnumber>";
                    fragement += "<time>" + MyUtil.NoNullString(dv.Table.Rows[i]["time"]) + "</time>";
                    fragement += "<duration>" + MyUtil.NoNullInt(dv.Table.Rows[i]["rcd_duration_sec"]).ToString() + "</duration>";
                    fragement += "<vocpath>" + System.Security.SecurityElement.Escape(MyUtil.NoNullString(dv.Table.Rows[i]["vocpath"])) + "</vocpath>";
                    fragement += "<filename>" + System.Security.SecurityElement.Escape(MyUtil.NoNullString(dv.Table.Rows[i]["fullname"])) + "</filename>";

                    fragement += "</record>";
                    result += fragement;
                    fragement = "";
                }
            }        

            result += "</recordlist>";
        }
        catch (MyException e)
        {
            // Only MyException is turned into error XML here, and that string replaces the list
            // entirely; other exceptions propagate to Page_Load.
            result = "<error><message>" + System.Security.SecurityElement.Escape(e.Message) + "</message><StackTrace>" + System.Security.SecurityElement.Escape(e.StackTrace) + "</StackTrace></error>";
            return result;
        }
        return result;
    }
}
