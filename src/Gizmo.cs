/*
 * Holds data for a mesh-based transform handle. RayHit stores a ray hit's point, distance, normal
 * and triangle. Gizmo requires a MeshFilter and MeshRenderer and exposes the material, line count,
 * scale and the three axis colors at 0.6 alpha.
 */
using UnityEngine;

namespace TeldaLin
{
    public class RayHit
    {
        public Vector3 point;
        public float distance;
        public Vector3 normal;
        public int[] triangle;
    }

    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    public class Gizmo : MonoBehaviour
    {

        public Material handleMaterial;
        [Tooltip("This script generates handle gizmo for scale/rot/move ops")]
        public int lines = 10;
        public float scale = 1.0f;
        public Color rColor = new Color(1.0f, 0.2f, 0.2f, 0.6f);
        public Color gColor = new Color(0.2f, 1.0f, 0.2f, 0.6f);
        public Color bColor = new Color(0.2f, 0.2f, 1.0f, 0.6f);

 
    }


}
