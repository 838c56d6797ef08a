/*
 * Holds four smoke and spark particle systems, above and below. All four are stopped at Start and
 * all are started by OnBurned, which Motor calls on every frame while it is too hot.
 */
using UnityEngine;


namespace TeldaLin
{
    public class ParticleBurnedEffect : MonoBehaviour
    {
        public ParticleSystem smokeParticlesTop;
        public ParticleSystem sparksParticlesTop;
        public ParticleSystem smokeParticlesDown;
        public ParticleSystem sparksParticlesDown;


        void Start()
        {
            smokeParticlesTop.Stop();
            sparksParticlesTop.Stop();
            smokeParticlesDown.Stop();
            sparksParticlesDown.Stop();
        }


        public void OnBurned()
        {
            smokeParticlesTop.Play();
            sparksParticlesTop.Play();
            smokeParticlesDown.Play();
            sparksParticlesDown.Play();
        }
    }
}
