/*
 * Keeps a per-session list of temporary file paths and deletes those files on request.
 * AddTmpFileList records only non-empty paths of files that exist, creating the session's
 * ArrayList on first use. ClearUserTmpFile deletes each listed file that still exists and then
 * drops the list.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections;
using System.IO;

public class UserUtil
{
    public UserUtil()
    {
    }

    /// <summary>
    /// 保存用户临时文件
    /// </summary>
    /// <param name="path"></param>
    public static void AddTmpFileList(string path)
    {
        // A null path passes the first test but fails File.Exists, so nothing is recorded.
        if (path != "" && File.Exists(path))
        {
            if (HttpContext.Current.Session["usertmpfilelist"] == null)
            {
                HttpContext.Current.Session["usertmpfilelist"] = new ArrayList();
            }

            try
            {
                ArrayList al = (ArrayList)HttpContext.Current.Session["usertmpfilelist"];
                // The same path may be added more than once; the File.Exists check during clearing
                // skips copies already deleted.
                al.Add(path);
                HttpContext.Current.Session["usertmpfilelist"] = al;
            }
            catch (Exception ex)
            {
                Debug.Errdeal(ex);
            }
        }
    }

    /// <summary>
    /// 清除用户产生的临时文件
    /// </summary>
    public static void ClearUserTmpFile()
    {
        ClearUserTmpFile(HttpContext.Current.Session);
    }

    /// <summary>
    /// Session_End has no current HttpContext, so it hands in the session that ends.
    /// </summary>
    public static void ClearUserTmpFile(System.Web.SessionState.HttpSessionState session)
    {
        if (session["usertmpfilelist"] != null)
        {
            try
            {
                ArrayList al = (ArrayList)session["usertmpfilelist"];
                for (int i = 0; i < al.Count; i++)
                {
                    // Each deletion has its own try block, so one failed file does not stop the
                    // rest.
                    try
                    {
                        string tmppath = al[i].ToString();
                        if (tmppath != null && tmppath != "" && File.Exists(tmppath))
                        {
                            MyFileAccess.MyDeleteFile(tmppath);
                            Log.SaveLog("Clear User File delete file [" + tmppath + "]");
                        }
                    }
                    catch (Exception exin)
                    {
                        Debug.Errdeal(exin);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.Errdeal(ex);
            }
            finally
            {
                // The list is dropped even after failures, so files that could not be deleted are
                // no longer tracked.
                session["usertmpfilelist"] = null;
            }
        }
    }
}
