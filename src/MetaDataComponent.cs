using UnityEngine;

namespace TeldaLin
{
    /// <summary>
    /// Unity allows only one of these per GameObject.
    /// </summary>
    [DisallowMultipleComponent]
    public class MetaDataComponent : MonoBehaviour
    {
        // This is the information we will be saving to the meta data of the scene file
        public MetaData metadata = new MetaData();

        public bool UpdateFileId()
        {
            return false;
        }
        /// <summary>
        /// Returns GUID_NOT_FOUND until an id is set on metadata.
        /// </summary>
        public string GetFileId() { return metadata.fileId; }
    }
}
