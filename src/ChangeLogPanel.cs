/*
 * Shows a panel listing the server's releases that are newer than the running client.
 * ShowChangeLog stores the change log, clears earlier entries and rebuilds one entry per newer
 * release. It activates the panel only if at least one entry was built. Download opens the
 * download page, and HideChangeLog deactivates the panel.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

namespace TeldaLin
{
    public class ChangeLogPanel : MonoBehaviour
    {
        public GameObject changeLogPanel;
        public GameObject scrollContent;
        public GameObject viewPort;
        public ChangeLogEntry elementChangeLogPrefab;

        /// <summary>
        /// Last log passed to ShowChangeLog; UpdateContents reads its releases.
        /// </summary>
        private WebApi.ApiChangeLog changeLog;

        private string downloadUrl = "https://downloads.example/download";

        public void ShowChangeLog(WebApi.ApiChangeLog changeLog)
        {
            this.changeLog = changeLog;

            ClearScrollRect();
            // The single & evaluates both sides, so entries are rebuilt even without a panel; the
            // panel opens only when UpdateContents reports newer releases.
            if (changeLogPanel != null & UpdateContents())
            {
                changeLogPanel.SetActive(true);
            }
        }

        public void Download()
        {
            Application.OpenURL(downloadUrl);
        }


        public void HideChangeLog()
        {
            if (changeLogPanel != null)
            {
                changeLogPanel.SetActive(false);
            }
        }

        private void ClearScrollRect()
        {
            // Unity defers Destroy to the end of the frame, so children stay in place while this
            // loop walks them.
            foreach (Transform cld in scrollContent.transform)
            {
                Destroy(cld.gameObject);
            }
        }

        /// <summary>
        /// Expects exactly three dot-separated integers and compares major, then minor, then build
        /// against the client's Version. For a client at 1.2.3, "1.2.10" gives true, while "1.2.3"
        /// and "1.1.9" give false. "1.2" and "1.x.3" also give false because they don't parse.
        /// </summary>
        private bool isNewerThanCurrentGameClient(string version)
        {
            var items = version.Split(".");
            if (items.Length != 3) return false;
            int versionMajor = 0;
            int versionMinor = 0;
            int versionBuild = 0;
            if (!Int32.TryParse(items[0], out versionMajor)) return false;
            if (!Int32.TryParse(items[1], out versionMinor)) return false;
            if (!Int32.TryParse(items[2], out versionBuild)) return false;

            if (Version.major < versionMajor) return true;
            if (Version.major > versionMajor) return false;
            if (Version.minor < versionMinor) return true;
            if (Version.minor > versionMinor) return false;
            if (Version.build < versionBuild) return true;
            if (Version.build >= versionBuild) return false;

            return false;
        }

        private bool UpdateContents()
        {
            scrollContent.SetActive(false);
            int count = 0;
            foreach (var release in changeLog.releases)
            {
                if (isNewerThanCurrentGameClient(release.version))
                {
                    count++;
                    ChangeLogEntry element = Instantiate(elementChangeLogPrefab, scrollContent.transform);
                    element.titleText.text = release.version + " - " + release.date;
                    element.contentText.text = "";
                    foreach (var change in release.change)
                    {
                        // Each change ends with a newline, so changes "a" and "b" yield "a\nb\n".
                        element.contentText.text = element.contentText.text + change + "\n";
                    }
                }
            }
            scrollContent.SetActive(true);
            return (count > 0);
        }
    }

}
