/*
 * Maps a stick deflection in -1..1 to a rotation rate using one of two curves, picked by rateType.
 * Each setter and fromJson recomputes the cached maxRate, which is the rate at full deflection.
 * The static sample methods hold the curves themselves. sampleRate applies the chosen curve to the
 * magnitude of the input and then restores the sign.
 */
using UnityEngine;

namespace TeldaLin
{
    public class Rate : MonoBehaviour
    {
        public enum RateType { Betaflight, Actual }

        public static float maxRateAcrossAxis = 800;

        [SerializeField]
        RateType rateType = RateType.Actual;

        [SerializeField]
        float betaflightRcRate = 1;
        [SerializeField]
        float betaflightSRate = 0.66f;
        [SerializeField]
        float betaflightExpo = 0;

        [SerializeField]
        float actualCenterRate = 200;
        [SerializeField]
        float actualMaxRate = 590;

        [SerializeField]
        float actualExpo = 0.5f;

        /// <summary>
        /// Private without SerializeField, so JsonUtility skips it, which is why fromJson
        /// recomputes it.
        /// </summary>
        float maxRate = 600;

        public void setBetaflightRcRate(float value) { betaflightRcRate = value; updateMaxRate(); }
        public void setBetaflightSRate(float value) { betaflightSRate = value; updateMaxRate(); }
        public void setBetaflightExpo(float value) { betaflightExpo = value; updateMaxRate(); }

        public float getBetaflightRcRate() { return betaflightRcRate; }
        public float getBetaflightSRate() { return betaflightSRate; }
        public float getBetaflightExpo() { return betaflightExpo; }

        public void setActualCenterRate(float value) { actualCenterRate = value; updateMaxRate(); }
        public void setActualMaxRate(float value) { actualMaxRate = value; updateMaxRate(); }
        public void setActualExpo(float value) { actualExpo = value; updateMaxRate(); }

        public float getActualCenterRate() { return actualCenterRate; }
        public float getActualMaxRate() { return actualMaxRate; }
        public float getActualExpo() { return actualExpo; }

        public float getMaxRate() { return maxRate; }

        // Start is called before the first frame update
        void Start()
        {
            updateMaxRate();
        }

        // Update is called once per frame
        void Update()
        {

        }

        public RateType getRateType() { return rateType; }
        public void setRateType(RateType type) { rateType = type; updateMaxRate(); }


        public static float sampleActualRate(float x, float centerRate, float maxRate, float expo)
        {
            // Equals expo·x^6 + (1−expo)·x^2, which is 1 at x = 1, so full deflection gives
            // exactly maxRate. With the defaults 200, 590, 0.5 and x = 0.5, the result is 100 +
            // 390 × 0.1328 ≈ 151.8.
            float rate = x * (Mathf.Pow(x, 5) * expo + (x * (1.0f - expo)));
            return (centerRate * x) + (maxRate - centerRate) * rate;
        }

        public static float sampleBetaflightRate(float x, float rcRate, float sRate, float expo)
        {
            // Clamping keeps 1 − x·sRate above zero for sRate up to 1. With the defaults 1, 0.66,
            // 0, an input of 1 becomes 0.999 and yields 200 × 0.999 × 2.935 ≈ 586.5.
            if (x < 0.001f) x = 0.001f;
            if (x > 0.999f) x = 0.999f;

            float angularVelocity = 1.0f / (1.0f - (x * sRate));
            float rcCommand = Mathf.Pow(x, 4) * expo + (x * (1.0f - expo));
            return 200 * rcCommand * rcRate * angularVelocity;
        }

        public float sampleRate(float x)
        {
            // Mathf.Sign returns 1 for 0, so negative inputs get the mirrored curve and zero takes
            // the positive branch.
            float sign = Mathf.Sign(x);
            float y = 0;
            if (rateType == RateType.Betaflight)
            {
                y = sampleBetaflightRate(Mathf.Abs(x), betaflightRcRate, betaflightSRate, betaflightExpo);
            } else if (rateType == RateType.Actual)
            {
                y = sampleActualRate(Mathf.Abs(x), actualCenterRate, actualMaxRate, actualExpo);
            }
            return sign * y;
        }

        public void updateMaxRate()
        {
            this.maxRate = sampleRate(1);
        }

        public string toJson()
        {
            return JsonUtility.ToJson(this);
        }

        public void fromJson(string json)
        {
            JsonUtility.FromJsonOverwrite(json, this);
            updateMaxRate();
        }
    }
}
