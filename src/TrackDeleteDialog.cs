/*
 * Confirms and then deletes the track that EditorScene currently has open. OnShown writes a
 * warning that differs by whether the track has an online id above -1 or only a local file.
 * OnDelete starts a coroutine that either asks NetworkController to delete the online track,
 * waiting on the returned task, or deletes the file at trackPath. The removing flag keeps a second
 * coroutine from starting while one runs, the spinner is shown for its duration, and the panel is
 * hidden only after a successful delete.
 */
using System;
using System.Collections;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TeldaLin
{
  public class TrackDeleteDialog : MonoBehaviour
  {
    public PanelToggle panel;
    public GameObject loadingSpinner;
    public TextMeshProUGUI text;
    /// <summary>
    /// Set for the whole run of DeleteTrackAsync and checked by OnDelete so repeated clicks start
    /// only one delete.
    /// </summary>
    private bool removing;

    public void OnShown()
    {
      if (text != null)
      {
        if (EditorScene.instance.onlineTrackId > -1)
        {
          text.text = "Are you sure you want to delete \""+EditorScene.instance.trackName+"\" from the online database?\nThis will also remove all submitted times and ghosts and is irreversible!";
        }
        else
        {
          text.text = "Are you sure you want to delete \""+EditorScene.instance.trackName+"\" from the your drive?\nThis will operation is irreversible!";
        }
      }
    }

    public void OnHidden()
    { }

    private IEnumerator DeleteTrackAsync()
    {
      if (loadingSpinner != null)
        loadingSpinner.SetActive(true);
      removing = true;
      var success = false;
      if (EditorScene.instance.onlineTrackId > -1)
      {
        if (NetworkController.instance.IsLoggedIn())
        {
          var task = NetworkController.instance.DeleteTrack(EditorScene.instance.onlineTrackId);
          // Polls the task once per frame so the coroutine does not block the main thread while
          // the request runs.
          yield return new WaitUntil(() => task.IsCompleted);
          // Reading Result is safe here because the wait above ensures the task has completed.
          if (task.Result.success)
          {
            Debug.Log("DeleteTrackAsync DeleteTrack success!");
            success = true;
          }
          else
          {
            Debug.Log("DeleteTrackAsync DeleteTrack failed!");
            Message.ShowMessage("Error", "Try again later.");
          }
        }
        else
        {
          // When not logged in, nothing is sent and success stays false, so the dialog stays open.
          Message.ShowMessage("Error", "Try again later.");
        }
      }
      else
      {
        try
        {
          // Any exception from the delete is logged and reported, leaving success false and the
          // panel visible.
          System.IO.File.Delete(EditorScene.instance.trackPath);
          success = true;
        }
        catch (Exception ex)
        {
          Debug.LogError(ex);
          Message.ShowMessage("Error", "Could not delete track.");
        }
      }
      // Cleared on every path through the coroutine so a later OnDelete can run again.
      removing = false;
      if (loadingSpinner != null)
        loadingSpinner.SetActive(false);
      if (success)
        panel.Hide();
    }

    public void OnDelete()
    {
      if (removing)
        return;
      StartCoroutine(DeleteTrackAsync());
    }
  }
}
