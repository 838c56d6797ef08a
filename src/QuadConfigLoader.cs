using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace TeldaLin
{
    /// <summary>
    /// Holds every quad config by name: the built-in ones from Assets/Config/Quads.json, then the
    /// user's files in persistentDataPath/config/quad/ (one JSON per quad, named by
    /// QuadConfig.GetFileName), which add quads or replace built-in ones of the same name.
    /// Lives on the GameObject named "Configuration".
    /// </summary>
    public class QuadConfigLoader : MonoBehaviour
    {
        [Serializable]
        class BuiltInQuad
        {
            // -1 when the quad may not race online.
            public int onlineId = -1;
            public QuadConfig config;
        }

        [Serializable]
        class BuiltInQuads
        {
            public List<BuiltInQuad> quads = new List<BuiltInQuad>();
        }

        public SerializableDict<string, QuadConfig> quadConfigs = new SerializableDict<string, QuadConfig>
        {
            entries = new List<SerializableDict<string, QuadConfig>.KeyValueEntry>()
        };

        readonly Dictionary<string, int> onlineIds = new Dictionary<string, int>();
        bool initialized;

        string BuiltInFile => Path.Combine(Application.dataPath, "Config", "Quads.json");
        string UserDir => Application.persistentDataPath + "/config/quad/";

        /// <summary>
        /// Loads the built-in and the user configs on the first call; later calls keep them.
        /// </summary>
        public void Init()
        {
            if (initialized)
                return;

            BuiltInQuads builtIn = JsonUtility.FromJson<BuiltInQuads>(File.ReadAllText(BuiltInFile));
            foreach (BuiltInQuad quad in builtIn.quads)
            {
                Set(quad.config);
                onlineIds[quad.config.name] = quad.onlineId;
            }
            initialized = true;

            LoadUserConfigs();
        }

        public QuadConfig GetQuadConfig(string name)
        {
            Init();
            int i = quadConfigs.IndexOfKey(name);
            return i >= 0 ? quadConfigs.entries[i].value : null;
        }

        /// <summary>
        /// The id the online services know the quad by; only built-in quads have one.
        /// </summary>
        public int GetOnlineQuadConfigId(string name)
        {
            Init();
            return name != null && onlineIds.TryGetValue(name, out int id) ? id : -1;
        }

        /// <summary>
        /// Writes every config to the user's folder, where the user can edit it.
        /// </summary>
        public void WriteConfigs()
        {
            Init();
            Directory.CreateDirectory(UserDir);
            foreach (var entry in quadConfigs.entries)
            {
                File.WriteAllText(UserDir + entry.value.GetFileName() + ".json", JsonUtility.ToJson(entry.value, true));
            }
        }

        /// <summary>
        /// Reads the user's config files; a file that does not parse is skipped with a warning.
        /// </summary>
        public void LoadUserConfigs()
        {
            if (!Directory.Exists(UserDir))
                return;

            string[] files = Directory.GetFiles(UserDir, "*.json");
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files)
            {
                try
                {
                    QuadConfig config = JsonUtility.FromJson<QuadConfig>(File.ReadAllText(file));
                    if (config != null && !string.IsNullOrEmpty(config.name))
                        Set(config);
                }
                catch (Exception e)
                {
                    Debug.LogWarning("Quad config " + file + " not loaded: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Applies the current configs to the live quads, each by the name of the config it flies.
        /// </summary>
        public void UpdateQuad()
        {
            foreach (Quad quad in FindObjectsOfType<Quad>())
            {
                if (quad.config == null)
                    continue;

                QuadConfig config = GetQuadConfig(quad.config.name);
                if (config != null)
                    quad.ReloadConfig(config);
            }
        }

        // Replaces in place, so the list keeps its order.
        void Set(QuadConfig config)
        {
            int i = quadConfigs.IndexOfKey(config.name);
            if (i >= 0)
                quadConfigs.entries[i].value = config;
            else
                quadConfigs.entries.Add(new SerializableDict<string, QuadConfig>.KeyValueEntry(config.name, config));
        }
    }
}
