// Host program: the "MainMenu" scene, with only the objects, fields and button wiring the menu scripts use.
using TeldaLin;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Builds the main menu scene's panels and the services that outlive it, and wires each button
    /// to a MainMenuController method.
    /// </summary>
    public static class MainMenuScene
    {
        /// <summary>
        /// Services runs first, so the configuration, the track loader and the network controller
        /// exist before any menu object is made.
        /// </summary>
        public static void Build()
        {
            Services();

            GameObject main = Kit.Panel("MainMenu", true);
            var menu = main.AddComponent<MainMenuController>();
            menu.MainMenu = main;
            Kit.Button(main, "Local", "Local", menu.OnLocal);
            Kit.Button(main, "Online", "Online", menu.OnOnline);
            Kit.Button(main, "Editor", "Editor", menu.OnEditor);
            Kit.Button(main, "Exit", "Exit", menu.OnExit);
            var version = Kit.Text(main, "Version");
            // VersionText is given the same text component whose object it sits on.
            version.gameObject.AddComponent<VersionText>().text = version;
            // OnlineMenu and SettingsMenu add their own parts. SettingsMenu builds under the main
            // panel.
            OnlineMenu.Build(menu);
            SettingsMenu.Build(main);

            menu.localSubMenu = Kit.Panel("LocalMenu");
            Kit.Button(menu.localSubMenu, "TimeRace", "Time race", menu.OnLocalTimeAttack);

            menu.onlineSubMenu = Kit.Panel("OnlineMenu");
            Kit.Button(menu.onlineSubMenu, "TimeRace", "Time race", menu.OnOnlineTimeAttack);
            Kit.Button(menu.onlineSubMenu, "Host", "Host a race", menu.OnOnlineMultiplayerHostRace);
            Kit.Button(menu.onlineSubMenu, "Join", "Join a race", menu.OnOnlineMultiplayerJoinRace);

            // The chained assignment stores the panel on the controller and keeps it in a local
            // for the lines below.
            GameObject host = menu.onlineSubMenuMultiplayerHost = Kit.Panel("HostMenu");
            Kit.Input(host, "RoomName", "Room name", menu.OnRoomNameChanged);
            Kit.Input(host, "Password", "Password", menu.OnRoomPasswordChanged);
            Kit.Button(host, "OK", "OK", menu.OnOnlineMultiplayerHostRaceOk);
            Kit.Back(host);

            GameObject join = menu.onlineSubMenuMultiplayerJoin = Kit.Panel("JoinMenu");
            GameObject roomList = Kit.List(join, "Rooms", out GameObject roomContent);
            var rooms = roomList.AddComponent<MainMenuRoomList>();
            rooms.viewPort = roomList;
            rooms.scrollContent = roomContent;
            // Even and odd rows share one prefab. The callback's third argument goes to the row's
            // selectionIcon.
            rooms.elementRowEvenPrefab = rooms.elementRowOddPrefab = Kit.Row<MainMenuRoomButton>("RoomRow", (r, b, s) =>
            {
                r.button = b;
                r.selectionIcon = s;
                r.iconCloud = Kit.Text(r.gameObject, "Online", "online", false).gameObject;
            });
            // The join password uses the same handler as the host password, so both fields write
            // through OnRoomPasswordChanged.
            Kit.Input(join, "Password", "Password", menu.OnRoomPasswordChanged);
            Kit.Button(join, "OK", "OK", menu.OnOnlineMultiplayerJoinRaceOk);
            Kit.Back(join);

            menu.quadSelectionMenu = Quads(menu);
            // Scenes must run before Tracks. Its out argument assigns scenes, and Tracks then
            // writes the track list into scenes.trackList, linking the two lists.
            menu.sceneSelectionMenu = Scenes(menu, out MainMenuSceneList scenes);
            menu.trackSelectionMenu = Tracks(menu, out scenes.trackList);

            menu.editorSubMenu = Kit.Panel("EditorMenu");
            // This button switches the scene panel on with SetActive, not through a PanelToggle.
            // The lambda reads menu.sceneSelectionMenu at click time, and it is already set by
            // then.
            Kit.Button(menu.editorSubMenu, "Tracks", "Open or create a track", () => menu.sceneSelectionMenu.SetActive(true));

            GameObject error = Kit.Panel("Error");
            // This toggle sits on the panel it hides.
            menu.errorPanel = error.AddComponent<PanelToggle>();
            menu.errorPanel.togglePanel = error;
            menu.errorMessageText = Kit.Text(error, "Message");
            Kit.Button(error, "OK", "OK", menu.errorPanel.Hide);

            GameObject message = Kit.Panel("Message", true);
            var messageBox = message.AddComponent<Message>();
            GameObject box = Kit.Object("Panel", message, false);
            // Unlike the error panel, this toggle lives on the outer Message object, while
            // togglePanel is the inner box.
            messageBox.panelToggle = message.AddComponent<PanelToggle>();
            messageBox.panelToggle.togglePanel = box;
            messageBox.messageTitle = Kit.Text(box, "Title");
            messageBox.messageContent = Kit.Text(box, "Content");
            Kit.Button(box, "OK", "OK", messageBox.panelToggle.Hide);
        }

        // The objects that live on across scenes (DontDestroyOnLoad): settings, quad configs, radio, loader, network.
        static void Services()
        {
            var settings = new GameObject("Configuration");
            // SettingsMenu.Services returns the configuration for this object. The quad config
            // loader is added to the same object and handed to that configuration.
            var configuration = SettingsMenu.Services(settings);
            configuration.quadConfigLoader = settings.AddComponent<QuadConfigLoader>();

            var loader = new GameObject("TrackLoader").AddComponent<TrackLoader>();
            loader.loadingScreen = Kit.Panel("LoadingScreen");
            Kit.Text(loader.loadingScreen, "Label", "Loading...");
            // The loading-screen camera is a separate object, switched off right after its Camera
            // is added.
            loader.loadingScreenCam = new GameObject("LoadingScreenCam");
            loader.loadingScreenCam.AddComponent<Camera>();
            loader.loadingScreenCam.SetActive(false);
            // The loader gets whatever EmptyLevelScene.quadPrefab holds at the moment Services
            // runs.
            loader.quadPrefab = EmptyLevelScene.quadPrefab;

            new GameObject("NetworkController").AddComponent<NetworkController>();
        }

        static GameObject Quads(MainMenuController menu)
        {
            GameObject panel = Kit.Panel("Quads");
            GameObject list = Kit.List(panel, "List", out GameObject content);
            var quads = list.AddComponent<MainMenuQuadList>();
            quads.viewPort = list;
            quads.scrollContent = content;
            // Quad rows keep only the button and the selection icon; the quad details go to the
            // Description block below.
            quads.elementRowEvenPrefab = quads.elementRowOddPrefab = Kit.Row<MainMenuQuadButton>("QuadRow", (r, b, s) =>
            {
                r.button = b;
                r.selectionIcon = s;
            });

            GameObject info = Kit.Object("Description", panel);
            // d is the description script. Each quad detail below gets its own text child.
            var d = quads.quadDescription = info.AddComponent<MainMenuQuadDescription>();
            d.quadName = Kit.Text(info, "Name");
            d.quadMass = Kit.Text(info, "Mass");
            d.motorName = Kit.Text(info, "Motor");
            d.motorKv = Kit.Text(info, "MotorKv");
            d.motorR = Kit.Text(info, "MotorR");
            d.motorI0 = Kit.Text(info, "MotorI0");
            d.motorMass = Kit.Text(info, "MotorMass");
            d.propellerName = Kit.Text(info, "Propeller");
            d.propellerThrust = Kit.Text(info, "PropellerThrust");
            d.propellerMass = Kit.Text(info, "PropellerMass");
            d.batteryName = Kit.Text(info, "Battery");
            d.batteryCapacity = Kit.Text(info, "BatteryCapacity");
            d.batteryMass = Kit.Text(info, "BatteryMass");

            Kit.Button(panel, "OK", "OK", menu.OnQuadSelection);
            Kit.Back(panel);
            return panel;
        }

        static GameObject Scenes(MainMenuController menu, out MainMenuSceneList scenes)
        {
            GameObject panel = Kit.Panel("Scenes");
            GameObject list = Kit.List(panel, "List", out GameObject content);
            scenes = list.AddComponent<MainMenuSceneList>();
            scenes.viewPort = list;
            scenes.scrollContent = content;
            scenes.elementRowEvenPrefab = scenes.elementRowOddPrefab = Kit.Row<MainMenuSceneButton>("SceneRow", (r, b, s) =>
            {
                r.button = b;
                r.selectionIcon = s;
            });
            Kit.Button(panel, "OK", "OK", menu.OnSceneSelection);
            Kit.Back(panel);
            return panel;
        }

        static GameObject Tracks(MainMenuController menu, out MainMenuTrackList tracks)
        {
            GameObject panel = Kit.Panel("Tracks");
            GameObject list = Kit.List(panel, "List", out GameObject content);
            var t = tracks = list.AddComponent<MainMenuTrackList>();
            t.viewPort = list;
            t.scrollContent = content;
            // Track rows add three marker texts, New, Local and Online, which become iconAdd,
            // iconDrive and iconCloud.
            t.elementRowEvenPrefab = t.elementRowOddPrefab = Kit.Row<MainMenuTrackButton>("TrackRow", (r, b, s) =>
            {
                r.button = b;
                r.selectionIcon = s;
                r.iconAdd = Kit.Text(r.gameObject, "New", "new", false).gameObject;
                r.iconDrive = Kit.Text(r.gameObject, "Local", "local", false).gameObject;
                r.iconCloud = Kit.Text(r.gameObject, "Online", "online", false).gameObject;
            });
            // The filter input calls the track list directly, not the controller.
            Kit.Input(panel, "Filter", "Filter by name", t.OnTrackNameFilterChanged);
            Kit.Button(panel, "OK", "OK", menu.OnTrackSelection);
            Kit.Back(panel);
            return panel;
        }
    }
}
