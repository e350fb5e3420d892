// The fixture: a copy of the site in a temporary folder, started with the README's start script
// on a free port, with the two recorder files that the login check asks for; and a browser that
// keeps cookies and posts forms back as a browser does.
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using AngleSharp.Html.Dom;
using AngleSharp.Html.Parser;
using Xunit;

[CollectionDefinition("site")]
public class SiteCollection : ICollectionFixture<Site> { }

public class Site : IDisposable
{
    public readonly string Repo, Root, Url;
    private readonly Process host;

    public Site()
    {
        Repo = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(Repo, "start.sh"))) Repo = Path.GetDirectoryName(Repo);
        Root = Path.Combine(Path.GetTempPath(), "recordsite" + Guid.NewGuid().ToString("N"));
        foreach (string file in Directory.GetFiles(Path.Combine(Repo, "web")))
            if (file.EndsWith(".aspx") || file.EndsWith(".asax") || file.EndsWith(".config"))
                Copy(file, Path.Combine(Root, Path.GetFileName(file)));
        // sessions end after a minute here, so that the session end can be seen
        File.WriteAllText(SitePath("Web.config"), File.ReadAllText(SitePath("Web.config")).Replace("timeout=\"20\"", "timeout=\"1\""));
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Url = "http://127.0.0.1:" + port + "/";
        host = Process.Start(new ProcessStartInfo("bash", new[] { Path.Combine(Repo, "start.sh"), Root, port.ToString() }) { RedirectStandardOutput = true });
        if (host.StandardOutput.ReadLine() == null) throw new Exception("the site did not start");
        File.WriteAllText(SitePath("mdr", "mdr.cfg"), "recorder");
        File.WriteAllText(SitePath("mdr", "rcdmark.mk"), "");
        for (int i = 0; !Answers(); i++)
        {
            if (i > 120) throw new Exception("the site does not answer");
            Thread.Sleep(1000);
        }
    }

    private bool Answers()
    {
        try { return new Browser(this).Get("ErrPage.aspx").Status == HttpStatusCode.OK; }
        catch (Exception) { return false; }
    }

    public static void Copy(string from, string to)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(to));
        File.Copy(from, to, true);
    }

    /// <summary>Restarts the application, as a changed Web.config does, and waits until its start has emptied tmpplay.</summary>
    public void Restart()
    {
        Directory.CreateDirectory(SitePath("tmpplay"));
        File.WriteAllText(SitePath("tmpplay", "left.WAV"), "x");
        File.SetLastWriteTime(SitePath("Web.config"), DateTime.Now);
        for (int i = 0; i < 60 && File.Exists(SitePath("tmpplay", "left.WAV")); i++)
        {
            Thread.Sleep(1000);
            new Browser(this).Get("ErrPage.aspx");
        }
    }

    public string SitePath(params string[] parts) => Path.Combine(new[] { Root }.Concat(parts).ToArray());

    /// <summary>Runs SQL on one of the site's databases (SQLite files here) and returns its output.</summary>
    public string Sql(string db, string sql)
    {
        var run = Process.Start(new ProcessStartInfo("sqlite3", new[] { SitePath(db), sql }) { RedirectStandardOutput = true });
        string output = run.StandardOutput.ReadToEnd();
        run.WaitForExit();
        return output.Trim();
    }

    public void Dispose()
    {
        Process.Start("kill", "-TERM " + host.Id).WaitForExit();
        if (!host.WaitForExit(15000)) host.Kill(true);
        Directory.Delete(Root, true);
    }
}

public class Browser
{
    private readonly Site site;
    private readonly HttpClient client;
    public HttpStatusCode Status;
    public string Html = "", Address = "";
    public IHtmlDocument Page;

    public Browser(Site site)
    {
        this.site = site;
        client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(site.Url) };
        client.DefaultRequestHeaders.Add("Accept-Language", "en-US,en;q=0.9");
    }

    private Browser Read(HttpResponseMessage response)
    {
        Status = response.StatusCode;
        Address = response.RequestMessage.RequestUri.ToString();
        Html = response.Content.ReadAsStringAsync().Result;
        Page = new HtmlParser().ParseDocument(Html);
        return this;
    }

    public Browser Get(string path) => Read(client.GetAsync(path).Result);

    public byte[] Bytes(string path) => client.GetByteArrayAsync(path).Result;

    public string Text(string id) => Page.GetElementById(id)?.TextContent;

    /// <summary>Presses a button of the page's form, with some fields changed.</summary>
    public Browser Post(string button, params (string name, string value)[] changes) =>
        Submit(changes.Append((button, Page.GetElementsByName(button).FirstOrDefault()?.GetAttribute("value") ?? "")));

    /// <summary>Raises __doPostBack(target, argument), with some fields changed.</summary>
    public Browser Event(string target, string argument, params (string name, string value)[] changes) =>
        Submit(changes.Append(("__EVENTTARGET", target)).Append(("__EVENTARGUMENT", argument)));

    /// <summary>Posts the page's form back as a browser does.</summary>
    private Browser Submit(IEnumerable<(string name, string value)> changes)
    {
        var form = (IHtmlFormElement)Page.Forms[0];
        var fields = new List<KeyValuePair<string, string>>();
        foreach (var element in form.Elements)
        {
            string name = element.GetAttribute("name");
            if (name == null || changes.Any(c => c.name == name)) continue;
            if (element is IHtmlInputElement input)
            {
                if ((input.Type == "checkbox" || input.Type == "radio") && !input.HasAttribute("checked")) continue;
                if (input.Type == "submit" || input.Type == "image" || input.Type == "button") continue;
                fields.Add(new(name, input.Type is "checkbox" or "radio" ? input.GetAttribute("value") ?? "on" : input.Value));
            }
            else if (element is IHtmlSelectElement select)
                fields.Add(new(name, select.Value ?? select.Options.FirstOrDefault()?.Value ?? ""));
            else if (element is IHtmlTextAreaElement area)
                fields.Add(new(name, area.Value));
        }
        foreach (var c in changes) if (c.value != null) fields.Add(new(c.name, c.value));
        string action = new Uri(new Uri(Address), form.GetAttribute("action")).ToString();
        return Read(client.PostAsync(action, new FormUrlEncodedContent(fields)).Result);
    }

    /// <summary>The address that the page's script opens in a window.</summary>
    public string Opened() => FirstArgument(@"window\.open");

    /// <summary>The text of the page's alert box.</summary>
    public string Alert() => FirstArgument("alert", @"\)");

    /// <summary>The first argument, a JavaScript string, of the page script's call to a function, followed by the pattern after.</summary>
    private string FirstArgument(string function, string after = "") => System.Text.RegularExpressions.Regex.Unescape(
        System.Text.RegularExpressions.Regex.Match(Html, function + @"\('((?:[^'\\]|\\.)*)'" + after).Groups[1].Value);

    public Browser Login(string user, string password) =>
        Get("Login.aspx").Post("btnLogin", ("txtUserName", user), ("txtPassword", password));
}
