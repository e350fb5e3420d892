// Works around the host: Mono's InProc session store does not raise Session_End. After each
// request it leaves the "resettingTimeout" flag of the session's cache item set, so the expiry
// passes the item over; and its cache's expiry timer, once it has fired, may stay stopped while
// items wait. This module, registered in Web.config, clears the flag once a request has stored
// its session, and has the cache expire its due items every 15 seconds, so that an idle session
// ends as on ASP.NET.
using System;
using System.Reflection;
using System.Threading;
using System.Web;
using System.Web.Caching;

public class SessionEndModule : IHttpModule
{
    private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    private static Timer sweeper;

    private static Cache InternalCache()
    {
        PropertyInfo internalCache = typeof(HttpRuntime).GetProperty("InternalCache", BindingFlags.Static | BindingFlags.NonPublic);
        return (internalCache == null) ? null : (Cache)internalCache.GetValue(null, null);
    }

    private static void ExpireItems(object state)
    {
        try
        {
            typeof(Cache).GetMethod("ExpireItems", Members).Invoke(InternalCache(), new object[] { null });
        }
        catch (Exception)
        {
            // no timed item yet
        }
    }

    public void Init(HttpApplication app)
    {
        if (sweeper == null)
            sweeper = new Timer(ExpireItems, null, 15000, 15000);
        app.PostAcquireRequestState += delegate (object sender, EventArgs e)
        {
            HttpContext context = ((HttpApplication)sender).Context;
            if (context.Session != null)
                context.Items["SessionEndModule"] = context.Session.SessionID;
        };
        app.PostReleaseRequestState += delegate (object sender, EventArgs e)
        {
            string id = ((HttpApplication)sender).Context.Items["SessionEndModule"] as string;
            Cache cache = InternalCache();
            object item = (id == null || cache == null) ? null : cache["@@@InProc@" + id];
            FieldInfo flag = (item == null) ? null : item.GetType().GetField("resettingTimeout", Members);
            if (flag != null)
                flag.SetValue(item, false);
        };
    }

    public void Dispose()
    {
    }
}
