/*
 * Marks the track piece where races begin. TrackLoader.PrepareRace places the quad at
 * startPosition's position and rotation and passes that transform to RaceLogic. Its data is
 * serializable but writes no values.
 */
using System;
using System.Runtime.Serialization;
using UnityEngine;

namespace TeldaLin
{
    [Serializable]
    public class TrackStartData : ISerializable
    {
        public TrackStartData()
        {
        }

        public TrackStartData(SerializationInfo info, StreamingContext context)
        {
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
        }
    }

    [DisallowMultipleComponent]
    public class TrackStart : MonoBehaviour
    {
        public TrackStartData data = new TrackStartData();
        public GameObject startPosition;

        void Start()
        {
        }

        void Update()
        {
        }
    }
}
