/*
 * Drives the main menu. Each mode button clears the shared TrackLoader state, sets a scene mode
 * and opens the next panel. The selection steps then run quad, scene and track in that order, and
 * each step is checked against TrackLoader fields before going on. Joining a multiplayer room
 * skips scene and track selection and loads right after the quad is chosen; hosting first requires
 * a room name. A failed check shows a message on the error panel instead of moving on.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TeldaLin
{
    /// <summary>
    /// Display data for a quad choice; its name is written into the labels of a quad button.
    /// </summary>
    public class QuadData
    {
        public string name = "";
    }

    public class MainMenuController : MonoBehaviour
    {
        public GameObject MainMenu;
        public GameObject localSubMenu;
        public GameObject onlineSubMenu;
        public GameObject onlineSubMenuMultiplayerHost;
        public GameObject onlineSubMenuMultiplayerJoin;
        public GameObject editorSubMenu;
        public GameObject quadSelectionMenu;
        public GameObject sceneSelectionMenu;
        public GameObject trackSelectionMenu;
        public PanelToggle errorPanel;
        public TextMeshProUGUI errorMessageText;

        // main menu navigation

        public void OnMainMenu()
        {
            MainMenu.SetActive(true);
        }

        /// <summary>
        /// Hides only the three sub-menus; the host, join and selection panels keep their state.
        /// </summary>
        void HideAll()
        {
            localSubMenu.SetActive(false);
            onlineSubMenu.SetActive(false);
            editorSubMenu.SetActive(false);
        }

        public void OnLocal()
        {
            Debug.Log("OnLocal");
            HideAll();
            localSubMenu.SetActive(true);
        }

        public void OnLocalTimeAttack()
        {
            Debug.Log("OnLocalTimeAttack");
            // Clear comes before SetMode because Clear resets the mode to None. Both calls are
            // ignored while TrackLoader is loading.
            TrackLoader.instance.Clear();
            TrackLoader.instance.SetMode(SceneMode.LocalTimeRace);
            quadSelectionMenu.SetActive(true);
        }

        public void OnOnline()
        {
            Debug.Log("OnOnline");
            HideAll();

            onlineSubMenu.SetActive(true);
        }

        public void OnOnlineTimeAttack()
        {
            Debug.Log("OnOnlineTimeAttack");
            TrackLoader.instance.Clear();
            TrackLoader.instance.SetMode(SceneMode.OnlineTimeRace);
            quadSelectionMenu.SetActive(true);
        }

        public void OnOnlineMultiplayerHostRace()
        {
            Debug.Log("OnOnlineMultiplayerHostRace");
            TrackLoader.instance.Clear();
            TrackLoader.instance.SetMode(SceneMode.MultiPlayerRaceHost);
            onlineSubMenuMultiplayerHost.SetActive(true);
        }

        public void OnOnlineMultiplayerHostRaceOk()
        {
            // A room needs a name of at least four characters before the quad panel opens.
            if (!VerifyMultiplayerHost())
                return;
            Debug.Log("OnOnlineMultiplayerHostRaceOk");
            quadSelectionMenu.SetActive(true);
        }

        public void OnOnlineMultiplayerJoinRace()
        {
            // show available race rooms and enter join room information
            Debug.Log("OnOnlineMultiplayerJoinRace");
            TrackLoader.instance.Clear();
            TrackLoader.instance.SetMode(SceneMode.MultiPlayerRaceJoin);
            onlineSubMenuMultiplayerJoin.SetActive(true);
        }

        /// <summary>
        /// Confirming a join goes straight to quad selection, with no check here.
        /// </summary>
        public void OnOnlineMultiplayerJoinRaceOk()
        {
            Debug.Log("OnOnlineMultiplayerJoinRaceOk");
            quadSelectionMenu.SetActive(true);
        }

        public void OnEditor()
        {
            Debug.Log("OnEditor");
            HideAll();
            TrackLoader.instance.Clear();
            TrackLoader.instance.SetMode(SceneMode.Editor);
            editorSubMenu.SetActive(true);
        }

        public void OnQuadSelection()
        {
            Debug.Log("OnQuadSelection");
            if (VerifyQuadSelection())
            {
                // For a join no scene or track is chosen in this menu; the load starts with
                // whatever TrackLoader holds.
                if (TrackLoader.instance.sceneMode == SceneMode.MultiPlayerRaceJoin)
                {
                    TrackLoader.instance.Load();
                }
                else
                {
                    sceneSelectionMenu.SetActive(true);
                }
            }
        }

        public void OnSceneSelection()
        {
            Debug.Log("OnSceneSelection");
            if (VerifySceneSelection())
            {
                trackSelectionMenu.SetActive(true);
            }
        }

        public void OnTrackSelection()
        {
            Debug.Log("OnTrackSelection");
            if (VerifyTrackSelection())
            {
                TrackLoader.instance.Load();
            }
        }

        /// <summary>
        /// Writes straight through to TrackLoader, which drops the change while a load is running.
        /// </summary>
        public void OnRoomNameChanged(string name)
        {
            TrackLoader.instance.SetRoomName(name);
        }

        public void OnRoomPasswordChanged(string pw)
        {
            TrackLoader.instance.SetRoomPassword(pw);
        }

        public void OnExit()
        {
            Application.Quit();
        }

        /// <summary>
        /// An empty string means no quad config has been chosen yet.
        /// </summary>
        bool VerifyQuadSelection()
        {
            if (TrackLoader.instance.quadConfigToLoad == "")
            {
                ShowError("Select a quad copter configuration!");
                return false;
            }

            return true;
        }

        bool VerifySceneSelection()
        {
            // -1 is the unset scene id that TrackLoader.Clear restores.
            if (TrackLoader.instance.sceneIdToLoad == -1)
            {
                ShowError("Select a scene!");
                return false;
            }

            return true;
        }

        bool VerifyTrackSelection()
        {
            if (TrackLoader.instance.trackNameToLoad == "")
            {
                ShowError("Select a track!");
                return false;
            }

            return true;
        }

        bool VerifyMultiplayerHost()
        {
            // Length counts characters, so "abc" fails and "abcd" passes.
            if (TrackLoader.instance.roomName.Length < 4)
            {
                ShowError("Room name is too short. Enter at least 4 characters!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// A new error overwrites the text of any message already shown.
        /// </summary>
        public void ShowError(string message)
        {
            errorMessageText.text = message;
            errorPanel.Show();
        }
    }
}
