using UnityEngine;

namespace TeldaLin
{
    /// <summary>
    /// The placeable track elements: the prefabs under Resources/TrackElements, each carrying a
    /// MetaDataComponent with its own file id.
    /// </summary>
    public static class ResourceManager
    {
        const string TrackElementsPath = "TrackElements";

        public static T[] LoadAll<T>() where T : Object
        {
            return Resources.LoadAll<T>(TrackElementsPath);
        }

        /// <summary>
        /// The prefab whose file id is the one in metadata, else null. GUID_NOT_FOUND matches nothing.
        /// </summary>
        public static GameObject LoadPrefabWithMetadata(MetaData metadata)
        {
            if (metadata == null || metadata.fileId == MetaData.GUID_NOT_FOUND)
                return null;

            foreach (GameObject prefab in Resources.LoadAll<GameObject>(TrackElementsPath))
            {
                MetaDataComponent component = prefab.GetComponent<MetaDataComponent>();
                if (component != null && component.GetFileId() == metadata.fileId)
                    return prefab;
            }
            return null;
        }
    }
}
