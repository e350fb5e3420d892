/*
 * Answers a polling request with XML describing a recorder system and its channels. When rcdname
 * equals refreshme, Page_Load calls GetSystemRunInfo, which reads two status text files under mdr
 * and splits their lines on " __" into fixed-position fields. From these it concatenates a
 * response element holding one rcd element and, while the system counts as running, one ch element
 * per non-empty channel line. The GetText_ methods and GetChannelColorByState turn numeric codes
 * into the strings placed in those elements. For any other rcdname, this code writes nothing.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public class Default2 : System.Web.UI.Page
{
    protected HtmlForm form1;

    protected void Page_Load(object sender, EventArgs e)
    {
        // Request.Params also searches form fields, cookies and server variables, not only the
        // query string.
        string rcdname = Server.UrlDecode(MyUtil.NoNullString(Request.Params["rcdname"]).Trim());
        string result = "";
        
        try
        {
            if (rcdname.Equals("refreshme"))
            {
                result = GetSystemRunInfo();
                Response.ContentType = "text/xml";
                Response.AppendHeader("Cache-Control", "no-cache");
                Response.Write(result);
                // Response.End aborts the thread with ThreadAbortException, so the filter below
                // excludes it and a normal end is not passed to Debug.Errdeal.
                Response.End(); 
            }
        }
        catch (Exception ex) when (!(ex is System.Threading.ThreadAbortException))
        {
            Debug.Errdeal(ex);
        }
    }
    /// <summary>
    /// 获取系统通道运行状态信息
    /// </summary>
    /// <returns></returns>
    private string getRcdSystemInfo()
    {

        // A missing file yields an empty string, which GetSystemRunInfo treats as having no system
        // data.
        string strFilename = MyServer.GetPath("//mdr//st_web.txt");
        if (File.Exists(strFilename))
        {
            return MyFileAccess.ReadTextFileContent(strFilename);
        }
        else
        {
            return "";
        }
    }
    private string getChannelInfo()
    {
        // This file is read only when the system line reports channels and a recent update.
        string strFilename = MyServer.GetPath("//mdr//st_ch_web.txt");
        if (File.Exists(strFilename))
        {
            return MyFileAccess.ReadTextFileContent(strFilename);
        }
        else
        {
            return "";
        }
    }
    public string GetSystemRunInfo()
    {
        //参数设置
        string rcdid = "";
        // When the system file is missing or empty, every rcd field stays empty, ch_count stays 0
        // and no ch elements follow.
        string response = "<response>";
        string ip = "";
        string lastuser = "";
        string sys_start = "";
        string ver = "";
        string card_type = "";
        int ch_count = 0;
        string run = "";

        //系统信息
        string rcdInfo = getRcdSystemInfo();
        if (!rcdInfo.Equals(""))
        {
            // Fields by position are 0 last update time, 1 id, 2 start time, 3 last user, 4
            // version, 5 card type, 6 channel count and 7 ip. A line with fewer than eight fields
            // throws IndexOutOfRangeException, which reaches the catch in Page_Load.
            string[] rcdInfos = rcdInfo.Split(new string[] { " __" }, StringSplitOptions.None);
            rcdid = rcdInfos[1].Trim();
            ip = rcdInfos[7].Trim();
            lastuser = rcdInfos[3].Trim();
            sys_start = rcdInfos[2].Trim();
            ver = rcdInfos[4].Trim();
            card_type = rcdInfos[5].Trim();
            ch_count = MyUtil.ParseToInteger(rcdInfos[6]);

            string lastupdate = rcdInfos[0];
            // run becomes no_0 when either time is empty, no_1 when the update time cannot be
            // parsed, no_2 when the update is stale, and yes otherwise.
            if (lastupdate.Equals("") || sys_start.Equals(""))
            {
                run = "no_0";
            }
            else
            {
                try
                {
                    DateTime datLastUpdate = DateTime.Parse(lastupdate);
                    long diff = MyDateTime.GetDateDiffWithSecond(datLastUpdate, DateTime.Now);
                    // The limit is 3*60; for example, a difference of 100 gives yes and a
                    // difference of 200 gives no_2.
                    run = (diff < (3 * 60)) ? "yes" : "no_2";
                }
                catch (Exception ex)
                {
                    Debug.Errdeal(ex);
                    run = "no_1";
                }
            }
        }

        response = response + "<rcd id = \"" + rcdid + "\" >";
        response = response + "<run>" + run + "</run>";
        response = response + "<ip>" + ip + "</ip>";
        response = response + "<usr>" + lastuser + "</usr>";
        response = response + "<sys_start>" + sys_start + "</sys_start>";
        response = response + "<ver>" + ver + "</ver>";
        response = response + "<card_type>" + card_type + "</card_type>";
        response = response + "<ch_count>" + ch_count.ToString() + "</ch_count>";
        response = response + "</rcd>";

        //通道信息
        string channelInfo;
        string chid = "";
        int rcdtype = -1;
        int state = -1;
        string capticks = "";
        string rcdticks = "";
        int direction = -1;
        string callingnumber = "";
        string callednumber="";
        string remark="";

        // Channels are listed only while run is yes, so a stale or unparsable status hides them
        // even when the channel file exists.
        if (ch_count > 0 && run.Equals("yes"))
        {
            channelInfo = getChannelInfo();
            if (!channelInfo.Equals(""))
            {
                // Lines are split on CRLF only; blank lines are skipped, and each remaining line
                // must hold at least eleven fields or indexing throws.
                string[] channelInfos = channelInfo.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                for (int i = 0; i < channelInfos.Length; i++)
                {
                    if (!(channelInfos[i].Trim()).Equals(""))
                    {
                        // Positions used are 0 channel id, 1 record type, 2 state, 3 call start, 4
                        // record start, 5 direction, 7 calling number, 8 called number and 10
                        // remark; each line overwrites every shared variable before its element is
                        // written.
                        string[] strAllinfo = channelInfos[i].Trim().Split(new string[] { " __" }, StringSplitOptions.None);
                        chid = strAllinfo[0].Trim();
                        rcdtype = MyUtil.ParseToInteger(strAllinfo[1]);
                        state = MyUtil.ParseToInteger(strAllinfo[2]);
                        capticks = strAllinfo[3].Trim();
                        rcdticks = strAllinfo[4].Trim();
                        direction = MyUtil.ParseToInteger(strAllinfo[5]);
                        string cli = strAllinfo[6].Trim();
                        callingnumber = strAllinfo[7].Trim();
                        callednumber = strAllinfo[8].Trim();
                        string chcode = strAllinfo[9].Trim();
                        remark = strAllinfo[10].Trim();
   
                        response = response + "<ch id=\"" + chid + "\">";
                        response = response + "<recordtype>" + GetText_RcdType(rcdtype) + "</recordtype>";
                        response = response + "<direction>" + GetText_CallDirection(direction) + "</direction>\r\n";
                        // Both durations run from the parsed start values up to the current time,
                        // computed by MyDateTime.GetDateDiff.
                        response = response + "<callduration>" + MyDateTime.GetDateDiff(MyDateTime.Parse(capticks), DateTime.Now) + "</callduration>";
                        response = response + "<recordduration>" + MyDateTime.GetDateDiff(MyDateTime.Parse(rcdticks), DateTime.Now) + "</recordduration>";
                        // The calling number, called number and remark pass through
                        // SecurityElement.Escape, so characters such as < and & stay valid inside
                        // the XML.
                        response = response + "<callingnumber>" + System.Security.SecurityElement.Escape(callingnumber) + "</callingnumber>";
                        response = response + "<callednumber>" + System.Security.SecurityElement.Escape(callednumber) + "</callednumber>";
                        response = response + "<state>" + GetText_State(state) + "</state>";//空闲通道无法显示
                        response = response + "<remark>" + System.Security.SecurityElement.Escape(remark) + "</remark>";
                        // The text colour follows the state code, while the background colour is
                        // fixed.
                        response = response + "<forecolor>" + GetChannelColorByState(state) + "</forecolor>";
                        response = response + "<bgcolor>#FFFF80</bgcolor>";
                        response = response + "</ch>";
                    }
                }
            }
        }

        response = response + "</response>";
        return response;
    }

    /// <summary>
    /// Only codes 0, 1 and 2 have their own text; -1 and every other value give unknow. For
    /// example, 1 gives audio and 5 gives unknow.
    /// </summary>
    public string GetText_RcdType(int rcdtype)
    {
        switch (rcdtype)
        {
            case -1:
                return "unknow";
            case 0:
                return "tension";
            case 2:
                return "key";
            case 1:
                return "audio";
            default:
                return "unknow";
        }
    }
    /// <summary>
    /// States 0 to 4 map to names; any other value, including -1, gives unknow.
    /// </summary>
    public string GetText_State(int state)
    {
        switch (state)
        {
            case 0:
                return "idle";
            case 4:
                return "open";
            case 1:
                return "ring";
            case 2:
                return "pickup";
            case 3:
                return "recording";
            case -1:
                return "unknow";
            default:
                return "unknow";
        }
    }
    /// <summary>
    /// Only codes 0, 1 and 2 have their own text; -1 and any other value fall through to unknow.
    /// </summary>
    public string GetText_CallDirection(int dir)
    {
        switch (dir)
        {
            case -1:
                return "unknow";
            case 0:
                return "call out";
            case 1:
                return "call in";
            case 2:
                return "no answer";
            default:
                return "unknow";
        }
    }
    /// <summary>
    /// Each state from 0 to 4 has its own colour; -1 and all unlisted states share #E0E0E0.
    /// </summary>
    public string GetChannelColorByState(int status)
    {
        switch (status)
        {
            case -1:
                return "#E0E0E0";
            case 0:
                return "#120000";
            case 1:
                return "#00C000";
            case 2:
                return "#0000FF";
            case 3:
                return "#FF0000";
            case 4:
                return "#FF00FF";
            default:
                return "#E0E0E0";
        }
    }
}
