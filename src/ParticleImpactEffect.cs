/*
 * Plays impact particles at the first contact point of a collision. Propeller.OnCollision calls
 * OnImpact with the damage it added, and below 0.01 nothing plays. Dust always plays, and a second
 * effect is chosen by the collider tag: dirt for grass ground, rag for a gate rag.
 */
using UnityEngine;


namespace TeldaLin
{
    public class ParticleImpactEffect : MonoBehaviour
    {
        public ParticleSystem dustParticles;
        public ParticleSystem gateRagParticles;
        public ParticleSystem groundDirtParticles;

        void Start()
        {
            dustParticles.Stop();
            gateRagParticles.Stop();
            groundDirtParticles.Stop();
        }


        public void OnImpact(Collision collision, float impactDamage)
        {
            if (impactDamage < 0.01f) { return; }


            PlayEffect(dustParticles, collision.GetContact(0).normal, collision.GetContact(0).point);

            if (collision.collider.tag == "GrasGround")
            {
                PlayEffect(groundDirtParticles, collision.GetContact(0).normal, collision.GetContact(0).point);
            }
            else if (collision.collider.tag == "GateRag")
            {
                PlayEffect(gateRagParticles, collision.GetContact(0).normal, collision.GetContact(0).point);
            }

            
        }


        void PlayEffect(ParticleSystem particles, Vector3 normal, Vector3 position)
        {
            particles.transform.position = position;
            // FromToRotation turns world up onto the normal, and the −90° about X is applied
            // first, turning the emitter's forward axis onto up; together they point forward along
            // the normal.
            particles.transform.rotation = Quaternion.FromToRotation(Vector3.up, normal) * Quaternion.Euler(-90f, 0.0f, 0.0f);
            particles.Play();
        }
    }

}
