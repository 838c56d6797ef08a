/*
 * Lists the built-in scenes from SceneNames and passes the chosen one on. OnShown, run from Start,
 * clears the rows and adds one per name with alternating prefabs; each scene's id is its array
 * index. Selecting a row marks only that row, stores its name and id in the TrackLoader, calls
 * trackList.SetScene so the track list reloads for that scene, then raises OnClicked. Update keeps
 * the content at least as tall as the viewport.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TeldaLin
{
    public class MainMenuSceneList : MonoBehaviour
    {
        public delegate void OnClick(SceneData data);
        public GameObject scrollContent;
        public GameObject viewPort;
        public MainMenuTrackList trackList;
        private List<MainMenuSceneButton> listElements = new List<MainMenuSceneButton>();
        public MainMenuSceneButton elementRowEvenPrefab;
        public MainMenuSceneButton elementRowOddPrefab;
        public OnClick OnClicked;
        public string currentSelectedScene = "";
        /// <summary>
        /// A name's index here becomes its scene id, so EmptyLevel is 0 and reordering the array
        /// changes the ids.
        /// </summary>
        public static readonly string[] SceneNames = new string[]{"EmptyLevel"};

        // Start is called before the first frame update
        void Start()
        {
            OnShown();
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
        }

        void UpdateContents()
        {
            scrollContent.SetActive(false);

            for (int i = 0; i < SceneNames.Length; ++i)
            {
                MainMenuSceneButton button = Instantiate((i % 2) == 0 ? elementRowEvenPrefab : elementRowOddPrefab, scrollContent.transform);
                SceneData data = new SceneData();
                data.id = i;
                data.name = SceneNames[i];
                button.SetDelegate(OnSceneSelected, data);
                listElements.Add(button);
            }

            scrollContent.SetActive(true);
        }

        public void OnShown()
        {
            currentSelectedScene = "";
            ClearScrollRect();
            UpdateContents();
        }

        public void OnHidden()
        {

        }

        public void OnSceneSelected(MainMenuSceneButton button)
        {
            Debug.Log(button.data.name);
            currentSelectedScene = button.data.name;

            ClearSelection();
            button.SetSelected(true);

            MonoBehaviourSingleton<TrackLoader>.instance.SetSceneName(currentSelectedScene);
            MonoBehaviourSingleton<TrackLoader>.instance.SetSceneId(button.data.id);

            // The track list rebuilds its rows for this scene, using the name for local folders
            // and the id for online queries.
            trackList.SetScene(currentSelectedScene, button.data.id);

            // call delegate
            if (OnClicked != null)
            {
                OnClicked(button.data);
            }
        }

        private void ClearSelection()
        {
            foreach (var button in listElements)
            {
                button.SetSelected(false);
            }
        }

        /// <summary>
        /// Old rows are destroyed at the end of the frame, after the new ones have been added.
        /// </summary>
        private void ClearScrollRect()
        {
            listElements.Clear();
            foreach (Transform child in scrollContent.transform)
            {
                GameObject.Destroy(child.gameObject);
            }
        }
    }
}
