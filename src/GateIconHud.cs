/*
 * Keeps a HUD icon pointing at the current gate as seen from the FPV camera. Each frame, Update
 * projects the gate position set through SetCurrentGatePos into the viewport and keeps it inside a
 * margin. It moves the icon to the bottom edge when the gate is behind the camera, places it 5 to
 * 10 units in front of the camera, scales it by distance and turns it to face along the view.
 */
using UnityEngine;

namespace TeldaLin
{
    public class GateIconHud : MonoBehaviour
    {
        public GameObject gateIconHud;
        public GameObject gateIconHudFront;
        public GameObject gateIconHudBack;
        public float iconDistanceEnd = 2.0f;
        public float iconDistanceStart = 6.0f;
        private Vector3 currentGateIconPos = Vector3.zero;
        //avoid nausea
        public float iconScreenEdgeOffset = 0.1f;
        private Camera fpvCamera;

        public void SetCurrentGatePos(Vector3 pos)
        {
            currentGateIconPos = pos;
        }

        void Start() {
            if (fpvCamera == null) {
                GameObject camObj = GameObject.Find("FpvCamera");
                if (camObj != null)
                {
                    fpvCamera = camObj.GetComponent<Camera>();
                }
            }
        }

        void Update()
        {
            Vector3 screenPos = fpvCamera.WorldToViewportPoint(currentGateIconPos);
            // Shifts the viewport point so the screen centre is 0 and the edges are ±0.5. With
            // iconScreenEdgeOffset 0.1, the clamp below keeps x and y within -0.4..0.4.
            screenPos -= new Vector3(0.5f, 0.5f, 0f);
            screenPos = new Vector3(Mathf.Clamp(screenPos.x, -0.5f + iconScreenEdgeOffset, 0.5f - iconScreenEdgeOffset),
                Mathf.Clamp(screenPos.y, -0.5f + iconScreenEdgeOffset, 0.5f - iconScreenEdgeOffset),
                screenPos.z);
            // Zero or negative depth means the gate is behind the camera. Points behind project
            // mirrored, so x is flipped back and y is pinned to the bottom margin.
            if (screenPos.z <= 0)
            {
                screenPos.x *= -1;
                screenPos.y = -0.5f + iconScreenEdgeOffset;
            }
            screenPos += new Vector3(0.5f, 0.5f, 0f);
            gateIconHud.transform.position = fpvCamera.ViewportToWorldPoint(new Vector3(screenPos.x, screenPos.y, Mathf.Clamp(screenPos.z, 5f, 10f)));

            float distToCurrentGate = (fpvCamera.transform.position - currentGateIconPos).magnitude;
            // Scale runs linearly from 0 at iconDistanceEnd to 1 at iconDistanceStart, so the icon
            // shrinks as the gate nears. With 2 and 6, a distance of 4 gives (4-2)/(6-2) = 0.5;
            // beyond 6 the scale is 1 and below 2 it is 0.
            if (distToCurrentGate > iconDistanceEnd && distToCurrentGate < iconDistanceStart)
            {
                float linear = (distToCurrentGate - iconDistanceEnd) / (iconDistanceStart - iconDistanceEnd);
                gateIconHud.transform.localScale = new Vector3(linear, linear, linear);
            }
            else if (distToCurrentGate > 0 && distToCurrentGate < iconDistanceEnd)
            {
                gateIconHud.transform.localScale = new Vector3(0f, 0f, 0f);
            }
            else
            {
                gateIconHud.transform.localScale = new Vector3(1f, 1f, 1f);
            }
            // Allows up to 3 radians of turn per frame, so the icon's forward lines up with the
            // camera's forward almost at once.
            Vector3 newGatePosRotation = Vector3.RotateTowards(gateIconHud.transform.rotation * Vector3.forward, fpvCamera.transform.rotation * Vector3.forward, 3, 3);
            gateIconHud.transform.rotation = Quaternion.LookRotation(newGatePosRotation);
        }
    }
}
