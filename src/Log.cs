/*
 * Appends timestamped lines to a per-day file in the RecordRunlog folder and to RunLog.txt at the
 * site root, and mirrors them in a static string that RunlogContent exposes. SaveLog holds a
 * method-level lock. Once the in-memory copy passes 20000 characters, SaveLog calls ClearRunlog,
 * which deletes RunLog.txt and calls SaveLog again, re-entering the lock on the same thread.
 * sRunlogPath is scratch state that each method reassigns before use.
 */
using Microsoft.VisualBasic;
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

/// <summary>
/// Log 的摘要说明
/// </summary>
public class Log
{
    private static string sRunlogContent = "";
    public static string RunlogContent
    {
        get { return Log.sRunlogContent; }
    }

    private static string sRunlogPath = "";
    private static string sRunlogDirectory = "";
    /// <summary>
    /// 判断日志文件夹是否存在，如果不存则主动创建
    /// </summary>
    private static int InitLogDirectory()
    {
        // Gives -1 only when the folder is missing and MakeDir returns an empty name; an existing
        // folder gives 0 without touching the disk.
        sRunlogDirectory = MyServer.GetPath("~/") + "\\RecordRunlog";
        if (!System.IO.Directory.Exists(sRunlogDirectory))
        {
            string dirname = MyFileAccess.MakeDir(sRunlogDirectory);
            if (dirname == "")
            {
                return -1;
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
    /// 保存（一次一个线程）
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    public static void SaveLog(string sContent)
    {
        System.DateTime dt = DateTime.Now;
        string mydate = dt.ToString("yyyyMMdd");
        string mydatetime = dt.ToString("yyyy-MM-dd HH:mm:ss");
        // If the folder cannot be made, the entry is dropped entirely, console line included.
        if (InitLogDirectory() == 0)
        {
            sRunlogPath = sRunlogDirectory + "\\RunLog(" + mydate + ").txt";
            MyFileAccess.AppendLine(sRunlogPath, "<" + mydatetime + ">" + sContent);

            sRunlogPath = MyServer.GetPath("~/") + "\\RunLog.txt";
            MyFileAccess.AppendLine(sRunlogPath, "<" + mydatetime + ">" + sContent);
            sRunlogContent = sRunlogContent + "\r\n<" + mydatetime + ">" + sContent;

            // The nested SaveLog inside ClearRunlog logs the deletion into both files and into the
            // emptied string. The line after this block then overwrites that string with a single
            // marker entry.
            if (sRunlogContent.Length > 20000)
            {
                ClearRunlog();
                sRunlogContent = "<" + mydatetime + ">Auto Delete Runlog";
            }
            System.Console.WriteLine("SaveLog --------------> " + sContent);
        }
    }
    /// <summary>
    /// 读取日志记录 
    /// </summary>
    public static string ReadRunlog()
    {
        sRunlogPath = MyServer.GetPath("~/") + "\\RunLog.txt";
        return MyFileAccess.ReadTextFileContent(sRunlogPath);
    }
    /// <summary>
    /// 清空日志记录
    /// </summary>
    public static void ClearRunlog()
    {
        sRunlogPath = MyServer.GetPath("~/") + "\\RunLog.txt";
        sRunlogContent = "";
        MyFileAccess.MyDeleteFile(sRunlogPath);
        Log.SaveLog("Clear Runlog File delete file [" + sRunlogPath + "]");
    }
}
