/*
 * Shapes a throttle input in 0..1 with a mid point and an expo. The shape comes from an
 * eleven-point integer lookup curve running from 0 to 1000. Values between points are linearly
 * interpolated, and sampleRate scales the result back to 0..1.
 */
using UnityEngine;

namespace TeldaLin
{
    public class Throttle : MonoBehaviour
    {
        public enum LimitType
        {
            Off,
            Scale,
            Clip
        }

        private float maxThrottle = 1000;

        [SerializeField]
        LimitType limitType = LimitType.Off;

        [SerializeField]
        float limitPercent = 1;

        [SerializeField]
        float mid = 0.5f;

        [SerializeField]
        float expo = 0;

        public LimitType getLimitType() { return limitType; }
        public void setLimitType(LimitType type) { limitType = type; }

        public float getLimit() { return limitPercent; }
        public void setLimit(float value) { limitPercent = value; }

        public float getMid() { return mid; }
        public void setMid(float value) { mid = value; }

        public float getExpo() { return expo; }
        public void setExpo(float value) { expo = value; }

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        static int lookUpThrottleExpoMid(int i, float throttleMid, float throttleExpo)
        {
            // th and te are percentages truncated to ints. a is the distance from the mid point to
            // the end on b's side, so b/a runs from -1 to 1, and for mid in 0..1 a is never zero.
            int th = (int)(throttleMid * 99);
            int te = (int)(throttleExpo * 100);
            int b = (10 * i) - th;
            int a = 1;
            if (b > 0)
                a = 100 - th;

            if (b < 0)
                a = th;

            // The curve passes through 0 at i = 0 and 1000 at i = 10 for any expo. For example,
            // mid 0.5, expo 0 and i = 2 give 490 + (-29 × 100) / 10 = 200.
            return 10 * th + b * (100 - te + te * (b * b) / (a * a)) / 10;
        }

        static public float sampleThrottle(float x, float throttleMid, float throttleExpo, float limitPercent)
        {
            // i0 picks the table segment and i − i0·100 the position inside it. x = 0.25 gives 200
            // + 50 × 100 / 100 = 250, which is 0.25 after sampleRate. All the arithmetic is
            // integer, so fractions are truncated.
            int i = (int)(x * 1000);
            int i0 = i / 100;
            return lookUpThrottleExpoMid(i0, throttleMid, throttleExpo) + (i - i0 * 100) * (lookUpThrottleExpoMid(i0 + 1, throttleMid, throttleExpo) - lookUpThrottleExpoMid(i0, throttleMid, throttleExpo)) / 100;
        }

        public float sampleRate(float x)
        {
            return sampleThrottle(x, mid, expo, limitPercent) / maxThrottle;
        }

        public string toJson()
        {
            return JsonUtility.ToJson(this);
        }

        public void fromJson(string json)
        {
            JsonUtility.FromJsonOverwrite(json, this);
        }
    }
}
