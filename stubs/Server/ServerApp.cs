// Stand-in for the game's servers: one HTTPS listener on 127.0.0.1 for api.example (web API under /api),
// multiplayer.example (WebSocket relay at /) and radio.example (ICY stream at /radio).
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace TeldaLin.Server;

public sealed class ServerApp : IDisposable
{
    public static readonly string[] HostNames = { "api.example", "multiplayer.example", "radio.example" };

    static X509Certificate2? certificate;
    readonly WebApplication app;

    ServerApp(WebApplication app)
    {
        this.app = app;
    }

    // users: "email:password:nickname"; version: the client major.minor the API accepts.
    public static ServerApp Start(int port, string pemPath, IEnumerable<string> users, string version = "0.8")
    {
        var cert = Certificate();
        File.WriteAllText(pemPath, cert.ExportCertificatePem() + "\n");

        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.Services.Configure<HostOptions>(o => o.ShutdownTimeout = TimeSpan.FromSeconds(2));
        builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port, l => l.UseHttps(cert)));

        var app = builder.Build();
        var stopping = app.Lifetime.ApplicationStopping;
        var store = new Store(users, version);
        var relay = new Relay(store);
        app.UseWebSockets();
        app.Map("/", async (HttpContext c) =>
        {
            if (!c.WebSockets.IsWebSocketRequest)
            {
                c.Response.StatusCode = 400;
                return;
            }
            using var ws = await c.WebSockets.AcceptWebSocketAsync();
            await relay.Serve(ws, stopping);
        });
        WebApiServer.Map(app.MapGroup("/api"), store, relay);
        app.MapGet("/radio", (HttpContext c) => RadioStation.Stream(c, stopping));
        app.StartAsync().GetAwaiter().GetResult();
        return new ServerApp(app);
    }

    // One certificate per process, so a client that has loaded the PEM keeps trusting later starts.
    static X509Certificate2 Certificate()
    {
        lock (HostNames)
        {
            if (certificate != null)
                return certificate;
            var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            var request = new CertificateRequest("CN=" + HostNames[0], key, HashAlgorithmName.SHA256);
            var san = new SubjectAlternativeNameBuilder();
            foreach (var name in HostNames)
                san.AddDnsName(name);
            request.CertificateExtensions.Add(san.Build());
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyCertSign, false));
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            return certificate;
        }
    }

    public void Dispose()
    {
        app.StopAsync().GetAwaiter().GetResult();
        app.DisposeAsync().AsTask().GetAwaiter().GetResult();
    }

    // server [--port 443] [--cert-pem PATH] [--version 0.8] [--user email:password:nickname]...
    public static void Main(string[] args)
    {
        int port = 443;
        string pem = "/tmp/teldalin-server.pem";
        string version = "0.8";
        var users = new List<string>();
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--port": port = int.Parse(args[i + 1]); break;
                case "--cert-pem": pem = args[i + 1]; break;
                case "--version": version = args[i + 1]; break;
                case "--user": users.Add(args[i + 1]); break;
                default: Console.Error.WriteLine("unknown option " + args[i]); return;
            }
        }
        using var server = Start(port, pem, users, version);
        Console.WriteLine($"listening on https://127.0.0.1:{port} for {string.Join(", ", HostNames)}; certificate in {pem}");
        server.app.WaitForShutdown();
    }
}
