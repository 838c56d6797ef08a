/*
 * Lists tracks that can be opened and loads the chosen one into the editor. Each rebuild clears
 * the rows and lists local files that match the pattern in a per-scene folder under
 * persistentDataPath. When the user is logged in, it then awaits the user's online tracks for the
 * current scene and appends them, alternating the even and odd row prefabs across both groups. Row
 * clicks record either a local path or an online id, each clearing the other, and OnFileOpen loads
 * whichever is set through EditorScene.LoadLevel, hiding the panel on success.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace TeldaLin
{
  public class TrackOpenDialog : MonoBehaviour
  {
    public delegate void OnSave(string file);

    public PanelToggle panel;
    public GameObject scrollContent;
    public TrackFileButton fileRowEvenPrefab;
    public TrackFileButton fileRowOddPrefab;
    public OnSave OnSaved;
    private string _filePattern = "*.track";
    /// <summary>
    /// Joined with "/" and the scene name, e.g. "/levels" and scene 3 give persistentDataPath +
    /// "/levels/3".
    /// </summary>
    public string currentDirectory = "/levels";
    public string currentSelectedPath = "";
    public string currentSelectedName = "";
    public int onlineTrackId = -1;
    /// <summary>
    /// Counts the clears, so online rows asked for before the last one are not added.
    /// </summary>
    private int listVersion = 0;

    /// <summary>
    /// Setting the pattern clears and rebuilds the list at once.
    /// </summary>
    public string filePattern
    {
      get { return _filePattern; }
      set
      {
        _filePattern = value;
        ClearScrollRect();
        UpdateDirectoryContents();
      }
    }

    async private void UpdateDirectoryContents()
    {
      scrollContent.SetActive(false);
      string path = Application.persistentDataPath + currentDirectory + "/" + TrackLoader.instance.sceneToLoad;
      Debug.Log("UpdateDirectoryContents " + path);
      // The folder is created on first use so that Directory.GetFiles does not throw for a missing
      // directory.
      if (System.IO.Directory.Exists(path) == false)
      {
        System.IO.Directory.CreateDirectory(path);
      }

      // A null or empty pattern lists every file.
      string[] files = Directory.GetFiles(path, string.IsNullOrEmpty(filePattern) ? "*" : filePattern);
      // Shared by local and online rows so the even and odd alternation continues across both
      // groups.
      int index = 0;
      if (files != null)
      {
        for (int i = 0; i < files.Length; i++)
        {
          Instantiate(((index % 2) == 0) ? fileRowEvenPrefab : fileRowOddPrefab, scrollContent.transform).SetDelegateAndPath(
            OnLocalTrackSelected,
            files[i]);
          index++;
        }
      }

      if (NetworkController.instance.IsLoggedIn())
      {
        // If ClearScrollRect runs during the await, e.g. the snapshot is 4 and a new OnShown
        // raises the counter to 5, the reply is discarded and no stale rows are added.
        int version = listVersion;
        var trackResponse = await NetworkController.instance.GetTrackList(EditorScene.instance.sceneId, NetworkController.instance.userId, "", 0, 10);
        if (version == listVersion && trackResponse.success && trackResponse.data.tracks != null)
        {
          foreach (var track in trackResponse.data.tracks)
          {
            Debug.Log("track name: " + track.name);
            // Made without a parent, then attached and given a local scale of 1.
            TrackFileButton tb = Instantiate(((index % 2) == 0) ? fileRowEvenPrefab : fileRowOddPrefab);
            tb.SetDelegateAndId(OnRemoteTrackSelected, track.name, track.id);
            tb.transform.SetParent(scrollContent.transform);
            tb.gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
            index++;
          }
        }
      }

      // Runs only after the network await, so the list stays hidden while the request is pending.
      scrollContent.SetActive(true);
    }

    public void OnShown()
    {
      currentSelectedPath = "";
      // Both selection fields are reset so OnFileOpen does nothing until a row is clicked.
      onlineTrackId = -1;
      ClearScrollRect();
      UpdateDirectoryContents();
    }

    public void OnHidden()
    {
    }

    async public void OnFileOpen()
    {
      // The selection handlers keep at most one of the path and the id set, so only one of the two
      // branches normally runs, and with neither set the method does nothing.
      if (currentSelectedPath != "")
      {
        if (!File.Exists(currentSelectedPath))
        {
          Debug.LogError("File path does not exist!\n" + currentSelectedPath);
          return;
        }
        // A local load passes -1 as the online id and the file path as the source path.
        if (EditorScene.LoadLevel(File.ReadAllText(currentSelectedPath), currentSelectedName, -1, EditorScene.instance.sceneId, currentSelectedPath))
        {
          panel.Hide();
        }
      }
      if (onlineTrackId > -1)
      {
        var trackResponse = await NetworkController.instance.GetTrack(onlineTrackId);
        if (!trackResponse.success)
        {
          Debug.LogError("Failed to load track with id: " + onlineTrackId);
          return;
        }
        Debug.Log(trackResponse.data.trackData.data);
        // An online load passes the track id and an empty path, so the loaded track is tied to the
        // id rather than to a file.
        if (EditorScene.LoadLevel(trackResponse.data.trackData.data, currentSelectedName, onlineTrackId, EditorScene.instance.sceneId, ""))
        {
          panel.Hide();
        }
      }
    }

    public void OnLocalTrackSelected(string path, string name)
    {
      Debug.Log(path);
      currentSelectedPath = path;
      onlineTrackId = -1;
      currentSelectedName = name;
    }

    public void OnRemoteTrackSelected(int id, string name)
    {
      Debug.Log(id);
      currentSelectedPath = "";
      onlineTrackId = id;
      currentSelectedName = name;
    }

    private void ClearScrollRect()
    {
      // The counter is raised before the rows are destroyed, which invalidates any pending online
      // listing.
      listVersion++;
      foreach (Transform child in scrollContent.transform)
      {
        Destroy(child.gameObject);
      }
    }
  }
}
