using UnityEngine;

namespace TeldaLin
{
    /// <summary>
    /// Plays the hit sound of a collision, louder for more damage.
    /// </summary>
    public class CollisionSoundEffect : MonoBehaviour
    {
        public AudioSource audioSource;
        // Damage that plays at full volume; 0.05 is a hard hit of a spinning prop.
        public float fullVolumeDamage = 0.05f;

        void Awake()
        {
            if (audioSource == null)
            {
                audioSource = GetComponent<AudioSource>();
            }
        }

        public void OnCollision(Collision collision, float damage)
        {
            if (audioSource == null || audioSource.clip == null || damage <= 0)
                return;

            audioSource.PlayOneShot(audioSource.clip, Mathf.Clamp01(damage / fullVolumeDamage));
        }
    }
}
