using UnityEngine;

namespace TeldaLin
{
    public class MoveEvent
    {
        const float MOVE_DELTA = 0.2f;
        public Vector2 lastPos = new Vector2(0, 0);
        public Vector2 delta = new Vector2(0, 0);
        public bool moved; // set if the position moved since the last update

        public void Update(Vector2 pos)
        {
            // Only steps over 0.2 units set moved, but lastPos advances on every call. Steps of
            // 0.1 per call therefore never set moved, however far they add up.
            moved = Vector2.Distance(lastPos, pos) > MOVE_DELTA;
            delta = pos - lastPos;
            lastPos = pos;
        }
    }
}
