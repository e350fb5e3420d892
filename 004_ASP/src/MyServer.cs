/*
 * Turns a site-relative path into a physical path through the current request's server.
 */
using System.Web;

/// <summary>
/// MyServer 的摘要说明
/// </summary>
public class MyServer
{

    public static string GetPath(string sPath)
    {
        return HttpContext.Current.Server.MapPath(sPath);
    }

}
