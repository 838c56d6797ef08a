/*
 * Drives the local time race end to end through the host's typed actions, reading the host's
 * screen back as "path: text" lines. Each race test opens the race through the menus with
 * OpenRace, starts it with Go, moves the quad's rigid body across gates with Cross and Lap, and
 * checks the HUD, OSD, speech text and RaceLogic state. The constructor must run first, since it
 * puts the track where the track list can offer it. The Quad, Gate and RepairGate helpers read
 * live singletons, so they work only after OpenRace has loaded the race. The last tests check
 * single rules directly: the gate pass check, start protection, reset timing, spoken times and
 * contact blending.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Example;
using Newtonsoft.Json.Linq;
using TeldaLin;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The local time race as the host builds it, on the track tests/Data/Race.track (a start, gates 0 to 2
    // around a square, a repair gate on the way back), driven by the user's typed actions. The quad is
    // placed through a gate where a test says so: that is what the physics would do.
    public class RaceTests : GameTest
    {

        /// <summary>
        /// xUnit builds a new instance for every test, so the track is copied once per test into
        /// the data folder's EmptyLevel levels directory.
        /// </summary>
        public RaceTests()
        {
            string levels = Path.Combine(data, "levels", "EmptyLevel");
            Directory.CreateDirectory(levels);
            // File.Copy without overwrite throws if Race.track already exists there, so each test
            // needs a data folder that does not have it yet.
            File.Copy(TrackFile(), Path.Combine(levels, "Race.track"));
        }

        /// <summary>
        /// CallerFilePath fills source with this source file's path at compile time. The track is
        /// therefore found next to the test sources under Data, whatever the working directory.
        /// </summary>
        static string TrackFile([CallerFilePath] string source = "") => Path.Combine(Path.GetDirectoryName(source), "Data", "Race.track");

        /// <summary>
        /// Runs the actions through the host in order, then returns the screen split into lines.
        /// With no actions it only reads the current screen, which is how Do() is used below.
        /// </summary>
        static List<string> Do(params string[] actions)
        {
            foreach (string action in actions)
                Host.Do(action);
            return Host.Screen().Split('\n').ToList();
        }

        /// <summary>
        /// Returns the text after "path: " on the first line for that path, or null when no such
        /// line is shown. Tests rely on null to check that an element is hidden. The ": " suffix
        /// stops "Laps/1" from also matching "Laps/10".
        /// </summary>
        static string Shown(List<string> screen, string path) =>
            screen.FirstOrDefault(l => l.StartsWith(path + ": "))?.Substring(path.Length + 2);

        /// <summary>
        /// Takes the first entry in each of the quad, scene and track lists. It then waits a second
        /// so the race scene exists before the helpers below touch RaceLogic or EditorScene.
        /// </summary>
        static void OpenRace() => Do("click MainMenu/Local", "click LocalMenu/TimeRace", "click Quads/List/Content/0", "click Quads/OK",
            "click Scenes/List/Content/0", "click Scenes/OK", "click Tracks/List/Content/0", "click Tracks/OK", "wait 1");

        // Start, and wait out the countdown.
        static void Go() => Do("click Race/RaceHud/Start", "wait 4");

        static Quad Quad => RaceLogic.instance.quadObject.GetComponent<Quad>();
        /// <summary>
        /// Finds the gate whose track data carries that gateId; First throws if the track has no
        /// such gate.
        /// </summary>
        static Transform Gate(int id) => EditorScene.instance.gates.First(g => g.GetComponent<TrackGate>().data.gateId == id).transform;
        /// <summary>
        /// The first scene child that has a RepairGate component.
        /// </summary>
        static Transform RepairGate => EditorScene.instance.children.First(c => c.GetComponent<RepairGate>() != null).transform;

        // The quad crosses the opening: a step on the near side, then one on the far side.
        static void Cross(Transform gate, bool forwards = true)
        {
            // f is one unit along the gate's forward axis, reversed for a backwards crossing.
            Vector3 f = gate.forward * (forwards ? 1 : -1);
            Quad.rigidBody.position = gate.position - f;
            // The first 0.05 s step lets the race record the quad on the near side. Without it,
            // the jump to the far side would start from wherever the quad was before.
            Player.Run(0.05f);
            Quad.rigidBody.position = gate.position + f;
            Player.Run(0.05f);
        }

        // Back on the start (flown there, as far as the race can tell), for a new start.
        static void Home() => Quad.rigidBody.position = new Vector3(0, 0.05f, 0);

        /// <summary>
        /// Each of gates 0, 1 and 2 costs the gap plus Cross's two 0.05 s steps. Lap(1) therefore
        /// takes about 3 × 1.1 = 3.3 s, which the tests match as "3.xxx seconds".
        /// </summary>
        static void Lap(float gap)
        {
            for (int id = 0; id < 3; id++)
            {
                Player.Run(gap);
                Cross(Gate(id));
            }
        }

        /// <summary>
        /// Reads the part ("Time" or "Diff") of lap rows 0 to 3 and stops at the first row not
        /// shown, so the array's length is the number of laps on the HUD.
        /// </summary>
        static string[] Laps(List<string> screen, string part = "Time") =>
            Enumerable.Range(0, 4).Select(i => Shown(screen, $"Race/RaceHud/LapTimes/Laps/{i}/{part}")).TakeWhile(t => t != null).ToArray();

        /// <summary>
        /// OSD element 10 is trimmed of padding before comparing; when the element is not shown,
        /// the result is false.
        /// </summary>
        static bool Disarmed(List<string> screen) => Shown(screen, "Race/OsdCanvas/Osd/10")?.Trim() == "DISARMED";

        /// <summary>
        /// Key 1 works the arm switch; the tests always send ThrottleLow, left stick fully down,
        /// before it.
        /// </summary>
        const string Arm = "press <Keyboard>/1";
        const string ThrottleLow = "press <Gamepad>/leftStick 0,-1";

        [Fact]
        public void CountdownShowsAndSpeaksThreeTwoOneGo()
        {
            OpenRace();
            Host.Do("click Race/RaceHud/Start");
            // The whole countdown phrase is handed to speech at once, as soon as Start is clicked.
            Assert.Equal("3, 2, 1, and GO!", TTS.instance.text);
            var shown = new List<string>();
            // Samples the number every 0.1 s for 4.2 s and keeps only the changes. The trace is
            // therefore 03, 02, 01, GO, then null once the number is hidden.
            for (int i = 0; i < 42; i++)
            {
                string n = Shown(Do("wait 0.1"), "Race/RaceHud/CountDown/Number");
                if (shown.Count == 0 || shown[^1] != n)
                    shown.Add(n);
            }
            Assert.Equal(new[] { "03", "02", "01", "GO", null }, shown);
            Assert.True(RaceLogic.instance.running);
            Assert.Empty(errors);
        }

        [Fact]
        public void LeavingTheStartDuringTheCountdownGivesDnf()
        {
            OpenRace();
            // Armed with a little throttle and the right stick forward for 0.2 s, the quad leaves
            // the start during the countdown.
            Do(ThrottleLow, Arm, "click Race/RaceHud/Start", "press <Gamepad>/leftStick 0,-0.11", "press <Gamepad>/rightStick 0,0.3", "wait 0.2",
                "press <Gamepad>/rightStick 0,0");
            // With the 0.2 s already waited, this makes 4 s since Start, past GO.
            var screen = Do("wait 3.8");
            Assert.Equal("DNF: early start", Shown(screen, "Race/RaceHud/Finish/DNF"));
            Assert.Null(Shown(screen, "Race/RaceHud/Finish/Finished"));
            // The timer never started, so the current time stays at zero.
            Assert.Equal("00:00:000", Shown(screen, "Race/RaceHud/LapTimes/Current/Time"));
            // It flew through the first gate before GO: that counts for nothing.
            Assert.True(Quad.transform.position.z > 10);
            // The quad is past z 10, where the tiny-steps test crosses gate 0. Yet the next gate
            // expected is still gate 0, and the race never began running.
            Assert.Equal(0, RaceLogic.instance.currentGateId);
            Assert.False(RaceLogic.instance.running);
            Assert.Empty(errors);
        }

        [Fact]
        public void GatesCountOnlyInOrderAndForwards()
        {
            OpenRace();
            Go();
            // Gate 1 before gate 0, and gate 0 crossed backwards, both leave the next gate at 0.
            Cross(Gate(1));
            Cross(Gate(0), forwards: false);
            Assert.Equal(0, RaceLogic.instance.currentGateId);
            Cross(Gate(0));
            // Crossing gate 2 while gate 1 is expected is ignored; only gate 0 counted.
            Cross(Gate(2));
            Assert.Equal(1, RaceLogic.instance.currentGateId);
            Cross(Gate(1));
            // Gate 1 alone completes no lap; gate 2 then closes lap 1 and wraps the next gate back
            // to 0.
            Assert.Empty(Laps(Do()));
            Cross(Gate(2));
            Assert.Single(Laps(Do()));
            Assert.Equal(0, RaceLogic.instance.currentGateId);
            Assert.Empty(errors);
        }

        [Fact]
        public void ThreeLapsFinishTheRace()
        {
            OpenRace();
            Go();
            Lap(1);
            // Each finished lap is spoken with its time in seconds.
            Assert.Matches(@"^Lap 1: 3\.\d{3} seconds$", TTS.instance.text);
            Lap(1);
            Lap(1);
            var screen = Do("wait 0.5");
            string[] laps = Laps(screen);
            Assert.Equal(3, laps.Length);
            Assert.All(laps, t => Assert.Matches(@"^00:03:\d{3}$", t));
            Assert.Equal("FINISHED", Shown(screen, "Race/RaceHud/Finish/Finished"));
            Assert.Equal("Watch replay", Shown(screen, "Race/RaceHud/Finish/Ghost/Replay/Label"));
            // Three laps end the race, and the last lap and the total are spoken together.
            Match spoken = Regex.Match(TTS.instance.text, @"^The race is completed\. Lap 3: 3\.\d{3} seconds\. Total time: (\d+)\.(\d{3}) seconds$");
            Assert.True(spoken.Success, TTS.instance.text);
            string total = Shown(screen, "Race/RaceHud/LapTimes/Current/Time");
            // The spoken seconds and milliseconds are rebuilt as the HUD's mm:ss:fff format, for
            // example "9.912" becomes "00:09:912". Minutes stay 00 because three laps of about 3.3
            // s take about 10 s.
            Assert.Equal($"00:{int.Parse(spoken.Groups[1].Value):00}:{spoken.Groups[2].Value}", total);

            // Past the finish no lap counts and the time stands.
            Lap(0.5f);
            // After the finish, crossing all three gates again adds no lap and leaves the total
            // unchanged.
            screen = Do();
            Assert.Equal(3, Laps(screen).Length);
            Assert.Equal(total, Shown(screen, "Race/RaceHud/LapTimes/Current/Time"));
            Assert.Empty(errors);
        }

        [Fact]
        public void ANewRaceShowsEachLapsDifferenceToTheBestTimeOfThatLap()
        {
            OpenRace();
            Go();
            Lap(1);
            // The first race has no best times yet, so no lap shows a difference.
            Assert.Equal(new string[0], Laps(Do(), "Diff"));
            // Home puts the quad back on the start so Go can begin a new race.
            Home();
            Go();
            Lap(0.5f);
            var faster = Do();
            Assert.Single(Laps(faster));
            // With a 0.5 s gap the lap takes about 1.8 s against the best of 3.3 s, which gives
            // about -00:01:500.
            Assert.Matches(@"^-00:01:[0-9]{3}$", Laps(faster, "Diff")[0]);
            Home();
            Go();
            Lap(0.8f);
            // A 0.8 s gap gives about 2.7 s. It is compared with the new best of 1.8 s, not with
            // the first race, so the difference is about +00:00:900.
            Assert.Matches(@"^\+00:00:[0-9]{3}$", Laps(Do(), "Diff")[0]);
            Assert.Empty(errors);
        }

        [Fact]
        public void ShortResetLiftsAndLevelsTheQuadAndLocksArmingLongResetRestartsTheRace()
        {
            OpenRace();
            Go();
            Quad.rigidBody.position = new Vector3(3, 0.5f, 4);
            Quad.rigidBody.rotation = Quaternion.Euler(30, 40, 0);
            // Holding backspace for 0.3 s is a short reset. The quad is lifted 1 m, from y 0.5 to
            // 1.5, and levelled, while x and z stay.
            Do("press <Keyboard>/backspace", "wait 0.3", "release <Keyboard>/backspace");
            Assert.Equal(new Vector3(3, 1.5f, 4), Quad.transform.position);
            Assert.Equal(Quaternion.identity, Quad.transform.rotation);

            // Just after the reset, arming is held off and the body stays kinematic. By 0.8 s
            // after the release the quad is armed, the physics is free, and the race is still
            // running.
            Assert.True(Disarmed(Do(ThrottleLow, Arm, "wait 0.3")));
            Assert.True(Quad.rigidBody.isKinematic);
            Assert.False(Disarmed(Do("wait 0.5")));
            Assert.False(Quad.rigidBody.isKinematic);
            Assert.True(RaceLogic.instance.running);

            Lap(0.2f);
            // Held for 0.9 s, backspace restarts the race: the countdown is back at 03, the laps
            // are cleared and the quad is on the start.
            var restarted = Do("press <Keyboard>/backspace", "wait 0.9", "release <Keyboard>/backspace");
            Assert.Equal("03", Shown(restarted, "Race/RaceHud/CountDown/Number"));
            Assert.Empty(Laps(restarted));
            Assert.Equal(new Vector3(0, 0.05f, 0), Quad.transform.position);
            Assert.Empty(errors);
        }

        [Fact]
        public void RepairGateRepairsTheProps()
        {
            OpenRace();
            Do(ThrottleLow, Arm);
            Go();
            // Up and forwards, then the throttle cut: the quad falls 10 m onto the ground and stays on it.
            var crashed = Do("press <Gamepad>/leftStick 0,0.2", "press <Gamepad>/rightStick 0,0.3", "wait 0.2", "press <Gamepad>/rightStick 0,0",
                "wait 1.3", ThrottleLow, "wait 3");
            // The quad now lies on the ground, within 0.1 m of it.
            Assert.InRange(Quad.transform.position.y, 0, 0.1f);
            // The fall has left props 1 and 3 below 100%.
            Assert.NotEqual("100%", Shown(crashed, "Race/OverlayCanvas/QuadStatus/Prop1"));
            Assert.NotEqual("100%", Shown(crashed, "Race/OverlayCanvas/QuadStatus/Prop3"));
            Cross(RepairGate);
            // 0.6 s after crossing the repair gate, both props are back at 100%.
            var repaired = Do("wait 0.6");
            Assert.Equal("100%", Shown(repaired, "Race/OverlayCanvas/QuadStatus/Prop1"));
            Assert.Equal("100%", Shown(repaired, "Race/OverlayCanvas/QuadStatus/Prop3"));
            Assert.Empty(errors);
        }

        [Fact]
        public void CameraAngleAndFovStepsShowOnTheOsd()
        {
            OpenRace();
            // One tap of pageUp steps the camera angle up to 26.
            var up = Do("press <Keyboard>/pageUp", "release <Keyboard>/pageUp");
            Assert.Equal("ANG 26", Shown(up, "Race/OsdCanvas/Osd/01").Trim());
            // Held past a second it steps on every 0.2 s.
            var held = Do("press <Keyboard>/pageDown", "wait 1.5", "release <Keyboard>/pageDown");
            // Four steps down from 26 give 22: one on the press, then at 1.0, 1.2 and 1.4 s of the
            // 1.5 s hold.
            Assert.Equal("ANG 22", Shown(held, "Race/OsdCanvas/Osd/01").Trim());
            var fov = Do("press <Keyboard>/minus", "release <Keyboard>/minus", "press <Keyboard>/minus", "release <Keyboard>/minus");
            // Two taps of minus give 98 and one tap of equals gives 99, so each tap moves the
            // field of view by 1.
            Assert.Equal("FOV 98", Shown(fov, "Race/OsdCanvas/Osd/02").Trim());
            Assert.Equal("FOV 99", Shown(Do("press <Keyboard>/equals", "release <Keyboard>/equals"), "Race/OsdCanvas/Osd/02").Trim());
            // The OSD value is the FPV camera's real field of view.
            Assert.Equal(99, GameObject.Find("FpvCamera").GetComponent<Camera>().fieldOfView);
            // 3.5 s after the last change, both the angle and the FOV lines are hidden.
            var faded = Do("wait 3.5");
            Assert.Null(Shown(faded, "Race/OsdCanvas/Osd/01"));
            Assert.Null(Shown(faded, "Race/OsdCanvas/Osd/02"));
            Assert.Empty(errors);
        }

        [Fact]
        public void QuadStatusShowsTheMotorsWhileFlyingBySticksThroughTheFirstGate()
        {
            OpenRace();
            // Armed on the ground, the motors are still: full props, 0 rpm and 22°C.
            var still = Do(ThrottleLow, Arm);
            Assert.Equal("100%", Shown(still, "Race/OverlayCanvas/QuadStatus/Prop2"));
            Assert.Equal("0.0k", Shown(still, "Race/OverlayCanvas/QuadStatus/Motor2Rpm"));
            Assert.Equal("22°C", Shown(still, "Race/OverlayCanvas/QuadStatus/Motor2Temp"));
            Go();
            // The same stick inputs as the early-start test, this time after GO.
            Do("press <Gamepad>/leftStick 0,-0.11", "press <Gamepad>/rightStick 0,0.3", "wait 0.2", "press <Gamepad>/rightStick 0,0");
            var flying = Do("wait 2.8");
            // 3 s after GO the quad has flown through gate 0, so gate 1 is next.
            Assert.Equal(1, RaceLogic.instance.currentGateId);
            // Strings such as "19.4k" and "45°C" are stripped of their units before the range
            // checks.
            Assert.InRange(float.Parse(Shown(flying, "Race/OverlayCanvas/QuadStatus/Motor2Rpm").TrimEnd('k')), 15, 25);
            Assert.InRange(int.Parse(Shown(flying, "Race/OverlayCanvas/QuadStatus/Motor2Temp").TrimEnd('C', '°')), 30, 60);
            Assert.False(Disarmed(flying));
            Assert.Empty(errors);
        }

        [Fact]
        public void PauseMenuShowsItsPanelsContinuesAndExitsToTheMainMenu()
        {
            OpenRace();
            var paused = Do("press <Keyboard>/escape", "release <Keyboard>/escape");
            Assert.Equal("Continue", Shown(paused, "Race/PauseMenu/Continue/Label"));
            // While paused, no HUD or OSD line is shown.
            Assert.DoesNotContain(paused, l => l.StartsWith("Race/RaceHud/") || l.StartsWith("Race/OsdCanvas/"));
            Assert.Equal("Controls", Shown(Do("click Race/PauseMenu/Controls"), "Race/PauseMenu/ControlsPanel/Title"));
            var graphics = Do("click Race/PauseMenu/Graphics");
            Assert.Equal("Graphics", Shown(graphics, "Race/PauseMenu/GraphicsPanel/Title"));
            // Opening the Graphics panel hides the Controls panel, so only one panel shows at a
            // time.
            Assert.Null(Shown(graphics, "Race/PauseMenu/ControlsPanel/Title"));
            Assert.Equal("Audio", Shown(Do("click Race/PauseMenu/Audio"), "Race/PauseMenu/AudioPanel/Title"));

            var back = Do("click Race/PauseMenu/Continue");
            Assert.Null(Shown(back, "Race/PauseMenu/Continue/Label"));
            Assert.Equal("Start race", Shown(back, "Race/RaceHud/Start/Label"));
            // Escape toggles the pause menu, both opening it and going back to the race.
            Assert.Equal("Continue", Shown(Do("press <Keyboard>/escape", "release <Keyboard>/escape"), "Race/PauseMenu/Continue/Label"));
            Assert.Equal("Start race", Shown(Do("press <Keyboard>/escape", "release <Keyboard>/escape"), "Race/RaceHud/Start/Label"));

            // Exit leaves the race scene entirely, so no "Race" object is left.
            var menu = Do("press <Keyboard>/escape", "release <Keyboard>/escape", "click Race/PauseMenu/Exit", "wait 1");
            Assert.Equal("Local", Shown(menu, "MainMenu/Local/Label"));
            Assert.Null(GameObject.Find("Race"));
            Assert.Empty(errors);
        }

        [Fact]
        public void MenuKeysRestartTheFirmwareAndWriteAndReadTheQuadConfigs()
        {
            OpenRace();
            var armed = Do(ThrottleLow, Arm, "wait 1.2");
            Assert.False(Disarmed(armed));
            // OSD element 14 ends with the armed time, 00:01 after 1.2 s armed.
            Assert.EndsWith("00:01", Shown(armed, "Race/OsdCanvas/Osd/14"));
            // F5 reboots the firmware: disarmed until the arm switch is seen off again.
            var restarted = Do("press <Keyboard>/f5", "release <Keyboard>/f5", "wait 0.2");
            // F5 drops the armed state, and the armed time starts again from 00:00.
            Assert.True(Disarmed(restarted));
            Assert.EndsWith("00:00", Shown(restarted, "Race/OsdCanvas/Osd/14"));

            // F9 writes the quad config as JSON to the data folder's config/quad directory, named
            // by the config's file name.
            Do("press <Keyboard>/f9", "release <Keyboard>/f9");
            string file = Path.Combine(data, "config", "quad", Quad.config.GetFileName() + ".json");
            JObject config = JObject.Parse(File.ReadAllText(file));
            Assert.Equal(4, (int)config["batteryConfig"]["batCellCount"]);
            // The cell count is changed on disk from 4 to 3.
            config["batteryConfig"]["batCellCount"] = 3;
            File.WriteAllText(file, config.ToString());
            var read = Do("press <Keyboard>/f10", "release <Keyboard>/f10", "wait 0.1");
            // F10 reads the edited file back. The OSD battery voltage becomes 12.6V, which is 3
            // cells at 4.2 V each.
            Assert.StartsWith("12.6V", Shown(read, "Race/OsdCanvas/Osd/14").Trim());
            Assert.Empty(errors);
        }

        [Fact]
        public void ReplayOfYourOwnRunPlaysPausesStopsAndExits()
        {
            OpenRace();
            Go();
            for (int i = 0; i < 3; i++)
                Lap(1);
            var replay = Do("click Race/RaceHud/Finish/Ghost/Replay");
            Assert.Equal("Play", Shown(replay, "Race/ReplayCanvas/Play/Label"));
            // The replay controls replace the HUD and the OSD.
            Assert.DoesNotContain(replay, l => l.StartsWith("Race/RaceHud/") || l.StartsWith("Race/OsdCanvas/"));

            Do("click Race/ReplayCanvas/Play", "wait 0.5");
            // Playback time follows the recorded run. At 0.5 s the quad has not left the start,
            // because the first lap waited 1 s before gate 0.
            Assert.Equal(new Vector3(0, 0.05f, 0), Quad.transform.position);
            Do("wait 1");
            // At 1.5 s the quad is past gate 0, reached at 1.1 s, and it holds that spot until the
            // next wait ends at 2.1 s.
            Assert.Equal(Gate(0).position + Gate(0).forward, Quad.transform.position);
            Do("click Race/ReplayCanvas/Pause", "wait 1.5");
            // Pausing for 1.5 s leaves the quad where it was.
            Assert.Equal(Gate(0).position + Gate(0).forward, Quad.transform.position);
            Do("click Race/ReplayCanvas/Play", "wait 1.5");
            // Another 1.5 s brings playback to 3.0 s. That is past gate 1, reached at 2.2 s, and
            // before gate 2 at 3.3 s.
            Assert.Equal(Gate(1).position + Gate(1).forward, Quad.transform.position);
            Do("click Race/ReplayCanvas/Stop", "click Race/ReplayCanvas/Play", "wait 0.5");
            // Stop rewinds, so Play starts again from the start position.
            Assert.Equal(new Vector3(0, 0.05f, 0), Quad.transform.position);

            var exited = Do("click Race/ReplayCanvas/Exit");
            Assert.Null(Shown(exited, "Race/ReplayCanvas/Play/Label"));
            // Exiting the replay brings back the finish screen and the OSD.
            Assert.Equal("FINISHED", Shown(exited, "Race/RaceHud/Finish/Finished"));
            Assert.NotNull(Shown(exited, "Race/OsdCanvas/Osd/14"));
            Assert.Empty(errors);
        }

        // The rules the race rests on.

        [Fact]
        public void AGatePassNeedsTheOpeningTheForwardDirectionAndTheWholeStep()
        {
            // The gate is set at (5, 1.5, 5), turned 90° about y so its forward axis is +x. Each
            // check steps from x 4 along the given direction by the given length.
            var gate = UnityEngine.Object.Instantiate(ResourceManager.LoadPrefabWithMetadata(new MetaData("gate"))).GetComponent<TrackGate>();
            gate.transform.SetPositionAndRotation(new Vector3(5, 1.5f, 5), Quaternion.Euler(0, 90, 0));
            // Points offset 0.9 up and 1.4 aside still pass. Points 1.6 aside or 1.1 up, a
            // backwards step, or a step of 0.9 that stops short of the plane at x 5 do not.
            Assert.True(gate.CheckPass(new Vector3(4, 1.5f, 5), Vector3.right, 2));
            Assert.True(gate.CheckPass(new Vector3(4, 2.4f, 6.4f), Vector3.right, 2));
            Assert.False(gate.CheckPass(new Vector3(6, 1.5f, 5), -Vector3.right, 2));
            Assert.False(gate.CheckPass(new Vector3(4, 1.5f, 6.6f), Vector3.right, 2));
            Assert.False(gate.CheckPass(new Vector3(4, 2.6f, 5), Vector3.right, 2));
            Assert.False(gate.CheckPass(new Vector3(4, 1.5f, 5), Vector3.right, 0.9f));
        }

        [Fact]
        public void AGateCrossedInTinyStepsOrFromAStopOnItsFaceCountsOnce()
        {
            OpenRace();
            Go();
            // Steps of 0.0004 across z 10, one frame each, cross gate 0's plane once, so it counts
            // once and gate 1 is next.
            for (float z = 9.99f; z < 10.02f; z += 0.0004f)
            {
                Quad.rigidBody.position = new Vector3(0, 1.5f, z);
                Player.Frame();
            }
            Assert.Equal(1, RaceLogic.instance.currentGateId);
            Transform gate = Gate(1);
            // Gate 1 is approached from 1 m before it, held 0.05 m short on its face, then passed
            // to 1 m beyond. It counts once, and gate 2 is next.
            foreach (float at in new[] { -1, -0.05f, 1 })
            {
                Quad.rigidBody.position = gate.position + gate.forward * at;
                Player.Run(0.05f);
            }
            Assert.Equal(2, RaceLogic.instance.currentGateId);
        }

        [Fact]
        public void TheRaceFinishesWhenTheLapsReachMaxLaps()
        {
            OpenRace();
            // maxLaps is changed after the race has loaded and before Go.
            RaceLogic.instance.maxLaps = 2;
            Go();
            Lap(0.2f);
            Assert.True(RaceLogic.instance.running);
            Lap(0.2f);
            // The second lap ends the race at once: it stops running and is marked finished.
            Assert.False(RaceLogic.instance.running);
            Assert.True(RaceLogic.instance.finished);
            Assert.Equal(2, Laps(Do()).Length);
        }

        [Fact]
        public void StartProtectionFailsOnTheSixthSampleAwayFromTheStartHorizontally()
        {
            var quad = new GameObject("Quad");
            // The protection watches the given object's position against startPos, one sample per
            // Update call.
            var protection = new StartProtection { startPos = new Vector3(0, 0.01f, 0), quad = quad };
            // 5 m up but only 0.9 m aside: ten samples here never fail, so only horizontal
            // distance counts.
            quad.transform.position = new Vector3(0, 5, 0.9f);
            for (int i = 0; i < 10; i++)
                protection.Update();
            Assert.False(protection.failed);
            // Five samples away, not in a row, are let pass.
            foreach (var at in new[] { new Vector3(0.8f, 0, 0.8f), new Vector3(-1.1f, 0, 0), Vector3.zero, new Vector3(0, 3, -1.2f), new Vector3(0.8f, 0, 0.8f), new Vector3(-1.1f, 0, 0) })
            {
                // The six positions lie 1.13, 1.1, 0, 1.2, 1.13 and 1.1 m aside. Five are away,
                // with the zero breaking the run, so the away samples are counted in total, not in
                // a row.
                quad.transform.position = at;
                protection.Update();
            }
            Assert.False(protection.failed);
            // 3 m aside is the sixth away sample, and it fails the start.
            quad.transform.position = new Vector3(0, 0, -3);
            protection.Update();
            Assert.True(protection.failed);
            // Restart clears both the failed flag and the count.
            protection.Restart();
            Assert.False(protection.failed);
            Assert.Equal(0, protection.failedSampleCount);
        }

        [Fact]
        public void ResetFreesThePhysicsAfterItsTimeoutArmingAfterASecondAndRestartsOnlyPastTheRestartTimeout()
        {
            OpenRace();
            Go();
            // A 0.2 s short reset: 0.4 s after the release the quad is still held kinematic, and
            // 0.15 s later it is free.
            Do("press <Keyboard>/backspace", "wait 0.2", "release <Keyboard>/backspace", "wait 0.4");
            Assert.True(Quad.rigidBody.isKinematic);
            Do("wait 0.15");
            Assert.False(Quad.rigidBody.isKinematic);
            // Channel 4 of the firmware's rc input stays at -1 until 0.7 s after the release and
            // is 0 by 0.85 s, about a second after the press.
            Assert.Equal(-1, Quad.bf.stateInput.rcData[4]);
            Do("wait 0.15");
            Assert.Equal(-1, Quad.bf.stateInput.rcData[4]);
            Do("wait 0.15");
            Assert.Equal(0, Quad.bf.stateInput.rcData[4]);

            // A 0.7 s hold is below the restart threshold, which the earlier test passed with 0.9
            // s. No countdown shows, and the race keeps running.
            var held = Do("press <Keyboard>/backspace", "wait 0.7", "release <Keyboard>/backspace", "wait 0.1");
            Assert.Null(Shown(held, "Race/RaceHud/CountDown/Number"));
            Assert.True(RaceLogic.instance.running);
        }

        [Fact]
        public void SpokenTimesPadTheMillisecondsToThreeDigits()
        {
            // The private TimeToTTSString is reached by reflection and called with a double.
            MethodInfo speak = typeof(RaceLogic).GetMethod("TimeToTTSString", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Equal("15.050 seconds", speak.Invoke(RaceLogic.instance, new object[] { 15.05 }));
            // 75.25 s is split into 1 minute and 15.250 seconds, with milliseconds padded to three
            // digits.
            Assert.Equal("1 minutes 15.250 seconds", speak.Invoke(RaceLogic.instance, new object[] { 75.25 }));
        }

        [Fact]
        public void ContactBlendsEachVelocityWithItsOwnInfluence()
        {
            OpenRace();
            // contacts = 1 puts the quad in contact, so the next physics step blends its
            // velocities.
            Quad.contacts = 1;
            Quad.rigidBody.velocity = new Vector3(0, 0, 10);
            Quad.rigidBody.angularVelocity = new Vector3(0, 10, 0);
            // Frames run until the angular velocity has moved off 10, that is, until a step has
            // applied the blend.
            while (Quad.rigidBody.angularVelocity.y == 10)
                Player.Frame();
            // Disarmed, the firmware's velocities are zero: the blend keeps the influence's share.
            Assert.Equal(6, Quad.rigidBody.velocity.z, 3);
            // The linear 10 becomes 6 and the angular 10 becomes 3, so the influence shares are
            // 0.6 and 0.3.
            Assert.Equal(3, Quad.rigidBody.angularVelocity.y, 3);
        }
    }
}
