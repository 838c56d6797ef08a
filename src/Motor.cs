/*
 * Simulates one motor's sound and spin from an rpm value that other code sets each frame. Update
 * passes the rpm on to the propeller and, above 100 rpm, crossfades three audio sources (idle,
 * mid, high) by where the rpm falls within bands of soundMaxRmp. It raises their pitch with speed,
 * lowers it with propeller damage, and rotates the object. A phase accumulator drives a small
 * pitch wobble that grows with damage.
 */
using UnityEngine;

namespace TeldaLin
{
    public class Motor : MonoBehaviour
    {
        public Propeller prop;
        public float rotationDir = 1;

        public float temp = 0;

        public float currentRpm = 0;

        public AudioSource soundIdle;
        public AudioSource soundMid;
        public AudioSource soundHigh;

        public float soundMaxRmp = 30000;

        public float soundPitchFactor = 1.0f;

        public float maxIdleVolume = 0.25f;
        public float maxMidVolume = 0.25f;
        public float maxHighVolume = 0.25f;

        public float midPitchAdd = 0.44f;
        public float highPitchAdd = 0.25f;

        public float idleStart = 0.0f;
        public float idleEnd = 0.25f;

        public float midStart = 0.0f;
        public float midPeak = 0.5f;
        public float midEnd = 1f;

        public float highStart = 0.75f;
        public float highEnd = 1f;

        public bool isRunning = false;

        public float idleVolFactor = 0;
        public float midVolFactor = 0;
        public float highVolFactor = 0;

        public float maxDamagePitch = 0.66f;
        public float maxDamageOscPitch = 0.01f;
        public float phase = 0;

        public ParticleBurnedEffect burnedEffect;


        void OnEnable()
        {
            soundIdle.volume = 0;
            soundMid.volume = 0;
            soundHigh.volume = 0;
        }


        /// <summary>
        /// Advances the phase by 2π per revolution: at 6000 rpm (100 rev/s) and a 0.01 s frame it
        /// adds 2π and wraps once; the wobble uses Sin, so any whole turn left in phase has no
        /// audible effect.
        /// </summary>
        void updateMotorPhase()
        {
            float rotFreq = currentRpm / 60f;
            float omega = 2f * Mathf.PI;
            float dPhase = omega * Time.deltaTime * rotFreq;

            phase += dPhase;

            if (phase > omega)
            {
                phase -= omega;
            }
        }




        void Update()
        {
            // OnBurned is called on every frame while the temperature stays above 123, not only
            // once.
            if (temp > 123f)
            {
                burnedEffect.OnBurned();
            }


            updateMotorPhase();
            prop.rpm = currentRpm;

            // Below 100 rpm all three sources are muted, and the volume, pitch and spin updates
            // are skipped.
            if (currentRpm < 100)
            {
                soundIdle.volume = 0;
                soundMid.volume = 0;
                soundHigh.volume = 0;

                isRunning = false;
            }
            else
            {
                isRunning = true;
            }



            if (isRunning)
            {
                idleVolFactor = MapRpm(idleStart, idleEnd, false);
                midVolFactor = MapRpm(midStart, midPeak, true);
                float midPitchFactorA = MapRpm(midStart, midEnd, true);

                // Mid volume rises from 0 at midStart to 1 at midPeak and, past half of
                // soundMaxRmp, falls toward 0 at midEnd; with the defaults, 7500 rpm gives 0.25
                // and 22500 rpm gives 1 − 0.5 = 0.5. The switch is always at half of soundMaxRmp,
                // whatever midPeak is.
                if (currentRpm > soundMaxRmp / 2)
                {
                    midVolFactor = MapRpm(midPeak, midEnd, false);
                }

                highVolFactor = MapRpm(highStart, highEnd, true);


                soundIdle.volume = idleVolFactor * maxIdleVolume;
                soundMid.volume = midVolFactor * maxMidVolume;
                soundHigh.volume = highVolFactor * maxHighVolume;


                // Damaged Sound
                float osc = 1f + 0.5f * (1 + Mathf.Sin(phase)) * maxDamageOscPitch * prop.damage;

                // osc moves between 1 and 1 + maxDamageOscPitch·damage. At full damage and zero
                // speed factor the mid pitch is 1 − 0.66·(1..1.01), about 0.33–0.34, times
                // soundPitchFactor; at 26250 rpm with no damage the high pitch is 1 + 0.5·0.25 =
                // 1.125.
                soundMid.pitch = (1f + midPitchFactorA * midPitchAdd - prop.damage * maxDamagePitch * osc) * soundPitchFactor;
                soundHigh.pitch = (1f + highVolFactor * highPitchAdd - prop.damage * maxDamagePitch * osc) * soundPitchFactor;



                // Turns about local Y by half the rpm in degrees per second; rotationDir sets the
                // direction.
                gameObject.transform.Rotate(0f, Time.deltaTime * (currentRpm * 0.5f) * rotationDir, 0f);
            }
        }


        float Map(float value, float min1, float max1, float min2, float max2)
        {
            return min2 + (value - min1) * (max2 - min2) / (max1 - min1);
        }


        // linear factor [0,1]
        float MapRpm(float start, float end, bool ramp)
        {
            // The factor is the position of currentRpm between start·soundMaxRmp and
            // end·soundMaxRmp, clamped to 0..1; ramp returns it rising, otherwise 1 minus it
            // falling. Idle with the defaults: 3750 rpm in the 0–7500 band gives 0.5, so idle
            // volume is 1 − 0.5 = 0.5.
            float linearFactor = Mathf.Clamp(Map(currentRpm, soundMaxRmp * start, soundMaxRmp * end, 0.0f, 1.0f), 0, 1);

            // Below the band start the factor is forced to 0, so a falling (non-ramp) mapping
            // returns 1 there.
            if (currentRpm < soundMaxRmp * start)
            {
                linearFactor = 0;
            }

            if (!ramp)
            {
                return 1-linearFactor;
            }
            else
            {
                return linearFactor;
            }
        }
    }
}
