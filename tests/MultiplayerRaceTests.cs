/*
 * Runs a two-pilot race. The game, logged in through its menus as Host, hosts or joins a room,
 * while Guest is a Multiplayer object whose handlers record lines into heard and keep the last x
 * it saw. The constructor uploads the track under a fresh name and keeps its id; HostRace then
 * builds the room through the menus and waits until each side sees the other. Until advances the
 * game while updating Guest, and fails after 20 s showing both the screen and heard.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Example;
using TeldaLin;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static TeldaLin.Multiplayer;

namespace Tests
{
    // A multiplayer race in the scene as the host builds it, the game logged in as Host against the server stand-in;
    // the other pilot, Guest, is Multiplayer driven directly (one game a process). The track is tests/Data/Race.track.
    public class MultiplayerRaceTests : GameTest
    {
        readonly string track = "mp" + Guid.NewGuid().ToString("N")[..8], room = "room" + Guid.NewGuid().ToString("N")[..6];
        readonly string guestToken;
        readonly int trackId;
        readonly List<string> heard = new List<string>();
        Multiplayer guest;
        float seenX;

        public MultiplayerRaceTests() : base(server: true)
        {
            // Guest uploads the track and then finds its id by searching for the unique name, so
            // the first result is the one just uploaded.
            guestToken = WebApi.LoginAsync("guest@example.com", "guest-pw").GetAwaiter().GetResult().token;
            Assert.True(WebApi.AddTrackAsync(guestToken, track, 0, File.ReadAllText(TrackFile())).GetAwaiter().GetResult().success);
            trackId = WebApi.TrackListAsync(guestToken, 0, -1, track, 0, 1).GetAwaiter().GetResult().data.tracks[0].id;
            Do("type Login/Email host@example.com", "type Login/Password host-pw", "click Login/OK");
            // The change log that follows the login is the sign the login has finished. Closing it
            // clears the way for the tests' menu clicks.
            Until(s => s.Contains("ChangeLog/List/Content/0/Title"));
            Do("click ChangeLog/Close");
        }

        // No errors while racing; then everyone leaves, on the frame loop, until the room is gone.
        public override void Dispose()
        {
            // Errors are copied before teardown, so only those logged during the test fail it and
            // errors from disconnecting are not counted.
            string[] racing = errors.ToArray();
            InputSystem.Set("<Keyboard>", 0f);
            // Set again here, as in Guest, so the continuations of the disconnects go to Player's
            // main thread context.
            SynchronizationContext.SetSynchronizationContext(Player.mainThreadContext);
            guest?.Disconnect(DisconnectReason.None);
            NetworkController.instance.mp.Disconnect(DisconnectReason.None);
            Until(_ => Listed() == null);
            base.Dispose();
            Assert.Empty(racing);
        }

        /// <summary>
        /// CallerFilePath fills in this source file's path at compile time, so Race.track is found
        /// beside it whatever the working directory.
        /// </summary>
        static string TrackFile([CallerFilePath] string source = "") => Path.Combine(Path.GetDirectoryName(source), "Data", "Race.track");

        static string Do(params string[] actions)
        {
            foreach (string action in actions)
                Host.Do(action);
            return Host.Screen();
        }

        // Frames, Guest's messages dispatched, until the screen (or what Guest heard) is as asked (at most 20 s).
        string Until(Func<string, bool> done)
        {
            for (var end = DateTime.UtcNow.AddSeconds(20); ; Thread.Sleep(5))
            {
                guest?.Update();
                string screen = Do("wait 0.05");
                if (done(screen))
                    return screen;
                Assert.True(DateTime.UtcNow < end, "timed out on the screen:\n" + screen + "\nGuest heard:\n" + string.Join("\n", heard));
            }
        }

        WebApi.ApiRoom Listed() => WebApi.RoomListAsync(guestToken).GetAwaiter().GetResult().data.rooms.FirstOrDefault(r => r.name == room);

        // Guest hosts (Master) or joins (Client); heard keeps what its handlers got, a line each.
        void Guest(RoomType type, string password = "pw")
        {
            SynchronizationContext.SetSynchronizationContext(Player.mainThreadContext);
            guest = new Multiplayer();
            guest.OnChat += m => heard.Add("chat " + m.message);
            guest.OnState += m => seenX = m.x;
            // Lap and later event types are heard with their time in invariant culture, so a 12.5
            // s lap reads "Lap 12.5"; earlier types are heard with the nick, as in "Join Host".
            // Trim drops the trailing space when that part is empty, so a restart is heard as just
            // "Restart".
            guest.OnEvent += m => heard.Add((m.eventType + " " + (m.eventType >= EventMessage.EventType.Lap ? m.time.ToString(CultureInfo.InvariantCulture) : m.nickName)).Trim());
            // A Master creates the room while Listed is still null, so 0 is sent as its id. A
            // Client joins the listed room by its id.
            guest.Connect("multiplayer.example", guestToken, room, password, type, 0, (uint)trackId, (uint)(Listed()?.roomId ?? 0));
        }

        /// <summary>
        /// Shared by HostRace and by the separate game process in
        /// NoMultiplayerServerCouldNotConnect. The filter narrows the track list to this test's
        /// upload.
        /// </summary>
        string[] HostMenus => new[] { "click MainMenu/Online", "click OnlineMenu/Host", "type HostMenu/RoomName " + room, "type HostMenu/Password pw",
            "click HostMenu/OK", "click Quads/List/Content/0", "click Quads/OK", "click Scenes/List/Content/0", "click Scenes/OK", "type Tracks/Filter " + track };

        // The game hosts the room on the track through the menus; Guest joins and shows in the race.
        void HostRace()
        {
            Do(HostMenus.Append("wait 1.1").ToArray());
            // The trailing newline makes the label match this track's name exactly, not a longer
            // name with the same start.
            Until(s => s.Contains("Tracks/List/Content/0/Label: " + track + "\n"));
            Do("click Tracks/List/Content/0", "click Tracks/OK");
            Until(_ => Listed() != null);
            Guest(RoomType.Client);
            // The wait ends once Guest's quad shows in the game at the origin and Guest has heard
            // Host in the room.
            Until(s => s.Contains("NetworkQuad(Clone)/Seen: Guest at 0.0, 0.0, 0.0\n") && heard.Contains("Join Host"));
        }

        [Fact]
        public void HostARoom()
        {
            HostRace();
            var r = Listed();
            // A room hosted through the menus is owned by Host, on scene 0 and this test's track.
            Assert.Equal(("Host", 0, trackId), (r.owner, r.sceneId, r.trackId));
            Assert.Equal(new[] { "Join Host", "Join Guest" }, heard);
        }

        [Fact]
        public void JoinFromTheRoomListWrongPasswordRefused()
        {
            // Here Guest is the Master, so the room is listed as Guest@room and the game is the
            // one that joins.
            Guest(RoomType.Master);
            Until(_ => Listed() != null);
            foreach (string password in new[] { "nope", "pw" })
            {
                Do("click MainMenu/Online", "click OnlineMenu/Join");
                string line = Until(s => s.Contains("/Label: Guest@" + room + "\n")).Split('\n').Single(l => l.EndsWith("/Label: Guest@" + room));
                Do("click " + line[..line.IndexOf("/Label")], "type JoinMenu/Password " + password, "click JoinMenu/OK", "click Quads/List/Content/0", "click Quads/OK");
                if (password == "nope")
                {
                    // The wrong password gets as far as the race scene. Its error is dismissed,
                    // and the game leaves through the pause menu before the second try.
                    Until(s => s.Contains("Race/Error/Message: Wrong Password.\n"));
                    Do("click Race/Error/OK", "press <Keyboard>/escape", "release <Keyboard>/escape", "click Race/PauseMenu/Exit");
                    Until(s => s.Contains("MainMenu/Online/Label"));
                }
            }
            // After the right password Guest has heard two joins, and no race error is on screen.
            Assert.DoesNotContain("Race/Error/", Until(s => s.Contains("NetworkQuad(Clone)/Seen: Guest at 0.0, 0.0, 0.0\n") && heard.Count == 2));
            Assert.Equal(new[] { "Join Guest", "Join Host" }, heard);
        }

        // Guest flies from x = 0 to 2 m and sees the game's quad where it is put.
        [Fact]
        public void EachSeesTheOthersQuadMove()
        {
            HostRace();
            var seen = new HashSet<string>();
            for (int i = 0; !seen.Contains("Guest at 2.0, 1.0, 0.0"); i++)
            {
                // x climbs by 0.1 each round and stays at 2 from round 20 on, while y stays 1.
                guest.SendState(new StateMessage { timestamp = Time.timeAsDouble, x = Math.Min(i, 20) / 10f, y = 1 });
                // Cutting the first 25 characters, the "NetworkQuad(Clone)/Seen: " prefix, leaves
                // "Guest at x, y, z".
                seen.Add(Until(_ => true).Split('\n').Single(l => l.StartsWith("NetworkQuad(Clone)/Seen: "))[25..]);
            }
            Assert.True(seen.Count > 5);
            // The other direction: the game's quad is put at x = 3, and Guest's state handler must
            // see it.
            RaceLogic.instance.quadObject.GetComponent<Rigidbody>().position = new Vector3(3, 1, 4);
            Until(_ => seenX == 3);
        }

        [Fact]
        public void ChatIsShownToAllWithTheNick()
        {
            HostRace();
            Do("type Race/RaceHud/Chat/Panel/Input hello\\n");
            Until(_ => heard.Contains("chat Host: hello"));
            guest.SendChat("hi there");
            // Newlines inside a value show on screen as backslash-n, so the real newline at the
            // end closes the chat text line.
            Until(s => s.Contains("Race/RaceHud/Chat/Panel/Text: Host: hello\\nGuest: hi there\\n\n"));

            // Scrolled up by the user after a message came in at the bottom, the chat stays there.
            var scroll = RaceLogic.instance.chat.chatScrollRect;
            Do("wait 0.6");
            scroll.verticalNormalizedPosition = 1f;
            Do("wait 1");
            Assert.Equal(1f, scroll.verticalNormalizedPosition);
        }

        // The game's quad flies a lap through gates 0 to 2 (placed through each, as the physics would); Guest laps and finishes.
        [Fact]
        public void LapAndFinishTimesInChatAndResults()
        {
            HostRace();
            // Start runs the countdown, shown from 03 in HostsRestartRestartsBoth, and four
            // seconds let it end before the quad is moved.
            Do("click Race/RaceHud/Start", "wait 4");
            var body = RaceLogic.instance.quadObject.GetComponent<Rigidbody>();
            foreach (Transform gate in EditorScene.instance.gates.OrderBy(g => g.GetComponent<TrackGate>().data.gateId).Select(g => g.transform))
                foreach (int side in new[] { -1, 1 })
                {
                    // gate.forward is a unit vector, so the quad stands 1 m behind and then 1 m in
                    // front of each gate, with 0.05 s of frames at each place.
                    body.position = gate.position + side * gate.forward;
                    Player.Run(0.05f);
                }
            Until(_ => heard.Any(h => h.StartsWith("Lap ")));
            guest.SendEvent(new EventMessage { eventType = EventMessage.EventType.Lap, time = 12.5f });
            guest.SendEvent(new EventMessage { eventType = EventMessage.EventType.Finish, time = 30.25f });
            var screen = Until(s => s.Contains("Guest: finished race")).Split('\n').ToList();
            // Cutting the 35-character "Race/RaceHud/LapTimes/Laps/0/Time: " prefix leaves the
            // game's own lap time, as the chat and results show it.
            string lap = screen.Single(l => l.StartsWith("Race/RaceHud/LapTimes/Laps/0/Time: "))[35..];
            // Times print as minutes, seconds and milliseconds: 12.5 s is 00:12:500 and 30.25 s is
            // 00:30:250.
            Assert.Contains($"Race/RaceHud/Chat/Panel/Text: Host: lap time {lap}\\nGuest: lap time 00:12:500\\nGuest: finished race 00:30:250\\n", screen);
            // Host has a lap but no finish, so its time is "-". Guest finished after sending only
            // one lap, so its second lap shows "-".
            foreach (string row in new[] { "0/Nick: Host", "0/Time: -", "0/Lap1: 1." + lap, "1/Nick: Guest", "1/Time: 00:30:250", "1/Lap1: 1.00:12:500", "1/Lap2: 2. -" })
                Assert.Contains("Race/RaceHud/Results/Panel/Content/" + row, screen);
        }

        // The host's restart goes out and comes back: both count down anew and the results are cleared.
        [Fact]
        public void HostsRestartRestartsBoth()
        {
            HostRace();
            guest.SendEvent(new EventMessage { eventType = EventMessage.EventType.Lap, time = 12.5f });
            Until(s => s.Contains("Results/Panel/Content/0/Lap1: 1.00:12:500\n"));
            // Holding backspace for a second restarts the race from the host's side.
            Do("press <Keyboard>/backspace", "wait 1", "release <Keyboard>/backspace");
            // The restart has reached Guest, the countdown is back at 03, and no result rows
            // remain.
            Assert.DoesNotContain("Results/Panel/Content/", Until(s => s.Contains("Race/RaceHud/CountDown/Number: 03\n") && heard.Contains("Restart")));
        }

        // Guest goes: its quad goes from the game's view. Guest comes back, the game goes to the main menu: Guest hears it.
        [Fact]
        public void LeavingShowsTheOtherALeave()
        {
            HostRace();
            guest.Disconnect(DisconnectReason.None);
            Until(s => !s.Contains("NetworkQuad(Clone)/"));
            heard.Clear();
            Guest(RoomType.Client);
            Until(s => s.Contains("NetworkQuad(Clone)/Seen: Guest"));
            Do("press <Keyboard>/escape", "release <Keyboard>/escape", "click Race/PauseMenu/Exit");
            Until(s => s.Contains("MainMenu/Online/Label") && heard.Contains("Leave Host"));
            // With Host gone, the room stays listed and Guest now owns it.
            Assert.Equal("Guest", Listed().owner);
        }

        // A game of its own (a process keeps its proxy): the web API answers, multiplayer.example only through a dead proxy.
        [Fact]
        public void NoMultiplayerServerCouldNotConnect()
        {
            // Binding port 0 and then stopping gives a port the system handed out with nothing
            // listening on it, so the proxy there is dead.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            free.Stop();
            var start = new ProcessStartInfo("dotnet", typeof(Program).Assembly.Location) { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            (start.Environment["TELDALIN_DATA"], start.Environment["HTTPS_PROXY"], start.Environment["NO_PROXY"]) = (data, "http://" + free.LocalEndpoint, "api.example");
            var output = new StringBuilder();
            using var game = Process.Start(start);
            game.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
            game.ErrorDataReceived += (_, e) => { };
            game.BeginOutputReadLine();
            game.BeginErrorReadLine();
            // One write of newline-joined actions: log in, host through the same menus, then pick
            // the track and press OK.
            game.StandardInput.WriteLine(string.Join("\n", new[] { "type Login/Email host@example.com", "type Login/Password host-pw", "click Login/OK", "wait 1" }.Concat(HostMenus).Concat(new[] { "wait 2", "click Tracks/List/Content/0", "click Tracks/OK" })));
            bool Shown() { lock (output) return output.ToString().Contains("Race/Error/Message: Could not connect to server.\n"); }
            // Every 100 ms of real time the child runs 0.1 s and prints its screen, for at most 30
            // s.
            for (var end = DateTime.UtcNow.AddSeconds(30); !Shown() && DateTime.UtcNow < end; Thread.Sleep(100))
                game.StandardInput.WriteLine("wait 0.1\nscreen");
            game.StandardInput.WriteLine("quit");
            Assert.True(game.WaitForExit(10000) && Shown(), output.ToString());
        }
    }
}
