using System;
using TMPro;
using UnityEngine;

namespace TeldaLin
{
    /// <summary>
    /// A lap time label with the gap to the best time of that lap (empty when the gap is 0).
    /// </summary>
    public class LapTime : MonoBehaviour
    {
        public TextMeshProUGUI timeText;
        public TextMeshProUGUI diffText;

        public void setTime(double time, double diff)
        {
            if (timeText != null)
            {
                timeText.text = TimeToString(time);
            }

            if (diffText != null)
            {
                // A slower lap shows "+", a faster one "-".
                diffText.text = diff == 0 ? "" : (diff > 0 ? "+" : "-") + TimeToString(Math.Abs(diff));
            }
        }

        /// <summary>
        /// Minutes, seconds and milliseconds: 75.25 s gives "01:15:250", as LapTimeManager shows it.
        /// </summary>
        public static string TimeToString(double timeInSec)
        {
            int minutes = (int)(timeInSec / 60);
            int seconds = (int)(timeInSec % 60);
            int millis = (int)((timeInSec - ((int)timeInSec)) * 1000);

            return string.Format("{0:00}:{1:00}:{2:000}", minutes, seconds, millis);
        }
    }
}
