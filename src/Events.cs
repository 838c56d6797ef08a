/*
 * Turns a raw button state into per-frame edge flags and turns the button plus a cursor position
 * into a screen-space drag rectangle. DragEvent.Update reads the ButtonEvent's OnDown and isUp, so
 * ButtonEvent.Update must run first in the same frame.
 */
using UnityEngine;

namespace TeldaLin
{
    public class ButtonEvent
    {
        public bool isDown;
        public bool isUp = true;
        public bool OnDown;
        public bool OnUp;
        bool wasDown = false;
        public void Update(bool state)
        {
            // Edge flags are reset every call, so OnDown and OnUp each stay true for one call
            // only.
            OnDown = false;
            OnUp = false;
            isDown = state;
            isUp = !isDown;
            if (isDown && !wasDown) OnDown = true;
            else if (!isDown && wasDown) OnUp = true;
            wasDown = isDown;
        }
    }
    public class DragEvent
    {
        private const float DRAG_DELTA = 0.2f;   // minimum cursor movement for drag to start

        public bool isDragging;
        public bool dragCanceled;
        public Vector2 origin = new Vector2(0, 0);
        public Rect dragRect = new Rect(0, 0, 0, 0);

        /// <summary>
        /// After Cancel no new drag can start until the next press sets a new origin.
        /// </summary>
        public void Cancel()
        {
            isDragging = false;
            dragCanceled = true;
        }
        public void Update(ButtonEvent state, Vector2 pos)
        {
            // A press records where the drag would begin and allows a new drag.
            if (state.OnDown)
            {
                origin = pos;
                dragCanceled = false;
            }
            if (isDragging)
            {
                if (state.isUp)
                {
                    isDragging = false;
                    dragCanceled = true;
                }
                else
                {
                    dragRect.x = Mathf.Min(origin.x, pos.x);
                    // The y value is flipped against Screen.height, which puts the rectangle's
                    // origin at the top-left. Example: origin (10, 100), pos (50, 40), height 600
                    // gives x 10, y 500, width 40, height 60.
                    dragRect.y = Screen.height - Mathf.Max(origin.y, pos.y);
                    dragRect.width = Mathf.Abs(origin.x - pos.x);
                    dragRect.height = Mathf.Abs(origin.y - pos.y);
                }
            }
            else if (state.isDown && !dragCanceled && Vector2.Distance(origin, pos) > DRAG_DELTA)
            {
                isDragging = true;
                dragRect.x = origin.x;
                dragRect.y = Screen.height - origin.y;
                dragRect.width = 0;
                dragRect.height = 0;
            }
        }
    }
}
