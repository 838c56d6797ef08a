using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Example;
using TeldaLin;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The online time race, its leaderboard and the editor's online tracks as the host builds them, against the
    // server stand-in on loopback. Host races on tracks that Guest uploads (tests/Data/Shuttle.track: out through
    // gate 0 and back through gate 1, at the same place); the quad is placed through the gates, as the physics would fly it.
    public class OnlineRaceTests : GameTest
    {
        readonly string guest, host;

        public OnlineRaceTests() : base(server: true)
        {
            guest = WebApi.LoginAsync("guest@example.com", "guest-pw").GetAwaiter().GetResult().token;
            host = WebApi.LoginAsync("host@example.com", "host-pw").GetAwaiter().GetResult().token;
        }

        static string Screen(params string[] actions)
        {
            foreach (string action in actions)
                Host.Do(action);
            return Host.Screen();
        }

        // Does the actions, then runs frames until done (the server answers in real time), at most 20 s.
        static string Until(Func<string, bool> done, params string[] actions)
        {
            Screen(actions);
            var watch = Stopwatch.StartNew();
            for (string screen = Screen(); ; screen = Screen("wait 0.05"))
            {
                if (done(screen))
                    return screen;
                Assert.True(watch.Elapsed.TotalSeconds < 20, "timed out on the screen:\n" + screen);
                Thread.Sleep(10);
            }
        }

        static string Until(string line, params string[] actions) => Until(s => s.Contains(line + "\n"), actions);

        static string Track([CallerFilePath] string source = "") => File.ReadAllText(Path.Combine(Path.GetDirectoryName(source), "Data", "Shuttle.track"));

        // A track of Guest's on the server, by a new name; its id.
        int Upload(string name)
        {
            Assert.True(WebApi.AddTrackAsync(guest, name, 0, Track()).GetAwaiter().GetResult().success);
            return WebApi.TrackListAsync(guest, 0, -1, name, 0, 1).GetAwaiter().GetResult().data.tracks.Single().id;
        }

        static string NewName(string prefix) => prefix + Guid.NewGuid().ToString("N")[..6];

        static void LogIn() => Until(s => !s.Contains("Login/OK/Label") && s.Contains("ChangeLog/List/Content/0/Title"),
            "type Login/Email host@example.com", "type Login/Password host-pw", "click Login/OK");

        // Logged in, an online time race on the server track by that name; the race is up.
        static void OpenOnlineRace(string name)
        {
            LogIn();
            Until(s => s.Contains("Tracks/List/Content/0/Label: " + name + "\n"), "click MainMenu/Online", "click OnlineMenu/TimeRace",
                "click Quads/List/Content/0", "click Quads/OK", "click Scenes/List/Content/0", "click Scenes/OK", "type Tracks/Filter " + name, "wait 1.1");
            Until("Race/RaceHud/TrackName: " + name, "click Tracks/List/Content/0", "click Tracks/OK");
        }

        static Quad Quad => RaceLogic.instance.quadObject.GetComponent<Quad>();

        // Three laps, out and back, two seconds apart.
        static void ThreeLaps()
        {
            Screen("click Race/RaceHud/Start", "wait 4");
            for (int i = 0; i < 6; i++)
            {
                Player.Run(2);
                Transform gate = EditorScene.instance.gates.First(g => g.GetComponent<TrackGate>().data.gateId == i % 2).transform;
                Quad.rigidBody.position = gate.position - gate.forward;
                Player.Run(0.05f);
                Quad.rigidBody.position = gate.position + gate.forward;
                Player.Run(0.05f);
            }
        }

        [Fact]
        public void OnlineTimeRaceOnAServerTrackUploadsTheGhostAfterTheFinish()
        {
            string name = NewName("race");
            int id = Upload(name);
            OpenOnlineRace(name);
            Assert.Equal(id, RaceLogic.instance.onlineTrackId);
            ThreeLaps();
            Assert.Contains("Race/RaceHud/Finish/Finished: FINISHED\n", Host.Screen());
            WebApi.ApiRaceTime time = null;
            Until(s => (time = WebApi.TrackLeaderBoardAsync(guest, id, 0, 10).GetAwaiter().GetResult().data.trackLeaderBoard.SingleOrDefault()) != null
                && !s.Contains("Race/LoadingSpinner"));
            Assert.Equal("Host", time.nickName);
            Assert.Equal(time.time, time.timeLap1 + time.timeLap2 + time.timeLap3, 3);
            Assert.Contains($"Race/RaceHud/LapTimes/Current/Time: 00:{(int)time.time:00}:{(int)(time.time % 1 * 1000):000}\n", Host.Screen());
            Assert.Empty(errors);
        }

        // A ghost of three laps of lapTime, one sample a lap, flown at x along z.
        static Ghost Flown(double lapTime, float x)
        {
            var ghost = new Ghost();
            foreach (var (i, e) in new[] { (0, GhostEvent.Start), (1, GhostEvent.Lap), (2, GhostEvent.Lap), (3, GhostEvent.Finish) })
                ghost.samples.Add(new GhostSample { time = i * lapTime, ghostEvent = e, position = new GhostPosition { x = x, y = 1, z = 10 * i }, orientation = new GhostOrientation { w = 1 } });
            return ghost;
        }

        [Fact]
        public void LeaderBoardPagesReplaysAGhostAndRacesAgainstOne()
        {
            string name = NewName("board");
            int id = Upload(name);
            Assert.True(WebApi.AddRaceTimeAsync(guest, id, Flown(10, 2)).GetAwaiter().GetResult().success);
            Assert.True(WebApi.AddRaceTimeAsync(host, id, Flown(12.5, 4)).GetAwaiter().GetResult().success);
            OpenOnlineRace(name);
            // Pages of one row, so the two pilots' times fill two.
            RaceLogic.instance.leaderBoard.limit = 1;
            const string rows = "Race/LeaderBoardCanvas/List/Content/";
            string screen = Until(rows + "1/Button/Label: Load more", "click Race/RaceHud/LeaderBoard");
            Assert.Contains(rows + "0/Pos: 1.\n", screen);
            Assert.Contains(rows + "0/Nick: Guest\n", screen);
            Assert.Contains(rows + "0/Time: 00:30:000\n", screen);
            Assert.Contains(rows + "0/Lap3: 3.00:10:000\n", screen);
            // Load more pressed twice before the page comes (in one frame, so the page can't come between): it is listed once.
            var loadMore = RaceLogic.instance.leaderBoard.loadMore.GetComponentInChildren<UnityEngine.UI.Button>();
            loadMore.onClick.Invoke();
            loadMore.onClick.Invoke();
            Until(rows + "1/Nick: Host");
            Thread.Sleep(200);
            screen = Screen("wait 0.1");
            Assert.Contains(rows + "1/Time: 00:37:500\n", screen);
            Assert.DoesNotContain(rows + "3/", screen);
            Assert.DoesNotContain("Load more", Until(s => !s.Contains(rows + "2/Button"), "click " + rows + "2/Button"));

            // Guest's ghost replayed: halfway through its first lap the quad is halfway to its first sample.
            Until("Race/ReplayCanvas/Play/Label: Play", "click " + rows + "0/Replay");
            Screen("click Race/ReplayCanvas/Play", "wait 5");
            Near(new Vector3(2, 1, 5), Quad.transform.position);
            Screen("click Race/ReplayCanvas/Exit");

            // Racing Host's ghost: from GO the ghost quad flies it.
            Until(rows + "1/Button/Label: Load more", "click Race/RaceHud/LeaderBoard");
            Until(rows + "1/Nick: Host", "click " + rows + "1/Button");
            Host.Do("click " + rows + "1/Race");
            Until(s => RaceLogic.instance.ghostQuad1.ghost?.samples[0].position.x == 4 && !s.Contains("Race/LoadingSpinner"));
            // Back to the start by a long reset, which restarts the race.
            Screen("click Race/LeaderBoardCanvas/Back", "press <Keyboard>/backspace", "wait 0.9", "release <Keyboard>/backspace");
            Assert.False(RaceLogic.instance.ghostQuad1.gameObject.activeSelf);
            Until(s => RaceLogic.instance.ghostQuad1.gameObject.activeSelf);
            Screen("wait 6.25");
            Near(new Vector3(4, 1, 5), RaceLogic.instance.ghostQuad1.transform.position);

            // A ghost gone from the server (its track deleted) is not replayed: the leaderboard stays up.
            Until(rows + "0/Nick: Guest", "click Race/RaceHud/LeaderBoard");
            Assert.True(WebApi.DeleteTrackAsync(guest, id).GetAwaiter().GetResult().success);
            screen = Until(_ => !RaceLogic.instance.loadingSpinner.activeSelf, "click " + rows + "0/Replay");
            Assert.DoesNotContain("Race/ReplayCanvas/", screen);
            Assert.Contains(rows + "0/Nick: Guest\n", screen);
            Assert.Empty(errors);
        }

        // In the editor: the upload's name rules and a taken name, then the uploaded track opened from the online list and deleted.
        [Fact]
        public void EditorUploadsOpensAndDeletesAnOnlineTrack()
        {
            string taken = NewName("taken"), name = NewName("0up");
            Upload(taken);
            string levels = Path.Combine(data, "levels", "EmptyLevel");
            Directory.CreateDirectory(levels);
            File.WriteAllText(Path.Combine(levels, "Shuttle.track"), Track());
            LogIn();
            Screen("click MainMenu/Editor", "click EditorMenu/Tracks", "click Scenes/List/Content/0", "click Scenes/OK",
                "click Tracks/List/Content/0", "click Tracks/OK", "wait 1", "click Editor/Menu/Upload");
            const string message = "Editor/Message/Panel/Content: ";
            foreach (var (typed, shown) in new[] { ("Race1", "Track name too short."), ("my track", "Only alphanummeric characters \"-\" \"_\" and \".\" are allowed."),
                (taken, "Track with this name already exists. Choose a different name.") })
                Until(message + shown, "type Editor/UploadDialog/Name " + typed, "click Editor/UploadDialog/Upload");
            Until(s => !s.Contains("Editor/UploadDialog/"), "click Editor/Message/Panel/OK", "type Editor/UploadDialog/Name " + name, "click Editor/UploadDialog/Upload");
            int id = WebApi.TrackListAsync(host, 0, -1, name, 0, 1).GetAwaiter().GetResult().data.tracks.Single().id;

            string row = Until(s => s.Contains("/Label: " + name + "\n"), "click Editor/Menu/Open").Split('\n').Single(l => l.EndsWith("/Label: " + name))[..^("/Label: " + name).Length];
            Assert.Contains(row + "/Online: online\n", Host.Screen());
            Until(s => !s.Contains("Editor/OpenDialog/"), "click " + row, "click Editor/OpenDialog/Open");
            Assert.Equal((id, name, 3), (EditorScene.instance.onlineTrackId, EditorScene.instance.trackName, EditorScene.instance.children.Count));
            Assert.Contains($"Editor/DeleteDialog/Question: Are you sure you want to delete \"{name}\" from the online database?", Screen("click Editor/Menu/Delete"));
            Until(s => !s.Contains("Editor/DeleteDialog/"), "click Editor/DeleteDialog/Delete");
            Assert.False(WebApi.TrackAsync(host, id).GetAwaiter().GetResult().success);
            Assert.Empty(errors);
        }

        static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 0.1f, actual.ToString());
    }
}
