// Host program: the race part of the "EmptyLevel" scene (under InstancesHelper.race): RaceLogic with its HUD, the pause menu, the flight input, the FPV cameras, the OSD and the video receiver; and the level's ground.
using System.Collections.Generic;
using TeldaLin;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Tilemaps;

namespace Example
{
    /// <summary>
    /// Builds the race objects under one root, plus a ground outside it, and fills RaceLogic and
    /// the pause menu controller with their references.
    /// </summary>
    public static class RaceScene
    {
        /// <summary>
        /// The ground has no parent, so it sits at the scene root rather than under race. The order
        /// of the rest matters: Menu reads logic.raceHudCanvas, replayCanvas and leaderBoardCanvas,
        /// so those must be assigned before it. It also adds the RaceMenuController that
        /// PauseMenu.Build then finds.
        /// </summary>
        public static void Build(GameObject race)
        {
            // The level: a flat ground with its top at y = 0, the surface the quad rests on.
            var ground = new GameObject("Ground");
            ground.transform.position = new Vector3(0, -0.5f, 0);
            // A unit box scaled to 1000 x 1 x 1000 and centred at y = -0.5 spans y from -1 to 0,
            // and x and z from -500 to 500.
            ground.transform.localScale = new Vector3(1000, 1, 1000);
            ground.AddComponent<BoxCollider>();
            ground.AddComponent<MeshRenderer>();
            ground.tag = "ConcreteGround";

            // This is the flight input. RaceLogic gets it here, and PauseMenu.Build gets it at the
            // end.
            var input = Kit.Object("RaceInputInstance", race).AddComponent<CustomInputInstance>();
            Kit.Object("FpvCamera", race).AddComponent<Camera>();
            Kit.Object("FpvOsdCamera", race).AddComponent<Camera>();
            GameObject menuCamera = Kit.Object("MenuCamera", race, false);
            menuCamera.AddComponent<Camera>();
            // The receiver is placed at x 0, y 1.5, z -3.
            Kit.Object("VideoReceiver", race).AddComponent<VideoReceiver>().transform.position = new Vector3(0, 1.5f, -3);

            GameObject osd = Canvas(race, "OsdCanvas");
            var screen = Kit.Object("Osd", osd).AddComponent<OsdScreen>();
            screen.tilemap = Kit.Object("OsdTilemap", osd).AddComponent<Tilemap>();
            // One text per OSD row, 16 rows. ToString("00") gives every row a two-digit name, from
            // 00 to 15.
            screen.rows = new TextMeshProUGUI[16];
            for (int row = 0; row < screen.rows.Length; row++)
                screen.rows[row] = Kit.Text(screen.gameObject, row.ToString("00"));

            GameObject logicObject = Kit.Object("RaceLogic", race);
            var logic = logicObject.AddComponent<RaceLogic>();
            logic.customInputInstance = input;
            logic.osdCanvas = osd;
            logic.audioSource = logicObject.AddComponent<AudioSource>();
            // AudioClip.Create takes a length in samples, a channel count and a frequency. 44100
            // samples at 44100 Hz make a one-second mono clip, and the lap clip's 22050 samples
            // last half a second. No sample data is set here.
            logic.startSoundAudioClip = AudioClip.Create("start", 44100, 1, 44100, false);
            logic.lapPassSoundAudioClip = AudioClip.Create("lap", 22050, 1, 44100, false);
            logic.finishPassSoundAudioClip = AudioClip.Create("finish", 44100, 1, 44100, false);
            // This replayer on the RaceLogic object is separate from the ghost quad's own
            // replayer, added in GhostQuad.
            logic.ghostReplayer = logicObject.AddComponent<GhostReplayer>();

            logic.raceHudCanvas = Hud(race, logic);
            // The overlay is not stored on logic. Only the pause menu gets it, in Menu.
            GameObject overlay = Overlay(race, logic);
            logic.replayCanvas = Canvas(race, "ReplayCanvas", false);
            Kit.Text(logic.replayCanvas, "Title", "Replay of your run");
            // The replay buttons call RaceLogic directly. Exit shares ExitCanvas with the Back
            // buttons of the help and leaderboard canvases.
            Kit.Button(logic.replayCanvas, "Play", "Play", logic.PlayGhostReplay);
            Kit.Button(logic.replayCanvas, "Pause", "Pause", logic.PauseGhostReplay);
            Kit.Button(logic.replayCanvas, "Stop", "Stop", logic.StopGhostReplay);
            Kit.Button(logic.replayCanvas, "Exit", "Exit", logic.ExitCanvas);
            logic.leaderBoardCanvas = LeaderBoardCanvas(race, logic);
            logic.helpCanvas = Canvas(race, "HelpCanvas", false);
            Kit.Text(logic.helpCanvas, "Keys", "Arm: 1 or right shoulder. Sticks: throttle/yaw left, pitch/roll right. " +
                "Reset: backspace (hold to restart). Camera angle: page up/down. FOV: +/-. Pause: escape.");
            Kit.Button(logic.helpCanvas, "Back", "Back", logic.ExitCanvas);

            GameObject error = Canvas(race, "Error", false);
            logic.errorPanel = error.AddComponent<PanelToggle>();
            // togglePanel is the error canvas itself.
            logic.errorPanel.togglePanel = error;
            logic.errorMessageText = Kit.Text(error, "Message");
            Kit.Button(error, "OK", "OK", logic.errorPanel.Hide);
            logic.loadingSpinner = Kit.Object("LoadingSpinner", race, false);
            logic.loadingSpinner.AddComponent<Spinner>();
            Kit.Text(logic.loadingSpinner, "Label", "Loading...");

            logic.ghostQuad1 = GhostQuad(race);
            Menu(race, menuCamera, osd, overlay, logic);
            // With true, GetComponentInChildren also searches inactive objects. It finds the
            // RaceMenuController that Menu added on the line above.
            PauseMenu.Build(race.GetComponentInChildren<RaceMenuController>(true), input);
            // This call comes last, after every RaceLogic field above is set.
            MultiplayerRace.Build(logic);
        }

        /// <summary>
        /// Adds a Canvas to a new object under the parent, passing active on to Kit.Object. Here
        /// false is passed for the replay, leaderboard, help, error and pause canvases.
        /// </summary>
        static GameObject Canvas(GameObject parent, string name, bool active = true)
        {
            GameObject canvas = Kit.Object(name, parent, active);
            canvas.AddComponent<Canvas>();
            return canvas;
        }

        // The race HUD: names, start button, countdown, lap times, finish banners, chat and the multiplayer results.
        static GameObject Hud(GameObject race, RaceLogic logic)
        {
            GameObject hud = Canvas(race, "RaceHud");
            logic.quadNameText = Kit.Text(hud, "QuadName");
            logic.trackNameText = Kit.Text(hud, "TrackName");
            Kit.Button(hud, "Start", "Start race", logic.StartRace);
            logic.leaderBoardHudButton = Kit.Button(hud, "LeaderBoard", "Leaderboard", logic.OpenLeaderBoard).gameObject;
            Kit.Button(hud, "Help", "Help", logic.OpenHelp);

            GameObject countDown = Kit.Object("CountDown", hud);
            logic.startCountDown = countDown.AddComponent<StartCountDown>();
            logic.startCountDown.startCountDownText = Kit.Text(countDown, "Number");
            // The startCountDown object field is the Number text's own GameObject, not the
            // CountDown object that holds the script.
            logic.startCountDown.startCountDown = logic.startCountDown.startCountDownText.gameObject;

            GameObject laps = Kit.Object("LapTimes", hud);
            logic.lapTimes = laps.AddComponent<LapTimeManager>();
            // The current lap is a LapTime row placed directly in LapTimes. lapTimePrefab builds
            // the same kind of row with no parent, and lapTimeContent is the Laps child.
            logic.lapTimes.currentLapTimeText = LapTimeRow("Current", laps);
            logic.lapTimes.lapTimePrefab = Player.Asset(() => LapTimeRow("Lap", null).gameObject);
            logic.lapTimes.lapTimeContent = Kit.Object("Laps", laps);

            GameObject finish = Kit.Object("Finish", hud);
            logic.raceFinish = finish.AddComponent<RaceFinish>();
            // The Finished and DNF banners are texts. The ghost block is an object holding a Watch
            // replay button.
            logic.raceFinish.finishHud = Kit.Text(finish, "Finished", "FINISHED", false).gameObject;
            logic.raceFinish.dnfHud = Kit.Text(finish, "DNF", "DNF: early start", false).gameObject;
            logic.raceFinish.ghostHud = Kit.Object("Ghost", finish, false);
            Kit.Button(logic.raceFinish.ghostHud, "Replay", "Watch replay", logic.OpenGhostReplay);

            GameObject chatObject = Kit.Object("Chat", hud);
            Chat chat = logic.chat = chatObject.AddComponent<Chat>();
            chat.chatButton = Kit.Button(chatObject, "Button", "Chat", logic.ToggleChat).gameObject;
            // The chat button gets an ElementToggle whose element is a New text on the button.
            chat.chatButtonNotification = chat.chatButton.AddComponent<ElementToggle>();
            chat.chatButtonNotification.toggleElement = Kit.Text(chat.chatButton, "New", "new", false).gameObject;
            chat.chatPanel = Kit.Object("Panel", chatObject);
            // The ScrollRect is on the panel, and the chat text and input are children of that
            // same panel.
            chat.chatScrollRect = chat.chatPanel.AddComponent<UnityEngine.UI.ScrollRect>();
            chat.chatText = Kit.Text(chat.chatPanel, "Text");
            chat.chatInput = Kit.Input(chat.chatPanel, "Input", "Message", chat.OnInputChanged);

            GameObject results = Kit.Object("Results", hud);
            NetworkResults table = logic.networkResults = results.AddComponent<NetworkResults>();
            table.panel = Kit.Object("Panel", results);
            table.contentList = Kit.Object("Content", table.panel);
            // One prefab serves even and odd result rows. Each entry has position, nick and time
            // texts plus three lap texts.
            table.entryEvenPrefab = table.entryOddPrefab = Player.Asset(() =>
            {
                var e = Kit.Object("Result").AddComponent<NetworkResultEntry>();
                (e.posText, e.nickText, e.timeText) = (Kit.Text(e.gameObject, "Pos"), Kit.Text(e.gameObject, "Nick"), Kit.Text(e.gameObject, "Time"));
                (e.lap1TimeText, e.lap2TimeText, e.lap3TimeText) = (Kit.Text(e.gameObject, "Lap1"), Kit.Text(e.gameObject, "Lap2"), Kit.Text(e.gameObject, "Lap3"));
                return e;
            });
            return hud;
        }

        // A lap time: "Time" and the difference to the best time of that lap, "Diff".
        static LapTime LapTimeRow(string name, GameObject parent)
        {
            // With a null parent, Kit.Object gets no parent; this is how the lap-time prefab
            // builds its row.
            var row = Kit.Object(name, parent).AddComponent<LapTime>();
            row.timeText = Kit.Text(row.gameObject, "Time");
            row.diffText = Kit.Text(row.gameObject, "Diff");
            return row;
        }

        // What stays over the FPV view while the HUD gives way to the replay: the quad status and the next-gate marker.
        static GameObject Overlay(GameObject race, RaceLogic logic)
        {
            GameObject overlay = Canvas(race, "OverlayCanvas");
            GameObject statusObject = Kit.Object("QuadStatus", overlay);
            QuadStatus status = logic.quadStatus = statusObject.AddComponent<QuadStatus>();
            // Each pair is a field pattern and a label pattern. With i from 1 to 4, the first pair
            // gives the fields p1HealthText and p1HealthMat and a text named Prop1. In all, 12
            // texts and 12 materials are set.
            foreach (var (field, label) in new[] { ("p{0}Health", "Prop{0}"), ("m{0}Rpm", "Motor{0}Rpm"), ("m{0}Temp", "Motor{0}Temp") })
            {
                for (int i = 1; i <= 4; i++)
                {
                    // GetField(string) finds only public fields and returns null for a name that
                    // is not there. A renamed QuadStatus field therefore makes SetValue throw
                    // NullReferenceException here.
                    typeof(QuadStatus).GetField(string.Format(field, i) + "Text").SetValue(status, Kit.Text(statusObject, string.Format(label, i)));
                    typeof(QuadStatus).GetField(string.Format(field, i) + "Mat").SetValue(status, new Material((Shader)null));
                }
            }
            // The gate marker is an Icon object with Front and Back children, kept on logic as
            // gateIconHud.
            GameObject gateIcon = Kit.Object("GateIcon", overlay);
            logic.gateIconHud = gateIcon.AddComponent<GateIconHud>();
            logic.gateIconHud.gateIconHud = Kit.Object("Icon", gateIcon);
            logic.gateIconHud.gateIconHudFront = Kit.Object("Front", logic.gateIconHud.gateIconHud);
            logic.gateIconHud.gateIconHudBack = Kit.Object("Back", logic.gateIconHud.gateIconHud);
            return overlay;
        }

        static GameObject LeaderBoardCanvas(GameObject race, RaceLogic logic)
        {
            GameObject canvas = Canvas(race, "LeaderBoardCanvas", false);
            GameObject list = Kit.List(canvas, "List", out GameObject content);
            LeaderBoard board = logic.leaderBoard = list.AddComponent<LeaderBoard>();
            board.contentList = content;
            board.entryEvenPrefab = board.entryOddPrefab = Player.Asset(() =>
            {
                var e = Kit.Object("Entry").AddComponent<LeaderBoardEntry>();
                (e.posText, e.nickText, e.timeText) = (Kit.Text(e.gameObject, "Pos"), Kit.Text(e.gameObject, "Nick"), Kit.Text(e.gameObject, "Time"));
                (e.lap1TimeText, e.lap2TimeText, e.lap3TimeText) = (Kit.Text(e.gameObject, "Lap1"), Kit.Text(e.gameObject, "Lap2"), Kit.Text(e.gameObject, "Lap3"));
                // Entries carry Replay and Race buttons bound to the entry's own methods.
                Kit.Button(e.gameObject, "Replay", "Replay", e.OnReplayGhost);
                Kit.Button(e.gameObject, "Race", "Race", e.OnRaceOpponent);
                return e;
            });
            // The Load more row reuses LeaderBoardEntry but has only its button; its text fields
            // stay unset.
            board.entryLoadMore = Player.Asset(() =>
            {
                var e = Kit.Object("LoadMore").AddComponent<LeaderBoardEntry>();
                Kit.Button(e.gameObject, "Button", "Load more", e.OnLoadMore);
                return e;
            });
            Kit.Button(canvas, "Back", "Back", logic.ExitCanvas);
            return canvas;
        }

        // The ghost opponent: a quad body the replayer moves, hidden until a ghost race starts.
        static GhostQuad GhostQuad(GameObject race)
        {
            GameObject go = Prefabs.Child(race, "GhostQuad");
            var ghost = go.AddComponent<GhostQuad>();
            // Prefabs.Body hands back the motor and propeller arrays. Indices 0 to 3 are read, so
            // each array must hold at least four items.
            Prefabs.Body(go, out Motor[] m, out Propeller[] p, out ghost.particleEffect, out ghost.trailRenderer);
            (ghost.motor1, ghost.motor2, ghost.motor3, ghost.motor4) = (m[0], m[1], m[2], m[3]);
            (ghost.prop1, ghost.prop2, ghost.prop3, ghost.prop4) = (p[0], p[1], p[2], p[3]);
            ghost.replayer = go.AddComponent<GhostReplayer>();
            // The layer is set before the object is switched off.
            UnityUtils.SetLayer(go, Prefabs.QuadLayer);
            go.SetActive(false);
            return ghost;
        }

        // The pause menu, driven by the input map "Menu" (PlayerInput with "Invoke Unity Events").
        static void Menu(GameObject race, GameObject menuCamera, GameObject osd, GameObject overlay, RaceLogic logic)
        {
            GameObject menuObject = Kit.Object("RaceMenu", race);
            var menu = menuObject.AddComponent<RaceMenuController>();
            menu.MenuCamera = menuCamera;
            menu.OsdCanvas = osd;
            menu.OverlayCanvas = overlay;
            menu.RaceHudCanvas = logic.raceHudCanvas;
            menu.ReplayCanvas = logic.replayCanvas;
            menu.LeaderboardCanvas = logic.leaderBoardCanvas;
            // The Graphy manager sits on the menu object itself.
            menu.graphy = menuObject.AddComponent<Tayx.Graphy.GraphyManager>();

            // The pause canvas is both menu.MainMenu and the parent of the three settings panels
            // below.
            GameObject pause = menu.MainMenu = Canvas(race, "PauseMenu", false);
            Kit.Button(pause, "Continue", "Continue", menu.OnContinue);
            Kit.Button(pause, "Controls", "Controls", menu.OnControls);
            Kit.Button(pause, "Graphics", "Graphics", menu.OnGraphics);
            Kit.Button(pause, "Audio", "Audio", menu.OnAudio);
            Kit.Button(pause, "Exit", "Exit to main menu", menu.OnExit);
            menu.controlPanel = Kit.Object("ControlsPanel", pause, false);
            Kit.Text(menu.controlPanel, "Title", "Controls");
            menu.graphicsPanel = Kit.Object("GraphicsPanel", pause, false);
            Kit.Text(menu.graphicsPanel, "Title", "Graphics");
            menu.audioPanel = Kit.Object("AudioPanel", pause, false);
            Kit.Text(menu.audioPanel, "Title", "Audio");

            // The editor's input binds its handlers by method name; this map binds them through
            // the handlers table.
            var input = menu.input = menuObject.AddComponent<PlayerInput>();
            input.actions = new TeldaLin.Input().asset;
            input.defaultActionMap = "Menu";
            var handlers = new Dictionary<string, UnityAction<InputAction.CallbackContext>>
            {
                ["Pause"] = menu.OnPause,
                ["DebugMode"] = menu.OnDebugMode,
                ["DebugToggle"] = menu.OnDebugToggle,
                ["RestartSim"] = menu.OnRestartSim,
                ["WriteConfigs"] = menu.OnWriteConfigs,
                ["ReadConfigs"] = menu.OnReadConfigs,
            };
            var events = new List<PlayerInput.ActionEvent>();
            foreach (InputActionMap map in input.actions.actionMaps)
            {
                // Only the Menu map gets events; actions in other maps get no listeners.
                if (map.name != "Menu")
                    continue;
                foreach (InputAction action in map.actions)
                {
                    var e = new PlayerInput.ActionEvent(action);
                    // handlers[action.name] throws KeyNotFoundException if the Menu map has an
                    // action missing from the table. A table entry with no matching action is
                    // never used.
                    e.AddListener(handlers[action.name]);
                    events.Add(e);
                }
            }
            input.actionEvents = events.ToArray();
        }
    }

    // The OSD as the goggles show it: the characters of the OSD tilemap (each tile is named by its
    // character), one text a row of the 30x16 screen.
    public class OsdScreen : MonoBehaviour
    {
        /// <summary>
        /// The tilemap is read every frame, and only the names of its tiles are used.
        /// </summary>
        public Tilemap tilemap;
        /// <summary>
        /// One text per screen row. The loop runs over rows.Length, so its 16 entries cover 16
        /// rows.
        /// </summary>
        public TextMeshProUGUI[] rows;

        /// <summary>
        /// LateUpdate runs after every Update of the frame, so the rows show the tiles as they
        /// stand after that frame's Update calls.
        /// </summary>
        void LateUpdate()
        {
            // One 30-character buffer, overwritten for each row.
            var line = new char[30];
            for (int y = 0; y < rows.Length; y++)
            {
                for (int x = 0; x < line.Length; x++)
                {
                    // Column x and row y map to cell (-15 + x, 8 - y). Row 0 reads cell row 8 and
                    // row 15 reads -7; column 0 reads cell -15 and column 29 reads 14. The screen
                    // is therefore centred on the cell origin, with cell y growing upward.
                    TileBase tile = tilemap.GetTile(new Vector3Int(-15 + x, 8 - y, 0));
                    // An empty cell reads as a space, and a tile reads as the first character of
                    // its name.
                    line[x] = tile != null ? tile.name[0] : ' ';
                }
                // TrimEnd drops trailing spaces, so a row with no tiles becomes an empty string.
                rows[y].text = new string(line).TrimEnd();
            }
        }
    }
}
