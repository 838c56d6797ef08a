/*
 * Extension helpers for Unity objects. They create an empty child under a GameObject or Transform,
 * and fetch a component or add one if it is missing. They copy an EditorTransform onto a
 * Transform, and compute how far a camera must stand for a bounds box to fit its field of view.
 */
using UnityEngine;

namespace TeldaLin {
	public static class ComponentExtension {

        public static GameObject AddChild(this GameObject go) {
            GameObject child = new GameObject();

            child.transform.SetParent(go.transform);

            return child;
        }

        public static Transform AddChild(this Transform trs) {
            Transform child = new GameObject().GetComponent<Transform>();

            child.SetParent(trs);

            return child;
        }

        /// <summary>
        /// The result is half the longest side of the box divided by the tangent of half the
        /// vertical field of view. For example, a largest side of 10 with a 90 degree view gives 5
        /// / tan(45°) = 5.
        /// </summary>
        public static float CalcMinDistanceToBounds(Camera cam, Bounds bounds) {
            return  Mathf.Max( Mathf.Max(bounds.size.x, bounds.size.y), bounds.size.z ) * 0.5f /
                    Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
        }

        public static T DemandComponent<T>(this GameObject go) where T : Component {
            T c = go.GetComponent<T>();
            if (c == null) {
                c = go.AddComponent<T>();
            }

            return c;
        }

        /// <summary>
        /// Just sets the corresponding values
        /// </summary>
        public static void SetTRS(this Transform transform, EditorTransform editorTransform) {
            // Position is written in world space, while rotation and scale are written as local
            // values.
            transform.position      = editorTransform.position;
            transform.localRotation = editorTransform.rotation;
            transform.localScale    = editorTransform.scale;
        }
    }
}
