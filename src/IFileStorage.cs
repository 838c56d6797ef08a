/*
 * A MonoBehaviour base that saves its own serializable fields as pretty-printed JSON in a file
 * under Application.persistentDataPath and loads them back into the same object. Enabling the
 * component loads and disabling it saves. Both Load and Save need a non-empty file name. A missing
 * file leaves the fields unchanged. JsonUtility works on the runtime object, so fields declared in
 * a subclass are included.
 */
using System.IO;
using UnityEngine;

namespace TeldaLin
{
    //persistent storage of files
    //example:
    //class MyStore : IFileStorage
    //{
    // public Data myData;
    // void Start()
    // {
    //     file = Application.dataPath + "/config.cfg";
    //     Load();
    // }
    // void OnDestroy()
    // {
    //     Save();
    // }
    //}

    public class IFileStorage : MonoBehaviour
    {
        /// <summary>
        /// Name relative to Application.persistentDataPath, not a full path; being public it is
        /// also written into the JSON, so a load can replace it with the stored value.
        /// </summary>
        public string file;

        /// <summary>
        /// On the first enable this runs before Start, so it only loads if file was already set,
        /// for example in the inspector.
        /// </summary>
        void OnEnable()
        {
            Load();
        }
        void OnDisable()
        {
            Save(); // not ok if app crashes :p
        }

        private string toJson()
        {
            // The true argument selects indented, human-readable output.
            return JsonUtility.ToJson(this, true);
        }
        private void fromJson(string json)
        {
            // Fields are overwritten on the existing instance because JsonUtility.FromJson cannot
            // create MonoBehaviours; fields missing from the JSON keep their current values.
            JsonUtility.FromJsonOverwrite(json, this);
        }

        public void Load()
        {
            if (file != null && file != "")
            {
                var r = ReadFromFile(file);
                // Null means the file does not exist; an existing empty file returns "" and still
                // reaches fromJson.
                if (r != null)
                    fromJson(r);
                else
                    Debug.LogWarning("IFileStorage::Load: read was empty");
            }
            else
            {
                Debug.LogWarning("IFileStorage::Load: no file specified");
            }
        }

        public void Save()
        {
            if (file != null && file != "")
            {
                var json = toJson();
                WriteToFile(file, json);
            }
            else
            {
                Debug.LogWarning("IFileStorage::Save: no file specified");
            }
        }

        private void WriteToFile(string fileName, string json)
        {
            var path = GetFilePath(fileName);
            Debug.Log("IFileStorage::WriteToFile: " + path);
            // FileMode.Create truncates an existing file or creates a new one; disposing the
            // StreamWriter at the end of the using also closes this stream.
            FileStream fileStream = new FileStream(path, FileMode.Create);

            using (StreamWriter writer = new StreamWriter(fileStream))
            {
                writer.Write(json);
            }
        }

        private string ReadFromFile(string fileName)
        {
            var path = GetFilePath(fileName);
            Debug.Log("IFileStorage::ReadFromFile: " + path);
            string content;
            if (File.Exists(path))
            {
                using (StreamReader reader = new StreamReader(path))
                {
                    content = reader.ReadToEnd();
                }
            }
            else
            {
                Debug.LogWarning("IFileStorage::ReadFromFile File not found");
                return null;
            }
            return content;
        }

        private string GetFilePath(string fileName)
        {
            // With file "config.cfg" this yields persistentDataPath + "/config.cfg".
            return Application.persistentDataPath + "/" + fileName;
        }
    }
}
