// Stand-in for the app's remote services: a CONNECT proxy on loopback that tunnels every host to one Kestrel HTTPS listener (per-host certificates signed by ca.pem/ca.key here).
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace StandIn;

public static class Program
{
    public static async Task Main(string[] args)
    {
        string dir = ProjectDir();
        string dataPath = Path.Combine(dir, "data.json");
        int port = 18080;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--port" && i + 1 < args.Length) port = int.Parse(args[++i]);
            else if (args[i].StartsWith("--port=")) port = int.Parse(args[i][7..]);
            else dataPath = Path.GetFullPath(args[i]);
        }
        if (!File.Exists(dataPath)) { Console.Error.WriteLine($"data file not found: {dataPath}"); Environment.Exit(2); }
        Api.DataPath = dataPath;
        Certs.LoadOrCreateCa(dir);

        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = dir });
        builder.Logging.ClearProviders();
        builder.WebHost.ConfigureKestrel(k =>
        {
            k.AddServerHeader = false;
            k.Limits.MaxRequestBodySize = 20 * 1024 * 1024;
            // TLS endpoint that the CONNECT tunnels reach; the certificate follows the SNI name.
            k.Listen(IPAddress.Loopback, 0, l => l.UseHttps(h => h.ServerCertificateSelector = (_, name) => Certs.For(name)));
            // Plain endpoint for requests sent to the proxy without CONNECT (GET http://host/...).
            k.Listen(IPAddress.Loopback, 0);
        });
        var app = builder.Build();
        app.Run(Api.Handle);
        await app.StartAsync();

        int tls = 0, plain = 0;
        foreach (var a in app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses)
        {
            var u = new Uri(a.Replace("[::]", "127.0.0.1"));
            if (u.Scheme == "https") tls = u.Port; else plain = u.Port;
        }

        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start(512);
        Console.WriteLine($"listening on 127.0.0.1:{port}");
        Console.Out.Flush();
        // Ctrl-C / SIGTERM stop the host; the proxy stops with it.
        app.Lifetime.ApplicationStopping.Register(listener.Stop);
        while (!app.Lifetime.ApplicationStopping.IsCancellationRequested)
        {
            TcpClient client;
            try { client = await listener.AcceptTcpClientAsync(); }
            catch (Exception) when (app.Lifetime.ApplicationStopping.IsCancellationRequested) { break; }
            _ = Task.Run(() => Tunnel(client, tls, plain));
        }
        await app.StopAsync();
    }

    // Reads the request head; CONNECT goes to the TLS endpoint after "200", anything else is passed on as it came to the plain one.
    static async Task Tunnel(TcpClient client, int tls, int plain)
    {
        using var c = client;
        using var up = new TcpClient();
        try
        {
            client.NoDelay = true;
            var s = client.GetStream();
            var head = new List<byte>(512);
            var one = new byte[1];
            while (!(head.Count >= 4 && head[^4] == '\r' && head[^3] == '\n' && head[^2] == '\r' && head[^1] == '\n'))
            {
                if (await s.ReadAsync(one) == 0 || head.Count > 65536) return;
                head.Add(one[0]);
            }
            bool connect = Encoding.ASCII.GetString(head.ToArray(), 0, Math.Min(8, head.Count)).Equals("CONNECT ", StringComparison.OrdinalIgnoreCase);
            await up.ConnectAsync(IPAddress.Loopback, connect ? tls : plain);
            up.NoDelay = true;
            var u = up.GetStream();
            if (connect) await s.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
            else await u.WriteAsync(head.ToArray());
            await Task.WhenAny(s.CopyToAsync(u), u.CopyToAsync(s));
        }
        catch (Exception) { /* a closed connection ends the tunnel */ }
    }

    static string ProjectDir()
    {
        var meta = typeof(Program).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().FirstOrDefault(a => a.Key == "ProjectDir")?.Value;
        if (meta != null && File.Exists(Path.Combine(meta, "Server.csproj"))) return meta;
        var up = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", ".."));
        return File.Exists(Path.Combine(up, "Server.csproj")) ? up : AppContext.BaseDirectory;
    }
}

// The CA kept in this folder (created once if missing) and the leaf certificates it signs, one per host name, cached.
static class Certs
{
    static X509Certificate2 ca;
    static readonly ConcurrentDictionary<string, X509Certificate2> Leaves = new();

    public static void LoadOrCreateCa(string dir)
    {
        string pem = Path.Combine(dir, "ca.pem"), key = Path.Combine(dir, "ca.key");
        if (!File.Exists(pem) || !File.Exists(key))
        {
            using var k = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            var req = new CertificateRequest("CN=Stand-in Services Test CA, O=CatalogosMovil tests", k, HashAlgorithmName.SHA256);
            req.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            req.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
            req.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(req.PublicKey, false));
            using var c = req.CreateSelfSigned(new DateTimeOffset(2024, 1, 1, 0, 0, 0, TimeSpan.Zero), new DateTimeOffset(2049, 12, 31, 0, 0, 0, TimeSpan.Zero));
            File.WriteAllText(pem, "Test CA of the stand-in for the app's remote services (stubs/Server); trust it only in tests.\n" + c.ExportCertificatePem() + "\n");
            File.WriteAllText(key, "Private key of the stand-in's test CA (stubs/Server); public on purpose, for tests only.\n" + k.ExportPkcs8PrivateKeyPem() + "\n");
        }
        ca = X509Certificate2.CreateFromPemFile(pem, key);
    }

    public static X509Certificate2 For(string host)
    {
        host = string.IsNullOrWhiteSpace(host) ? "localhost" : host.Trim().TrimEnd('.').ToLowerInvariant();
        return Leaves.GetOrAdd(host, Make);
    }

    static X509Certificate2 Make(string host)
    {
        using var k = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var dn = new X500DistinguishedNameBuilder();
        dn.AddCommonName(host);
        var req = new CertificateRequest(dn.Build(), k, HashAlgorithmName.SHA256);
        var san = new SubjectAlternativeNameBuilder();
        if (IPAddress.TryParse(host, out var ip)) san.AddIpAddress(ip); else san.AddDnsName(host);
        req.CertificateExtensions.Add(san.Build());
        req.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
        req.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature, true));
        req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
        req.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(ca, true, false));
        var serial = RandomNumberGenerator.GetBytes(12);
        serial[0] &= 0x7f;
        var now = DateTimeOffset.UtcNow;
        var notAfter = now.AddDays(397) < ca.NotAfter ? now.AddDays(397) : new DateTimeOffset(ca.NotAfter);
        using var cert = req.Create(ca, now.AddDays(-2), notAfter, serial);
        using var withKey = cert.CopyWithPrivateKey(k);
        // On Linux SslStream wants the key in a loaded PKCS#12, not an ephemeral one.
        return X509CertificateLoader.LoadPkcs12(withKey.Export(X509ContentType.Pfx), null);
    }
}
