/*
 * An Input System float processor that smooths a value by lerping from its last output toward each
 * new input.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace TeldaLin
{
    public class SmoothProcessor : InputProcessor<float>
    {
        public float factor = 0.5f;

        float lastValue;

        public override float Process(float value, InputControl control)
        {
            // lastValue persists between calls, so with factor 0.5 a jump from 0 to 1 gives 0.5,
            // then 0.75, then 0.875.
            lastValue = Mathf.Lerp(lastValue, value, factor);
            return lastValue;
        }

        public override string ToString()
        {
            return $"smooth(factor={factor})";
        }

        [RuntimeInitializeOnLoadMethod]
        private static void Initialize()
        {
            InputSystem.RegisterProcessor<SmoothProcessor>();
        }
    }
}
