/*
 * Shows a track's online leaderboard as a scrolling list of rows, fetched one page at a time. Open
 * resets to page zero and clears the list. It then starts a coroutine that waits on the network
 * request and hands a successful response to AddContent. AddContent appends the ranked rows and,
 * when the page came back full, a load-more row whose press fetches the next page. The board's two
 * selection delegates are passed on to each row, so a row click reaches whoever subscribed to the
 * board.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace TeldaLin
{
    public class LeaderBoard : MonoBehaviour
    {
        public delegate void OnReplayGhostSelect(int ghostId);
        public delegate void OnRaceOponentSelect(int ghostId);
        public LeaderBoardEntry entryEvenPrefab;
        public LeaderBoardEntry entryOddPrefab;
        public LeaderBoardEntry entryLoadMore;
        public GameObject contentList;
        public OnReplayGhostSelect OnReplayGhostSelected;
        public OnRaceOponentSelect OnRaceOpponentSelected;

        /// <summary>
        /// Rows per request, and also the count that decides whether another page may follow.
        /// </summary>
        public int limit = 100;
        /// <summary>
        /// Index of the last page that loaded successfully; AddContent numbers rows from it.
        /// </summary>
        public int page = 0;
        /// <summary>
        /// -1 means no track is open, and the coroutine then sends no request.
        /// </summary>
        public int onlineTrackId = -1;
        public GameObject loadMore = null;

        public void Open(int trackId)
        {
            // A request still pending for the last track or page is dropped, so its rows never
            // land in the new list.
            StopAllCoroutines();
            page = 0;
            onlineTrackId = trackId;
            ClearScrollRect();
            StartCoroutine(UpdateLeaderBoardDataAsync());
        }

        IEnumerator UpdateLeaderBoardDataAsync(int pageToLoad = 0)
        {
            if (onlineTrackId != -1 && NetworkController.instance.IsLoggedIn())
            {
                // The offset is pageToLoad * limit, so page 2 with limit 100 skips 200 rows and
                // asks for the next 100.
                var task = NetworkController.instance.GetTrackLeaderBoard(onlineTrackId, pageToLoad * limit, limit);
                yield return new WaitUntil(() => task.IsCompleted);
                WebApi.ApiTrackLeaderBoardResponse leaderBoard = task.Result;

                if (leaderBoard.success)
                {
                    Debug.Log("UpdateLeaderBoardDataAsync GetTrackLeaderBoard success!");
                    // page is set before AddContent because AddContent numbers rows from it. On
                    // failure page stays put, so the next load-more press asks for the same page
                    // again.
                    page = pageToLoad;
                    AddContent(leaderBoard);
                }
                else
                {
                    Debug.Log("UpdateLeaderBoardDataAsync GetTrackLeaderBoard failed!");
                }
            }
        }

        public void AddContent(WebApi.ApiTrackLeaderBoardResponse leaderBoard)
        {
            if (!leaderBoard.success)
                return;

            // The old load-more row is removed first, so the new rows follow the last ranked row
            // instead of the button.
            if (loadMore != null)
            {
                Destroy(loadMore);
                loadMore = null;
            }

            // This is the global rank index. Page 1 with limit 100 starts at 100, which is shown
            // as "101." and drawn with the even prefab since 100 % 2 is 0.
            int index = page * limit;
            foreach (WebApi.ApiRaceTime raceTime in leaderBoard.data.trackLeaderBoard)
            {
                LeaderBoardEntry entry = Instantiate((index % 2) == 0 ? entryEvenPrefab : entryOddPrefab, contentList.transform);
                // Each lambda reads the board's delegate field when the row is clicked, not when
                // the row is made.
                if (OnReplayGhostSelected != null)
                    entry.OnReplayGhostSelected = (int ghostId) => { OnReplayGhostSelected(ghostId); };
                if (OnRaceOpponentSelected != null)
                    entry.OnRaceOpponentSelected = (int ghostId) => { OnRaceOpponentSelected(ghostId); };
                entry.ghostId = raceTime.ghostId;
                entry.posText.text = FormatPos(index);
                entry.nickText.text = FormatNick(raceTime.nickName);
                entry.timeText.text = TimeToString(raceTime.time);
                entry.lap1TimeText.text = $"1.{TimeToString(raceTime.timeLap1)}";
                entry.lap2TimeText.text = $"2.{TimeToString(raceTime.timeLap2)}";
                entry.lap3TimeText.text = $"3.{TimeToString(raceTime.timeLap3)}";
                index++;
            }
            // A page shorter than limit is taken as the last one, so no load-more row is added.
            if (leaderBoard.data.trackLeaderBoard.Count == limit)
            {
                LeaderBoardEntry loadMoreEntry = Instantiate(entryLoadMore, contentList.transform);
                loadMoreEntry.OnLoadMoreSelected = () => { LoadMoreContent(); };
                loadMore = loadMoreEntry.gameObject;
            }
        }

        public void LoadMoreContent()
        {
            Debug.Log("LoadMoreContent");
            // A second press before the page arrives asks for the same page again instead of adding
            // it twice.
            StopAllCoroutines();
            StartCoroutine(UpdateLeaderBoardDataAsync(page + 1));
        }

        /// <summary>
        /// Formats seconds as minutes:seconds:milliseconds, so 83.5 gives 01:23:500; minutes are
        /// not capped at 59.
        /// </summary>
        string TimeToString(double timeInSec)
        {
            int minutes = (int)(timeInSec / 60);
            int seconds = (int)(timeInSec % 60);
            int milliseconds = (int)((timeInSec - (int)timeInSec) * 1000);
            return $"{minutes:00}:{seconds:00}:{milliseconds:000}";
        }

        string FormatPos(int index)
        {
            return (index + 1).ToString() + ".";
        }

        string FormatNick(string nick)
        {
            // Names over 20 characters are cut to 18 plus "...", giving 21 characters; a name of
            // exactly 20 is kept whole.
            if (nick.Length > 20)
                return nick.Substring(0, 18) + "...";
            return nick;
        }

        /// <summary>
        /// Unity's Destroy takes effect at the end of the frame, so the old rows still exist while
        /// this loop runs.
        /// </summary>
        void ClearScrollRect()
        {
            foreach (Transform child in contentList.transform)
            {
                Destroy(child.gameObject);
            }
        }
    }
}
