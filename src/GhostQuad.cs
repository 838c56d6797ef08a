/*
 * Drives a replayed quadcopter each frame from a GhostReplayer. While the replayer runs, it copies
 * the recorded position, rotation, four motor speeds and four propeller damage values onto this
 * object and its parts. When the replayer is stopped, all four motors are set to 0 rpm, which
 * mutes and stops them, and the transform stays where it was.
 */
using UnityEngine;



namespace TeldaLin
{
    public class GhostQuad : MonoBehaviour
    {
        public Motor motor1;
        public Motor motor2;
        public Motor motor3;
        public Motor motor4;

        public Propeller prop1;
        public Propeller prop2;
        public Propeller prop3;
        public Propeller prop4;

        public Ghost ghost;
        public GhostReplayer replayer;

        [Header("Effects")]
        public ParticleGroundEffect particleEffect;
        public TrailRenderer trailRenderer;

        void Update()
        {
            // This is checked before the replayer test, so on the frame a replay stops the effect
            // still sees the last replayed rpm; it turns off on the next frame, after the motors
            // were zeroed.
            particleEffect.running = (motor1.currentRpm > 1000 || motor2.currentRpm > 1000);

            if (!replayer.IsRunning())
            {
                motor1.currentRpm = 0;
                motor2.currentRpm = 0;
                motor3.currentRpm = 0;
                motor4.currentRpm = 0;

                return;
            }


            gameObject.transform.position = replayer.replayPosition;
            gameObject.transform.rotation = replayer.replayRotation;

            motor1.currentRpm = replayer.motor1Rpm;
            motor2.currentRpm = replayer.motor2Rpm;
            motor3.currentRpm = replayer.motor3Rpm;
            motor4.currentRpm = replayer.motor4Rpm;

            prop1.damage = replayer.prop1Dmg;
            prop2.damage = replayer.prop2Dmg;
            prop3.damage = replayer.prop3Dmg;
            prop4.damage = replayer.prop4Dmg;
        }


        /// <summary>
        /// Removes every trail point drawn so far.
        /// </summary>
        public void ResetTrail()
        {
            trailRenderer.Clear();
        }
    }
}
