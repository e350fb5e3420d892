/*
 * Maps a network share to a local drive letter through the Windows networking API (mpr.dll).
 * Only builds with another version string reach it.
 */
using System.Runtime.InteropServices;

public class WNetHelper
{
    [StructLayout(LayoutKind.Sequential)]
    private class NetResource
    {
        public int dwScope = 0;
        public int dwType = 1;              // RESOURCETYPE_DISK
        public int dwDisplayType = 0;
        public int dwUsage = 0;
        public string lpLocalName;
        public string lpRemoteName;
        public string lpComment = null;
        public string lpProvider = null;
    }

    [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
    private static extern uint WNetAddConnection2(NetResource netResource, string password, string username, uint flags);

    /// <summary>
    /// Returns 0 on success, otherwise the Windows error code.
    /// </summary>
    public static uint WNetAddConnection(string username, string password, string remoteName, string localName)
    {
        NetResource resource = new NetResource();
        resource.lpLocalName = localName;
        resource.lpRemoteName = remoteName;
        return WNetAddConnection2(resource, password, username, 0);
    }
}
