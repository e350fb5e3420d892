/*
 * Runs one-shot file commands: the p1 query value chooses deleting or downloading a file named by
 * p2. PathInFolder resolves that name against the tmpplay or tmpdownload folder under the site
 * root before any file access. Deletion is skipped while the session flag keeptmpfile is true.
 * That flag is reset to false at the end of every load, so it only covers the next request, and
 * each load ends by calling MyServer.CloseWindow.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public class MyTmpPage: System.Web.UI.Page
{
    protected HtmlForm form1;

    /// <summary>
    /// Returns folder plus name only when its full path lies inside the full path of folder;
    /// otherwise, or on any exception, it returns an empty string, which File.Exists then rejects.
    /// For example, "a.wav" under tmpplay\ is returned, while "..\a.wav" resolves to the parent
    /// folder and yields "".
    /// </summary>
    private static string PathInFolder(string folder, string name)
    {
        string path = folder + name;
        try
        {
            string baseFull = Path.GetFullPath(folder);
            // A trailing separator is forced so that a sibling folder such as tmpplay2 cannot pass
            // the prefix test meant for tmpplay.
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseFull += Path.DirectorySeparatorChar;
            if (Path.GetFullPath(path).StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
                return path;
        }
        catch (Exception) { }
        return "";
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // Commands run only on the first request, not on postbacks.
        if (!Page.IsPostBack)
        {
            string cmd = MyUtil.NoNullString(Request.QueryString["p1"]).Trim();
            string target1 = "";
            string path1 = "";

            switch (cmd)
            {
                case "c001":   //删除文件命令
                    target1 = MyUtil.NoNullString(Request.QueryString["p2"]).Trim();
                    bool keep = MyUtil.ParseToBool(MyUtil.NoNullString(Session["keeptmpfile"]));

                    // A missing file is ignored silently here, unlike the two download cases,
                    // which report it.
                    if (target1 != "" && !keep)
                    {
                        path1 = PathInFolder(MyServer.GetPath("~/") + "tmpplay\\", target1);

                        if (File.Exists(path1))
                        {
                            MyFileAccess.MyDeleteFile(path1);
                            Log.SaveLog("command delete file [" + path1 + "]");
                        }
                    }
                    break;
                case "c002":   //下载文件命令
                    target1 = MyUtil.NoNullString(Request.QueryString["p2"]).Trim();

                    if (target1 != "")
                    {
                        path1 = PathInFolder(MyServer.GetPath("~/") + "tmpplay\\", target1);

                        if (File.Exists(path1))
                        {
                            try {
                                // The path is registered with UserUtil.AddTmpFileList before it is
                                // handed to MyServer.DownloadFile; only MyException from either
                                // call is caught, and it is shown with the Err_Download text.
                                UserUtil.AddTmpFileList(path1);
                                MyServer.DownloadFile(path1); 
                            }
                            catch (MyException ex) { Debug.ShowError(new MyException (Language.SetStringLanguage("Err_Download"), ex)); }
                        }
                        else 
                            Debug.ShowError(new MyException (Language.SetStringLanguage("Err_DownloadNoFile"))); 
                    }
                        
                    break;
                case "c003":   //下载文件命令
                    target1 = MyUtil.NoNullString(Request.QueryString["p2"]).Trim();

                    if (target1 != "")
                    {
                        // Same steps as c002, but the name is resolved against tmpdownload instead
                        // of tmpplay.
                        path1 = PathInFolder(MyServer.GetPath("~/") + "tmpdownload\\", target1);

                        if (File.Exists(path1))
                        {
                            try {
                                UserUtil.AddTmpFileList(path1);
                                MyServer.DownloadFile(path1);
                            }
                            catch (MyException ex) { Debug.ShowError(new MyException (Language.SetStringLanguage("Err_Download"), ex)); }
                        }
                        else
                            Debug.ShowError(new MyException(Language.SetStringLanguage("Err_DownloadNoFile"))); 
                    }

                    break;
                default:
                    break;
            } 
        }
        // Runs on every load, including postbacks and unknown or empty commands.
        Session["keeptmpfile"] = false;
        MyServer.CloseWindow();
    }
}
