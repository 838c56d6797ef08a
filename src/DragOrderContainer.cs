/*
 * Shared drag state for child DragOrderObjects: the object being dragged, or null when none.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TeldaLin
{
    public class DragOrderContainer : MonoBehaviour
    {
        public GameObject objectBeingDragged { get; set; }

        void Awake()
        {
            objectBeingDragged = null;
        }


    }
}
