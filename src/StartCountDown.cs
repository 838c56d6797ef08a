using UnityEngine;

namespace TeldaLin
{
    public class StartCountDown : MonoBehaviour
    {

        public GameObject startCountDown;
        public TMPro.TextMeshProUGUI startCountDownText;

        private string timeString = "";

        public void UpdateTime(double sec)
        {
            // Of the 3.9 s countdown, the last 0.9 s show "GO" and the 0.1 added before shows
            // 3, 2, 1 for a second each; for example, 2.4 s remaining shows "02".
            timeString = sec > 0.9 ? TimeToString(sec + 0.1) : "GO";
            // Writes the text only when it changes, so TextMeshPro does not rebuild its mesh every
            // frame.
            if (timeString != startCountDownText.text)
            {
                startCountDownText.text = timeString;
            }
        }
        
        public void CountDownStarted()
        {
            startCountDown.SetActive(true);
        }

        public void CountDownFinished()
        {
            startCountDown.SetActive(false);
        }

        private string TimeToString(double timeInSec)
        {
            // Seconds are taken modulo 60, so counts of 60 s or more wrap around.
            int seconds = (int)(timeInSec % 60);
            return string.Format("{0:00}", seconds);
        }
    }
}
