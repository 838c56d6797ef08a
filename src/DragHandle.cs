/*
 * Tracks whether the pointer is over this UI element; GateButton copies isPointerOver into
 * DragOrderObject.allowDrag every frame, so dragging starts only from this handle.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace TeldaLin
{
    public class DragHandle : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public bool isPointerOver;
        public void OnPointerEnter(PointerEventData pointerEventData)
        {
            isPointerOver = true;
        }

        public void OnPointerExit(PointerEventData pointerEventData)
        {
            isPointerOver = false;
        }
    }
}
