// Works around the host: Mono's InProc session store never raises Session_End, because after
// each request it leaves the "resettingTimeout" flag of the session's cache item set, and the
// expiry then passes the item over. This module, registered in Web.config, clears that flag
// once the request has stored its session, so that an idle session ends as on ASP.NET.
using System;
using System.Reflection;
using System.Web;
using System.Web.Caching;

public class SessionEndModule : IHttpModule
{
    public void Init(HttpApplication app)
    {
        app.PostAcquireRequestState += delegate (object sender, EventArgs e)
        {
            HttpContext context = ((HttpApplication)sender).Context;
            if (context.Session != null)
                context.Items["SessionEndModule.id"] = context.Session.SessionID;
        };
        app.PostReleaseRequestState += delegate (object sender, EventArgs e)
        {
            string id = ((HttpApplication)sender).Context.Items["SessionEndModule.id"] as string;
            PropertyInfo internalCache = typeof(HttpRuntime).GetProperty("InternalCache", BindingFlags.Static | BindingFlags.NonPublic);
            object item = (id == null || internalCache == null) ? null : ((Cache)internalCache.GetValue(null, null))["@@@InProc@" + id];
            FieldInfo flag = (item == null) ? null : item.GetType().GetField("resettingTimeout", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (flag != null)
                flag.SetValue(item, false);
        };
    }

    public void Dispose()
    {
    }
}
