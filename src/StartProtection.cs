/*
 * Flags a quad that leaves its start spot. Each Update measures the horizontal distance from
 * startPos, and once more than failedSampleThreshold samples lie beyond distanceThreshold, failed
 * stays set until Restart.
 */
using UnityEngine;

namespace TeldaLin
{
    public class StartProtection
    {
        public Vector3 startPos = Vector3.zero;
        public GameObject quad;
        public float distanceThreshold = 1.0f;
        public int failedSampleThreshold = 5;
        public bool failed = false;
        public int failedSampleCount = 0;
        Vector3 quadPos = Vector3.zero;

        public void Restart()
        {
            failed = false;
            failedSampleCount = 0;
        }

        public void Update()
        {
            if (failed)
                return;

            quadPos = quad.transform.position;
            quadPos.y = 0.0f;
            startPos.y = 0.0f;
            if ((startPos - quadPos).magnitude > distanceThreshold)
            {
                // Samples add up rather than reset, so with a threshold of 5 the sixth outside
                // sample fails, however spread out.
                failedSampleCount += 1;
                if (failedSampleCount > failedSampleThreshold)
                    failed = true;
            }
        }
    }
}
