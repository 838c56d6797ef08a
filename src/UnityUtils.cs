using UnityEngine;

namespace TeldaLin
{
    public static class UnityUtils
    {
        /// <summary>
        /// Sets the layer of the object and of every object below it.
        /// </summary>
        public static void SetLayer(GameObject go, int layer)
        {
            go.layer = layer;
            foreach (Transform child in go.transform)
            {
                SetLayer(child.gameObject, layer);
            }
        }
    }
}
