/*
 * Reorders sibling UI elements by dragging. A drag that begins while allowDrag is set records this
 * object in the DragOrderContainer found among its parents. Whenever the pointer then enters
 * another sibling, the dragged object takes that sibling's index. The entered object, not the
 * dragged one, then reports the old and new indices through OnIndexChanged. Ending the drag clears
 * the shared state.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace TeldaLin
{
    public class DragOrderObject : MonoBehaviour, IPointerEnterHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {

        public delegate void OnIndexChange(int oldIndex, int newIndex);
        public OnIndexChange OnIndexChanged;

        public bool allowDrag = false;

        DragOrderContainer container = null;
        // Start is called before the first frame update
        void Start()
        {
            // The container is looked up once in Start, so every handler below needs a
            // DragOrderContainer on this object or a parent.
            container = this.GetComponentInParent<DragOrderContainer>();
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // When allowDrag is false the container is left unchanged, so later pointer-enter
            // events move nothing.
            if (allowDrag)
            {
                container.objectBeingDragged = this.gameObject;
            }
        }

        public void OnDrag(PointerEventData data)
        {
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // Clears the container only if this object started the drag, so a drag that was never
            // allowed cannot reset another one.
            if (container.objectBeingDragged == this.gameObject)
            {
                container.objectBeingDragged = null;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            {
                GameObject dragged = container.objectBeingDragged;
                // Example: dragged at index 4, pointer enters this object at index 1; dragged
                // moves to 1, the others shift down one, and the callback gets (4, 1).
                if (dragged != null && dragged != this.gameObject)              // are we dragging an element?
                {
                    int siblingIndex = this.transform.GetSiblingIndex();
                    int oldSiblingIndex = dragged.transform.GetSiblingIndex();
                    dragged.transform.SetSiblingIndex(siblingIndex);

                    if (OnIndexChanged != null) OnIndexChanged(oldSiblingIndex, siblingIndex);
                }
            }
        }
    }
}
