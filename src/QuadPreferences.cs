using UnityEngine;

namespace TeldaLin
{
    /// <summary>
    /// The pilot's camera settings on the quad: uptilt in degrees and vertical field of view.
    /// </summary>
    public class QuadPreferences : MonoBehaviour
    {
        public float cameraAngle = 25.0f;
        public float cameraFOV = 100.0f;
    }
}
