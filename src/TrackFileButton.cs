/*
 * Sets up a file-list row either for a local track file or for an online track. SetDelegateAndPath
 * takes a file path, builds the display name from the last path segment, and makes clicks report
 * the path and name. SetDelegateAndId makes clicks report the id and name instead. Both write the
 * name into every child label and switch the drive and cloud icons to match where the track comes
 * from.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace TeldaLin
{
  public class TrackFileButton : MonoBehaviour
  {
    public delegate void OnEditorLocalTrackClick(string path, string name);

    public delegate void OnEditorRemoteTrackClick(int id, string name);

    public string path;
    public string trackName;
    public int id;
    public OnEditorLocalTrackClick OnEditorLocalTrackClicked;
    public OnEditorRemoteTrackClick OnEditorRemoteTrackClicked;
    public Button button;
    public GameObject iconDrive;
    public GameObject iconCloud;

    void Start()
    {
      // The setup methods use button, and the dialogs call them right after Instantiate, before
      // Start runs, so the prefab's serialized reference must already be set.
      button = GetComponent<Button>();
    }

    public void SetDelegateAndPath(OnEditorLocalTrackClick del, string path)
    {
      DirectoryInfo dir = new DirectoryInfo(path);
      if (dir == null)
      {
        Debug.Log("Invalid Directory: " + path);
        return;
      }

      this.path = path;
      // The last segment, e.g. Canyon.track from a full path, is passed to
      // FileUtil.RemoveFileEnding with "." to form the shown name.
      trackName = FileUtil.RemoveFileEnding(dir.Name, ".");
      OnEditorLocalTrackClicked = del;
      // The lambda captures the path parameter and reads the trackName field when clicked.
      button.onClick.AddListener(() => { OnEditorLocalTrackClicked.Invoke(path, trackName); });
      var texts = GetComponentsInChildren<TMPro.TextMeshProUGUI>();
      foreach (var text in texts)
      {
        text.text = trackName;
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

    public void SetDelegateAndId(OnEditorRemoteTrackClick del, string name, int id = -1)
    {
      this.id = id;
      this.trackName = name;
      OnEditorRemoteTrackClicked = del;
      // The lambda captures the id and name parameters, so a click reports the values given here.
      button.onClick.AddListener(() => { OnEditorRemoteTrackClicked.Invoke(id, name); });
      var texts = GetComponentsInChildren<TMPro.TextMeshProUGUI>();
      foreach (var text in texts)
      {
        text.text = name;
      }

      if (iconDrive != null)
      {
        iconDrive.SetActive(false);
      }

      if (iconCloud != null)
      {
        // The cloud icon shows only for ids of 0 or more, so the default -1 leaves both icons
        // hidden.
        iconCloud.SetActive(id >= 0);
      }
    }
  }
}
