/*
 * Displays a remote player's quadcopter from state messages received over the network. SetState
 * pushes each message into an interpolator, stamped with the local arrival time, and keeps a
 * smoothed measure of arrival lag. Update samples the interpolator that far in the past, plus a
 * fixed offset, and copies the interpolated motor rpms, position and rotation onto the quad. The
 * class also holds the player's id, nickname, lap times and race time for other code to read.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;



namespace TeldaLin
{
    public class NetworkQuad : MonoBehaviour
    {
        public Motor motor1;
        public Motor motor2;
        public Motor motor3;
        public Motor motor4;

        public Propeller prop1;
        public Propeller prop2;
        public Propeller prop3;
        public Propeller prop4;

        public uint clientId = 0;
        public string nickName = "";
        public List<double> lapTimes = new List<double>();
        /// <summary>
        /// −1 means no race time is set; ClearTimes puts this value back.
        /// </summary>
        public double raceTime = -1;

        [Header("Effects")]
        public ParticleGroundEffect particleEffect;
        public TrailRenderer trailRenderer;


        public float timeDiffToLastSample;
        public float smoothSampleTimeLag;

        public double currentTime;
        public double lastSampleTime;

        public int sampleOffset;

        private State mPrevState = new State();
        private State mCurrentState = new State();

        public float smoothnessFactor = 0.01f;
        public float staticOffset = 0.01f;


        private StateInterpolator stateInterpolator = new StateInterpolator(8);



        void Update()
        {
            particleEffect.running = (motor1.currentRpm > 1000 || motor2.currentRpm > 1000);

            try
            {

                currentTime = Time.timeAsDouble;
                // Samples behind the current time by the smoothed lag plus staticOffset; at t =
                // 10.000 with a 0.016 lag and a 0.01 offset it samples 9.974.
                lastSampleTime = currentTime - smoothSampleTimeLag - staticOffset;

                sampleOffset = stateInterpolator.Sample(lastSampleTime);



                motor1.currentRpm = stateInterpolator.mInterpolatedState.m1rpm;
                motor2.currentRpm = stateInterpolator.mInterpolatedState.m2rpm;
                motor3.currentRpm = stateInterpolator.mInterpolatedState.m3rpm;
                motor4.currentRpm = stateInterpolator.mInterpolatedState.m4rpm;

                gameObject.transform.position = stateInterpolator.mInterpolatedState.position;
                gameObject.transform.rotation = stateInterpolator.mInterpolatedState.rotation;
            }
            catch (System.Exception e)
            {
                // Any exception is logged, and the rest of this frame's updates are skipped.
                Debug.Log(e);
            }
        }


        public void SetState(StateMessage m) {
            stateInterpolator.Push(m, Time.timeAsDouble);

            timeDiffToLastSample = (float)stateInterpolator.GetStateLag(1, Time.timeAsDouble);
            // A smoothnessFactor of 0.01 moves the smoothed lag 1% toward each new measurement, so
            // one late packet barely shifts it.
            smoothSampleTimeLag = Mathf.Lerp(smoothSampleTimeLag, timeDiffToLastSample, smoothnessFactor);

            // Until the interpolator holds at least 3 states, the smoothed lag is reset to 0.016 s
            // on every push, so it starts from a fixed value.
            if (stateInterpolator.Count() < 3)
            {
                smoothSampleTimeLag = 0.016f;
            }
        }



        public void AddLapTime(double time)
        {
            lapTimes.Add(time);
        }

        public void SetRaceTime(double time)
        {
            raceTime = time;
        }


        public void ClearTimes()
        {
            lapTimes.Clear();
            raceTime = -1;
        }
    }
}
