/*
 * Server-side helpers for Web Forms pages: they map virtual paths, read the browser's
 * Accept-Language header, and send small scripts that open, close, reload or go back in a window,
 * or show an alert. Most scripts go through WriteJs, which registers a startup script under a
 * fixed key per helper, so each kind is emitted at most once per page. CloseWindow writes straight
 * to the response instead. DownloadFile streams a file as a CSV attachment.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI;
using System.IO;

/// <summary>
/// 服务器端辅助方法
/// </summary>
public class MyServer
{
    public MyServer()
    {
    }

    /// <summary>
    /// 写JavaScript
    /// </summary>
    /// <param name="skey"></param>
    /// <param name="js"></param>
    private static void WriteJs(System.Web.UI.Page pg, string skey, string js)
    {
        // The key is the page type plus the name, so a second call with the same key on the same
        // page is ignored. For example, two Msgbox calls show only the first message.
        if (!pg.ClientScript.IsStartupScriptRegistered(
            pg.GetType(), skey))
        {
            pg.ClientScript.RegisterStartupScript(
                         pg.GetType(), skey, js);
        }
    }

    /// <summary>
    /// 取得某路径下的绝对路径
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public static string GetPath(string path)
    {
        // Resolved against the application; "~/" gives the root folder, where the language packs
        // live.
        return HttpContext.Current.Server.MapPath(path);
    }

    /// <summary>
    /// 取得用户语言类型
    /// </summary>
    /// <returns></returns>
    public static string GetLocalLanguage()
    {
        // This is the raw header value, which is null when the browser sends none.
        // Language.GetMyLanuageType parses it.
        string syslan = HttpContext.Current.Request.ServerVariables["HTTP_ACCEPT_LANGUAGE"];//取得语言类型
        Log.SaveLog("syslan = [" + syslan + "]");
        return syslan;
    }

    /// <summary>
    /// 打开某页面
    /// </summary>
    /// <param name="url"></param>
    public static void OpenUrl(Page pg, string url)
    {
        WriteJs(pg, "OpenUrl", "<script>window.open('" + HttpUtility.JavaScriptStringEncode(url) + "');</Script>");
    }

    /// <summary>
    /// 打开某页面
    /// </summary>
    /// <param name="url"></param>
    public static void OpenUrlOnce(Page pg, string url)
    {

        // The named target 'cFrameID' makes repeated opens reuse one window, sized 710 by 330 with
        // no toolbars or scrollbars.
        WriteJs(pg, "OpenUrlOnce", "<script>window.open('" + HttpUtility.JavaScriptStringEncode(url) + "', 'cFrameID', 'toolbar=no,location=no,directories=no,status=no,menubar=no,scrollbars=no,resizable=no,width=710,height=330');</Script>");
    }

    /// <summary>
    /// 关闭当前窗口
    /// </summary>
    public static void CloseWindow()
    {
        // Written directly into the response output rather than registered, so it is not
        // deduplicated and appears wherever the output stands at that moment.
        HttpContext.Current.Response.Write("<script Language=JavaScript>window.close();</script>");
    }

    /// <summary>
    /// 弹出消息框
    /// </summary>
    /// <param name="pg"></param>
    /// <param name="msg"></param>
    public static void Msgbox(System.Web.UI.Page pg, string msg)
    {
        WriteJs(pg, "Msgbox", "<script>alert('" + HttpUtility.JavaScriptStringEncode(msg) + "')</script>");
    }

    /// <summary>
    /// 下载文件
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public static int DownloadFile(string path)
    {
        // Returns -1 when the file does not exist and 0 once it is written. Errors while writing
        // are rethrown as MyException with a translated message.
        if (File.Exists(path))
        {
            try
            {
                FileInfo file = new FileInfo(path);
                HttpContext.Current.Response.Clear();
                HttpContext.Current.Response.Charset = SysConfig.WebOutputCharSet;
                // The length header comes from the file size. The content type is always text/csv,
                // whatever the file holds.
                HttpContext.Current.Response.AddHeader("content-disposition", "attachment;filename=" + file.Name);
                HttpContext.Current.Response.AddHeader("content-length", file.Length.ToString());
                HttpContext.Current.Response.ContentType = "text/csv";
                HttpContext.Current.Response.WriteFile(file.FullName);
                return 0;
            }
            catch (Exception ex)
            {
                Debug.Errdeal(ex);
                throw new MyException(Language.SetStringLanguage(SysConfig.LAB_ERR_DOWNLOAD), ex);
            }
        }
        return -1;
    }

    /// <summary>
    /// 返回上一页
    /// </summary>
    /// <param name="pg"></param>
    public static void ReturnLastPage(System.Web.UI.Page pg)
    {
        // Goes back two history entries, not one.
        WriteJs(pg, "ReturnLastPage", "<script language=javascript>history.go(-2);</script>");
    }

    /// <summary>
    /// 刷新界面
    /// </summary>
    /// <param name="pg"></param>
    public static void RefreshPage(System.Web.UI.Page pg)
    {
        WriteJs(pg, "RefreshPage", "<script language=javascript>window.location.reload();</script>");
    }
}
