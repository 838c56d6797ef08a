/*
 * Picks a target file and writes the editor's current track to it. Showing the dialog clears the
 * selection and lists the files matching the pattern in the per-scene folder, alternating the row
 * prefabs. Clicking a row selects its path, and typing a name builds a path in the same folder
 * ending in .track. OnFileSave asks EditorScene.SaveLevel to serialize and check the track, writes
 * the text only when the result is Valid, shows a message for each known failure, and hides the
 * panel whenever a path was set.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace TeldaLin
{
  public class TrackSaveDialog : MonoBehaviour
  {
    public delegate void OnSave(string file);

    public PanelToggle panel;
    public GameObject scrollContent;
    public TrackFileButton fileRowEvenPrefab;
    public TrackFileButton fileRowOddPrefab;
    public OnSave OnSaved;
    private string _filePattern = "*.track";
    /// <summary>
    /// Ends in "/" because the scene name is appended directly, e.g. persistentDataPath +
    /// "/levels/" + "3".
    /// </summary>
    public string saveDirectory = "/levels/";
    public string currentSelectedPath = "";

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

    private void UpdateDirectoryContents()
    {
      scrollContent.SetActive(false);
      string path = Application.persistentDataPath + saveDirectory + TrackLoader.instance.sceneToLoad;
      Debug.Log("UpdateDirectoryContents " + path);
      // The folder is created if it is missing so that the listing below does not throw.
      if (System.IO.Directory.Exists(path) == false)
      {
        System.IO.Directory.CreateDirectory(path);
      }

      string[] files = Directory.GetFiles(path, string.IsNullOrEmpty(filePattern) ? "*" : filePattern);
      if (files != null)
      {
        for (int i = 0; i < files.Length; i++)
        {
          // Only local rows exist here, so the file index alone decides the alternation.
          Instantiate(((i % 2) == 0) ? fileRowEvenPrefab : fileRowOddPrefab, scrollContent.transform).SetDelegateAndPath(
            OnPathSelected,
            files[i]);
        }
      }

      scrollContent.SetActive(true);
    }

    public void OnShown()
    {
      currentSelectedPath = "";
      ClearScrollRect();
      UpdateDirectoryContents();
    }

    public void OnHidden()
    {
    }

    public void OnFileSave()
    {
      // With no path chosen, nothing is saved and the panel stays open.
      if (currentSelectedPath != "")
      {
        string trackJson = "";
        // On Valid, the text SaveLevel leaves in trackJson is what gets written to the file.
        switch (EditorScene.SaveLevel(ref trackJson))
        {
          case TrackStatus.Valid:
            System.IO.File.WriteAllText(currentSelectedPath, trackJson);
            break;
          case TrackStatus.MissingStart:
            Message.ShowMessage("Error", "Start block is missing. Please add a start block first.");
            break;
          case TrackStatus.MissingGate:
            Message.ShowMessage("Error", "Not enough gates placed. The track needs at least 2 gates.");
            break;
          case TrackStatus.InvalidGateOrder:
            Message.ShowMessage("Error", "Verifiy the order of your gates first.");
            break;
          case TrackStatus.MissingSuccessfulPass:
            Message.ShowMessage("Error", "Validate your track by flying through all gates.");
            break;
          case TrackStatus.Error:
            Message.ShowMessage("Error", "No idea what happened. Destroy your machine now!");
            break;
        }

        // The panel is hidden after a failure message as well as after a write.
        panel.Hide();
      }
    }

    public void OnPathSelected(string path, string name)
    {
      Debug.Log(path);
      // The name argument is ignored; only the path matters for saving.
      currentSelectedPath = path;
    }

    public void OnFileNameChanged(string fileName)
    {
      fileName = FileUtil.RemoveFileEnding(fileName, ".");
      // The typed name goes through FileUtil.RemoveFileEnding with "." before .track is appended,
      // e.g. scene 3 and "Canyon" give persistentDataPath + "/levels/3/Canyon.track".
      currentSelectedPath = Application.persistentDataPath + saveDirectory + TrackLoader.instance.sceneToLoad + "/" + fileName + ".track";
      Debug.Log("OnFileNameChanged " + currentSelectedPath);
    }

    private void ClearScrollRect()
    {
      // The listing is built synchronously, so unlike the open dialog no version counter is
      // needed.
      foreach (Transform child in scrollContent.transform)
      {
        Destroy(child.gameObject);
      }
    }
  }
}
