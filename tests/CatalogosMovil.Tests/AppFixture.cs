// The shared start for every test: the services stand-in on a copy of its data, a home folder of the
// run's own, the phone stand-in with the app on it; and the helpers the tests drive it with.
global using System.Text.Json.Nodes;
global using System.Text.RegularExpressions;
global using AppNoti;
global using CatalogosMovil.Models;
global using CatalogosMovil.Services;
global using CatalogosMovil.Services.Sqlite;
global using CatalogosMovil.Views;
global using Device;
global using Firebase.Messaging;
global using Microsoft.Maui.ApplicationModel;
global using Microsoft.Maui.Controls;
global using Microsoft.Maui.Storage;
global using Xunit;
global using Page = Microsoft.Maui.Controls.Page;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CatalogosMovil.Tests;

[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<AppFixture> { }

public sealed class AppFixture : IDisposable
{
    public readonly string Root, Work, DataFile, Home;
    public readonly Phone Phone;
    public readonly HttpClient Http;
    readonly Process server;

    public AppFixture()
    {
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("SSL_CERT_FILE")))
            throw new InvalidOperationException("SSL_CERT_FILE must name stubs/Server/ca.pem before the test process starts (see README)");
        Root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(Root, "CatalogosMovil.slnx"))) Root = Path.GetDirectoryName(Root.TrimEnd('/'));
        Work = Directory.CreateTempSubdirectory("catalogos-tests-").FullName;
        DataFile = Path.Combine(Work, "data.json");
        File.Copy(Path.Combine(Root, "stubs/Server/data.json"), DataFile);
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        server = Process.Start(new ProcessStartInfo("dotnet", new[] { Path.Combine(Root, "stubs/Server/bin/Debug/net10.0/Server.dll"), DataFile, "--port", port.ToString() })
        { RedirectStandardOutput = true, RedirectStandardError = true });
        string line;
        while ((line = server.StandardOutput.ReadLine()) != null && !line.Contains("listening on")) { }
        if (line == null) throw new InvalidOperationException("services stand-in did not start: " + server.StandardError.ReadToEnd());
        _ = server.StandardOutput.ReadToEndAsync();
        _ = server.StandardError.ReadToEndAsync();
        var proxy = $"http://127.0.0.1:{port}";
        foreach (var v in new[] { "HTTPS_PROXY", "https_proxy", "HTTP_PROXY", "http_proxy" }) Environment.SetEnvironmentVariable(v, proxy);
        foreach (var v in new[] { "NO_PROXY", "no_proxy", "ALL_PROXY", "all_proxy" }) Environment.SetEnvironmentVariable(v, null);
        Home = Directory.CreateDirectory(Path.Combine(Work, "home")).FullName;
        Environment.SetEnvironmentVariable("HOME", Home);
        Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Home);
        Http = new HttpClient(new HttpClientHandler { Proxy = new WebProxy(proxy), UseProxy = true });
        Http.DefaultRequestHeaders.Add("X-App-API-Key", "YOUR_APP_API_KEY");
        Phone = Phone.Start();
        Phone.Run("");
    }

    public void Dispose()
    {
        try { server.Kill(true); server.WaitForExit(5000); } catch (InvalidOperationException) { }
        try { Directory.Delete(Work, true); } catch (IOException) { }
    }
}

/// <summary>What every test class has: the phone, the data, the app's stores, and a fresh start.</summary>
[Collection("app")]
public abstract class AppTest
{
    protected readonly AppFixture F;
    protected Phone P => F.Phone;
    protected AppTest(AppFixture f) => F = f;

    /// <summary>Runs the user's commands in turn; returns what each showed, joined.</summary>
    protected string Run(params string[] commands) => string.Concat(commands.Select(P.Run));

    /// <summary>Runs the commands; returns only what the last one showed.</summary>
    protected string Last(params string[] commands) => commands.Select(P.Run).ToList()[^1];

    protected const string LoggedOut = "menu: Inicio(Catalogos, Promociones, Afíliate, Asistente, Comprar), Notificaciones, Contacto, Condiciones y Privacidad\n";
    protected const string LoggedIn = "menu: Inicio(Catalogos, Promociones, Afíliate, Asistente, Comprar), Perfil, Comprar, Rastrea tu pedido, Paga tu pedido, Notificaciones, Contacto, Condiciones y Privacidad, Cerrar Sesión\n";

    /// <summary>The numbered elements of a screen, without their numbers.</summary>
    protected static List<string> Items(string screen) =>
        Regex.Matches(screen, @"^\[\d+\] (.*)$", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToList();

    /// <summary>A fresh start: the data file as shipped (then edited), online, no dialog open, an empty
    /// database and no downloaded files, logged out, the shell on Catálogos; then logged in as maria if asked.</summary>
    protected string Fresh(Action<JsonNode> edit = null, bool login = false)
    {
        for (int i = 0; i < 5 && P.Run("").Contains("\ndialog: "); i++) P.Run("cancel");
        var d = JsonNode.Parse(File.ReadAllText(Path.Combine(F.Root, "stubs/Server/data.json")));
        edit?.Invoke(d);
        File.WriteAllText(F.DataFile, d.ToJsonString());
        if (!P.Online) P.Run("online");
        if (P.App.RequestedTheme != AppTheme.Light) P.Run("theme light");
        if (DeviceInfo.VersionString != "14") P.Run("android 14");
        ClearDb();
        foreach (var dir in Directory.GetDirectories(F.Home).Where(x => !Path.GetFileName(x).StartsWith('.'))) Directory.Delete(dir, true);
        Login.goToComercio = false;
        var s = Show(() => new AppShell());
        return login ? LogIn() : s;
    }

    /// <summary>Changes the services' data in place.</summary>
    protected void Data(Action<JsonNode> edit)
    {
        var d = JsonNode.Parse(File.ReadAllText(F.DataFile));
        edit(d);
        File.WriteAllText(F.DataFile, d.ToJsonString());
    }

    static SQLite.SQLiteConnection Open() => new(DependencyService.Get<IPathService>().GetDatabasePath());

    protected static void ClearDb()
    {
        using var db = Open();
        foreach (var t in db.QueryScalars<string>("select name from sqlite_master where type = 'table'")) db.Execute($"delete from \"{t}\"");
    }

    /// <summary>One value read straight from the app's database.</summary>
    protected static T Db<T>(string sql)
    {
        using var db = Open();
        return db.ExecuteScalar<T>(sql);
    }

    /// <summary>Makes page the app's main page, as the app does, and shows the screen once it settles.</summary>
    protected string Show(Func<Page> page)
    {
        MainThread.InvokeOnMainThreadAsync(() => P.App.MainPage = page()).Wait();
        return P.Run("");
    }

    protected string LogIn(string user = "maria", string pass = "Secreta123") =>
        Run("menu Comprar", "type Usuario " + user, "type Contraseña " + pass, "tap Iniciar Sesión");

    protected static string Setting(string name) => new SqliteServiceSettings().GetSettingText(name);
    protected static Catalog Stored(int id) => new SqliteService().GetById(id);

    /// <summary>An app class that is internal to it, made by its public constructor.</summary>
    protected static object New(string name, params object[] args) =>
        Activator.CreateInstance(typeof(AppShell).Assembly.GetTypes().Single(t => t.Name == name), args);

    /// <summary>Calls a method of one of the app's internal classes off the UI thread; awaits it if it is async.</summary>
    protected static T Call<T>(object target, string method, params object[] args) => Task.Run(async () =>
    {
        var r = target.GetType().GetMethod(method).Invoke(target, args);
        if (r is Task t) { await t; return default; }
        return (T)r;
    }).GetAwaiter().GetResult();

    protected static void Call(object target, string method, params object[] args) => Call<object>(target, method, args);

    /// <summary>A GET through the services stand-in (its log, or a token the services issue).</summary>
    protected JsonNode Get(string url) => JsonNode.Parse(F.Http.GetStringAsync(url).Result);

    protected string Token(string user = "maria", string pass = "Secreta123") => (string)JsonNode.Parse(F.Http.PostAsync("https://shop.example/api2/Auth",
        new FormUrlEncodedContent(new Dictionary<string, string> { ["user"] = user, ["password"] = pass })).Result.Content.ReadAsStringAsync().Result)["access_token"];

    /// <summary>The services saw sign-ins, and none with the password in its address.</summary>
    protected void NoPasswordInUrls()
    {
        var urls = Get("https://catalogs-api.example/_standin/log")["authUrls"].AsArray().Select(u => (string)u).ToList();
        Assert.NotEmpty(urls);
        Assert.DoesNotContain(urls, u => u.Contains("password="));
    }
}
