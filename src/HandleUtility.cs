/*
 * Finds which object in a list a ray reaches first by raycasting against every collider on each
 * object and its children, keeping the closest hit distance seen so far.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TeldaLin
{
    public static class HandleUtility
    {
        /// <summary>
        /// The object whose colliders (its own or its children's) the ray hits first, else null.
        /// </summary>
        public static GameObject ObjectRaycast(Ray ray, List<GameObject> objects)
        {
            GameObject nearest = null;
            float nearestDistance = float.MaxValue;

            foreach (GameObject go in objects)
            {
                foreach (Collider collider in go.GetComponentsInChildren<Collider>())
                {
                    // The current best distance caps each raycast, and the strict comparison means
                    // that on a tie the object earlier in the list is kept.
                    if (collider.Raycast(ray, out RaycastHit hit, nearestDistance) && hit.distance < nearestDistance)
                    {
                        nearestDistance = hit.distance;
                        nearest = go;
                    }
                }
            }
            return nearest;
        }
    }
}
