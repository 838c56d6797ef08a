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
            // Adds 1 so the label shows 3, 2, 1 instead of 2, 1, 0; for example, 2.4 s remaining
            // shows "03".
            timeString = TimeToString(sec + 1);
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
