/*
 * Rounds values to the nearest multiple of an increment, handling each vector component
 * separately.
 */
using UnityEngine;

namespace TeldaLin
{
    public static class SnapUtility
    {
        public static float Snap(float value, float increment)
        {
            // For Snap(7.3, 0.5), 14.6 steps round to 15, giving 7.5; exact halves go to the even
            // step, so 1.25 gives 1.0.
            return Mathf.Round(value / increment) * increment;
        }
        public static Vector2 Snap(Vector2 value, float increment)
        {
            return new Vector2(
                Snap(value.x, increment),
                Snap(value.y, increment)
            );
        }
        public static Vector3 Snap(Vector3 value, float increment)
        {
            return new Vector3(Snap(value.x, increment), Snap(value.y, increment), Snap(value.z, increment));
        }
    }
}
