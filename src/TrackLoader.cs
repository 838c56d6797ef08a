/*
 * Keeps the choices for the next scene load in one object that survives scene changes, and runs
 * that load. Menus fill the fields through setters, which are ignored while loading is set. Load
 * or LoadMainMenu shows the loading screen and starts AsyncLoadScene, which waits for the scene to
 * load. By sceneMode it then builds a local track from a file or an empty scene, or fetches the
 * track from the server, and afterwards sets up a race or the editor. At the end it clears the
 * track path and id, hides the loading screen and clears loading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TeldaLin
{
    public class TrackLoader : MonoBehaviourSingleton<TrackLoader>
    {
        public GameObject loadingScreen = null;
        public GameObject loadingScreenCam = null;
        public GameObject quadPrefab = null;

        /// <summary>
        /// Scene name used by LoadMainMenu.
        /// </summary>
        public const string mainMenuScene = "MainMenu";
        public string sceneToLoad = "EmptyLevel";
        /// <summary>
        /// -1 and empty strings mean unset; MainMenuController checks these values before moving
        /// on.
        /// </summary>
        public int sceneIdToLoad = -1;
        public string trackPathToLoad = "";
        public string trackNameToLoad = "";
        public string quadConfigToLoad = "";
        /// <summary>
        /// trackIdToLoad and trackPathToLoad name the track source; SetTrackPath and SetTrackId
        /// keep only one of them set.
        /// </summary>
        public int trackIdToLoad = -1;
        public int quadIdToLoad = -1;

        public string roomName = "";
        public string roomPassword = "";
        public int roomIdToJoin = -1;

        public SceneMode sceneMode;
        /// <summary>
        /// LoadMainMenu and the obsolete loaders set this flag, and AsyncLoadScene clears it at the
        /// end. While it is true the guarded setters and Clear do nothing.
        /// </summary>
        public bool loading = false;

        void Start()
        {
            // Keeps this object and the loading screen alive through LoadSceneAsync, which would
            // otherwise destroy them with the old scene.
            DontDestroyOnLoad(this);
            if (loadingScreen != null)
                DontDestroyOnLoad(loadingScreen);
            if (loadingScreenCam != null)
                DontDestroyOnLoad(loadingScreenCam);
        }

        void ShowLoadingScreen()
        {
            if (loadingScreenCam != null)
            {
                Debug.Log("Trackloader::ShowLoadingScreen: loadingScreenCam != null");
                loadingScreenCam.SetActive(true);
            }
            if (loadingScreen != null)
            {
                Debug.Log("Trackloader::ShowLoadingScreen: loadingScreen != null");
                loadingScreen.SetActive(true);
            }
        }

        void HideLoadingScreen()
        {
            if (loadingScreenCam != null)
                loadingScreenCam.SetActive(false);
            if (loadingScreen != null)
                loadingScreen.SetActive(false);
        }

        void PrepareLocalScene()
        {
            // An empty path means no local file; the scene is still prepared empty, with the name
            // and ids given.
            if (trackPathToLoad != "")
            {
                Debug.Log(trackPathToLoad);
                try
                {
                    EditorScene.LoadLevel(File.ReadAllText(trackPathToLoad), trackNameToLoad, trackIdToLoad, sceneIdToLoad, trackPathToLoad);
                }
                catch (Exception ex)
                {
                    // A file that can't be read loads no track, as one that can't be parsed, and the
                    // load still ends.
                    Debug.LogError(ex);
                }
            }
            else
            {
                EditorScene.PrepareEmptyScene(trackNameToLoad, trackIdToLoad, sceneIdToLoad);
                Debug.Log("Skipped track load");
            }

            // MainMenu mode also runs this method, and then it prepares neither a race nor the
            // editor. On the way back to the menu the path is usually empty, since each load
            // clears it at the end.
            if (sceneMode == SceneMode.LocalTimeRace)
            {
                PrepareRace(-1);
            }
            else if (sceneMode == SceneMode.Editor)
            {
                PrepareEditor();
            }
        }

        async Task PrepareOnlineSceneAsync()
        {
            // A negative id skips the download. A failed response leaves the scene without a
            // track, yet the race is still prepared. An exception from GetTrack faults the task
            // before PrepareRace runs, and AsyncLoadScene logs it.
            if (trackIdToLoad >= 0)
            {
                Debug.Log(trackIdToLoad);
                WebApi.ApiTrackResponse response = await NetworkController.instance.GetTrack(trackIdToLoad);
                if (response.success)
                {
                    Debug.Log(response.data.trackData.data);
                    EditorScene.LoadLevel(response.data.trackData.data, trackNameToLoad, trackIdToLoad, sceneIdToLoad, "");
                }
            }

            if (sceneMode == SceneMode.OnlineTimeRace ||
                sceneMode == SceneMode.MultiPlayerRaceHost ||
                sceneMode == SceneMode.MultiPlayerRaceJoin)
            {
                PrepareRace(trackIdToLoad);
            }
        }

        void PrepareRace(int trackId)
        {
            // Relies on an object named "InstancesHelper" in the loaded scene that holds the
            // editor, race and quad references.
            InstancesHelper instancesHelper = GameObject.Find("InstancesHelper").GetComponent<InstancesHelper>();
            GameObject editorInstance = instancesHelper.editor;
            GameObject raceInstance = instancesHelper.race;

            // instantiate quad prefab
            instancesHelper.quad = Instantiate(quadPrefab);
            GameObject quadInstance = instancesHelper.quad;
            Quad quadInstanceQuad = quadInstance.GetComponent<Quad>();

            // -1 tells RaceLogic the config has no online id, as in local races.
            int quadConfigId = -1;
            // A fixed default config stays in use unless the mode-specific lookup below replaces
            // it.
            QuadConfig quadConfig = Configuration.instance.quadConfigLoader.GetQuadConfig("vtx-slayer-one(4\")");
            if (sceneMode == SceneMode.LocalTimeRace)
            {
                quadConfig = Configuration.instance.quadConfigLoader.GetQuadConfig(quadConfigToLoad);
            }
            else if (sceneMode == SceneMode.OnlineTimeRace ||
                     sceneMode == SceneMode.MultiPlayerRaceHost ||
                     sceneMode == SceneMode.MultiPlayerRaceJoin)
            {
                // Online modes accept only configs with an online id. Any other name keeps the
                // default config and leaves quadConfigId at -1.
                quadConfigId = Configuration.instance.quadConfigLoader.GetOnlineQuadConfigId(quadConfigToLoad);
                if (quadConfigId > -1)
                {
                    quadConfig = Configuration.instance.quadConfigLoader.GetQuadConfig(quadConfigToLoad);
                }
            }

            editorInstance.SetActive(false);
            raceInstance.SetActive(true);
            quadInstance.SetActive(true);

            RaceMenuController raceMenuController = raceInstance.GetComponentInChildren<RaceMenuController>(includeInactive: true);
            raceMenuController.quad = quadInstance;

            // provide quad instance to the race manager as a reference point
            RaceLogic.instance.quadObject = quadInstance;

            // select quad configuration
            quadInstanceQuad.Init(quadConfig);


            // Spawn oriented on the track piece that has a TrackStart component
            foreach (GameObject child in EditorScene.instance.children)
            {
                // Only the first child with a TrackStart is used. With none, the quad keeps the
                // prefab's pose and RaceLogic.PrepareRace is not called.
                TrackStart ts = child.GetComponent<TrackStart>();
                if (ts != null)
                {
                    quadInstance.transform.position = ts.startPosition.transform.position;
                    quadInstance.transform.rotation = ts.startPosition.transform.rotation;

                    RaceLogic.instance.PrepareRace(ts.startPosition.transform, trackId, quadConfigId, trackNameToLoad, quadConfig.name, sceneMode);
                    break;
                }
            }

            // Add video receiver to quad object
            GameObject receiverInstance = GameObject.Find("VideoReceiver");
            // Without an object named VideoReceiver, the quad's playerPosition is left unchanged.
            if (receiverInstance != null)
            {
                VideoReceiver videoReceiver = receiverInstance.GetComponentInChildren<VideoReceiver>();
                Quad quad = quadInstance.GetComponent<Quad>();
                if (videoReceiver != null && quad != null)
                    quad.playerPosition = videoReceiver.transform;
            }

            // find repair gate
            foreach (GameObject child in EditorScene.instance.children)
            {
                RepairGate rg = child.GetComponent<RepairGate>();
                if (rg != null)
                {
                    RaceLogic.instance.repairGates.Add(child);
                    continue;
                }
            }

            // cloth gates need some additional logic for game mode binding
            GameObject[] objectsWithTag = GameObject.FindGameObjectsWithTag("GateRag");
            // Only tagged objects that carry a ClothGate are set up.
            foreach (GameObject go in objectsWithTag)
            {
                ClothGate clothGate = go.GetComponent<ClothGate>();
                if (clothGate != null)
                    clothGate.SetUp();
            }

            RaceLogic.instance.gates = EditorScene.instance.gates;
            RaceLogic.instance.ResetRace();
            // Multiplayer connects last, once the local race is ready. A host connects as Master
            // with room id 0, and a joiner connects as Client with roomIdToJoin. The ids are cast
            // to uint, so an unset -1 is sent as 4294967295.
            if (sceneMode == SceneMode.MultiPlayerRaceHost)
            {
                NetworkController.instance.mp.Connect("multiplayer.example",
                                                      NetworkController.instance.apiToken,
                                                      roomName,
                                                      roomPassword,
                                                      Multiplayer.RoomType.Master,
                                                      (uint)sceneIdToLoad,
                                                      (uint)trackIdToLoad,
                                                      0u);
            }
            else if (sceneMode == SceneMode.MultiPlayerRaceJoin)
            {
                NetworkController.instance.mp.Connect("multiplayer.example",
                                                      NetworkController.instance.apiToken,
                                                      roomName,
                                                      roomPassword,
                                                      Multiplayer.RoomType.Client,
                                                      (uint)sceneIdToLoad,
                                                      (uint)trackIdToLoad,
                                                      (uint)roomIdToJoin);
            }
        }

        /// <summary>
        /// The editor still gets a quad instance, kept inactive, and the race menu holds a
        /// reference to it.
        /// </summary>
        void PrepareEditor()
        {
            InstancesHelper instancesHelper = GameObject.Find("InstancesHelper").GetComponent<InstancesHelper>();
            GameObject editorInstance = instancesHelper.editor;
            GameObject raceInstance = instancesHelper.race;

            // instantiate quad prefab
            GameObject quadInstance = Instantiate(quadPrefab);
            instancesHelper.quad = quadInstance;
            editorInstance.SetActive(true);
            raceInstance.SetActive(false);
            quadInstance.SetActive(false);

            RaceMenuController raceMenuController = raceInstance.GetComponentInChildren<RaceMenuController>(includeInactive: true);
            raceMenuController.quad = quadInstance;
        }

        /// <summary>
        /// The loading screen is shown before the coroutine's first step, so it stays up for the
        /// whole load.
        /// </summary>
        void LoadScene(string sceneName)
        {
            ShowLoadingScreen();
            StartCoroutine(AsyncLoadScene(sceneName));
        }

        public void LoadMainMenu()
        {
            Debug.Log("Trackloader::LoadMainMenu");

            if (loading)
                return;

            // Any multiplayer session is closed before leaving for the menu.
            NetworkController.instance.mp.Disconnect(Multiplayer.DisconnectReason.None);

            loading = true;
            sceneMode = SceneMode.MainMenu;
            LoadScene(mainMenuScene);
        }

        /// <summary>
        /// roomIdToJoin, quadIdToLoad and the loading flag are not reset here.
        /// </summary>
        public void Clear()
        {
            if (loading)
                return;

            // leave everything with defaults
            sceneMode = SceneMode.None;
            sceneToLoad = "EmptyLevel";
            sceneIdToLoad = -1;
            trackPathToLoad = "";
            trackNameToLoad = "";
            quadConfigToLoad = "";
            trackIdToLoad = -1;
            roomName = "";
            roomPassword = "";
        }

        public void SetMode(SceneMode mode)
        {
            if (loading)
                return;

            sceneMode = mode;
        }

        public void SetSceneName(string sceneName)
        {
            if (loading)
                return;

            sceneToLoad = sceneName;
        }

        public void SetSceneId(int sceneId)
        {
            if (loading)
                return;

            sceneIdToLoad = sceneId;
        }

        public void SetTrackName(string trackName)
        {
            if (loading)
                return;

            trackNameToLoad = trackName;
        }

        /// <summary>
        /// Choosing a file drops any online track id; SetTrackId does the reverse.
        /// </summary>
        public void SetTrackPath(string trackPath)
        {
            if (loading)
                return;

            trackPathToLoad = trackPath;
            trackIdToLoad = -1;
        }

        public void SetTrackId(int trackId)
        {
            if (loading)
                return;

            trackPathToLoad = "";
            trackIdToLoad = trackId;
        }

        public void SetRoomName(string name)
        {
            if (loading)
                return;

            roomName = name;
        }

        public void SetRoomPassword(string password)
        {
            if (loading)
                return;

            roomPassword = password;
        }

        public void SetRoomId(int roomId)
        {
            if (loading)
                return;

            roomIdToJoin = roomId;
        }

        /// <summary>
        /// Unlike LoadMainMenu, this does not set loading, so the setters keep working while the
        /// scene loads.
        /// </summary>
        public void Load()
        {
            LoadScene(sceneToLoad);
        }

        /// <summary>
        /// Sets every field and starts the load in one call, behind the same loading guard as
        /// LoadMainMenu.
        /// </summary>
        [Obsolete("Use individual setter.")]
        public void LoadLocalSceneTrack(SceneMode mode, string sceneName, int sceneId, string trackName, string trackPath)
        {
            Debug.Log("Trackloader::LoadLocalSceneTrack");

            if (loading)
                return;

            loading = true;
            sceneMode = mode;
            sceneToLoad = sceneName;
            sceneIdToLoad = sceneId;
            trackNameToLoad = trackName;
            trackPathToLoad = trackPath;
            trackIdToLoad = -1;

            LoadScene(sceneToLoad);
        }

        [Obsolete("Use individual setter.")]
        public void LoadOnlineSceneTrack(SceneMode mode, string sceneName, int sceneId, string trackName, int trackId)
        {
            Debug.Log("Trackloader::LoadOnlineSceneTrack");

            if (loading)
                return;

            loading = true;
            sceneMode = mode;
            sceneToLoad = sceneName;
            sceneIdToLoad = sceneId;
            trackNameToLoad = trackName;
            trackPathToLoad = "";
            trackIdToLoad = trackId;

            LoadScene(sceneToLoad);
        }

        /// <summary>
        /// Unlike the other setters, this one has no loading check.
        /// </summary>
        public void SetQuadConfig(string quadConfigName)
        {
            quadConfigToLoad = quadConfigName;
        }

        IEnumerator AsyncLoadScene(string sceneName)
        {
            AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(sceneName);

            // Polls once per frame until the new scene is fully loaded, so the Prepare methods
            // find its objects.
            while (!asyncLoad.isDone)
            {
                yield return null;
            }

            switch (sceneMode)
            {
                case SceneMode.MainMenu:
                    PrepareLocalScene();
                    break;
                case SceneMode.LocalTimeRace:
                    PrepareLocalScene();
                    break;
                case SceneMode.Editor:
                    PrepareLocalScene();
                    break;
                case SceneMode.OnlineTimeRace:
                // The three online modes share one branch. WaitUntil polls the task once per
                // frame, so the coroutine never blocks the main thread.
                case SceneMode.MultiPlayerRaceHost:
                case SceneMode.MultiPlayerRaceJoin:
                    {
                        // wait for full load of scene
                        var task = PrepareOnlineSceneAsync();
                        yield return new WaitUntil(() => task.IsCompleted);
                        if (task.IsFaulted)
                        {
                            Debug.LogException(task.Exception);
                        }
                        break;
                    }
                // SceneMode.None, as set by Clear, lands here, and the loading screen is still
                // hidden below.
                default:
                    Debug.Log("Can't prepare scene");
                    break;
            }

            // This runs after every branch, including a faulted online load. The next load then
            // has no track unless a setter sets one again.
            trackPathToLoad = "";
            trackIdToLoad = -1;
            HideLoadingScreen();
            loading = false;
        }
    }
}
