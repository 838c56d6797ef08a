/*
 * Buffers the most recent state messages and blends between them to give a smooth state at a given
 * local time. Push drops the oldest entries to stay within the buffer length and records the
 * difference between the local receive time and the message timestamp. That single offset, taken
 * from the latest push, maps every buffered timestamp onto the local clock. Sample looks for a
 * pair of neighboring states around the requested time and writes the blend into
 * mInterpolatedState, which callers read afterwards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TeldaLin
{
    public class StateInterpolator
    {
        /// <summary>
        /// Replaced by the constructor argument.
        /// </summary>
        private int mMaxStateBufferLength = 3;
        
        private List<State> mStateBuffer = new List<State>();
        /// <summary>
        /// Written by Sample; it keeps its last values when no pair matches.
        /// </summary>
        public State mInterpolatedState = new State();
        public double mLastStateSet = 0;
        /// <summary>
        /// Local time minus sender timestamp from the latest Push; for example, a state stamped 4.0
        /// pushed at local time 10.0 gives 6.0.
        /// </summary>
        public double mSimTimeDiff = 0;

        public StateInterpolator(int length)
        {
            mMaxStateBufferLength = length;
        }
        public int Count()
        {
            return mStateBuffer.Count;
        }

        // time given in seconds
        public void Push(StateMessage m, double time)
        {
            // remove old states.
            while (mStateBuffer.Count >= mMaxStateBufferLength)
            {
                // With a length of 3, the fourth push removes the oldest entry before adding, so
                // at most 3 states are kept.
                mStateBuffer.RemoveAt(0);
            }

            State state = new State();
            state.Set(m);

            mLastStateSet = time;
            mSimTimeDiff = mLastStateSet - state.timestampRecorded;

            mStateBuffer.Add(state);
        }

        // offset zero gets the last recieved state.
        public double GetStateLag( int offset, double time )
        {
            if(offset < mStateBuffer.Count)
            {
                State state = mStateBuffer[mStateBuffer.Count - 1 - offset];
                // Lag is the local time minus the state's mapped time: with an offset of 6.0, a
                // timestamp of 3.9 and a time of 10.05, the lag is 0.15.
                return time - (mSimTimeDiff + state.timestampRecorded);
            }
            return 0;
        }
        
        private State GetState(int offset)
        {
            if(offset < mStateBuffer.Count)
            {
                return mStateBuffer[mStateBuffer.Count - 1 - offset];
            }
            Debug.Log("GetState: offset out of bounds...");
            // An out-of-range offset returns the output state itself.
            return mInterpolatedState;
        }
        private float Map(float value, float min1, float max1, float min2, float max2)
        {
            // A linear remap; Map(9.95, 9.9, 10.0, 0, 1) is 0.5.
            return min2 + (value - min1) * (max2 - min2) / (max1 - min1);
        }
        // return the lower element on success.
        public int Sample(double time)
        {
            // Walks the pairs from newest backwards: at each i, stateLow is the newer state and
            // stateHigh the one just before it.
            for (int i = 0; i < mStateBuffer.Count - 1; i++)
            {
                State stateHigh = GetState(i + 1);
                State stateLow = GetState(i);
                
                double tHigh = (mSimTimeDiff + stateHigh.timestampRecorded);
                double tLow = (mSimTimeDiff + stateLow.timestampRecorded);

                // Worked case: an offset of 6.0 maps timestamps 3.8, 3.9 and 4.0 to 9.8, 9.9 and
                // 10.0. Sample(9.95) at i = 0 gives tHigh 9.9, tLow 10.0 and a blend of 0.5, and
                // returns 0.
                if (time > tHigh)
                {
                    // intepolate between these states.
                    float interpolationValue = 0.0f;
                    if (tHigh == tLow)
                    {
                        interpolationValue = 0;
                    }
                    else
                    {
                        interpolationValue = Map((float)time, (float)tHigh, (float)tLow, 0, 1);
                    }
                    InterpolateStates(ref stateHigh, ref stateLow, interpolationValue);
                    // Past the newest state the blend was clamped to 1, so the output equals that
                    // state and -1 is returned.
                    if (time > tLow)
                    {
                        return (-1);
                    }

                    return i;
                }
            }
            // 999 means no pair matched: fewer than two states exist, or, with ascending
            // timestamps, the time is not later than the oldest state's mapped time.
            // mInterpolatedState is then left unchanged.
            return 999;
        }
        
        void InterpolateStates(ref State a, ref State b, float i)
        {
            // The weight is clamped to the range 0 to 1, so times outside the pair never
            // extrapolate.
            i = Mathf.Max(i, 0);
            i = Mathf.Min(i, 1);
            if (a.timestampRecorded == b.timestampRecorded)
            {
                i = 0;
            }
            mInterpolatedState.m1rpm = Mathf.Lerp(a.m1rpm, b.m1rpm, i);
            mInterpolatedState.m2rpm = Mathf.Lerp(a.m2rpm, b.m2rpm, i);
            mInterpolatedState.m3rpm = Mathf.Lerp(a.m3rpm, b.m3rpm, i);
            mInterpolatedState.m4rpm = Mathf.Lerp(a.m4rpm, b.m4rpm, i);
            mInterpolatedState.position = Vector3.Lerp(a.position, b.position, i);
            // Only the rpm values, position and rotation are blended; the output's timestamp and
            // its raw x, y, z, rx, ry and rz fields are left as they were.
            mInterpolatedState.rotation = Quaternion.Lerp(a.rotation, b.rotation, i);
        }
    }
}
