using UnityEngine;
using System;
using System.Runtime.Serialization;

namespace TeldaLin
{
    [Serializable]
    public class MetaData : ISerializable
    {
        /// <summary>
        /// Sentinel meaning no file id was ever set. Both the field initializer and the default
        /// constructor use it.
        /// </summary>
        public const string GUID_NOT_FOUND = "MetaData_NoGUIDPresent";

        [SerializeField]
        private string _fileId = MetaData.GUID_NOT_FOUND;

        public string[] tags = new string[]{};

        // Implement ISerializable. Required for serialization to work
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_fileId", _fileId);
        }
        // Required for deserialization to work
        public MetaData(SerializationInfo info, StreamingContext context)
        {
            // The key must match the one written in GetObjectData.
            _fileId = (string)info.GetValue("_fileId", typeof(string));
        }
        // Default constructor. Not necessary, but good to have i guess
        public MetaData()
        {
            _fileId = MetaData.GUID_NOT_FOUND;
        }
        // Establish a name when creating the MetaData
        public MetaData(string id)
        {
            _fileId = id;
        }
        public string fileId { get { return _fileId; } }
        public void SetFileId(string id)
        {
            _fileId = id;
        }
    }
}
