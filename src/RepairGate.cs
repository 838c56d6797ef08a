/*
 * Detects a quad crossing a repair zone for RaceLogic. CheckPass casts a ray against this gate's
 * own mesh collider; on a hit within the given distance, it plays a randomly chosen pass sound and
 * returns true.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace TeldaLin
{
    [DisallowMultipleComponent]
    public class RepairGate : MonoBehaviour
    {
        public MeshCollider meshCollider;
        public GameObject icon;
        public List<AudioClip> passSounds = new List<AudioClip>();
        public AudioSource passAudioSource;
     

        Camera fpvCamera;
        private Vector3 iconPos = Vector3.zero;

        /// <summary>
        /// The icon position and the camera named FpvCamera are looked up once; the camera stays
        /// null if no such object is found.
        /// </summary>
        void Start()
        {
            iconPos = icon.transform.position;
            var camObj = GameObject.Find("FpvCamera");
            if (camObj != null)
            {
                fpvCamera = camObj.GetComponent<Camera>();
            }
        }

        void Update()
        {
        }

        /// <summary>
        /// Only this collider is tested, so other geometry cannot block the ray; without a collider
        /// it always returns false. A sound plays only when clips are listed.
        /// </summary>
        public bool CheckPass(Vector3 pos, Vector3 dir, float distance)
        {
            if (meshCollider != null)
            {
                Ray r = new Ray(pos, dir);
                RaycastHit hit;
                if (meshCollider.Raycast(r, out hit, distance))
                {
                    if (passSounds.Count > 0)
                    {
                        int idx = UnityEngine.Random.Range(0, passSounds.Count);
                        AudioClip clip = passSounds[idx];
                        passAudioSource.PlayOneShot(clip);
                    }
                    return true;
                }
            }
            return false;
        }
    }
}
