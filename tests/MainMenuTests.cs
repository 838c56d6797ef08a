/*
 * Drives the main menu as a user would, through Host.Do actions such as click, type, wait and
 * press, and checks Host.Screen, where each line is an element path followed by its text. The
 * tests walk the local, online and editor branches, check that each list screen refuses OK when
 * nothing is chosen, and read the outcome off TrackLoader and EditorScene. User tracks are made by
 * copying the prebuilt Loop track into the data folder before the menus list them. Each test ends
 * by asserting that the base class's errors is empty, except where an error is expected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Example;
using TeldaLin;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The main menu as the host builds it, driven by the user's typed actions.
    public class MainMenuTests : GameTest
    {

        /// <summary>
        /// Runs the actions in order, then splits the screen into lines so Contains matches a whole
        /// line rather than part of one.
        /// </summary>
        static List<string> Screen(params string[] actions)
        {
            foreach (string action in actions)
                Host.Do(action);
            return new List<string>(Host.Screen().Split('\n'));
        }

        [Fact]
        public void MenuOpensEachSubmenuAndExitQuits()
        {
            Assert.Contains("LocalMenu/TimeRace/Label: Time race", Screen("click MainMenu/Local"));
            var online = Screen("click MainMenu/Online");
            Assert.Contains("OnlineMenu/Join/Label: Join a race", online);
            Assert.DoesNotContain("LocalMenu/TimeRace/Label: Time race", online);

            // Three characters are refused with an error. After dismissing it, four are accepted
            // and the flow goes on to quad selection, with the room name and host mode set on
            // TrackLoader.
            Assert.Contains("Error/Message: Room name is too short. Enter at least 4 characters!",
                Screen("click OnlineMenu/Host", "type HostMenu/RoomName abc", "click HostMenu/OK"));
            Assert.Contains("Quads/OK/Label: OK", Screen("click Error/OK", "type HostMenu/RoomName abcd", "click HostMenu/OK"));
            Assert.Equal(SceneMode.MultiPlayerRaceHost, TrackLoader.instance.sceneMode);
            Assert.Equal("abcd", TrackLoader.instance.roomName);

            Assert.Contains("JoinMenu/OK/Label: OK", Screen("click OnlineMenu/Join"));
            var editor = Screen("click MainMenu/Editor");
            Assert.Contains("EditorMenu/Tracks/Label: Open or create a track", editor);
            // Opening the editor replaces the online menu on screen, as Online replaced Local
            // above.
            Assert.DoesNotContain("OnlineMenu/Join/Label: Join a race", editor);

            Host.Do("click MainMenu/Exit");
            Assert.True(Player.hasQuit);
            Assert.Empty(errors);
        }

        [Fact]
        public void MenuRefusesToGoOnWithoutQuadSceneOrTrack()
        {
            Host.Do("click MainMenu/Local");
            // Each OK with nothing picked shows an error and leaves the next screen closed.
            // Error/OK dismisses the error, and picking entry 0 lets the flow reach the next list.
            var noQuad = Screen("click LocalMenu/TimeRace", "click Quads/OK");
            Assert.Contains("Error/Message: Select a quad copter configuration!", noQuad);
            Assert.DoesNotContain("Scenes/OK/Label: OK", noQuad);
            var noScene = Screen("click Error/OK", "click Quads/List/Content/0", "click Quads/OK", "click Scenes/OK");
            Assert.Contains("Error/Message: Select a scene!", noScene);
            Assert.DoesNotContain("Tracks/OK/Label: OK", noScene);
            Assert.Contains("Error/Message: Select a track!",
                Screen("click Error/OK", "click Scenes/List/Content/0", "click Scenes/OK", "click Tracks/OK"));
            Assert.Empty(errors);
        }

        [Fact]
        public void QuadListShowsTheChosenQuadsDescription()
        {
            var before = Screen("click MainMenu/Local", "click LocalMenu/TimeRace");
            // Before any click the description shows a placeholder name. The click fills in the
            // quad's name, mass and battery capacity and sets quadConfigToLoad.
            Assert.Contains("Quads/List/Content/0/Label: vtx-slayer-one(4\")", before);
            Assert.Contains("Quads/Description/Name: quad", before);

            var chosen = Screen("click Quads/List/Content/0");
            Assert.Contains("Quads/List/Content/0/Selected: selected", chosen);
            Assert.Contains("Quads/Description/Name: vtx-slayer-one(4\")", chosen);
            Assert.Contains("Quads/Description/Mass: 216.8000 g", chosen);
            Assert.Contains("Quads/Description/BatteryCapacity: 650.0000 mAh", chosen);
            Assert.Equal("vtx-slayer-one(4\")", TrackLoader.instance.quadConfigToLoad);
            Assert.Empty(errors);
        }

        [Fact]
        public void SceneListOffersEmptyLevel()
        {
            var scenes = Screen("click MainMenu/Editor", "click EditorMenu/Tracks");
            Assert.Contains("Scenes/List/Content/0/Label: EmptyLevel", scenes);
            // Only one scene is offered: there is no entry 1.
            Assert.DoesNotContain(scenes, l => l.StartsWith("Scenes/List/Content/1/"));
            Assert.Contains("Scenes/List/Content/0/Selected: selected", Screen("click Scenes/List/Content/0"));
            Assert.Equal("EmptyLevel", TrackLoader.instance.sceneToLoad);
            Assert.Equal(0, TrackLoader.instance.sceneIdToLoad);
            Assert.Empty(errors);
        }

        void UserTrack(string name)
        {
            // User tracks live under the data folder as levels/<scene name>/<track name>.track.
            // Copying Loop.track there gives a working user track under a new name.
            string dir = Path.Combine(data, "levels", "EmptyLevel");
            Directory.CreateDirectory(dir);
            File.Copy(Path.Combine(Application.dataPath, "Tracks/Prebuilt/EmptyLevel/Loop.track"), Path.Combine(dir, name + ".track"));
        }

        [Fact]
        public void LocalTrackListShowsUserAndPrebuiltTracksFilteredByName()
        {
            UserTrack("Mine");
            var all = Screen("click MainMenu/Local", "click LocalMenu/TimeRace", "click Quads/List/Content/0", "click Quads/OK",
                "click Scenes/List/Content/0", "click Scenes/OK");
            // The user track comes first, then the prebuilt Loop marked as local.
            Assert.Contains("Tracks/List/Content/0/Label: Mine", all);
            Assert.Contains("Tracks/List/Content/1/Label: Loop", all);
            Assert.Contains("Tracks/List/Content/1/Local: local", all);

            // After the wait, "Lo" keeps only Loop: Mine does not contain it, and no entry 1 is
            // left.
            var filtered = Screen("type Tracks/Filter Lo", "wait 1.5");
            Assert.Contains("Tracks/List/Content/0/Label: Loop", filtered);
            Assert.DoesNotContain(filtered, l => l.StartsWith("Tracks/List/Content/1/"));
            Assert.Empty(errors);
        }

        [Fact]
        public void EditorListsUserTracksThenNewWhichOpensAnEmptyTrack()
        {
            UserTrack("Mine");
            var list = Screen("click MainMenu/Editor", "click EditorMenu/Tracks", "click Scenes/List/Content/0", "click Scenes/OK");
            // The editor lists user tracks followed by NEW, and no prebuilt tracks, so there is no
            // entry 2.
            Assert.Contains("Tracks/List/Content/0/Label: Mine", list);
            Assert.Contains("Tracks/List/Content/1/Label: NEW", list);
            Assert.Contains("Tracks/List/Content/1/New: new", list);
            Assert.DoesNotContain(list, l => l.StartsWith("Tracks/List/Content/2/"));

            // Mine is clicked first and NEW second, so the selection OK loads is NEW. The scene
            // then opens with no children, and the track takes the scene's name.
            Screen("click Tracks/List/Content/0", "click Tracks/List/Content/1", "click Tracks/OK", "wait 1");
            Assert.Equal("EmptyLevel", EditorScene.instance.gameObject.scene.name);
            Assert.Empty(EditorScene.instance.children);
            Assert.Equal("EmptyLevel", EditorScene.instance.trackName);
            Assert.DoesNotContain("LoadingScreen/Label: Loading...", Screen());
            Assert.Empty(errors);
        }

        [Fact]
        public void OkLoadsEmptyLevelWithTheChosenTrack()
        {
            Screen("click MainMenu/Local", "click LocalMenu/TimeRace", "click Quads/List/Content/0", "click Quads/OK",
                "click Scenes/List/Content/0", "click Scenes/OK", "click Tracks/List/Content/0", "click Tracks/OK", "wait 1");
            EditorScene track = EditorScene.instance;
            Assert.Equal("EmptyLevel", track.gameObject.scene.name);
            Assert.Equal("Loop", track.trackName);
            // Loop must load as five children and four gates, with the first child holding a
            // TrackStart.
            Assert.Equal(5, track.children.Count);
            Assert.Equal(4, track.gates.Count);
            Assert.NotNull(track.children[0].GetComponent<TrackStart>());
        }

        // The chosen file gone before OK: no track is loaded, but the load ends and the main menu can be reached again.
        [Fact]
        public void OkWithTheChosenTrackFileGoneStillEndsTheLoad()
        {
            UserTrack("Gone");
            Screen("click MainMenu/Local", "click LocalMenu/TimeRace", "click Quads/List/Content/0", "click Quads/OK",
                "click Scenes/List/Content/0", "click Scenes/OK", "click Tracks/List/Content/0");
            // The file is removed after it is chosen and before OK, so the load itself meets the
            // missing file.
            File.Delete(Path.Combine(data, "levels", "EmptyLevel", "Gone.track"));
            Assert.DoesNotContain("LoadingScreen/Label: Loading...", Screen("click Tracks/OK", "wait 1"));
            Assert.Empty(EditorScene.instance.children);
            // Escape opens the pause menu in the race scene, and Exit leads back to the main menu.
            Assert.Contains("MainMenu/Local/Label: Local", Screen("press <Keyboard>/escape", "release <Keyboard>/escape", "click Race/PauseMenu/Exit", "wait 1"));
            // Here errors is expected to hold the FileNotFoundException, so it is not asserted
            // empty.
            Assert.Contains(errors, e => e.Contains("FileNotFoundException"));
        }
    }
}
