/*
 * Gives a track gate a serializable id and a pass check. The gate's icon shows only while
 * RaceLogic expects this gate next, or always in the editor. CheckPass reports whether a movement
 * segment crossed the gate's collider in its forward direction, and plays the pass sound when it
 * did.
 */
using System;
using System.Runtime.Serialization;
using UnityEngine;

namespace TeldaLin
{
    [Serializable]
    public class TrackGateData : ISerializable
    {
        public int gateId = 0;

        public TrackGateData()
        {
        }

        public TrackGateData(SerializationInfo info, StreamingContext context)
        {
            // This key must match the one GetObjectData writes.
            gateId = info.GetInt32("gateId");
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("gateId", gateId);
        }
    }

    [DisallowMultipleComponent]
    public class TrackGate : MonoBehaviour
    {
        public TrackGateData data = new TrackGateData();
        public MeshRenderer gatePassRenderer;
        public MeshCollider meshCollider;
        public GameObject icon;
        public AudioSource passAudioSource;
        public bool inEditor = false;

        Vector3 iconPos = Vector3.zero;

        void Start()
        {
            if (icon != null)
                iconPos = icon.transform.position;
            // The mode is read once, at Start, so it must be set before the gate is created.
            inEditor = TrackLoader.instance.sceneMode == SceneMode.Editor;
            gatePassRenderer.enabled = inEditor;
        }

        void Update()
        {
            // Only show track gate on icon that is up next
            bool isNextGate = RaceLogic.instance.currentGateId == data.gateId || inEditor;
            if (icon != null)
                icon.SetActive(isNextGate);
        }

        public bool CheckPass(Vector3 pos, Vector3 dir, float distance)
        {
            if (meshCollider != null)
            {
                // Ray normalizes dir, so distance is in world units whatever dir's length.
                Ray ray = new Ray(pos, dir);
                if (meshCollider.Raycast(ray, out RaycastHit hitInfo, distance))
                {
                    // direction of pass is towards the back side of the gate's collider
                    if (Vector3.Dot(dir, meshCollider.transform.rotation * Vector3.forward) > 0.0f)
                    {
                        // A crossing against the gate's forward direction gets no sound and
                        // returns false.
                        passAudioSource.Play();
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
