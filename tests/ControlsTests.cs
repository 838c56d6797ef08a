/*
 * Drives the game host with text actions and checks the pause menu's panels against what the quad
 * receives. Each test starts in a local time race on the first quad, scene and track. Do runs the
 * actions and returns the screen as lines of "path: text". Shown picks one widget's text out of
 * those lines, and Pause presses Escape before anything else. Sticks reads the channel values that
 * the quad's flight controller gets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using TeldaLin;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Tests
{
    // The race's pause menu as the host builds it: the controls panel (rebind, cancel, reset, flip, the bars), flight input
    // off while the menu is open, a radio added through its layout, and the settings panels.
    public class ControlsTests : GameTest
    {
        const string Roll = "Race/PauseMenu/ControlsPanel/Roll/";

        public ControlsTests()
        {
            Do("click MainMenu/Local", "click LocalMenu/TimeRace", "click Quads/List/Content/0", "click Quads/OK",
                "click Scenes/List/Content/0", "click Scenes/OK", "click Tracks/List/Content/0", "click Tracks/OK", "wait 1");
        }

        /// <summary>
        /// Runs every action in order and only then reads the screen, so the lines show the state
        /// after the last action.
        /// </summary>
        static List<string> Do(params string[] actions)
        {
            foreach (string action in actions)
                Host.Do(action);
            return Host.Screen().Split('\n').ToList();
        }

        /// <summary>
        /// Matching on the path plus ": " keeps Roll/Gamepad from matching Roll/Gamepad/Label. For
        /// the line "…/Roll/Value: 80" it returns "80". It returns null when no line has the path,
        /// which is how a closed menu shows.
        /// </summary>
        static string Shown(List<string> screen, string path) =>
            screen.FirstOrDefault(l => l.StartsWith(path + ": "))?.Substring(path.Length + 2);

        /// <summary>
        /// Escape goes down and up before the given actions, so this opens the menu when it is
        /// closed and closes it when it is open.
        /// </summary>
        static List<string> Pause(params string[] then) =>
            Do(new[] { "press <Keyboard>/escape", "release <Keyboard>/escape" }.Concat(then).ToArray());

        // What the quad hands the flight controller: roll, pitch, throttle, yaw ...
        static float[] Sticks => RaceLogic.instance.quadObject.GetComponent<Quad>().bf.stateInput.rcData;

        [Fact]
        public void RebindMovesAChannelToAnotherControlEscapeCancelsAndResetUndoes()
        {
            Assert.Equal("Gamepad rightStick/x", Shown(Pause("click Race/PauseMenu/Controls"), Roll + "Gamepad/Label"));
            Assert.Equal("move axis", Shown(Do("click " + Roll + "Gamepad"), Roll + "Gamepad/Label"));
            // Moving the left stick to x 0.8 ends the rebind and drives roll at once: it reads 80
            // per cent, and the bar of ten cells a side fills eight cells right of the centre
            // mark.
            var screen = Do("press <Gamepad>/leftStick 0.8,0");
            Assert.Equal(("Gamepad leftStick/x", "80", "----------|########--"),
                (Shown(screen, Roll + "Gamepad/Label"), Shown(screen, Roll + "Value"), Shown(screen, Roll + "Bar/Shown")));
            // Roll is now on the left stick, which is released, so the right stick at 0.5 no
            // longer moves it.
            Assert.Equal("0", Shown(Do("release <Gamepad>/leftStick", "press <Gamepad>/rightStick 0.5,0"), Roll + "Value"));
            // Escape cancels, and it is the pause key too: the menu closes.
            Assert.Null(Shown(Do("click " + Roll + "Gamepad", "press <Keyboard>/escape", "release <Keyboard>/escape"), Roll + "Gamepad/Label"));
            // After reopening, the row shows the cancel. Roll still follows the released left
            // stick, so it reads 0.
            screen = Pause();
            Assert.Equal(("canceled", "0"), (Shown(screen, Roll + "Gamepad/Label"), Shown(screen, Roll + "Value")));
            // Reset puts roll back on the right stick, still held at 0.5, so it reads 50 with five
            // cells filled.
            screen = Do("click " + Roll + "Reset");
            Assert.Equal(("Gamepad rightStick/x", "50", "----------|#####-----"),
                (Shown(screen, Roll + "Gamepad/Label"), Shown(screen, Roll + "Value"), Shown(screen, Roll + "Bar/Shown")));
        }

        [Fact]
        public void FlipInvertsTheChannelForTheBarAndTheQuad()
        {
            // With the channel flipped first, right stick x 0.3 reads -30, and the bar fills three
            // cells left of the centre mark.
            var screen = Pause("click Race/PauseMenu/Controls", "click " + Roll + "Flip", "press <Gamepad>/rightStick 0.3,0");
            Assert.Equal(("Gamepad rightStick/x (inverted)", "-30", "-------###|----------"),
                (Shown(screen, Roll + "Gamepad/Label"), Shown(screen, Roll + "Value"), Shown(screen, Roll + "Bar/Shown")));
            // Continuing closes the menu, and a tenth of a second later the quad's roll channel
            // holds the inverted value.
            Do("click Race/PauseMenu/Continue", "wait 0.1");
            Assert.Equal(-0.3f, Sticks[0]);
        }

        [Fact]
        public void OpeningThePauseMenuStopsTheSticksReachingTheQuadAndClosingGivesThemBack()
        {
            Do("press <Gamepad>/rightStick 0,0.5", "wait 0.1");
            Assert.Equal(0.5f, Sticks[1]);
            // Moved to -0.7 while the menu is open, pitch at the quad keeps the 0.5 it had.
            Pause("press <Gamepad>/rightStick 0,-0.7", "wait 0.1");
            Assert.Equal(0.5f, Sticks[1]);
            // Closing the menu passes on the stick's current -0.7 without the stick moving again.
            Do("click Race/PauseMenu/Continue", "wait 0.1");
            Assert.Equal(-0.7f, Sticks[1]);
        }

        [Fact]
        public void ARadioAddedThroughItsLayoutDrivesAChannel()
        {
            // The device is added by layout name; its axis3 drives throttle, channel 2, with no
            // rebind.
            InputSystem.AddDevice("EdgeTX");
            try
            {
                Do("press <EdgeTX>/axis3 0.6", "wait 0.1");
                Assert.Equal(0.6f, Sticks[2]);
                var screen = Pause("click Race/PauseMenu/Controls", "press <EdgeTX>/axis3 -0.2");
                Assert.Equal(("axis3", "-20"), (Shown(screen, "Race/PauseMenu/ControlsPanel/Throttle/Radio/Label"), Shown(screen, "Race/PauseMenu/ControlsPanel/Throttle/Value")));
            }
            finally
            {
                // Sits in finally so that it runs even when an assertion fails.
                InputSystem.Set("<EdgeTX>", 0f);
            }
        }

        [Fact]
        public void PauseMenuVolumeAndGraphicsPresetAreAppliedAndKept()
        {
            Pause("click Race/PauseMenu/Audio", "slide Race/PauseMenu/AudioPanel/Audio/Music 0.5",
                "click Race/PauseMenu/Graphics", "choose Race/PauseMenu/GraphicsPanel/Graphics/Preset 1");
            Assert.True(Configuration.instance.masterMixer.GetFloat("MusicVol", out float db));
            Assert.Equal(-8, db, 3);
            Assert.Same(Configuration.instance.renderingPipelineMedium, QualitySettings.renderPipeline);
            Player.Reset();
            var stored = JsonUtility.FromJson<Configuration.Config>(File.ReadAllText(Path.Combine(data, "config.json")));
            Assert.Equal((0.5f, Configuration.GraphicsPreset.MEDIUM), (stored.audio.MusicVolume, stored.graphics.GfxPreset));
            // QualitySettings is static, so the pipeline is cleared for the tests that follow.
            QualitySettings.renderPipeline = null;
        }
    }
}
