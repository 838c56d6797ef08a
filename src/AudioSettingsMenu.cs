/*
 * Keeps the audio settings in the shared Configuration singleton in step with four volume sliders
 * and a web radio text field. Start copies the stored values into the controls. Each Update first
 * checks whether a pending URL edit should be applied, then compares every slider with its stored
 * volume, writes back any that differ and calls UpdateAudioConfig once if anything changed. URL
 * edits reach the class through OnWebRadioUrlChanged, which only records the text and the time.
 * updateUrlTimeout applies the text later.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TeldaLin
{
    public class AudioSettingsMenu : MonoBehaviour
    {
        public Slider masterSlider;
        public Slider quadSlider;
        public Slider ambientSlider;
        public Slider musicSlider;
        public TMPro.TMP_InputField webRadioInputField;

        /// <summary>
        /// Latest URL text not yet applied; urlChanged marks it as pending and lastUrlUpdate holds
        /// the Time.timeAsDouble of the newest edit.
        /// </summary>
        private string webRadioUrl = "";
        private bool urlChanged = false;
        private double lastUrlUpdate = 0;
        /// <summary>
        /// Quiet period in seconds that must pass after the last edit before the URL is applied.
        /// </summary>
        private double urlUpdateTimeout = 1.0;

        void Start()
        {
            masterSlider.value = MonoBehaviourSingleton<Configuration>.instance.config.audio.MasterVolume;
            quadSlider.value = MonoBehaviourSingleton<Configuration>.instance.config.audio.QuadVolume;
            ambientSlider.value = MonoBehaviourSingleton<Configuration>.instance.config.audio.AmbientVolume;
            musicSlider.value = MonoBehaviourSingleton<Configuration>.instance.config.audio.MusicVolume;
            webRadioInputField.text = MonoBehaviourSingleton<Configuration>.instance.config.audio.WebRadioUrl;
        }
        
        private void updateUrlTimeout()
        {
            // Debounce: the URL is applied only once no edit has come in for more than
            // urlUpdateTimeout seconds, so typing does not reconfigure the audio on every
            // keystroke.
            if (urlChanged && lastUrlUpdate + urlUpdateTimeout < Time.timeAsDouble)
            {
                // An edit at 10.0 s is applied on the first frame after 11.0 s. A further edit at
                // 10.6 s restarts the wait, so the URL is applied after 11.6 s instead.
                MonoBehaviourSingleton<Configuration>.instance.config.audio.WebRadioUrl = webRadioUrl;
                MonoBehaviourSingleton<Configuration>.instance.UpdateAudioConfig();
                // Clearing the flag makes each pending edit apply only once.
                urlChanged = false;
                Debug.Log("updateUrlTimeout");
            }
        }

        /// <summary>
        /// Runs for each new text value and only records it. The configuration is untouched until
        /// updateUrlTimeout sees the quiet period pass.
        /// </summary>
        public void OnWebRadioUrlChanged(string url)
        {
            webRadioUrl = url;
            lastUrlUpdate = Time.timeAsDouble;
            urlChanged = true;
            
            Debug.Log("OnWebRadioUrlChanged");
        }

        void Update()
        {
            updateUrlTimeout();
            
            // Collecting changes in one flag means the slider checks call UpdateAudioConfig at
            // most once per frame, even if several sliders moved. A URL applied in the same frame
            // still makes its own call.
            bool needsConfigUpdate = false;

            if (MonoBehaviourSingleton<Configuration>.instance.config.audio.MasterVolume != masterSlider.value)
            {
                MonoBehaviourSingleton<Configuration>.instance.config.audio.MasterVolume = masterSlider.value;
                needsConfigUpdate = true;
            }

            if (MonoBehaviourSingleton<Configuration>.instance.config.audio.QuadVolume != quadSlider.value)
            {
                MonoBehaviourSingleton<Configuration>.instance.config.audio.QuadVolume = quadSlider.value;
                needsConfigUpdate = true;
            }

            if (MonoBehaviourSingleton<Configuration>.instance.config.audio.AmbientVolume != ambientSlider.value)
            {
                MonoBehaviourSingleton<Configuration>.instance.config.audio.AmbientVolume = ambientSlider.value;
                needsConfigUpdate = true;
            }
            
            if (MonoBehaviourSingleton<Configuration>.instance.config.audio.MusicVolume != musicSlider.value)
            {
                MonoBehaviourSingleton<Configuration>.instance.config.audio.MusicVolume = musicSlider.value;
                needsConfigUpdate = true;
            }

            if (needsConfigUpdate)
            {
                MonoBehaviourSingleton<Configuration>.instance.UpdateAudioConfig();
            }
        }
    }
}
