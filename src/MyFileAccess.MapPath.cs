/*
 * Checks, creates or deletes files and folders, or writes text to a file, mapping site-relative
 * paths to disk first when the flag asks; all mapping goes through MyServer.GetPath, so those
 * calls need a current HTTP context.
 */
using System;
using System.Web;
using System.IO;

/// <summary>
/// MyFileAccess 的摘要说明
/// </summary>
public partial class MyFileAccess
{


    public static bool MyFileExist(string sFilePath, bool bIsMapPath)
    {
        string str;
        str = sFilePath;
        if (bIsMapPath)
        {
            str = MyServer.GetPath(str);
        }
        return File.Exists(str);
    }

    public static bool MyCreateDir(string sDirPath, bool bIsMapPath)
    {
        string str;
        str = sDirPath;
        try
        {
            if (bIsMapPath)
            {
                str = MyServer.GetPath(str);
            }
            // This also creates any missing parent folders and succeeds if the folder already
            // exists; any failure, including a bad path, becomes false.
            Directory.CreateDirectory(str);
            return true;
        }
        catch
        {
            return false;
        }
    }

    public static bool MyDirExist(string sPath, bool bIsMapPath)
    {
        string str;
        str = sPath;
        if (bIsMapPath == true)
        {
            str = MyServer.GetPath(str);
        }
        return Directory.Exists(str);
    }

    public static void MyDeleteFile(string sFilePath, bool bIsMapPath)
    {
        string str;
        str = sFilePath;
        if (bIsMapPath == true)
        {
            str = MyServer.GetPath(str);
        }
        FileInfo fileInfo = new FileInfo(str);
        if (fileInfo.Exists == true)
        {
            // A missing file is skipped silently, so deleting twice is harmless.
            fileInfo.Delete();
        }
    }

    public static bool MyWriteToFile(string sCircle, string sPath, string sText)
    {
        try
        {
            // FileMode.Create replaces any existing file, so each call overwrites rather than
            // appends.
            FileStream fs = new FileStream(MyServer.GetPath(sPath), FileMode.Create);
            //获得字节数组
            byte[] data;
            // Only the exact value CxCxCx writes the text unchanged in the system default code
            // page; any other value writes ASCII, where non-ASCII characters become question
            // marks, plus a trailing newline.
            if (sCircle == "CxCxCx")
            {
                data = System.Text.Encoding.Default.GetBytes(sText);
            }
            else
            {
                data = new System.Text.ASCIIEncoding().GetBytes(sText + System.Environment.NewLine);
            }
            //开始写入

            fs.Write(data, 0, data.Length);

            //清空缓冲区、关闭流

            fs.Dispose();

            return true;
        }
        catch
        {
            return false;
        }

    }


}
