/*
 * Fills the track list for the current scene according to the TrackLoader's scene mode. SetScene
 * (called from the scene list) and a debounced filter change both clear the rows and rebuild.
 * Local time race lists .track files from the user folder under persistentDataPath and the
 * prebuilt folder under dataPath; the editor lists user files plus a NEW row; online modes fetch
 * server pages with a load-more row. Choosing a row stores its path, or its name and id, in the
 * TrackLoader, and listVersion lets stale answers be dropped.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace TeldaLin
{
    public class MainMenuTrackList : MonoBehaviour
    {
        public delegate void OnClick(string file);
        public GameObject scrollContent;
        public GameObject viewPort;
        public MainMenuTrackButton elementRowEvenPrefab;
        public MainMenuTrackButton elementRowOddPrefab;
        /// <summary>
        /// Joined with the filter into a pattern such as *oval*.track, so the filter matches
        /// anywhere before the extension.
        /// </summary>
        private string filePattern = "*.track";
        /// <summary>
        /// Both folder fields start and end with a slash because they are joined to a base path and
        /// the scene name by plain concatenation.
        /// </summary>
        public string prebuiltTrackDirectory = "/Tracks/Prebuilt/";
        public string userTrackDirectory = "/levels/";
        private List<MainMenuTrackButton> listElements = new List<MainMenuTrackButton>();
        public string currentSceneName = "";
        public int currentSceneId = -1;
        public string trackNameFilter = "";
        public GameObject loadMore;
        public OnClick OnClicked;
        public string currentSelectedPath = "";
        public int currentOffset = 0;
        /// <summary>
        /// Page size for server queries; a full page adds a load-more row.
        /// </summary>
        public int limit = 33;
        private bool filterChanged = false;
        private double lastFilterUpdate = 0;
        /// <summary>
        /// Seconds without a filter change before the list is rebuilt.
        /// </summary>
        private double filterUpdateTimeout = 1;
        /// <summary>
        /// Counts the clears, so an online page asked for before the last one is not added.
        /// </summary>
        private int listVersion = 0;

        // Start is called before the first frame update
        void Start()
        {

        }

        void OnDisable()
        {
            ClearSelection();
        }

        // Update is called once per frame
        void Update()
        {
            float viewPortHeight = viewPort.GetComponent<RectTransform>().rect.height;
            float dynamicContentHeight = scrollContent.GetComponent<RectTransform>().rect.height;
            scrollContent.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Max(viewPortHeight, dynamicContentHeight));

            updateFilterTimeout();
        }

        async void UpdateDirectoryContents()
        {
            // In online modes the content stays hidden until the server page has arrived and its
            // rows are added.
            scrollContent.SetActive(false);

            List<string> files = new List<string>();
            var sceneMode = MonoBehaviourSingleton<TrackLoader>.instance.sceneMode;
            Debug.Log("UpdateDirectoryContents sceneMode: " + sceneMode.ToString());
            if (sceneMode == SceneMode.LocalTimeRace ||
                sceneMode == SceneMode.Editor)
            {
                string userTrackPath = Application.persistentDataPath + userTrackDirectory + currentSceneName;
                Debug.Log("UpdateDirectoryContents " + userTrackPath);
                // Created if missing, so GetFiles has a folder to read for a scene with no saved
                // tracks.
                if (!Directory.Exists(userTrackPath))
                {
                    Directory.CreateDirectory(userTrackPath);
                }
                try
                {
                    files.AddRange(Directory.GetFiles(userTrackPath, "*" + trackNameFilter + filePattern));

                    if (sceneMode != SceneMode.Editor)
                    {
                        // If this folder is missing, GetFiles throws; the user files already added
                        // stay in the list.
                        string prebuildpath = Application.dataPath + prebuiltTrackDirectory + currentSceneName;
                        Debug.Log("UpdateDirectoryContents " + prebuildpath);
                        files.AddRange(Directory.GetFiles(prebuildpath, "*" + trackNameFilter + filePattern));
                    }
                }
                catch (System.Exception e)
                {
                    // A filter that is no valid search pattern, such as "a/b", matches no file.
                    Debug.Log(e.Message);
                }

                int counter = 0;
                foreach (string filePath in files)
                {
                    MainMenuTrackButton button = Instantiate((counter % 2) == 0 ? elementRowEvenPrefab : elementRowOddPrefab, scrollContent.transform);
                    button.SetDelegateLocal(OnPathSelected, filePath);
                    listElements.Add(button);
                    ++counter;
                }
            }

            if (sceneMode == SceneMode.Editor)
            {
                // counter ended at files.Count, so this parity continues the striping after the
                // file rows.
                MainMenuTrackButton button = Instantiate((files.Count % 2) == 0 ? elementRowEvenPrefab : elementRowOddPrefab, scrollContent.transform);
                button.SetDelegateOnline(OnIdSelected, "NEW");
                listElements.Add(button);
            }

            if (sceneMode == SceneMode.OnlineTimeRace || sceneMode == SceneMode.MultiPlayerRaceHost)
            {
                await LoadOnlineTracks();
            }

            scrollContent.SetActive(true);
        }

        public void SetScene(string sceneName, int sceneId)
        {
            currentSceneName = sceneName;
            currentSceneId = sceneId;
            ClearScrollRect();
            UpdateDirectoryContents();
        }

        void updateFilterTimeout()
        {
            // Each filter change pushes lastFilterUpdate forward. Typing at 10.0 s and 10.4 s
            // therefore rebuilds once, on the first frame after 11.4 s.
            if (filterChanged && (lastFilterUpdate + filterUpdateTimeout) < Time.timeAsDouble)
            {
                ClearScrollRect();
                UpdateDirectoryContents();
                filterChanged = false;
                Debug.Log("updateFilterTimeout");
            }
        }

        public void OnTrackNameFilterChanged(string filter)
        {
            // Only records the filter; the rebuild waits for updateFilterTimeout.
            trackNameFilter = filter;
            lastFilterUpdate = Time.timeAsDouble;
            filterChanged = true;
            Debug.Log("OnTrackNameFilterChanged");
        }

        public void OnPathSelected(MainMenuTrackButton button)
        {
            Debug.Log(button.path);
            currentSelectedPath = button.path;

            ClearSelection();
            button.SetSelected(true);

            // Name and path replace any earlier choice, and the path is also what OnClicked
            // receives.
            MonoBehaviourSingleton<TrackLoader>.instance.SetTrackName(button.trackName);
            MonoBehaviourSingleton<TrackLoader>.instance.SetTrackPath(button.path);

            // call delegate
            if (OnClicked != null)
            {
                OnClicked(currentSelectedPath);
            }
        }

        /// <summary>
        /// In the editor this is the NEW row: the scene name and an empty path, so an empty track
        /// opens; online modes store the track name and its server id.
        /// </summary>
        public void OnIdSelected(MainMenuTrackButton button)
        {
            Debug.Log(button.id);

            ClearSelection();
            button.SetSelected(true);

            if (MonoBehaviourSingleton<TrackLoader>.instance.sceneMode == SceneMode.Editor)
            {
                MonoBehaviourSingleton<TrackLoader>.instance.SetTrackName(currentSceneName);
                MonoBehaviourSingleton<TrackLoader>.instance.SetTrackPath("");
            }

            if (MonoBehaviourSingleton<TrackLoader>.instance.sceneMode == SceneMode.OnlineTimeRace ||
                MonoBehaviourSingleton<TrackLoader>.instance.sceneMode == SceneMode.MultiPlayerRaceHost)
            {
                MonoBehaviourSingleton<TrackLoader>.instance.SetTrackName(button.trackName);

                // set track id
                MonoBehaviourSingleton<TrackLoader>.instance.SetTrackId(button.id);
            }
        }

        public async void OnLoadMore(MainMenuTrackButton button)
        {
            // Moves to the next page. New rows are appended after the existing ones, because
            // Instantiate under a parent adds the last child.
            currentOffset += limit;
            await LoadOnlineTracks();
        }

        /// <summary>
        /// Also reached from OnLoadMore; both callers skip the request when not logged in or
        /// outside the online modes.
        /// </summary>
        async Task LoadOnlineTracks()
        {
            // The old load-more row is removed first so it does not stay above the new page.
            if (loadMore != null)
            {
                Destroy(loadMore);
                loadMore = null;
            }

            var sceneMode = MonoBehaviourSingleton<TrackLoader>.instance.sceneMode;

            if (sceneMode == SceneMode.OnlineTimeRace ||
                sceneMode == SceneMode.MultiPlayerRaceHost)
            {
                if (MonoBehaviourSingleton<NetworkController>.instance.IsLoggedIn())
                {
                    int version = listVersion;
                    var response = await MonoBehaviourSingleton<NetworkController>.instance.GetTrackList(currentSceneId, -1, trackNameFilter, currentOffset, limit);
                    // Answers from before a clear, failed responses and a null track list add
                    // nothing.
                    if (version == listVersion && response.success && response.data.tracks != null)
                    {
                        int counter = 0;
                        foreach (var track in response.data.tracks)
                        {
                            Debug.Log("track name: " + track.name);
                            MainMenuTrackButton button = Instantiate((counter % 2) == 0 ? elementRowEvenPrefab : elementRowOddPrefab, scrollContent.transform);
                            button.SetDelegateOnline(OnIdSelected, track.name, track.id);
                            listElements.Add(button);
                            ++counter;
                        }

                        // A full page means more tracks may remain. With limit 33, a page of 33
                        // rows adds a load-more row and a page of 20 does not; the row is kept in
                        // loadMore so the next fetch removes it.
                        if (response.data.tracks.Count >= limit)
                        {
                            MainMenuTrackButton button = Instantiate((counter % 2) == 0 ? elementRowEvenPrefab : elementRowOddPrefab, scrollContent.transform);
                            button.SetDelegateLoadMore(OnLoadMore, "load more tracks");
                            loadMore = button.gameObject;
                        }
                    }
                }
            }
        }

        private void ClearSelection()
        {
            foreach (var button in listElements)
            {
                button.SetSelected(false);
            }
        }

        private void ClearScrollRect()
        {
            // Offset returns to 0 so a new scene or filter starts at the first page.
            currentOffset = 0;
            listVersion++;
            listElements.Clear();
            foreach (Transform child in scrollContent.transform)
            {
                GameObject.Destroy(child.gameObject);
            }
        }
    }
}
