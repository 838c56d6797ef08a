/*
 * Defines the component that marks a track, with serializable data whose ISerializable members
 * write and read no values.
 */
using JetBrains.Annotations;
using System;
using System.Runtime.Serialization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.Serialization;

namespace TeldaLin
{
    [Serializable]
    public class TrackData : ISerializable
    {
        public TrackData()
        {
        }

        public TrackData(SerializationInfo info, StreamingContext context)
        {
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
        }
    }

    [DisallowMultipleComponent]
    public class Track : MonoBehaviour
    {
        /// <summary>
        /// Each Track starts with its own empty data object.
        /// </summary>
        public TrackData data = new TrackData();

        private void Start()
        {
        }

        private void Update()
        {
        }
    }
}
