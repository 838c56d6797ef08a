/*
 * Collects per-client race results and shows them as a ranked list. UpdateResult stores or
 * overwrites one client's data keyed by clientId but does not redraw. UpdateView destroys the
 * existing rows, ranks clients through SortResults into mPosToClientIdMap, and builds one row per
 * position from even or odd prefabs. Show and Hide toggle the panel and both wipe all stored
 * results.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TeldaLin
{
    /// <summary>
    /// Text fields of one result row, filled by UpdateView.
    /// </summary>
    public class NetworkResultEntry : MonoBehaviour
    {
        public TMPro.TextMeshProUGUI posText;
        public TMPro.TextMeshProUGUI nickText;
        public TMPro.TextMeshProUGUI timeText;
        public TMPro.TextMeshProUGUI lap1TimeText;
        public TMPro.TextMeshProUGUI lap2TimeText;
        public TMPro.TextMeshProUGUI lap3TimeText;
    }

    public class NeworkResultData
    {
        public string nickName = "";
        public List<double> lapTimes = new();
        /// <summary>
        /// A value of -1 marks a client without a race time; UpdateView shows "-" for any value of
        /// 0 or less.
        /// </summary>
        public double raceTime = -1;
    }
    
    public class NetworkResults : MonoBehaviour
    {
        /// <summary>
        /// Results keyed by client id; mPosToClientIdMap maps a 0-based position to a key of this
        /// dictionary.
        /// </summary>
        public Dictionary<uint, NeworkResultData> mNetworkResultDatas = new();
        public Dictionary<int, uint> mPosToClientIdMap = new();

        public GameObject panel;
        public NetworkResultEntry entryEvenPrefab;
        public NetworkResultEntry entryOddPrefab;        
        public GameObject contentList;

        private void Start()
        {
            Clear();
        }

        public void Show()
        {
            panel.SetActive(true);
            Clear();
        }

        public void Hide()
        {
            panel.SetActive(false);
            Clear();            
        }

        public void Clear()
        {
            // Replaces both maps, so every stored result is dropped.
            mPosToClientIdMap = new Dictionary<int, uint>();
            mNetworkResultDatas = new Dictionary<uint, NeworkResultData>();
            
            ClearScrollRect();
            UpdateView();
        }
        
        public void UpdateResult(NetworkQuad nq)
        {
            // Inserts or overwrites the entry only; the view stays as it is until UpdateView runs.
            if (mNetworkResultDatas.ContainsKey(nq.clientId))
            {
                mNetworkResultDatas[nq.clientId].nickName = nq.nickName;
                mNetworkResultDatas[nq.clientId].raceTime = nq.raceTime;
                mNetworkResultDatas[nq.clientId].lapTimes = nq.lapTimes;
            }
            else
            {
                NeworkResultData newResult = new();
                newResult.nickName = nq.nickName;
                newResult.raceTime = nq.raceTime;
                newResult.lapTimes = nq.lapTimes;
                mNetworkResultDatas[nq.clientId] = newResult;
            }
        }

        public void UpdateView()
        {
            ClearScrollRect();
            
            SortResults();

            foreach (int pos in mPosToClientIdMap.Keys)
            {
                uint clientId = mPosToClientIdMap[pos];
                NeworkResultData result = mNetworkResultDatas[clientId];
                
                // Rows alternate prefabs by position: position 0 uses the even prefab, position 1
                // the odd one, and so on.
                NetworkResultEntry resultEntry = Instantiate(pos % 2 == 0? entryEvenPrefab : entryOddPrefab, contentList.transform);
                resultEntry.posText.text = FormatPos(pos);
                resultEntry.nickText.text = FormatNick(result.nickName);
                if (result.raceTime > 0)
                {
                    resultEntry.timeText.text = TimeToString(result.raceTime);
                }
                else
                {
                    resultEntry.timeText.text = "-";
                }
                
                // Only the first three lap times have fields; missing laps show "-".
                if (result.lapTimes.Count > 0)
                {
                    resultEntry.lap1TimeText.text = "1." + TimeToString(result.lapTimes[0]);
                }
                else
                {
                    resultEntry.lap1TimeText.text = "1. -";
                }
                
                if (result.lapTimes.Count > 1)
                {
                    resultEntry.lap2TimeText.text = "2." +TimeToString(result.lapTimes[1]);
                }
                else
                {
                    resultEntry.lap2TimeText.text = "2. -";
                }
                
                if (result.lapTimes.Count > 2)
                {
                    resultEntry.lap3TimeText.text = "3." +TimeToString(result.lapTimes[2]);
                }
                else
                {
                    resultEntry.lap3TimeText.text = "3. -";
                }
            }
        }
        
        public void SortResults()
        {
            // For example, 3 laps totalling 95 s score -30000 + 95 = -29905, and 2 laps totalling
            // 60 s score -19940, so more laps rank first. Within the same lap count, a lower total
            // ranks first. raceTime plays no part in the ranking. OrderBy is stable, so tied
            // clients keep their key order.
            List<uint> sortedKeys = mNetworkResultDatas.Keys.OrderBy(key =>
            {
                var value = mNetworkResultDatas[key];

                // Primary: number of laps (higher is better)
                int lapScore = -value.lapTimes.Count * 10000;

                // Secondary: total lap time (lower is better)
                double timeScore = value.lapTimes.Sum();

                // Combine into a single sortable metric
                return lapScore + timeScore;
            }).ToList();
            
            // Positions are rebuilt from 0 to count - 1 on every sort.
            mPosToClientIdMap.Clear();
            for(int i = 0; i<sortedKeys.Count; i++)
            {
                mPosToClientIdMap[i] = sortedKeys[i];
            }
            
        }
        
        private string TimeToString(double timeInSec)
        {
            int minutes = (int)(timeInSec / 60);
            int seconds = (int)(timeInSec % 60);
            // Same format as the lap display, so 75.25 s formats as "01:15:250".
            int millis = (int)((timeInSec - ((int)timeInSec)) * 1000);

            return string.Format("{0:00}:{1:00}:{2:000}", minutes, seconds, millis);
        }
        
        private string FormatPos(int index)
        {
            // Position 0 is shown as "1.".
            return (index + 1).ToString() + ".";
        }
        
        private string FormatNick(string nick)
        {
            // A name longer than 10 characters is cut to 8 and gets "...". An 11-character name
            // therefore stays 11 characters long, and a 10-character name is kept as it is.
            if (nick.Length > 10)
            {
                return nick.Substring(0, 8) + "...";
            }
            else
            {
                return nick;
            }
        }
        
        private void ClearScrollRect()
        {
            foreach (Transform child in contentList.transform)
            {
                Destroy(child.gameObject);
            }
        }
    }
}
