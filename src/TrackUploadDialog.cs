/*
 * Checks the track name held by EditorScene, then serialises the level through
 * EditorScene.SaveLevel, and uploads it through NetworkController when the level is valid. The
 * upload runs in a coroutine with a loading spinner. Every failure is reported through
 * Message.ShowMessage. The panel closes only after a successful upload, and the uploading flag
 * stops OnUpload from starting a second upload while one is still running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Newtonsoft.Json;
using System.Text.RegularExpressions;

namespace TeldaLin
{
    public class TrackUploadDialog : MonoBehaviour
    {
        public PanelToggle panel;
        public GameObject loadingSpinner;

        private bool uploading = false;

        public void OnShown()
        {
        }

        public void OnHidden()
        {
        }

        /// <summary>
        /// Started by OnUpload with the current track name, scene id and the JSON produced by
        /// SaveLevel.
        /// </summary>
        IEnumerator UploadTrackAsync(string name, int sceneId, string trackJson)
        {
            if (loadingSpinner != null)
            {
                loadingSpinner.SetActive(true);
            }

            uploading = true;
            bool success = false;

            if (NetworkController.instance.IsLoggedIn())
            {
                var task = NetworkController.instance.AddTrack(name, sceneId, trackJson);

                // WaitUntil checks the task once per frame, so the main thread is never blocked
                // and reading Result afterwards returns at once.
                yield return new WaitUntil(() => task.IsCompleted);

                var result = task.Result;

                if (result.success)
                {
                    Debug.Log("UploadTrackAsync AddTrack success!");
                    success = true;
                }
                else
                {
                    Debug.Log("UploadTrackAsync AddTrack failed!");
                    // Only a duplicate name gets its own message; every other failure reason
                    // shares the generic one.
                    if (result.reason == WebApi.API_REASON.TRACK_ALREADY_EXISTS)
                    {
                        Message.ShowMessage("Error", "Track with this name already exists. Choose a different name.");
                    }
                    else
                    {
                        Message.ShowMessage("Error", "Try again later.");
                    }
                }
            }
            else
            {
                Message.ShowMessage("Error", "Login first!");
            }
            // Reset on every path, including the not-logged-in case, so the user can press upload
            // again.
            uploading = false;
            if (loadingSpinner != null)
            {
                loadingSpinner.SetActive(false);
            }
            // On failure the dialog stays open with the entered name, so the user can correct it
            // and retry.
            if (success)
            {
                panel.Hide();
            }
        }

        public void OnUpload()
        {
            if (uploading)
            {
                return;
            }
            // Example: "abc_1" (5 characters) is rejected here, while "abc_12" reaches the pattern
            // check.
            if (EditorScene.instance.trackName.Length < 6)
            {
                Message.ShowMessage("Error", "Track name too short.");
                return;
            }
            var regex = "^[A-Za-z0-9_.-]+$";
            // The pattern accepts only letters, digits, underscore, dot and hyphen. The 250 ms
            // timeout limits how long the match may run.
            if (!Regex.IsMatch(EditorScene.instance.trackName, regex, RegexOptions.IgnoreCase, System.TimeSpan.FromMilliseconds(250)))
            {
                Message.ShowMessage("Error", "Only alphanummeric characters \"-\" \"_\" and \".\" are allowed.");
                return;
            }
            if (EditorScene.instance.trackName != "")
            {
                string trackJson = "";
                // SaveLevel fills trackJson through the ref parameter and returns a status; the
                // upload starts only when that status is Valid.
                TrackStatus status = EditorScene.SaveLevel(ref trackJson);
                switch (status)
                {
                    case TrackStatus.Valid:
                        {
                            StartCoroutine(UploadTrackAsync(EditorScene.instance.trackName, EditorScene.instance.sceneId, trackJson));
                            break;
                        }
                    case TrackStatus.MissingStart:
                        {
                            Message.ShowMessage("Error", "Start block is missing. Please add a start block first.");
                            break;
                        }
                    case TrackStatus.MissingGate:
                        {
                            Message.ShowMessage("Error", "Not enough gates placed. The track needs at least 2 gates.");
                            break;
                        }
                    case TrackStatus.InvalidGateOrder:
                        {
                            Message.ShowMessage("Error", "Gate order invalid. Check the gate order. Each gate needs a unique id.");
                            break;
                        }
                    case TrackStatus.MissingSuccessfulPass:
                        {
                            Message.ShowMessage("Error", "Validate your track by flying through all gates.");
                            break;
                        }
                    case TrackStatus.Error:
                        {
                            Message.ShowMessage("Error", "No idea what happened. Destroy your machine now!");
                            break;
                        }
                    // Any other status shows no message and does not upload.
                    default:
                        {
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Stores every change straight into EditorScene, so OnUpload always reads the latest name.
        /// </summary>
        public void OnTrackNameChanged(string name)
        {
            EditorScene.instance.trackName = name;
            Debug.Log("OnTrackNameChanged " + name);
        }
    }
}
