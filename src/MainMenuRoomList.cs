/*
 * Lists the server's rooms and records the chosen one in the TrackLoader. Each OnEnable clears the
 * rows and, if the user is logged in, requests the room list asynchronously; when the answer
 * arrives, one alternating-prefab row is added per room. Choosing a row marks only that row and
 * passes its scene id, room name, room id and track id to the TrackLoader. Update keeps the
 * content at least as tall as the viewport.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TeldaLin
{
    public class MainMenuRoomList : MonoBehaviour
    {
        public GameObject scrollContent;
        public GameObject viewPort;
        public MainMenuRoomButton elementRowEvenPrefab;
        public MainMenuRoomButton elementRowOddPrefab;
        private List<MainMenuRoomButton> listElements = new List<MainMenuRoomButton>();
        /// <summary>
        /// Counts the clears, so a room list asked for before the last one is not added.
        /// </summary>
        private int listVersion = 0;

        // Start is called before the first frame update
        void Start()
        {

        }

        /// <summary>
        /// Only unmarks the rows; they stay until the next OnEnable clears them.
        /// </summary>
        void OnDisable()
        {
            ClearSelection();
        }

        void OnEnable()
        {
            ClearScrollRect();
            UpdateDirectoryContents();
        }

        // Update is called once per frame
        void Update()
        {
            float viewPortHeight = viewPort.GetComponent<RectTransform>().rect.height;
            float dynamicContentHeight = scrollContent.GetComponent<RectTransform>().rect.height;
            scrollContent.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Max(viewPortHeight, dynamicContentHeight));
        }

        /// <summary>
        /// async void, so OnEnable does not wait and the rows appear whenever the response arrives.
        /// </summary>
        async void UpdateDirectoryContents()
        {
            // When logged out, no request is made and the list stays empty.
            if (MonoBehaviourSingleton<NetworkController>.instance.IsLoggedIn())
            {
                // The panel can be disabled and enabled again while this waits; only the answer to
                // the last request adds rows.
                int version = listVersion;
                var response = await MonoBehaviourSingleton<NetworkController>.instance.GetRoomList();
                // A failed response or a null room list adds no rows.
                if (version == listVersion && response.success && response.data.rooms != null)
                {
                    int counter = 0;
                    foreach (var room in response.data.rooms)
                    {
                        Debug.Log("room name: " + room.name);
                        MainMenuRoomButton button = Instantiate((counter % 2) == 0 ? elementRowEvenPrefab : elementRowOddPrefab, scrollContent.transform);
                        button.SetDelegate(OnIdSelected, room.name, room.roomId, room.sceneId, room.trackId, room.owner);
                        listElements.Add(button);
                        ++counter;
                    }
                }
            }
        }

        public void OnIdSelected(MainMenuRoomButton button)
        {
            Debug.Log(button.name);

            ClearSelection();
            button.SetSelected(true);

            // All four values come from the row and replace any earlier room choice.
            MonoBehaviourSingleton<TrackLoader>.instance.SetSceneId(button.sceneId);
            MonoBehaviourSingleton<TrackLoader>.instance.SetRoomName(button.roomName);
            MonoBehaviourSingleton<TrackLoader>.instance.SetRoomId(button.roomId);
            MonoBehaviourSingleton<TrackLoader>.instance.SetTrackId(button.trackId);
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
            listVersion++;
            listElements.Clear();
            foreach (Transform child in scrollContent.transform)
            {
                GameObject.Destroy(child.gameObject);
            }
        }
    }
}
