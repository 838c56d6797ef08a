// The server stand-in, started once per test run on port 443 of loopback, where the hosts entry sends the game's
// host names; it writes the certificate that the test host trusts (SSL_CERT_FILE in test.runsettings).
using System;
using TeldaLin.Server;

namespace Tests
{
    static class TestServer
    {
        // email:password:nickname
        public static readonly string[] Users = { "host@example.com:host-pw:Host", "guest@example.com:guest-pw:Guest" };
        static readonly Lazy<ServerApp> app = new Lazy<ServerApp>(() => ServerApp.Start(443, "/tmp/teldalin-test-server.pem", Users));

        // Call before the test's first TLS call.
        public static void Start() => _ = app.Value;
    }
}
