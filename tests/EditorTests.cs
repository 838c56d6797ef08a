/*
 * Drives the track editor through the game host with text actions for mouse, keys and clicks. It
 * checks the scene, selection, handle, gate lists and track files, and the rules beneath them.
 * Every action goes through Do, which remembers each pressed control so that Dispose can release
 * them all. World points become mouse positions through the main camera, and Place aims that
 * camera so a new element lands where Click and Drag can hit it. SavedTrack writes a track and
 * leaves for the main menu, and later tests start from there to reach the open and delete dialogs
 * and a race.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Example;
using TeldaLin;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The track editor as the host builds it, driven by the user's mouse, keys and clicks.
    public class EditorTests : GameTest
    {
        /// <summary>
        /// Every control pressed through Do, in press order, including ones already released again.
        /// </summary>
        readonly List<string> pressed = new List<string>();

        public EditorTests()
        {
            // A fresh process: the handle's snap steps are static.
            SelectionHandle.positionSnapValue = 0.1f;
            SelectionHandle.rotationSnapValue = 1f;
            SelectionHandle.scaleSnapValue = 0.1f;
        }

        /// <summary>
        /// Releases every control pressed during the test, plus the mouse position, before the base
        /// cleanup. Without this, a held key or button could still be down when the next test
        /// starts.
        /// </summary>
        public override void Dispose()
        {
            foreach (string control in pressed.Append("<Mouse>/position"))
                Host.Do("release " + control);
            base.Dispose();
        }

        /// <summary>
        /// Records the second word of each "press" action. For example, "press
        /// &lt;Mouse&gt;/position 400,300" records "&lt;Mouse&gt;/position".
        /// </summary>
        void Do(params string[] actions)
        {
            foreach (string action in actions)
            {
                Host.Do(action);
                if (action.StartsWith("press "))
                    pressed.Add(action.Split(' ')[1]);
            }
        }

        /// <summary>
        /// Same as Do, but returns the screen's lines after the last action.
        /// </summary>
        List<string> Screen(params string[] actions)
        {
            Do(actions);
            return Host.Screen().Split('\n').ToList();
        }

        // Main menu: Editor, the scene, NEW (or the track in that row), OK.
        void OpenEditor(int row = 0)
        {
            Do("click MainMenu/Editor", "click EditorMenu/Tracks", "click Scenes/List/Content/0", "click Scenes/OK",
                $"click Tracks/List/Content/{row}", "click Tracks/OK", "wait 1");
        }

        static List<GameObject> Elements => EditorScene.instance.children;

        // The prefab browser's row (0 start, 1 gate, 2 repair gate) with the camera aimed at x: the element lands at (x, 0, 0).
        GameObject Place(int prefab, float x = 0)
        {
            // Aims the camera at (x, 6, -8); the click on the browser row then places the element
            // at (x, 0, 0). The new element is taken as the last one in the scene's list.
            Camera.main.transform.position = new Vector3(x, 6, -8);
            Do($"click Editor/Prefabs/{prefab}");
            return Elements.Last();
        }

        void Mouse(Vector3 world)
        {
            // Uses InvariantCulture so each number keeps a decimal point and the comma only
            // separates x from y, whatever the machine's culture.
            Vector3 s = Camera.main.WorldToScreenPoint(world);
            Do(string.Format(CultureInfo.InvariantCulture, "press <Mouse>/position {0},{1}", s.x, s.y));
        }

        /// <summary>
        /// Holds the modifier key around the whole click, and moves the pointer before the button
        /// goes down.
        /// </summary>
        void Click(Vector3 world, string key = null)
        {
            if (key != null)
                Do("press " + key);
            Mouse(world);
            Do("press <Mouse>/leftButton", "release <Mouse>/leftButton");
            if (key != null)
                Do("release " + key);
        }

        // Left button down at from, moved in two steps, up at to: a box, or a handle drag.
        void Drag(Vector3 from, Vector3 to)
        {
            // The midpoint move gives the editor a drag between two different positions before the
            // end point.
            Mouse(from);
            Do("press <Mouse>/leftButton");
            Mouse((from + to) / 2);
            Mouse(to);
            Do("release <Mouse>/leftButton");
        }

        static void Near(Vector3 expected, Vector3 actual, float within = 1e-3f) =>
            Assert.True(Vector3.Distance(expected, actual) < within, $"{expected} != {actual}");

        /// <summary>
        /// The handle counts as shown when its first child is active.
        /// </summary>
        static bool HandleShown => EditorLogic.instance.selectionHandle.transform.GetChild(0).gameObject.activeSelf;

        [Fact]
        public void PrefabBrowserPlacesStartGatesAndRepairGate()
        {
            OpenEditor();
            var browser = Screen();
            Assert.Contains("Editor/Prefabs/0/Label: Start", browser);
            Assert.Contains("Editor/Prefabs/1/Label: Gate", browser);
            Assert.Contains("Editor/Prefabs/2/Label: RepairGate", browser);

            Place(0);
            // With the camera at x 3, this gate is placed at (3, 0, 0).
            GameObject gate = Place(1, 3);
            Place(1, 6);
            // The repair gate is placed with the camera still where the last Place left it.
            var screen = Screen("click Editor/Prefabs/2");
            Assert.Equal(new[] { "Start", "Gate", "Gate", "RepairGate" }, Elements.Select(e => e.name));
            Near(new Vector3(3, 0, 0), gate.transform.position);
            Assert.Contains("Editor/Elements/Content/3/Label: RepairGate", screen);
            Assert.Contains("Editor/Gates/Content/0/Label: Gate 0", screen);
            Assert.Contains("Editor/Gates/Content/1/Label: Gate 1", screen);
            // Only the element placed last is selected, and the handle shows on it.
            Assert.Equal(new[] { Elements[3] }, Selection.instance.selectionList);
            Assert.True(HandleShown);
            Assert.Empty(errors);
        }

        [Fact]
        public void RightButtonFliesTheCameraWithKeysAndTurnsItWithTheMouse()
        {
            OpenEditor();
            Transform cam = Camera.main.transform;
            Vector3 start = cam.position;
            Do("press <Mouse>/position 400,300", "press <Mouse>/rightButton", "press <Keyboard>/w", "wait 1", "release <Keyboard>/w");
            // Two metres a second (and a frame: the press's own).
            Near(start + cam.forward * 2, cam.position, 0.05f);
            // E held for half a second rises one metre, the same two metres a second as W.
            Do("press <Keyboard>/e", "wait 0.5", "release <Keyboard>/e");
            Near(start + cam.forward * 2 + Vector3.up, cam.position, 0.1f);
            // 60 pixels to the right in one frame of 1/60 s, at 45 degrees a second per pixel.
            Do("press <Mouse>/position 460,300", "release <Mouse>/rightButton");
            Assert.Equal(45f, cam.eulerAngles.y, 1);

            // Without the right button W is the move tool's key, and the camera stays.
            Vector3 at = cam.position;
            // Without the right button, W selects the move tool, which shows its snap of 0.5.
            var screen = Screen("press <Keyboard>/w", "wait 0.5", "release <Keyboard>/w");
            Assert.Equal(at, cam.position);
            Assert.Contains("Editor/Tools/Move/Snap: 0.5", screen);
            Assert.Empty(errors);
        }

        [Fact]
        public void ClickAndBoxSelectWithShiftAndCtrlAdding()
        {
            OpenEditor();
            // Three elements on the x axis at -3, 0 and 3.
            GameObject a = Place(0, -3), b = Place(1, 0), c = Place(1, 3);
            Click(a.transform.position);
            Assert.Equal(new[] { a }, Selection.instance.selectionList);
            // Shift and Ctrl both add to the selection, and the list keeps the order of the
            // clicks.
            Click(c.transform.position, "<Keyboard>/leftShift");
            Click(b.transform.position, "<Keyboard>/leftCtrl");
            Assert.Equal(new[] { a, c, b }, Selection.instance.selectionList);
            // A Shift click on empty ground at (0, 0, 5) leaves all three selected.
            Click(new Vector3(0, 0, 5), "<Keyboard>/leftShift");
            Assert.Equal(3, Selection.instance.selectionList.Count);
            // A plain click replaces the selection.
            Click(b.transform.position);
            Assert.Equal(new[] { b }, Selection.instance.selectionList);

            // The box spans x from -1 to 4 and z from -1.5 to 1.5. It holds b at 0 and c at 3, but
            // not a at -3.
            Drag(new Vector3(-1, 0, -1.5f), new Vector3(4, 0, 1.5f));
            Assert.Equal(new[] { b, c }, Selection.instance.selectionList);
            // The handle sits at b's position, not midway between b and c.
            Near(b.transform.position, EditorLogic.instance.selectionHandle.transform.position);
            // A plain click on empty ground clears the selection and hides the handle.
            Click(new Vector3(0, 0, 5));
            Assert.Empty(Selection.instance.selectionList);
            Assert.False(HandleShown);
            Assert.Empty(errors);
        }

        [Fact]
        public void HandleMovesRotatesAndScalesTheSelectionBySnapSteps()
        {
            OpenEditor();
            GameObject gate = Place(1);
            Assert.Contains("Editor/Tools/Move/Snap: 0.5", Screen("click Editor/Tools/Move"));
            // The drag moves 1.3 along x, which snaps to the nearest multiple of 0.5, 1.5.
            Drag(new Vector3(1, 0, 0), new Vector3(2.3f, 0, 0));
            Near(new Vector3(1.5f, 0, 0), gate.transform.position);

            var rotate = Screen("click Editor/Tools/Rotate");
            Assert.Contains("Editor/Tools/Rotate/Active: active", rotate);
            Assert.DoesNotContain("Editor/Tools/Move/Active: active", rotate);
            // A second click on Rotate shows the 15-degree step that the drag below snaps to.
            Assert.Contains("Editor/Tools/Rotate/Snap: 15", Screen("click Editor/Tools/Rotate"));
            // Along the ring about y from 45 to 97 degrees: 52, snapped to 45.
            Vector3 centre = gate.transform.position;
            Drag(centre + Ring(45), centre + Ring(97));
            // Compared to two decimal places.
            Assert.Equal(45f, gate.transform.eulerAngles.y, 2);

            Do("click Editor/Tools/Scale", "click Editor/Tools/Scale");
            // Along the handle's x axis by 0.6 of its length: 0.6, snapped to 0.5.
            Vector3 axis = gate.transform.right * 1.5f;
            // The drag starts at 0.75 and ends at 1.65 along the handle's 1.5-long x axis. That
            // moves 0.9, or 0.6 of the axis length, which snaps to 0.5, so scale x goes from 1 to
            // 1.5.
            Drag(centre + axis * 0.5f, centre + axis * 1.1f);
            Near(new Vector3(1.5f, 1, 1), gate.transform.localScale);
            // Scaling leaves the position unchanged.
            Near(centre, gate.transform.position);
            Assert.Empty(errors);
        }

        // A point of the rotate handle's ring about y (radius 1.5), at an angle from z towards x.
        static Vector3 Ring(float degrees) => Quaternion.Euler(0, degrees, 0) * new Vector3(0, 0, 1.5f);

        [Fact]
        public void CopyPasteAndDeleteWithTheKeys()
        {
            OpenEditor();
            GameObject gate = Place(1, 3);
            // Ctrl stays held across both C and V, so they act as copy and paste.
            Do("press <Keyboard>/leftCtrl", "press <Keyboard>/c", "release <Keyboard>/c", "press <Keyboard>/v", "release <Keyboard>/v",
                "release <Keyboard>/leftCtrl");
            GameObject copy = Elements.Last();
            Assert.Equal(2, Elements.Count);
            // The copy of the gate at x 3 lands at x 5, two units further along x.
            Near(new Vector3(5, 0, 0), copy.transform.position);
            Assert.Equal(new[] { copy }, Selection.instance.selectionList);
            Assert.Contains("Editor/Gates/Content/1/Label: Gate 1", Screen());

            // Delete removes the selection, which is the pasted copy.
            var screen = Screen("press <Keyboard>/delete", "release <Keyboard>/delete");
            Assert.Equal(new[] { gate }, Elements);
            // A destroyed Unity object converts to false.
            Assert.False(copy);
            Assert.DoesNotContain("Editor/Gates/Content/1/Label: Gate 1", screen);
            Assert.False(HandleShown);
            Assert.Empty(errors);
        }

        [Fact]
        public void DraggingARowByItsHandleReordersTheGates()
        {
            OpenEditor();
            GameObject a = Place(1, -3), b = Place(1, 0), c = Place(1, 3);
            // Dropping row 0's handle on row 2 moves a to the end, so a gets id 2, b gets 0 and c
            // gets 1.
            Do("drag Editor/Gates/Content/0/Handle Editor/Gates/Content/2");
            Assert.Equal(new[] { 2, 0, 1 }, new[] { a, b, c }.Select(g => g.GetComponent<TrackGate>().data.gateId));
            // The order is now valid; only the start is missing.
            Assert.Equal(TrackStatus.MissingStart, EditorScene.instance.VerifyTrack());
            Do("click Editor/Tabs/Gates");
            // Opening the Gates tab lists the rows by gate id: b, c, a.
            Assert.Equal(new[] { b, c, a }, GateList.instance.scrollContent.transform.Cast<Transform>().Select(r => r.GetComponent<GateButton>().gate));
            Assert.Empty(errors);
        }

        /// <summary>
        /// Opens the save dialog, types the name and confirms.
        /// </summary>
        void Save(string name) => Do("click Editor/Menu/Save", $"type Editor/SaveDialog/Name {name}", "click Editor/SaveDialog/Save");

        /// <summary>
        /// Saved tracks land in data/levels/EmptyLevel as name.track.
        /// </summary>
        string TrackFile(string name) => Path.Combine(data, "levels", "EmptyLevel", name + ".track");

        [Fact]
        public void SaveRefusesTooFewGatesThenBadOrderThenNoStartAndWritesAValidTrack()
        {
            OpenEditor();
            Place(1, -3);
            Save("Mine");
            // A single gate is refused first, before order and start are checked.
            Assert.Contains("Editor/Message/Panel/Content: Not enough gates placed. The track needs at least 2 gates.", Screen());
            Place(1, 0);
            Place(1, 3);
            // Removed from the element list, the middle gate leaves ids 0 and 2 until the gate list renumbers them.
            Do("click Editor/Message/Panel/OK", "click Editor/Elements/Content/1/Remove");
            Save("Mine");
            Assert.Contains("Editor/Message/Panel/Content: Verifiy the order of your gates first.", Screen());
            // Opening the Gates tab renumbers the gates, so the order passes and only the start is
            // missing.
            Do("click Editor/Message/Panel/OK", "click Editor/Tabs/Gates");
            Save("Mine");
            Assert.Contains("Editor/Message/Panel/Content: Start block is missing. Please add a start block first.", Screen());
            // None of the refused saves wrote a file.
            Assert.False(File.Exists(TrackFile("Mine")));

            Do("click Editor/Message/Panel/OK");
            Place(0, 0);
            Save("Mine");
            // A successful save leaves neither a message nor the save dialog on screen.
            Assert.DoesNotContain(Screen(), l => l.StartsWith("Editor/Message/Panel/") || l.StartsWith("Editor/SaveDialog/"));
            Assert.Contains("\"name\": \"Start\"", File.ReadAllText(TrackFile("Mine")));
            // Reopening the save dialog lists the saved track in its first row.
            Assert.Contains("Editor/SaveDialog/Files/Content/0/Label: Mine", Screen("click Editor/Menu/Save"));
            Assert.Empty(errors);
        }

        // A saved track of a start and two gates, opened in the editor from the main menu's NEW.
        void SavedTrack(string name)
        {
            OpenEditor();
            Place(0, 0);
            Place(1, -3);
            // The second gate is scaled so that loading can be checked to keep scale.
            Place(1, 3).transform.localScale = new Vector3(2, 1, 1);
            Save(name);
            // Confirms in the exit dialog and waits a second for the main menu.
            Do("click Editor/Menu/Exit", "click Editor/ExitDialog/Exit", "wait 1");
        }

        [Fact]
        public void OpenLoadsALocalTrackAndListsItsElements()
        {
            SavedTrack("Mine");
            // From the main menu the lists show the track at once, without a tab clicked.
            OpenEditor(0);
            var fromMenu = Screen();
            Assert.Contains("Editor/Elements/Content/2/Label: Gate", fromMenu);
            Assert.Contains("Editor/Gates/Content/1/Label: Gate 1", fromMenu);
            // A fourth element, so that opening can be shown to replace the scene rather than add
            // to it.
            Place(1, 9);
            var files = Screen("click Editor/Menu/Open");
            Assert.Contains("Editor/OpenDialog/Files/Content/0/Label: Mine", files);
            Assert.Contains("Editor/OpenDialog/Files/Content/0/Local: local", files);
            var opened = Screen("click Editor/OpenDialog/Files/Content/0", "click Editor/OpenDialog/Open", "wait 0.1");
            Assert.Equal(new[] { "Start", "Gate", "Gate" }, Elements.Select(e => e.name));
            Near(new Vector3(2, 1, 1), Elements[2].transform.localScale);
            Assert.Equal("Mine", EditorScene.instance.trackName);
            Assert.Contains("Editor/Elements/Content/2/Label: Gate", opened);
            Assert.DoesNotContain(opened, l => l.StartsWith("Editor/Elements/Content/3/"));
            Assert.Contains("Editor/Gates/Content/1/Label: Gate 1", opened);
            Assert.DoesNotContain(opened, l => l.StartsWith("Editor/Gates/Content/2/"));
            Assert.DoesNotContain(opened, l => l.StartsWith("Editor/OpenDialog/"));
            Assert.Empty(errors);
        }

        [Fact]
        public void DeleteRemovesTheOpenedLocalTrackFile()
        {
            SavedTrack("Mine");
            OpenEditor(0);
            // The track opened from the main menu remembers its file path, which is the file
            // Delete acts on.
            Assert.Equal(TrackFile("Mine"), EditorScene.instance.trackPath);
            // The "\\n" is a backslash and an n, not a line break. The screen is split on real
            // line breaks, so the whole question must sit on one line.
            Assert.Contains("Editor/DeleteDialog/Question: Are you sure you want to delete \"Mine\" from the your drive?\\nThis will operation is irreversible!",
                Screen("click Editor/Menu/Delete"));
            var screen = Screen("click Editor/DeleteDialog/Delete", "wait 0.1");
            Assert.False(File.Exists(TrackFile("Mine")));
            Assert.DoesNotContain(screen, l => l.StartsWith("Editor/DeleteDialog/"));
            Assert.Empty(errors);
        }

        [Fact]
        public void ExitGoesToTheMainMenuWhereTheSavedTrackRaces()
        {
            SavedTrack("Mine");
            Assert.Contains("MainMenu/Editor/Label: Editor", Screen());
            Do("click MainMenu/Local", "click LocalMenu/TimeRace", "click Quads/List/Content/0", "click Quads/OK",
                "click Scenes/List/Content/0", "click Scenes/OK");
            // The saved track appears in the race's track list.
            Assert.Contains("Tracks/List/Content/0/Label: Mine", Screen());
            Do("click Tracks/List/Content/0", "click Tracks/OK", "wait 1");
            Assert.Equal(SceneMode.LocalTimeRace, TrackLoader.instance.sceneMode);
            Assert.Equal(new[] { "Start", "Gate", "Gate" }, Elements.Select(e => e.name));
            Assert.Equal(2, EditorScene.instance.gates.Count);
            // The elements and both gates load into the race, and the editor's logic stays
            // inactive.
            Assert.False(EditorLogic.instance.gameObject.activeInHierarchy);
            Assert.Empty(errors);
        }

        // The rules the jobs rest on.

        [Fact]
        public void VerifyTrackChecksGateCountThenOrderThenStart()
        {
            OpenEditor();
            // With no gates at all, the count check fails first.
            Assert.Equal(TrackStatus.MissingGate, EditorScene.instance.VerifyTrack());
            // Both gates are placed at the origin and take ids 0 and 1.
            Place(1);
            GameObject b = Place(1);
            b.GetComponent<TrackGate>().data.gateId = 0;
            // Two gates sharing id 0 fail the order check.
            Assert.Equal(TrackStatus.InvalidGateOrder, EditorScene.instance.VerifyTrack());
            b.GetComponent<TrackGate>().data.gateId = 1;
            Assert.Equal(TrackStatus.MissingStart, EditorScene.instance.VerifyTrack());
            Place(0);
            Assert.Equal(TrackStatus.Valid, EditorScene.instance.VerifyTrack());
            Place(0);
            // A second start makes the track invalid again, so exactly one start is needed.
            Assert.Equal(TrackStatus.MissingStart, EditorScene.instance.VerifyTrack());
        }

        [Fact]
        public void GateListRenumbersDuplicatesAndGapsInOrder()
        {
            OpenEditor();
            GameObject[] gates = { Place(1), Place(1), Place(1), Place(1) };
            int[] ids = { 5, 2, 2, 9 };
            for (int i = 0; i < 4; i++)
                gates[i].GetComponent<TrackGate>().data.gateId = ids[i];
            // Renumbering happens when the list rebuilds its contents.
            GateList.instance.UpdateContents();
            // 2 stays first; the second 2 takes the lowest free id, 0; then 5 and 9 close the gaps.
            Assert.Equal(new[] { 2, 1, 0, 3 }, gates.Select(g => g.GetComponent<TrackGate>().data.gateId));
        }

        /// <summary>
        /// The value is divided by the step, the quotient is rounded half to even, and the result
        /// is scaled back. So 0.75/0.5 = 1.5 gives 2, which is 1. 1.25/0.5 = 2.5 also gives 2,
        /// which is 1. -0.26/0.5 = -0.52 gives -1, which is -0.5. And 52/15 ≈ 3.47 gives 3, which
        /// is 45.
        /// </summary>
        [Theory]
        [InlineData(0.75f, 0.5f, 1f)]
        [InlineData(1.25f, 0.5f, 1f)]
        [InlineData(-0.26f, 0.5f, -0.5f)]
        [InlineData(52f, 15f, 45f)]
        public void SnapRoundsToTheNearestStepHalvesToEven(float value, float step, float snapped)
        {
            // Compared to four decimal places.
            Assert.Equal(snapped, SnapUtility.Snap(value, step), 4);
        }
    }
}
