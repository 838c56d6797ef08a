/*
 * Throttles per-frame work to a rate in hertz: update adds Time.deltaTime and returns true once
 * the interval is exceeded, keeping the remainder.
 */
using UnityEngine;

namespace TeldaLin
{
    public class UpdateRateLimiter
    {
        float timePassed = 0;
        float updateRateSec = 0.1f;

        public UpdateRateLimiter(int updateRateHz)
        {
            // At 20 Hz the interval is 0.05 seconds.
            updateRateSec = 1.0f/updateRateHz;
        }
        
        
        public bool update()
        {
            timePassed += Time.deltaTime;
    
            if (timePassed > updateRateSec)
            {
                timePassed -= updateRateSec;
                return true;
            }
    
            return false;
        }
    }
}
