/*
 * Timer driven by time the caller supplies: Start arms it, and each Update adds elapsed seconds
 * and returns true once the total exceeds the timeout, then either disarms it or wraps it around
 * for repeating use. UpdateAbs turns absolute timestamps into those elapsed steps.
 */
using UnityEngine;

namespace TeldaLin
{
    public class Timer
    {
        private bool mSingleShot = true;
        private float mTimeout;
        private bool mRunning;
        private float mTimePassed;
        private float mTimeCurrent;

        public void Start(float timeout, bool singleShot)
        {
            mTimeout = timeout;
            mSingleShot = singleShot;
            mTimePassed= 0;
            mRunning = true;
        }

        public void Stop()
        {
            mRunning = false;
        }

        public bool Update(float dt)
        {
            if (mRunning)
            {
                mTimePassed += dt;
                // The test is strictly greater, so reaching the timeout exactly does not fire.
                if (mTimePassed > mTimeout)
                {
                    if (mSingleShot)
                    {
                        mRunning = false;
                    }
                    else
                    {
                        // Keeps the overshoot: timeout 1 and two steps of 0.7 give 1.4, so it
                        // fires and 0.4 remains; each call fires at most once.
                        mTimePassed -= mTimeout;
                    }

                    return true;
                }
            }

            return false;
        }

        public void SetCurrentTime(float time)
        {
            mTimeCurrent = time;
        }

        public bool UpdateAbs(float timeCurrent)
        {
            // Without an earlier SetCurrentTime, the first delta is measured from 0.
            float dt = timeCurrent - mTimeCurrent;
            mTimeCurrent = timeCurrent;
            return Update(dt);
        }
    }
}
