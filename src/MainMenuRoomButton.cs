/*
 * One row of the room list. SetDelegate stores a room's id, name, scene, track and owner, labels
 * every child text as owner@roomName, shows the cloud icon and wires the button so a click passes
 * this row to the given delegate.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TeldaLin
{
    public class MainMenuRoomButton : MonoBehaviour
    {
        public delegate void OnClick(MainMenuRoomButton button);
        public string roomName;
        public int roomId;
        public int sceneId;
        public int trackId;
        public string owner;
        public OnClick OnClicked;
        public Button button;
        public GameObject selectionIcon;
        public GameObject iconAdd;
        public GameObject iconDrive;
        public GameObject iconCloud;

        // Start is called before the first frame update
        void Start()
        {
            button = GetComponent<Button>();
        }

        public void SetDelegate(OnClick del, string roomName, int roomId, int sceneId, int trackId, string owner)
        {
            this.roomName = roomName;
            this.roomId = roomId;
            this.sceneId = sceneId;
            this.trackId = trackId;
            this.owner = owner;
            OnClicked = del;
            // The lambda reads OnClicked at click time, so the delegate passed most recently is
            // the one called.
            button.onClick.AddListener(() => OnClicked(this));

            var texts = GetComponentsInChildren<TextMeshProUGUI>();
            foreach (var text in texts)
            {
                text.text = owner + "@" + roomName;
            }

            iconCloud.SetActive(true);
        }

        public void SetSelected(bool selected)
        {
            selectionIcon.SetActive(selected);
        }
    }
}
