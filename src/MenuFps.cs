/*
 * Lowers the target frame rate to menuFps while this component is enabled and restores the
 * configured game limit when it is disabled, except during quit. With VSync on, both use the
 * display refresh rate.
 */
using UnityEngine;

namespace TeldaLin
{
    // Limits menu frame rate to save power
    public class MenuFps : MonoBehaviour
    {
        public int menuFps = 60;
        public double delay = 5.0;

        public bool running = true;

        /// <summary>
        /// Set on quit so OnDisable skips restoring the game frame rate.
        /// </summary>
        private bool terminated;


        void Start()
        {
            setMenuFrameRate();
        }

        void OnEnable()
        {
            setMenuFrameRate();
        }

        private void setMenuFrameRate()
        {
            Debug.Log("setMenuFrameRate");
            Application.targetFrameRate = Configuration.instance.config.graphics.VSync ? (int)Screen.mainWindowDisplayInfo.refreshRate.value : menuFps;
            return;
        }

        private void setGameFrameRate()
        {
            Debug.Log("setGameFrameRate");
            Application.targetFrameRate = Configuration.instance.config.graphics.VSync ? (int)Screen.mainWindowDisplayInfo.refreshRate.value : Configuration.instance.config.graphics.FpsLimit;
        }

        void OnApplicationQuit()
        {
            // Unity calls this before OnDisable when the application quits, so the flag is already
            // set when OnDisable runs.
            terminated = true;
        }

        void OnDisable()
        {
            if (!terminated)
            {
                setGameFrameRate();
            }
        }
    }
}
