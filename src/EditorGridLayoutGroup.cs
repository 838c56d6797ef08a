/*
 * Keeps the grid's cells square and sized so that elementsPerRow columns fit the rect's width. The
 * size is recomputed on Start and whenever OnBecameVisible runs.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TeldaLin
{
    public class EditorGridLayoutGroup : GridLayoutGroup
    {
        public int elementsPerRow = 2;
        public float scrollbarWidth = 9.0f;

        protected override void Start()
        {
            base.Start();
            OnResize();
        }

        void OnBecameVisible()
        {
            OnResize();
        }

        public void OnResize()
        {
            // Removes the spacing for elementsPerRow + 1 gaps, divides by the column count and
            // subtracts the scrollbar width. Example: width 209, spacing.x 5, 2 per row, scrollbar
            // 9 gives (209 - 5 - 10) / 2 - 9 = 88.
            float width = (rectTransform.rect.width - spacing.x - (spacing.x * elementsPerRow)) / elementsPerRow - scrollbarWidth;
            cellSize = new Vector2(width, width);
        }
    }
}
