using UnityEngine;

namespace TeldaLin
{
    /// <summary>
    /// Plays the beeper sound while the firmware's beeper is on.
    /// </summary>
    public class Beeper : MonoBehaviour
    {
        public AudioSource audioSource;

        void Awake()
        {
            if (audioSource == null)
            {
                audioSource = GetComponent<AudioSource>();
            }
        }

        /// <summary>
        /// Called every frame with the current beeper state.
        /// </summary>
        public void Beep(bool on)
        {
            if (audioSource == null)
                return;

            if (on && !audioSource.isPlaying)
            {
                audioSource.Play();
            }
            else if (!on && audioSource.isPlaying)
            {
                audioSource.Stop();
            }
        }
    }
}
