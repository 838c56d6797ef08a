/*
 * Plays dust and grass particles under a vehicle that flies close to the ground. Every updateFreq
 * frames it casts a ray along the parent's local down axis up to maxDistance, turns the hit
 * distance into a closeness factor, and moves all three emitters to the last hit point, aligned to
 * the surface normal. Each emitter is then started or stopped from that factor, the running flag
 * set by the owning quad, and the tag of the ground that was hit.
 */
using UnityEngine;


namespace TeldaLin
{
    public class ParticleGroundEffect : MonoBehaviour
    {
        public GameObject parentObject;

        public ParticleSystem dustCloud;
        public ParticleSystem dustParticles;
        public ParticleSystem grasParticles;

        public float maxDistance = 1;
        public bool running = false;

        public Collider col;

        public int updateFreq = 1;

        private int cntr = 0;

        Vector3 lastHitPoint = Vector3.zero;
        Vector3 lastNormal = Vector3.up;


        void Start()
        {
            grasParticles.Stop();
            dustParticles.Stop();
            dustCloud.Stop();
        }


        void Update()
        {
            // With updateFreq 1 this runs every frame; with 3 it runs every third frame.
            cntr++;
            if (cntr < updateFreq) { return; }
            cntr = 0;


            // The bits of the constant are inverted, so the ray ignores those layers and hits all
            // others.
            int layerMask = 68;
            layerMask = ~layerMask;

            RaycastHit hit;
            bool rayHit = Physics.Raycast(parentObject.transform.position, parentObject.transform.rotation * Vector3.down, out hit, maxDistance, layerMask);
            float factor = 0;

            bool grasCollision = false;
            bool concreteCollision = false;
            if (rayHit)
            {
                grasCollision = hit.collider.tag == "GrasGround";
                concreteCollision = hit.collider.tag == "ConcreteGround";


                // factor is 1 at contact and 0 at maxDistance: a hit 0.4 away with maxDistance 1
                // gives 0.6. On a miss it stays 0, which stops every emitter below.
                factor = 1 - hit.distance / maxDistance;
                col = hit.collider;
                lastHitPoint = hit.point;
                lastNormal = hit.normal;
            }


            // On a miss, the previous hit point and normal are reused.
            grasParticles.transform.position = lastHitPoint;
            dustParticles.transform.position = lastHitPoint;
            dustCloud.transform.position = lastHitPoint;
            grasParticles.transform.rotation = Quaternion.FromToRotation(Vector3.up, lastNormal) * Quaternion.Euler(-90f, 0.0f, 0.0f);
            dustParticles.transform.rotation = Quaternion.FromToRotation(Vector3.up, lastNormal) * Quaternion.Euler(-90f, 0.0f, 0.0f);
            dustCloud.transform.rotation = Quaternion.FromToRotation(Vector3.up, lastNormal) * Quaternion.Euler(-90f, 0.0f, 0.0f);




            // Between 0.15 and 0.25, or above 0.25 over a non-grass tag, grass is neither started
            // nor stopped, so it keeps its current state; the gap between thresholds keeps it from
            // toggling near a single value.
            if (factor > 0.25f && running && grasParticles.isStopped && grasCollision)
            {
                grasParticles.Play();
            }
            else if (factor < 0.15f || !running)
            {
                grasParticles.Stop();
            }

            // Dust ignores the tag, so it plays over any surface the ray hits close enough.
            if (factor > 0.01f && running && dustParticles.isStopped)
            {
                dustParticles.Play();
            }
            else if (factor < 0.01f || !running)
            {
                dustParticles.Stop();
            }




            // The cloud needs factor above 0.51, which means within 0.49 of maxDistance, and a
            // grass or concrete tag; the bitwise | on two bools gives the same result as ||.
            if (factor > 0.51f && running && dustCloud.isStopped && (grasCollision | concreteCollision))
            {
                dustCloud.Play();
            }
            else if (factor < 0.51f || !running)
            {
                dustCloud.Stop();
            }




        }
    }
}
