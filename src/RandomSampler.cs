/*
 * Plays one randomly chosen clip from an inspector-filled list through an AudioSource. Start
 * resolves the AudioSource and calls LoadAudioClips, which only logs a warning, so the clips come
 * from the serialized list.
 */
using System;
using System.Collections.Generic;
using NAudio.Midi;
using UnityEngine;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;

namespace TeldaLin
{
    public class RandomSampler : MonoBehaviour
    {
        public AudioSource audioSource;
        public List<AudioClip> audioClips = new List<AudioClip>();
        public string audioClipDirectory = "Assets/AudioClips";

        void Start()
        {
            // Without an AudioSource assigned in the inspector, the one on this game object is
            // used; it is null if none is attached.
            if (audioSource == null)
                audioSource = GetComponent<AudioSource>();
            LoadAudioClips();
        }

        /// <summary>
        /// ContextMenu makes this runnable from the component's inspector menu.
        /// </summary>
        [ContextMenu("load samples")]
        void LoadAudioClips()
        {
            Debug.LogWarning("Audio clips must be loaded via AssetDatabase in the Editor.");
        }

        public void PlayRandomSound()
        {
            if (audioClips.Count > 0)
            {
                // The integer overload excludes the maximum, so with 3 clips the index is 0, 1 or
                // 2.
                int randomIndex = UnityEngine.Random.Range(0, audioClips.Count);
                // PlayOneShot layers the clip over whatever the source is already playing instead
                // of replacing its clip.
                audioSource.PlayOneShot(audioClips[randomIndex]);
            }
            else
            {
                Debug.LogWarning("No audio clips available to play.");
            }
        }
    }
}
