/*
 * Keeps the user's audio and graphics settings in a JSON file under Application.persistentDataPath
 * and applies them to the audio mixer, web radio player, screen, frame rate and render pipeline.
 * Start loads the file once, applies both groups and sets init. OnDisable, only after init,
 * records the window size and writes the file back. The two Update methods read config as it
 * currently stands, so changes to config take effect only when one of them is called.
 * SetVideoMaterial uses reflection to place a material into the Cyan.Blit renderer features of all
 * three pipeline assets.
 */
using System.Collections.Generic;
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Audio;

namespace TeldaLin
{
    public class Configuration : MonoBehaviourSingleton<Configuration>
    {
        /// <summary>
        /// Saved in the JSON as its integer value; UpdateGraphicsConfig maps each preset to one of
        /// the three pipeline assets.
        /// </summary>
        public enum GraphicsPreset
        {
            LOW,
            MEDIUM,
            HIGH,
        }

        /// <summary>
        /// Root object written to and read from the config file; the nested classes need
        /// [Serializable] so that JsonUtility includes them.
        /// </summary>
        [Serializable]
        public class Config
        {
            public AudioConfig audio = new AudioConfig();
            public GraphicsConfig graphics = new GraphicsConfig();
        }

        [Serializable]
        public class AudioConfig
        {
            /// <summary>
            /// Linear levels converted by AudioLevelToDB, where 0 becomes -80 dB and 1 becomes -0.8
            /// dB.
            /// </summary>
            public float MasterVolume = 1f;
            public float QuadVolume = 1f;
            public float AmbientVolume = 1f;
            public float MusicVolume = 0.5f;
            public string WebRadioUrl = "https://ice4.somafm.com/thetrip-128-mp3";
        }

        [Serializable]
        public class GraphicsConfig
        {
            public bool FullScreen = false;
            public bool VSync = false;
            public bool MotionBlur = true;
            /// <summary>
            /// Windowed size; it is overwritten with the live window size when switching to full
            /// screen or on disable, because dragging can resize the window.
            /// </summary>
            public int WindowWidth = 800;
            public int WindowHeight = 600;
            public int FpsLimit = 144;

            public GraphicsPreset GfxPreset = GraphicsPreset.HIGH;
        }

        /// <summary>
        /// Relative name, resolved under Application.persistentDataPath by GetFilePath.
        /// </summary>
        public string fileName = "config.json";
        public Config config = new Config();

        public AudioMixer masterMixer;
        public WebRadioPlayer webRadio;
        public RenderPipelineAsset renderingPipelineLow;
        public RenderPipelineAsset renderingPipelineMedium;
        public RenderPipelineAsset renderingPipelineHigh;
        public VolumeProfile volumeProfile;
        public QuadConfigLoader quadConfigLoader;

        /// <summary>
        /// Set once Start has loaded and applied the file; it guards against both a second load in
        /// Start and a store in OnDisable.
        /// </summary>
        private bool init = false;

        public override bool dontDestroyOnLoad { get { return true; } }

        private void Start()
        {
            if (!init)
            {
                Load();

                // Keeps this object, and with it the loaded config, alive across scene loads.
                DontDestroyOnLoad(this);

                UpdateAudioConfig();
                UpdateGraphicsConfig();

                init = true;
            }
        }

        private void OnDisable()
        {
            // Without this check, disabling before Start ran would write the default config over
            // the saved file.
            if(!init)   return;

            // Update Screen Size as this can be changed by dragging the window so the
            // config can only be updated when switching some settings
            if (!Screen.fullScreen)
            {
                config.graphics.WindowWidth = Screen.width;
                config.graphics.WindowHeight = Screen.height;
            }

            Store();
        }

        public void UpdateAudioConfig()
        {
            // These are names of exposed parameters on masterMixer; SetFloat has no effect for a
            // name the mixer does not expose.
            masterMixer.SetFloat("MasterVol", AudioLevelToDB(config.audio.MasterVolume));
            masterMixer.SetFloat("QuadVol", AudioLevelToDB(config.audio.QuadVolume));
            masterMixer.SetFloat("AmbientVol", AudioLevelToDB(config.audio.AmbientVolume));
            masterMixer.SetFloat("MusicVol", AudioLevelToDB(config.audio.MusicVolume));
            // The URL is assigned only when it differs, so reapplying unchanged settings does not
            // go through the player's Url setter.
            if (webRadio.Url != config.audio.WebRadioUrl)
                webRadio.Url = config.audio.WebRadioUrl;
            webRadio.Volume = config.audio.MusicVolume; // SFX volume is applied separatly via mixer
        }

        public void UpdateGraphicsConfig()
        {
            if (config.graphics.FullScreen)
            {
                // Captures the windowed size before switching, so a later windowed apply restores
                // that size rather than the full-screen size.
                if (!Screen.fullScreen)
                {
                    // Update Screen Size as this can be changed by dragging the window 
                    config.graphics.WindowWidth = Screen.width;
                    config.graphics.WindowHeight = Screen.height;
                }

                // Full screen always uses the main display's native resolution, not the stored
                // window size.
                Screen.SetResolution(Screen.mainWindowDisplayInfo.width,
                                     Screen.mainWindowDisplayInfo.height,
                                     true);
            }
            else
            {
                Screen.SetResolution(config.graphics.WindowWidth,
                                     config.graphics.WindowHeight,
                                     false);
            }

            // With VSync, the target follows the display refresh rate truncated to an int, so
            // 59.94 Hz gives 59; without VSync, FpsLimit is the target.
            Application.targetFrameRate = config.graphics.VSync ? (int)Screen.mainWindowDisplayInfo.refreshRate.value : config.graphics.FpsLimit;

            // When vSyncCount is nonzero, Unity ignores targetFrameRate on most platforms, so the
            // value above matters mainly with VSync off.
            QualitySettings.vSyncCount = config.graphics.VSync ? 1 : 0;

            switch (config.graphics.GfxPreset)
            {
                case GraphicsPreset.LOW:
                    QualitySettings.renderPipeline = renderingPipelineLow;
                    break;
                case GraphicsPreset.MEDIUM:
                    QualitySettings.renderPipeline = renderingPipelineMedium;
                    break;
                case GraphicsPreset.HIGH:
                    QualitySettings.renderPipeline = renderingPipelineHigh;
                    break;
                // Reached only by integers outside the enum, such as a hand-edited file, which
                // fall back to the medium pipeline.
                default:
                    QualitySettings.renderPipeline = renderingPipelineMedium;
                    break;
            }

            // Matches by component name, so every component in the profile named exactly
            // MotionBlur is switched on or off.
            foreach (VolumeComponent effect in volumeProfile.components)
            {
                if (effect.name == "MotionBlur")
                {
                    effect.active = config.graphics.MotionBlur;
                }
            }
        }

        /// <summary>
        /// This function uses reflection to the access some some private variables
        /// I would say this is not a clean solution but it works.
        /// </summary>
        private void SetVideoMaterialToRenderPipeline(Material material, UnityEngine.Rendering.RenderPipelineAsset pipeline)
        {
            // This works only for UniversalRenderPipelineAsset pipelines and touches only the
            // renderer at index 0; the feature list comes from a non-public property.
            UnityEngine.Rendering.Universal.ScriptableRenderer renderer = (pipeline as UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset).GetRenderer(0);
            System.Type rendererType = typeof(UnityEngine.Rendering.Universal.ScriptableRenderer);
            var rendererFeatures = rendererType.GetProperty("rendererFeatures", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

            List<UnityEngine.Rendering.Universal.ScriptableRendererFeature> rendererFeaturesCast = rendererFeatures.GetValue(renderer) as List<UnityEngine.Rendering.Universal.ScriptableRendererFeature>;

            foreach (var feature in rendererFeaturesCast)
            {
                // Exact type comparison, so subclasses of Cyan.Blit are skipped.
                if (feature.GetType() == typeof(Cyan.Blit))
                {
                    // The material is written to both the pass and the feature settings so the two
                    // hold the same material.
                    Debug.Log("Setting Blit material...");

                    (feature as Cyan.Blit).blitPass.blitMaterial = material;
                    (feature as Cyan.Blit).settings.blitMaterial = material;
                }
            }
        }

        /// <summary>
        /// Applies the material to all three pipeline assets, so it stays in place whichever preset
        /// is selected later.
        /// </summary>
        public void SetVideoMaterial(Material material)
        {
            SetVideoMaterialToRenderPipeline(material, renderingPipelineLow);
            SetVideoMaterialToRenderPipeline(material, renderingPipelineMedium);
            SetVideoMaterialToRenderPipeline(material, renderingPipelineHigh);
        }

        public string SaveToJson()
        {
            // The second argument, true, pretty-prints the JSON.
            return JsonUtility.ToJson(config, true);
        }

        public void LoadFromJson(string json)
        {
            // ReadFromFile returns null for a missing file; in that case the current config, the
            // defaults on a first run, is kept.
            if (json == null)
            {
                Debug.Log("Configuration::LoadFromJson json input is null");
                return;
            }
            // Replaces config with a new object rather than merging into the current one.
            config = JsonUtility.FromJson<Config>(json);
        }

        public void Load()
        {
            LoadFromJson(ReadFromFile(fileName));
            Debug.Log("Configuration.Load: loaded inputs");
        }

        public void Store()
        {
            WriteToFile(fileName, SaveToJson());
            Debug.Log("Configuration.Store: stored inputs");
        }

        private void WriteToFile(string fileName, string json)
        {
            string path = GetFilePath(fileName);
            Debug.Log("Configuration::WriteToFile: " + path);

            // FileMode.Create truncates an existing file; disposing the StreamWriter also closes
            // this stream.
            FileStream fileStream = new FileStream(path, FileMode.Create);
            using (StreamWriter writer = new StreamWriter(fileStream))
            {
                writer.Write(json);
            }
        }

        private string ReadFromFile(string fileName)
        {
            string path = GetFilePath(fileName);
            Debug.Log("Configuration::ReadFromFile: " + path);

            if (File.Exists(path))
            {
                using (StreamReader reader = new StreamReader(path))
                {
                    return reader.ReadToEnd();
                }
            }
            else
            {
                Debug.LogWarning("Configuration::ReadFromFile File not found");
                return null;
            }
        }

        private string GetFilePath(string fileName)
        {
            return Application.persistentDataPath + "/" + fileName;
        }

        /// <summary>
        /// Computes -80 * 10^(-2 * level): level 0 gives -80 dB, 0.5 gives -8 dB and 1 gives -0.8
        /// dB; levels above 1 approach 0 dB but never reach it.
        /// </summary>
        private float AudioLevelToDB(float level)
        {
            const float minDb = -80;
            const float maxDb = 40;

            return minDb * Mathf.Pow(10, minDb * level / maxDb);
        }
    }
}
