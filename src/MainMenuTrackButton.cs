/*
 * One row of the track list, set up in one of three ways. SetDelegateLocal shows a track file from
 * disk with the drive icon. SetDelegateOnline shows a server track with the cloud icon, or with id
 * -1 a NEW entry with the add icon. SetDelegateLoadMore shows a bare label for fetching the next
 * page. Each labels every child text and wires a click to pass this row to the delegate.
 */
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TeldaLin
{
    public class MainMenuTrackButton : MonoBehaviour
    {
        public delegate void OnClick(MainMenuTrackButton button);
        public string path;
        public string trackName;
        public int id;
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

        public void SetDelegateLocal(OnClick del, string path)
        {
            // Only dirInfo.Name is used, which is the last path segment, so a file path gives the
            // file name; for example, .../levels/EmptyLevel/oval.track gives oval.track.
            var dirInfo = new DirectoryInfo(path);
            if (dirInfo == null)
            {
                Debug.Log("Invalid Directory: " + path);
                return;
            }

            this.path = path;
            trackName = FileUtil.RemoveFileEnding(dirInfo.Name, ".");
            OnClicked = del;
            button.onClick.AddListener(() => OnClicked(this));

            var texts = GetComponentsInChildren<TextMeshProUGUI>();
            foreach (var text in texts)
            {
                text.text = trackName;
            }

            // Each icon is optional, and a prefab without it is skipped.
            if (iconAdd != null)
            {
                iconAdd.SetActive(false);
            }
            if (iconDrive != null)
            {
                iconDrive.SetActive(true);
            }
            if (iconCloud != null)
            {
                iconCloud.SetActive(false);
            }
        }

        /// <summary>
        /// id stays -1 when left out; that is how the editor's NEW row is told apart from a server
        /// track.
        /// </summary>
        public void SetDelegateOnline(OnClick del, string name, int id = -1)
        {
            this.id = id;
            trackName = name;
            OnClicked = del;
            button.onClick.AddListener(() => OnClicked(this));

            var texts = GetComponentsInChildren<TextMeshProUGUI>();
            foreach (var text in texts)
            {
                text.text = name;
            }

            if (iconAdd != null)
            {
                iconAdd.SetActive(id == -1);
            }
            if (iconDrive != null)
            {
                iconDrive.SetActive(false);
            }
            if (iconCloud != null)
            {
                iconCloud.SetActive(id >= 0);
            }
        }

        /// <summary>
        /// Leaves id, path and trackName as they were; only the label, the icons and the click are
        /// set.
        /// </summary>
        public void SetDelegateLoadMore(OnClick del, string name)
        {
            OnClicked = del;
            button.onClick.AddListener(() => OnClicked(this));

            var texts = GetComponentsInChildren<TextMeshProUGUI>();
            foreach (var text in texts)
            {
                text.text = name;
            }

            if (iconAdd != null)
            {
                iconAdd.SetActive(false);
            }
            if (iconDrive != null)
            {
                iconDrive.SetActive(false);
            }
            if (iconCloud != null)
            {
                iconCloud.SetActive(false);
            }
        }

        public void SetSelected(bool selected)
        {
            selectionIcon.SetActive(selected);
        }

    }
}
