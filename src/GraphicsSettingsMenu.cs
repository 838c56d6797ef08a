/*
 * Keeps the graphics settings in the shared Configuration singleton in step with a preset dropdown
 * and three toggles. Start copies the stored values into the controls. Each Update compares every
 * control with the stored value, writes back any that differ and calls UpdateGraphicsConfig once
 * if anything changed.
 */
using UnityEngine;
using UnityEngine.UI;



namespace TeldaLin
{
    public class GraphicsSettingsMenu : MonoBehaviour
    {
        public TMPro.TMP_Dropdown PresetsDropdown;
        public Toggle FullscreenToggle;
        public Toggle VSyncToggle;
        public Toggle MotionBlurToggle;

        void Start()
        {
            FullscreenToggle.isOn = MonoBehaviourSingleton<Configuration>.instance.config.graphics.FullScreen;
            VSyncToggle.isOn = MonoBehaviourSingleton<Configuration>.instance.config.graphics.VSync;
            MotionBlurToggle.isOn = MonoBehaviourSingleton<Configuration>.instance.config.graphics.MotionBlur;
            // The dropdown index is cast to and from Configuration.GraphicsPreset, so option i in
            // the dropdown must stand for the enum value i.
            PresetsDropdown.value = (int)MonoBehaviourSingleton<Configuration>.instance.config.graphics.GfxPreset;
        }

        void Update()
        {
            bool needsConfigUpdate = false;

            // Polled every frame rather than through change events, so any change to the dropdown
            // is picked up on the next Update.
            if (MonoBehaviourSingleton<Configuration>.instance.config.graphics.GfxPreset != (Configuration.GraphicsPreset)PresetsDropdown.value)
            {
                MonoBehaviourSingleton<Configuration>.instance.config.graphics.GfxPreset = (Configuration.GraphicsPreset)PresetsDropdown.value;
                needsConfigUpdate = true;
            }

            if (MonoBehaviourSingleton<Configuration>.instance.config.graphics.FullScreen != FullscreenToggle.isOn)
            {
                MonoBehaviourSingleton<Configuration>.instance.config.graphics.FullScreen = FullscreenToggle.isOn;
                needsConfigUpdate = true;
            }

            if (MonoBehaviourSingleton<Configuration>.instance.config.graphics.VSync != VSyncToggle.isOn)
            {
                MonoBehaviourSingleton<Configuration>.instance.config.graphics.VSync = VSyncToggle.isOn;
                needsConfigUpdate = true;
            }

            if (MonoBehaviourSingleton<Configuration>.instance.config.graphics.MotionBlur != MotionBlurToggle.isOn)
            {
                MonoBehaviourSingleton<Configuration>.instance.config.graphics.MotionBlur = MotionBlurToggle.isOn;
                needsConfigUpdate = true;
            }
            
            // A single call per frame covers any number of changed controls.
            if(needsConfigUpdate)
            {
                MonoBehaviourSingleton<Configuration>.instance.UpdateGraphicsConfig();
            }
        }
    }
}
