/*
 * Static helpers for writing and reading text files, creating and deleting directories, and
 * opening paths in Explorer or with their associated program. The methods share no state and can
 * be called in any order. Most of them report status through the return value, 0 for success and
 * -1 for failure, and catch exceptions instead of letting them reach the caller. MakeDir,
 * ReadTextFileContent and GetFileType return a string, with "" standing for failure or no result.
 * Caught errors are written to the console or passed to Debug.Errdeal.
 */
using System;
using System.Diagnostics;
using System.IO;

/// <summary>
/// MyFileAccess 的摘要说明
/// </summary>
public partial class MyFileAccess
{
    /// <summary> 
    /// 在指定路径后追加文本字符 
    /// </summary> 
    /// <param name="sTextFilePath">指定的文件路径</param> 
    /// <param name="sContent">要添加的文本内容</param> 
    public static int AppendLine(string sTextFilePath, string sContent)
    {
        // Trim runs before the try, so a null path throws NullReferenceException instead of
        // returning -1.
        string filepath = sTextFilePath.Trim();
        try
        {
            // File.AppendText creates the file when it does not exist, and otherwise writes after
            // its current end.
            using (StreamWriter sw = File.AppendText(filepath))
            {
                // WriteLine appends Environment.NewLine, so repeated calls put each content string
                // on its own line.
                sw.WriteLine(sContent);
                sw.Flush();
                sw.Close();
                return 0;
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("!AppendLine " + e.Message);
            return -1;
        }
    }

    /// <summary> 
    /// 将文本内容写入指定文件（覆盖原有内容） 
    /// </summary> 
    /// <param name="sTextFilePath">指定的文件路径</param> 
    /// <param name="sContent">要写入的文本内容</param> 
    public static int WriteFile(string sTextFilePath, string sContent)
    {
        string sWork = sTextFilePath.Trim();
        try
        {
            // This constructor replaces any existing content. If the parent directory is missing,
            // the exception is caught and the method returns -1.
            using (StreamWriter sw = new StreamWriter(sWork))
            {
                //将前面存储的文本内容写进去 
                sw.Write(sContent);
                sw.Flush();
                sw.Close();
            }
            return 0;
        }
        catch (Exception e)
        {
            Console.WriteLine("!AppendLine " + e.Message);
            return -1;
        }
    }


    /// <summary>
    /// 把一个路径名标准化，如果文件不存在则创建它
    /// </summary>
    /// <param name="sDirectory"></param>
    /// <returns></returns>
    public static string MakeDir(string sDirectory)
    {
        string filepath = sDirectory.Trim();
        if (filepath != "")
        {
            // Removes one trailing "\" or "/" so that Directory.Exists checks the bare path; for
            // example "C:\data\" becomes "C:\data".
            if (filepath.Length > 1 && (filepath.Substring(filepath.Length - 1) == "\\" || filepath.Substring(filepath.Length - 1) == "/"))
            {
                filepath = filepath.Substring(0, filepath.Length - 1);
            }
            if (Directory.Exists(filepath))
            {
                // On this path the result has no trailing separator, while the result at the end
                // of the method always ends with "\".
                return filepath;
            }
            else
            {
                string working_path = "";
                int beginpos = 0;
                bool bfined = false;

                // Adds a final backslash so the scan below also reaches the last path component.
                // Only backslashes are treated as separators by that scan.
                if (filepath.Substring(filepath.Length - 1) != "\\")
                {
                    filepath += "\\";
                }

                // For a UNC path, beginpos ends up just past the separator that follows the server
                // name. For "\\srv\share\a\" beginpos is 6, so the first prefix created or checked
                // is "\\srv\share\".
                if (filepath.Substring(0, 2) == "\\\\")
                {
                    //如果是UNC路径，找到第三级目录的位置 
                    for (int i = 2; i < filepath.Length; i++)
                    {
                        if (filepath.Substring(i, 1) == "\\")
                        {
                            beginpos = i + 1;
                            bfined = true;
                            break;
                        }
                    }
                    if (bfined == false)
                    {
                        return "";
                    }
                }
                else
                {
                    // A local path is expected to start with a three-character drive root such as
                    // "C:\". Starting at index 3 skips that root's separator, so "C:\a\b\" yields
                    // "C:\a\" and then "C:\a\b\".
                    beginpos = 3;
                }


                for (int i = beginpos; i < filepath.Length; i++)
                {
                    if (filepath.Substring(i, 1) == "\\")
                    {
                        // Each prefix runs up to and including a separator, so every parent is
                        // created before its child.
                        working_path = filepath.Substring(0, i + 1);
                        if (!Directory.Exists(working_path))
                        {
                            //创建目录 
                            try
                            {
                                Directory.CreateDirectory(working_path);
                            }
                            catch (Exception ex)
                            {
                                // The first failure ends the walk and returns "". Directories
                                // already created stay in place.
                                Debug.Errdeal(ex, sDirectory);
                                return "";
                            }
                        }
                    }
                }

                if (Directory.Exists(filepath))
                {
                    return filepath;
                }
                return "";
            }
        }
        else
        {
            return "";
        }
    }

    public static int MyDeleteFile(string filepath)
    {
        // An empty or missing path counts as success. File.Exists(null) is false, so a null path
        // also returns 0.
        if (filepath != "" && File.Exists(filepath))
        {
            try
            {
                File.Delete(filepath);
                return 0;
            }
            catch (Exception e)
            {
                Debug.Errdeal(e, "[" + filepath + "]");
                return -1;
            }
        }
        return 0;
    }

    public static int MyDeleteDirectory(string path)
    {
        if (path != "" && System.IO.Directory.Exists(path))
        {
            try
            {
                // Passing true removes all files and subdirectories along with the directory
                // itself.
                System.IO.Directory.Delete(path, true);
                return 0;
            }
            catch (Exception e)
            {
                Debug.Errdeal(e, "[" + path + "]");
                return -1;
            }
        }
        return 0;
    }

    public static int MyDeleteDirectoryFiles(string path)
    {
        if (path != "" && System.IO.Directory.Exists(path))
        {
            try
            {
                DirectoryInfo tmp = new DirectoryInfo(path);
                // Only files directly inside the directory are deleted, and subdirectories are
                // left alone.
                foreach (System.IO.FileInfo f in tmp.GetFiles())
                {
                    try
                    {
                        f.Delete();
                    }
                    catch (Exception e)
                    {
                        // When a file cannot be deleted, the error is reported and the loop moves
                        // on, so the method can still return 0 with some files left behind.
                        Debug.Errdeal(e, "[" + f.FullName + "]");
                    }
                }
                return 0;
            }
            catch (Exception e)
            {
                Debug.Errdeal(e, "[" + path + "]");
                return -1;
            }
        }
        return 0;
    }

    /// <summary>
    /// 通过完整路径读取一个文本文件,并返回文件内容.
    /// </summary>
    /// <param name="sTextFilePath"></param>
    /// <returns>text content</returns>
    public static string ReadTextFileContent(string sTextFilePath)
    {
        string sFilePath = sTextFilePath.Trim();

        try
        {
            if (File.Exists(sFilePath))
            {
                string output = "";

                using (StreamReader sr = new StreamReader(sFilePath))
                {
                    String line;
                    // Lines are joined with "\r\n" and the final newline is dropped. Because an
                    // empty output means no line has been kept yet, leading blank lines disappear:
                    // "\n\na\nb\n" becomes "a\r\nb".
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (output != "")
                        {
                            output = output + "\r\n" + line;
                        }
                        else
                        {
                            output = line;
                        }
                    }
                    return output;
                }
            }
            else
            {
                // A missing file, an empty file and a read error all return "", so callers cannot
                // tell them apart.
                return "";
            }
        }
        catch (Exception e)
        {
            Debug.Errdeal(e, "[" + sTextFilePath + "]");
            return "";
        }
    }


    /// <summary> 
    /// 在资源管理器中打开指定目录. 
    /// </summary> 
    /// <param name="sSomePath">想要打开的目录</param> 
    /// <returns>成功返回0，失败返回-1</returns> 
    public static int OpenDirectoryWithExplorer(string sSomePath)
    {
        //调用资源管理器打开目录 
        string sWork = sSomePath.Trim();
        if (sWork != "")
        {
            try
            {
                // A directory is opened directly. For a file, Explorer opens the directory that
                // contains it.
                if (Directory.Exists(sWork))
                {
                    Process p;
                    p = new Process();
                    p.StartInfo.FileName = "explorer.exe";
                    p.StartInfo.Arguments = sWork;
                    p.Start();
                    return 0;
                }
                else if (File.Exists(sWork))
                {
                    FileInfo f = new FileInfo(sWork);
                    Process p;
                    p = new Process();
                    p.StartInfo.FileName = "explorer.exe";
                    p.StartInfo.Arguments = f.DirectoryName;
                    p.Start();
                    return 0;
                }
                else
                {
                    return -1;
                }
            }
            catch (Exception e)
            {
                //找不到路径 
                Debug.Errdeal(e);
                return -1;
            }
        }
        else
        {
            return -1;
        }
    }

    public static int MyShell(string path)
    {
        if (File.Exists(path))
        {
            // Start runs outside any try block, so an exception it raises reaches the caller
            // instead of becoming -1.
            ProcessStartInfo PSI = new ProcessStartInfo(path);
            Process process = new Process();
            process.StartInfo = PSI;
            process.Start();
            return 0;
        }
        return -1;
    }

    public static string GetFileType(string path)
    {
        if (File.Exists(path))
        {
            FileInfo f = new FileInfo(path);
            string strNameExt = f.Name;
            // The check requires a dot after the first character and then takes the text after the
            // last dot. "a.tar.gz" gives "gz", while ".gitignore" and ".x.y" give "" because their
            // first dot is at index 0.
            if (strNameExt.IndexOf(".") > 0)
            {
                return strNameExt.Substring(strNameExt.LastIndexOf(".") + 1);
            }
            return "";
        }
        return "";
    }
}
