/*
 * One leaderboard row, or the load-more row. Its buttons call the public methods here, which pass
 * the row's ghost id to delegates that LeaderBoard assigns.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TeldaLin
{
    public class LeaderBoardEntry : MonoBehaviour
    {
        public delegate void OnReplayGhostSelect(int ghostId);
        public delegate void OnRaceOponentSelect(int ghostId);
        public delegate void OnLoadMoreSelect();
        /// <summary>
        /// -1 means no ghost, and the replay and race buttons then do nothing.
        /// </summary>
        public int ghostId = -1;

        public TextMeshProUGUI posText;
        public TextMeshProUGUI nickText;
        public TextMeshProUGUI timeText;
        public TextMeshProUGUI lap1TimeText;
        public TextMeshProUGUI lap2TimeText;
        public TextMeshProUGUI lap3TimeText;

        public OnReplayGhostSelect OnReplayGhostSelected;
        public OnRaceOponentSelect OnRaceOpponentSelected;
        public OnLoadMoreSelect OnLoadMoreSelected;

        public void OnReplayGhost()
        {
            if (OnReplayGhostSelected != null && ghostId > -1)
                OnReplayGhostSelected(ghostId);
        }

        public void OnRaceOpponent()
        {
            if (OnRaceOpponentSelected != null && ghostId > -1)
                OnRaceOpponentSelected(ghostId);
        }

        /// <summary>
        /// Load-more skips the ghostId check, since AddContent never gives that row an id.
        /// </summary>
        public void OnLoadMore()
        {
            if (OnLoadMoreSelected != null)
            {
                Debug.Log("OnLoadMore");
                OnLoadMoreSelected();
            }
        }
    }
}
