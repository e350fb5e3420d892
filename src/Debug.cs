/*
 * Error handling for pages: Errdeal writes an exception to the run log, ShowError sends the
 * browser to the error page with the exception's message.
 */
using System;
using System.Web;

public class Debug
{
    public static void Errdeal(Exception e)
    {
        Errdeal(e, "");
    }

    public static void Errdeal(Exception e, string info)
    {
        Log.SaveLog("!" + e.GetType().Name + " " + e.Message + " " + info + "\r\n" + e.StackTrace);
    }

    public static void ShowError(MyException e)
    {
        Errdeal(e);
        HttpContext.Current.Response.Redirect("ErrPage.aspx?message=" + HttpUtility.UrlEncode(e.Message));
    }
}
