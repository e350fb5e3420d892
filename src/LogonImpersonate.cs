/*
 * Logs on as another Windows account (advapi32.dll) and impersonates it for the current thread.
 * Only builds with another version string reach it.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

public class LogonImpersonate
{
    private const int LOGON32_LOGON_NEW_CREDENTIALS = 9;
    private const int LOGON32_PROVIDER_DEFAULT = 0;

    [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool LogonUser(string username, string domain, string password, int logonType, int logonProvider, ref IntPtr token);

    private WindowsImpersonationContext context = null;

    public LogonImpersonate(string username, string password)
    {
        IntPtr token = IntPtr.Zero;
        if (LogonUser(username, ".", password, LOGON32_LOGON_NEW_CREDENTIALS, LOGON32_PROVIDER_DEFAULT, ref token))
        {
            context = WindowsIdentity.Impersonate(token);
        }
    }
}
