/*
 * Records and replays quad flights as a list of timed samples. GhostRecorder adds one GhostSample
 * per addSample call, copying the transform pose, eight RC channels, four motor RPMs, four
 * propeller damage values and the camera angle. GhostReplayer receives a Ghost through Setup and
 * advances replayTime every frame while running. It finds the sample pair around that time and
 * writes interpolated pose, RPM and damage values into its public fields. The forward-only search
 * requires samples in ascending time order, and the replay stops itself once no pair surrounds the
 * current time.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TeldaLin
{
    [System.Serializable]
    public class GhostOrientation
    {
        /// <summary>
        /// Quaternion components copied field by field from the transform's rotation.
        /// </summary>
        public float x, y, z, w;
    }

    [System.Serializable]
    public class GhostPosition
    {
        public float x, y, z;
    }

    [System.Serializable]
    public class GhostPropellerData
    {
        public float p1dmg;
        public float p2dmg;
        public float p3dmg;
        public float p4dmg;
    }

    [System.Serializable]
    public class GhostMotorData
    {
        public float m1rpm;
        public float m2rpm;
        public float m3rpm;
        public float m4rpm;
    }

    [System.Serializable]
    public class GhostRcData
    {
        public float rc0;
        public float rc1;
        public float rc2;
        public float rc3;
        public float rc4;
        public float rc5;
        public float rc6;
        public float rc7;
    }

    [System.Serializable]
    public class GhostSample
    {
        /// <summary>
        /// Compared with GhostReplayer.replayTime, which starts at 0 and grows by Time.deltaTime,
        /// so replay reads it as seconds from the start.
        /// </summary>
        public double time;
        public GhostEvent ghostEvent;
        public GhostOrientation orientation = new GhostOrientation();
        public GhostPosition position = new GhostPosition();
        /// <summary>
        /// Recorded, but GhostReplayer does not read rcData or camAngle.
        /// </summary>
        public GhostRcData rcData = new GhostRcData();
        public GhostMotorData motorData = new GhostMotorData();
        public GhostPropellerData propellerData = new GhostPropellerData();
        public float camAngle;
    }

    [System.Serializable]
    public class Ghost
    {
        public int trackId;
        public int quadId;
        public List<GhostSample> samples = new List<GhostSample>();
    }


    public class GhostRecorder
    {
        private Ghost ghost;
        /// <summary>
        /// Replaced by a new instance on every addSample; the list stores references, so reusing
        /// one object would make every entry the same sample.
        /// </summary>
        private GhostSample tempSample = new GhostSample();

        public GhostRecorder(int trackId, int quadId)
        {
            ghost = new Ghost();
            ghost.trackId = trackId;
            ghost.quadId = quadId;
        }

        /// <summary>
        /// quad.inputInstance.values must have at least eight entries, with indexes 0 to 7 becoming
        /// rc0 to rc7. time is stored as given, so callers must pass increasing times for replay to
        /// work.
        /// </summary>
        public void addSample(double time, Transform quadTrans, ref Quad quad, GhostEvent ghostEvent = GhostEvent.None)
        {
            tempSample = new GhostSample();

            tempSample.time = time;
            tempSample.ghostEvent = ghostEvent;

            tempSample.orientation.x = quadTrans.rotation.x;
            tempSample.orientation.y = quadTrans.rotation.y;
            tempSample.orientation.z = quadTrans.rotation.z;
            tempSample.orientation.w = quadTrans.rotation.w;

            tempSample.position.x = quadTrans.position.x;
            tempSample.position.y = quadTrans.position.y;
            tempSample.position.z = quadTrans.position.z;

            tempSample.rcData.rc0 = quad.inputInstance.values[0];
            tempSample.rcData.rc1 = quad.inputInstance.values[1];
            tempSample.rcData.rc2 = quad.inputInstance.values[2];
            tempSample.rcData.rc3 = quad.inputInstance.values[3];
            tempSample.rcData.rc4 = quad.inputInstance.values[4];
            tempSample.rcData.rc5 = quad.inputInstance.values[5];
            tempSample.rcData.rc6 = quad.inputInstance.values[6];
            tempSample.rcData.rc7 = quad.inputInstance.values[7];

            tempSample.motorData.m1rpm = quad.motor1.currentRpm;
            tempSample.motorData.m2rpm = quad.motor2.currentRpm;
            tempSample.motorData.m3rpm = quad.motor3.currentRpm;
            tempSample.motorData.m4rpm = quad.motor4.currentRpm;

            tempSample.propellerData.p1dmg = quad.prop1.damage;
            tempSample.propellerData.p2dmg = quad.prop2.damage;
            tempSample.propellerData.p3dmg = quad.prop3.damage;
            tempSample.propellerData.p4dmg = quad.prop4.damage;

            tempSample.camAngle = quad.preferences.cameraAngle;

            ghost.samples.Add(tempSample);
        }

        /// <summary>
        /// Empties the list in place, which also empties any Ghost from this recorder that was
        /// already handed to a replayer.
        /// </summary>
        public void clear()
        {
            ghost.samples.Clear();
        }

        /// <summary>
        /// Returns a reference to the field itself, so the caller shares the live sample list and
        /// can replace this recorder's ghost by assigning through it.
        /// </summary>
        public ref Ghost GetGhostRef()
        {
            return ref ghost;
        }
    }

    public class GhostReplayer : MonoBehaviour
    {
        /// <summary>
        /// Interpolated outputs; this class only computes them and does not move its own transform.
        /// </summary>
        public Vector3 replayPosition = Vector3.zero;
        public Quaternion replayRotation = Quaternion.identity;

        private bool running = false;
        /// <summary>
        /// Seconds since replay start; Stop resets it, and Pause freezes it.
        /// </summary>
        private double replayTime;

        private Ghost replayGhost;

        /// <summary>
        /// Lower index of the sample pair in use; GetSampleIndex searches only forward from it.
        /// </summary>
        private int currentSampleIndex;

        private Vector3 posA = Vector3.zero;
        private Vector3 posB = Vector3.zero;

        private Quaternion quatA = Quaternion.identity;
        private Quaternion quatB = Quaternion.identity;

        public float motor1Rpm;
        public float motor2Rpm;
        public float motor3Rpm;
        public float motor4Rpm;

        public float prop1Dmg;
        public float prop2Dmg;
        public float prop3Dmg;
        public float prop4Dmg;

        public bool IsRunning() { return running; }

        /// <summary>
        /// Stops and rewinds first; the Ghost is kept by reference, so samples its recorder adds
        /// later become part of the replay.
        /// </summary>
        public void Setup(ref Ghost ghost)
        {
            Stop();
            replayGhost = ghost;
        }

        /// <summary>
        /// Resumes from the current replayTime; with no ghost set, it does nothing.
        /// </summary>
        public void Play()
        {
            if (replayGhost != null)
                running = true;
        }

        public void Pause()
        {
            running = false;
        }

        public void Stop()
        {
            replayTime = 0.0;
            currentSampleIndex = 0;
            running = false;
        }

        private void Update()
        {
            if (running)
            {
                // The index is found and the pose applied before time advances, so the first frame
                // after Play shows time 0.
                currentSampleIndex = GetSampleIndex();
                ApplyInterpolatedGhostSample();
                replayTime += Time.deltaTime;
            }
        }

        /// <summary>
        /// Linear remap; for example, 1.25 between 1.0 and 1.5 maps to 0.5 on 0 to 1.
        /// </summary>
        float Map(float value, float min1, float max1, float min2, float max2)
        {
            return min2 + (value - min1) * (max2 - min2) / (max1 - min1);
        }

        private void ApplyInterpolatedGhostSample()
        {
            // Needs at least two samples; with fewer, no output changes.
            if (currentSampleIndex < replayGhost.samples.Count-1)
            {
                // Get next samples
                GhostSample ghostSampleA = replayGhost.samples[currentSampleIndex];
                GhostSample ghostSampleB = replayGhost.samples[currentSampleIndex + 1];

                // Map to 0 .. 1
                float t = Map((float)replayTime, (float)ghostSampleA.time, (float)ghostSampleB.time, 0f, 1f);

                // Interpolate position and rotation
                posA.x = ghostSampleA.position.x;
                posA.y = ghostSampleA.position.y;
                posA.z = ghostSampleA.position.z;

                posB.x = ghostSampleB.position.x;
                posB.y = ghostSampleB.position.y;
                posB.z = ghostSampleB.position.z;

                quatA.x = ghostSampleA.orientation.x;
                quatA.y = ghostSampleA.orientation.y;
                quatA.z = ghostSampleA.orientation.z;
                quatA.w = ghostSampleA.orientation.w;

                quatB.x = ghostSampleB.orientation.x;
                quatB.y = ghostSampleB.orientation.y;
                quatB.z = ghostSampleB.orientation.z;
                quatB.w = ghostSampleB.orientation.w;

                // Lerp and Slerp clamp t to 0 to 1, so on the frame where time passes the last
                // sample the outputs hold sample B's values.
                replayPosition = Vector3.Lerp(posA, posB, t);
                replayRotation = Quaternion.Slerp(quatA, quatB, t);

                motor1Rpm = Mathf.Lerp(ghostSampleA.motorData.m1rpm, ghostSampleB.motorData.m1rpm, t);
                motor2Rpm = Mathf.Lerp(ghostSampleA.motorData.m2rpm, ghostSampleB.motorData.m2rpm, t);
                motor3Rpm = Mathf.Lerp(ghostSampleA.motorData.m3rpm, ghostSampleB.motorData.m3rpm, t);
                motor4Rpm = Mathf.Lerp(ghostSampleA.motorData.m4rpm, ghostSampleB.motorData.m4rpm, t);

                prop1Dmg = Mathf.Lerp(ghostSampleA.propellerData.p1dmg, ghostSampleB.propellerData.p1dmg, t);
                prop2Dmg = Mathf.Lerp(ghostSampleA.propellerData.p2dmg, ghostSampleB.propellerData.p2dmg, t);
                prop3Dmg = Mathf.Lerp(ghostSampleA.propellerData.p3dmg, ghostSampleB.propellerData.p3dmg, t);
                prop4Dmg = Mathf.Lerp(ghostSampleA.propellerData.p4dmg, ghostSampleB.propellerData.p4dmg, t);
            }
        }

        /// <summary>
        /// Scans forward for the pair where A.time &lt;= replayTime &lt; B.time. With times 0, 0.1
        /// and 0.2, a replayTime of 0.15 gives index 1. At 0.2 or later nothing matches, so replay
        /// stops and the previous index is kept.
        /// </summary>
        private int GetSampleIndex()
        {
            int index = currentSampleIndex;
            bool foundIndex = false;
            // find pair of samples corresponding to currentTimestamp
            for (int i = currentSampleIndex; i < replayGhost.samples.Count-1; i++)
            {
                GhostSample sampleA = replayGhost.samples[i];
                GhostSample sampleB = replayGhost.samples[i + 1];

                if (sampleA.time <= replayTime && replayTime < sampleB.time)
                {
                    // set new index
                    index = i;
                    foundIndex = true;
                    break;
                }
            }

            if (!foundIndex)
            {
                // Also stops when replayTime is earlier than the first sample's time, since no
                // pair can then match.
                running = false;
            }

            return index;
        }
    }
}
