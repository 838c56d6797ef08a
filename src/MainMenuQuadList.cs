/*
 * Builds a scrolling list of quad configurations and lets the user pick one. OnShown, run from
 * Start, empties the list and rebuilds it from the configuration loader using alternating row
 * prefabs; in online time-race mode only configs with an online id are listed. Selecting a row
 * marks it, passes its name to the TrackLoader, fills the description panel and raises OnClicked.
 * Update keeps the content at least as tall as the viewport.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TeldaLin
{
    public class MainMenuQuadList : MonoBehaviour
    {
        public delegate void OnClick(QuadData data);
        public GameObject scrollContent;
        public GameObject viewPort;
        public MainMenuQuadButton elementRowEvenPrefab;
        public MainMenuQuadButton elementRowOddPrefab;
        public MainMenuQuadDescription quadDescription;
        /// <summary>
        /// Rows built since the last clear; ClearSelection walks this list to unmark every row.
        /// </summary>
        private List<MainMenuQuadButton> listElements = new List<MainMenuQuadButton>();
        public OnClick OnClicked;
        public string currentSelectedQuad = "";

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

            // Init runs on every rebuild, before quadConfigs is read.
            MonoBehaviourSingleton<Configuration>.instance.quadConfigLoader.Init();

            int counter = 0;
            foreach (SerializableDict<string, QuadConfig>.KeyValueEntry kvp in MonoBehaviourSingleton<Configuration>.instance.quadConfigLoader.quadConfigs.entries)
            {
                var filterOnly = MonoBehaviourSingleton<TrackLoader>.instance.sceneMode == SceneMode.OnlineTimeRace;
                var validOnline = MonoBehaviourSingleton<Configuration>.instance.quadConfigLoader.GetOnlineQuadConfigId(kvp.key) >= 0;
                // counter advances only for rows that are shown, so skipped configs do not break
                // the even/odd striping.
                if (!filterOnly || validOnline)
                {
                    MainMenuQuadButton button = Instantiate((counter % 2) == 0 ? elementRowEvenPrefab : elementRowOddPrefab, scrollContent.transform);
                    QuadData data = new QuadData();
                    data.name = kvp.key;
                    button.SetDelegate(OnQuadSelected, data);
                    listElements.Add(button);
                    ++counter;
                }
            }

            scrollContent.SetActive(true);
        }

        public void OnShown()
        {
            currentSelectedQuad = "";
            ClearScrollRect();
            UpdateContents();
        }

        public void OnHidden()
        {

        }

        /// <summary>
        /// All rows are unmarked before this one is marked, so at most one row shows as selected.
        /// </summary>
        public void OnQuadSelected(MainMenuQuadButton button)
        {
            Debug.Log(button.data.name);
            currentSelectedQuad = button.data.name;

            ClearSelection();
            button.SetSelected(true);

            MonoBehaviourSingleton<TrackLoader>.instance.SetQuadConfig(currentSelectedQuad);

            // update description frame
            if (quadDescription != null)
            {
                var config = MonoBehaviourSingleton<Configuration>.instance.quadConfigLoader.GetQuadConfig(currentSelectedQuad);
                // A name with no config leaves the description panel as it was.
                if (config != null)
                {
                    quadDescription.SetData(config);
                }
            }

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

        private void ClearScrollRect()
        {
            // The list is emptied first. Destroy takes effect at the end of the frame, so the old
            // rows are still children while UpdateContents adds the new ones.
            listElements.Clear();
            foreach (Transform child in scrollContent.transform)
            {
                GameObject.Destroy(child.gameObject);
            }
        }
    }
}
