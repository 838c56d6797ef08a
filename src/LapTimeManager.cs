/*
 * Shows the running lap timer and adds one row per finished lap, each with its difference to the
 * best time stored for that lap index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TeldaLin
{
    public class LapTimeManager : MonoBehaviour
    {
        public LapTime currentLapTimeText;
        public GameObject lapTimePrefab;
        public GameObject lapTimeContent;
        /// <summary>
        /// Best time per lap index; -1 marks a lap with no time yet.
        /// </summary>
        private List<double> bestLapTimes = new List<double>();

        private string tempTimeString = "";
        private string oldTimeString = "";
        private double oldTime = 0;

        void Start()
        {
            ClearTimes();
        }

        public void UpdateTime(double time, bool forceUpdate = false)
        {
            tempTimeString = TimeToString(time);

            float diff = (float)(time - oldTime);

            // The display is refreshed only when the formatted text changes and the time moved
            // more than 0.1 s, or when forced. For example, a move from 12.34 to 12.40 (diff 0.06)
            // is not shown.
            if ((tempTimeString != oldTimeString && Mathf.Abs(diff) > 0.1) || forceUpdate)
            {
                currentLapTimeText.setTime(time, 0);
                oldTimeString = tempTimeString;
                oldTime = time;
            }
        }

        private string TimeToString(double timeInSec)
        {
            int minutes = (int)(timeInSec / 60);
            int seconds = (int)(timeInSec % 60);
            // Milliseconds come from the fractional part, so 75.25 s formats as "01:15:250".
            int millis = (int)((timeInSec - ((int)timeInSec)) * 1000);

            return string.Format("{0:00}:{1:00}:{2:000}", minutes, seconds, millis);
        }

        public void OnLapFinish(int lap, double time, double totalTime)
        {
            // Grows the list to lap + 1 entries so that index lap is valid below.
            EnsureBestLapTimesCount(lap + 1);

            LapTime lapTime = Instantiate(lapTimePrefab, lapTimeContent.transform).GetComponent<LapTime>();
            if (lapTime != null)
            {
                double diff = 0;
                // The first time recorded for a lap index shows a difference of 0.
                if (bestLapTimes[lap] > 0)
                {
                    diff = time - bestLapTimes[lap];
                }
                lapTime.setTime(time, diff);
            }

            // A time replaces the stored value when it is faster or when none was stored (-1).
            if (bestLapTimes[lap] > time || bestLapTimes[lap] < 0)
                bestLapTimes[lap] = time;
        }

        public void OnRaceFinish(double totalTime)
        {
            // Forced so the final total is shown even when it lies within 0.1 s of the last value
            // displayed.
            UpdateTime(totalTime, true);
        }

        public void ClearTimes()
        {
            foreach (Transform child in lapTimeContent.transform)
            {
                Destroy(child.gameObject);
            }

            currentLapTimeText.setTime(0, 0);
        }

        private void EnsureBestLapTimesCount(int maxLapTimes)
        {
            while (bestLapTimes.Count < maxLapTimes)
            {
                bestLapTimes.Add(-1);
            }
        }
    }
}
