using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using Example;
using TeldaLin;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The main menu's online parts as the host builds them, against the server stand-in on loopback;
    // then WebApi's failure paths.
    public class OnlineTests : GameTest
    {

        public OnlineTests() : base(server: true)
        {
        }

        static string Screen(params string[] actions)
        {
            foreach (string action in actions)
                Host.Do(action);
            return Host.Screen();
        }

        // The server answers in real time: frames run until the screen shows what is asked (at most 20 s).
        static string Until(Func<string, bool> done)
        {
            var watch = Stopwatch.StartNew();
            // The first check is on the screen as it stands, before any frames are run.
            for (string screen = Screen(); ; screen = Screen("wait 0.05"))
            {
                if (done(screen))
                    return screen;
                Assert.True(watch.Elapsed.TotalSeconds < 20, "timed out on the screen:\n" + screen);
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// The appended newline makes the whole line match, so a screen line that only starts with
        /// the given text does not count.
        /// </summary>
        static string Until(string line) => Until(s => s.Contains(line + "\n"));

        // Logged in once the panel is gone and the change log of the newer releases is up. A test ends only
        // when the game's awaits are done: xunit waits for them, and the frames stop with the test.
        static void LogIn(string email, string password)
        {
            Screen("type Login/Email " + email, "type Login/Password " + password, "click Login/OK");
            LoggedIn();
        }

        static void LoggedIn() => Until(s => !s.Contains("Login/OK/Label") && s.Contains("ChangeLog/List/Content/0/Title"));

        static string Token(string email, string password) => WebApi.LoginAsync(email, password).GetAwaiter().GetResult().token;

        [Fact]
        public void LogInWithWrongThenRightPasswordAndFindItFilledInOnTheNextStart()
        {
            Screen("type Login/Email host@example.com", "type Login/Password wrong", "click Login/OK");
            Until("Login/Error: Wrong credentials");
            Assert.False(NetworkController.instance.IsLoggedIn());

            LogIn("host@example.com", "host-pw");
            Assert.Equal(1, NetworkController.instance.userId);
            // Latin1 turns every byte into one character, so the search covers the whole stored
            // file, and the password must not appear in it as plain text.
            byte[] stored = File.ReadAllBytes(Path.Combine(data, "data"));
            Assert.DoesNotContain("host-pw", Encoding.Latin1.GetString(stored));

            // Reset and Boot on the same data folder start the game anew. The email comes back,
            // the password shows as eight asterisks, and OK logs in without retyping it.
            Player.Reset();
            Program.Boot(data);
            Until("Login/Email/Text: host@example.com");
            Assert.Contains("Login/Password/Text: ********\n", Host.Screen());
            Host.Do("click Login/OK");
            LoggedIn();
            Assert.True(NetworkController.instance.IsLoggedIn());
            Assert.Empty(errors);
        }

        [Fact]
        public void SkipHidesLoginAndOnline()
        {
            string screen = Screen("click Login/Skip");
            Assert.DoesNotContain("Login/", screen);
            Assert.DoesNotContain("MainMenu/Online/", screen);
            Assert.Contains("MainMenu/Local/Label: Local\n", screen);
            Assert.True(NetworkController.instance.IsLoggedSkipped());
        }

        // A client older than the API: the login says so and the change log lists the newer releases.
        [Fact]
        public void VersionMismatchShowsTheChangeLogOfNewerVersions()
        {
            // A client version below the API's. Minor and build are restored in finally because
            // Version is shared by every test.
            TeldaLin.Version.minor = 7;
            TeldaLin.Version.build = 5;
            try
            {
                Screen("type Login/Email host@example.com", "type Login/Password host-pw", "click Login/OK");
                string screen = Until("Login/Error: Version mismatched. Update!");
                // Entry 2 is awaited as well, so the list is complete before its entries are
                // checked. Releases older than the client's, such as 0.7.2, are left out.
                screen = Until(s => s.Contains("ChangeLog/List/Content/2/"));
                Assert.Contains("ChangeLog/List/Content/0/Title: 0.8.0 - 2025-03-15\n", screen);
                Assert.Contains("ChangeLog/List/Content/0/Changes: Track editor upload.\\nWeb radio.\\n\n", screen);
                Assert.Contains("ChangeLog/List/Content/2/Title: 0.9.0 - 2025-09-01\n", screen);
                Assert.DoesNotContain("0.7.2", screen);
                Assert.DoesNotContain("ChangeLog/", Screen("click ChangeLog/Close"));
                Assert.False(NetworkController.instance.IsLoggedIn());
            }
            finally
            {
                TeldaLin.Version.minor = 8;
                TeldaLin.Version.build = 0;
            }
        }

        // 34 tracks by one name: a page of 33 with "load more" under it, then the 34th.
        [Fact]
        public void OnlineTrackListFiltersAndLoadsMore()
        {
            string prefix = "ol" + Guid.NewGuid().ToString("N")[..6];
            string token = Token("guest@example.com", "guest-pw");
            // D2 gives two-digit numbers, 00 to 33, so entry n of the list is expected to show
            // track n.
            for (int i = 0; i < 34; i++)
                Assert.True(WebApi.AddTrackAsync(token, $"{prefix} {i:D2}", 0, "{}").GetAwaiter().GetResult().success);

            LogIn("host@example.com", "host-pw");
            Screen("click MainMenu/Online", "click OnlineMenu/TimeRace", "click Quads/List/Content/0", "click Quads/OK",
                "click Scenes/List/Content/0", "click Scenes/OK");
            // The online tracks have arrived before the filter is typed.
            Until(s => s.Contains("Tracks/List/Content/0/Online: online"));
            Screen("type Tracks/Filter " + prefix, "wait 1.1");
            // A page holds 33 tracks, 00 to 32, and entry 33 is the "load more" button.
            string screen = Until("Tracks/List/Content/33/Label: load more tracks");
            Assert.Contains($"Tracks/List/Content/0/Label: {prefix} 00\n", screen);
            Assert.Contains($"Tracks/List/Content/32/Label: {prefix} 32\n", screen);

            Host.Do("click Tracks/List/Content/33");
            // Loading more puts the 34th track where the button was, with none left to load.
            screen = Until($"Tracks/List/Content/33/Label: {prefix} 33");
            Assert.DoesNotContain("load more", screen);
            Host.Do("click Tracks/List/Content/33");
            Assert.Equal($"{prefix} 33", TrackLoader.instance.trackNameToLoad);
            Assert.True(TrackLoader.instance.trackIdToLoad > 0);
            Assert.Empty(errors);
        }

        [Fact]
        public void RoomListShowsTheServersRooms()
        {
            string room = "room" + Guid.NewGuid().ToString("N")[..6];
            using var ws = new ClientWebSocket();
            ws.ConnectAsync(new Uri("wss://multiplayer.example/"), CancellationToken.None).GetAwaiter().GetResult();
            // The room is made over a raw WebSocket with Guest's token and track id 7, which the
            // game's join later reads back.
            var init = new InitClientMessage { command = 0, sceneId = 0, trackId = 7, token = Token("guest@example.com", "guest-pw"), roomName = room };
            ws.SendAsync(init.serialize(), WebSocketMessageType.Binary, true, CancellationToken.None).GetAwaiter().GetResult();
            // Reading one reply of up to 256 bytes waits until the server has handled the init
            // before the game asks for the room list.
            ws.ReceiveAsync(new byte[256], CancellationToken.None).GetAwaiter().GetResult();

            LogIn("host@example.com", "host-pw");
            Screen("click MainMenu/Online", "click OnlineMenu/Join");
            string line = Until(s => s.Contains("@" + room)).Split('\n').Single(l => l.EndsWith("/Label: Guest@" + room));
            Host.Do("click " + line[..line.IndexOf("/Label")]);
            // Clicking the room sets its name and the track id 7 from the init message on
            // TrackLoader.
            Assert.Equal((room, 7), (TrackLoader.instance.roomName, TrackLoader.instance.trackIdToLoad));
            Assert.Empty(errors);
        }

        // The game with no trusted server (no server, or no SSL_CERT_FILE for it): reason NONE.
        [Fact]
        public void WithoutServerLoginCouldNotConnect()
        {
            var start = new ProcessStartInfo("dotnet", typeof(Program).Assembly.Location) { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            start.Environment["SSL_CERT_FILE"] = "/dev/null";
            start.Environment["TELDALIN_DATA"] = data;
            var output = new StringBuilder();
            using var game = Process.Start(start);
            game.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
            game.ErrorDataReceived += (_, e) => { };
            game.BeginOutputReadLine();
            game.BeginErrorReadLine();
            game.StandardInput.WriteLine("type Login/Email host@example.com\nclick Login/OK");
            var watch = Stopwatch.StartNew();
            bool Shown() { lock (output) return output.ToString().Contains("Login/Error: Could not connect"); }
            while (!Shown() && watch.Elapsed.TotalSeconds < 20)
            {
                // Each round the child runs 0.05 s of frames and prints its screen, which the
                // output handler collects.
                game.StandardInput.WriteLine("wait 0.05\nscreen");
                Thread.Sleep(50);
            }
            game.StandardInput.WriteLine("quit");
            // The child must exit on quit within ten seconds; if the error never showed, the
            // collected output becomes the failure message.
            Assert.True(game.WaitForExit(10000));
            Assert.True(Shown(), output.ToString());
        }

        [Fact]
        public void TakenTrackNameIsRefused()
        {
            string token = Token("guest@example.com", "guest-pw");
            string name = "taken" + Guid.NewGuid().ToString("N")[..6];
            Assert.True(WebApi.AddTrackAsync(token, name, 0, "{}").GetAwaiter().GetResult().success);
            // Another user uploads the same name upper-cased. It is refused as already existing,
            // so the name check ignores case.
            var again = WebApi.AddTrackAsync(Token("host@example.com", "host-pw"), name.ToUpperInvariant(), 0, "{}").GetAwaiter().GetResult();
            Assert.Equal((false, WebApi.API_REASON.TRACK_ALREADY_EXISTS), (again.success, again.reason));
        }
    }
}
