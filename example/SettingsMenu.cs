// Host program: the settings part of the scenes: Configuration with what it drives (mixer, pipeline assets, volume profile, web radio), the speech object, the audio and graphics panels and the song panel.
using System;
using System.Globalization;
using System.Reflection;
using TeldaLin;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

namespace Example
{
    public static class SettingsMenu
    {
        // Configuration's settings on the "Configuration" object, and the speech object; both live on across scenes.
        public static Configuration Services(GameObject settings)
        {
            var configuration = settings.AddComponent<Configuration>();
            configuration.masterMixer = new AudioMixer();
            configuration.webRadio = new GameObject("WebRadio").AddComponent<WebRadioPlayer>();
            configuration.renderingPipelineLow = Pipeline("Low");
            configuration.renderingPipelineMedium = Pipeline("Medium");
            configuration.renderingPipelineHigh = Pipeline("High");
            configuration.volumeProfile = ScriptableObject.CreateInstance<VolumeProfile>();
            configuration.volumeProfile.Add<MotionBlur>();

            // RaceLogic finds it as the TTS singleton; the paths are under StreamingAssets (the espeak-ng data is not
            // shipped, so espeak-ng's own is used).
            var speech = new GameObject("TTS");
            var tts = speech.AddComponent<TTS>();
            Field(tts, "audioSource", speech.AddComponent<AudioSource>());
            Field(tts, "modelPath", "Piper/en_US.onnx");
            Field(tts, "espeakDataPath", "Piper/espeak-ng-data");
            return configuration;
        }

        // Renderer 0 holds the video-noise Blit that Configuration.SetVideoMaterial fills.
        static UniversalRenderPipelineAsset Pipeline(string name)
        {
            var renderer = ScriptableObject.CreateInstance<UniversalRendererData>();
            renderer.rendererFeatures.Add(ScriptableObject.CreateInstance<Cyan.Blit>());
            var asset = UniversalRenderPipelineAsset.Create(renderer);
            asset.name = name;
            return asset;
        }

        // The main menu's part: the Settings button and panel, the song panel.
        public static void Build(GameObject mainMenu)
        {
            GameObject panel = Kit.Panel("Settings");
            Kit.Button(mainMenu, "Settings", "Settings", () => panel.SetActive(true));
            Audio(panel);
            Graphics(panel);
            Kit.Back(panel);
            new GameObject("MenuFps").AddComponent<MenuFps>();

            GameObject song = Kit.Panel("SongInfo", true);
            var info = song.AddComponent<SongInfoPanel>();
            info.animator = song.AddComponent<Animator>();
            info.textArtist = Kit.Text(song, "Artist");
            info.textTitle = Kit.Text(song, "Title");
        }

        public static AudioSettingsMenu Audio(GameObject parent)
        {
            GameObject audio = Kit.Object("Audio", parent);
            var menu = audio.AddComponent<AudioSettingsMenu>();
            menu.masterSlider = Slider(audio, "Master", "Master volume");
            menu.quadSlider = Slider(audio, "Quad", "Quad volume");
            menu.ambientSlider = Slider(audio, "Ambient", "Ambient volume");
            menu.musicSlider = Slider(audio, "Music", "Music volume");
            menu.webRadioInputField = Kit.Input(audio, "WebRadio", "Web radio URL", menu.OnWebRadioUrlChanged);
            return menu;
        }

        public static GraphicsSettingsMenu Graphics(GameObject parent)
        {
            GameObject graphics = Kit.Object("Graphics", parent);
            var menu = graphics.AddComponent<GraphicsSettingsMenu>();
            // The menu casts the option index to the preset, so the options are the presets in their order.
            menu.PresetsDropdown = Kit.Dropdown(graphics, "Preset", Enum.GetNames(typeof(Configuration.GraphicsPreset)), _ => { });
            menu.FullscreenToggle = Toggle(graphics, "FullScreen", "Full screen");
            menu.VSyncToggle = Toggle(graphics, "VSync", "VSync");
            menu.MotionBlurToggle = Toggle(graphics, "MotionBlur", "Motion blur");
            return menu;
        }

        // The menus poll their controls; "Value" shows the control's state, as its handle or check mark would.
        static Slider Slider(GameObject parent, string name, string label)
        {
            TextMeshProUGUI value = null;
            Slider slider = Kit.Slider(parent, name, label, 0, 1, v => value.text = v.ToString("0.00", CultureInfo.InvariantCulture));
            value = Kit.Text(slider.gameObject, "Value", "0.00");
            return slider;
        }

        static Toggle Toggle(GameObject parent, string name, string label)
        {
            TextMeshProUGUI value = null;
            Toggle toggle = Kit.Toggle(parent, name, label, on => value.text = on ? "on" : "off");
            value = Kit.Text(toggle.gameObject, "Value", "off");
            return toggle;
        }

        // A private [SerializeField], as the scene file sets it.
        static void Field(object target, string name, object value) =>
            target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
    }
}
