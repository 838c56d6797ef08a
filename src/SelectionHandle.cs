using System;
using UnityEngine;

namespace TeldaLin
{
    /// <summary>
    /// The editor's move/rotate/scale handle. Pressing the left mouse button on one of its three
    /// axes (move, scale) or rings (rotate) starts a drag: OnHandleBegin with the pose at the
    /// start, OnHandleMove with each new snapped pose, OnHandleFinish on release. The axes are
    /// the handle's local x, y and z; their length keeps the same size on screen.
    /// </summary>
    public class SelectionHandle : MonoBehaviour
    {
        // Snap steps in metres, degrees and scale factor; 0 or less means no snapping.
        public static float positionSnapValue = 0.1f;
        public static float rotationSnapValue = 1.0f;
        public static float scaleSnapValue = 0.1f;

        public event Action<EditorTransform> OnHandleBegin;
        public event Action<EditorTransform> OnHandleMove;
        public event Action OnHandleFinish;

        public EditorInputInstance input;
        // Axis length (and ring radius) as a share of the distance to the camera.
        public float handleSize = 0.15f;
        // Pick tolerance as a share of the axis length.
        public float pickTolerance = 0.1f;

        EditMode tool = EditMode.MOVE;
        bool hidden = true;
        Vector3 scale = Vector3.one;

        bool inUse;
        int dragAxis;
        EditorTransform dragStart;
        float dragStartParam;
        Vector3 dragStartVector;

        void Start()
        {
            SetIsHidden(hidden);
        }

        public bool InUse()
        {
            return inUse;
        }

        /// <summary>
        /// Hides the handle's visuals (its children) and ignores the mouse while hidden.
        /// </summary>
        public void SetIsHidden(bool isHidden)
        {
            hidden = isHidden;
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(!hidden);
            }
        }

        public void SetTRS(Vector3 position, Quaternion rotation, Vector3 scale)
        {
            transform.position = position;
            transform.rotation = rotation;
            this.scale = scale;
        }

        public void SetTool(EditMode mode)
        {
            tool = mode;
        }

        void Update()
        {
            if (input == null && EditorLogic.nullableInstance != null)
            {
                input = EditorLogic.nullableInstance.input;
            }
            Camera cam = Camera.main;
            if (input == null || cam == null)
                return;

            Ray ray = cam.ScreenPointToRay(new Vector2(input.rawMouseX, input.rawMouseY));

            if (inUse)
            {
                if (input.mouseLeftEvent.isUp)
                {
                    inUse = false;
                    OnHandleFinish?.Invoke();
                }
                else
                {
                    Drag(ray);
                }
            }
            else if (!hidden && input.mouseLeftEvent.OnDown && !EditorLogic.CheckMouseOverGUI())
            {
                int axis = PickAxis(ray, cam);
                if (axis < 0)
                    return;

                dragAxis = axis;
                dragStart = new EditorTransform(transform.position, transform.rotation, scale);
                if (DragParameters(ray, out dragStartParam, out dragStartVector))
                {
                    inUse = true;
                    OnHandleBegin?.Invoke(new EditorTransform(dragStart));
                }
            }
        }

        Vector3 AxisDirection(int axis)
        {
            return transform.rotation * AxisVector(axis);
        }

        float AxisLength(Camera cam)
        {
            return handleSize * Vector3.Distance(cam.transform.position, transform.position);
        }

        /// <summary>
        /// The axis (0 x, 1 y, 2 z) under the ray, the nearest one when several are, or -1.
        /// </summary>
        int PickAxis(Ray ray, Camera cam)
        {
            float length = AxisLength(cam);
            float best = pickTolerance * length;
            int picked = -1;

            for (int axis = 0; axis < 3; axis++)
            {
                float distance;
                if (tool == EditMode.ROTATE)
                {
                    if (!RayPlane(ray, transform.position, AxisDirection(axis), out Vector3 hit))
                        continue;
                    distance = Mathf.Abs((hit - transform.position).magnitude - length);
                }
                else
                {
                    if (!ClosestOnAxis(ray, transform.position, AxisDirection(axis), out float t, out distance) || t < 0 || t > length)
                        continue;
                }

                if (distance < best)
                {
                    best = distance;
                    picked = axis;
                }
            }
            return picked;
        }

        /// <summary>
        /// Measured on the pose at the drag start: move and scale follow the point of the drag
        /// axis nearest to the ray; rotate follows the ray's hit on the ring's plane, as a vector
        /// from the centre.
        /// </summary>
        bool DragParameters(Ray ray, out float param, out Vector3 vector)
        {
            Vector3 origin = dragStart.position;
            Vector3 direction = dragStart.rotation * AxisVector(dragAxis);
            param = 0;
            vector = Vector3.zero;

            if (tool == EditMode.ROTATE)
            {
                if (!RayPlane(ray, origin, direction, out Vector3 hit))
                    return false;
                vector = hit - origin;
                return vector.sqrMagnitude > 0;
            }
            return ClosestOnAxis(ray, origin, direction, out param, out float distance);
        }

        static Vector3 AxisVector(int axis)
        {
            return axis == 0 ? Vector3.right : axis == 1 ? Vector3.up : Vector3.forward;
        }

        void Drag(Ray ray)
        {
            if (!DragParameters(ray, out float param, out Vector3 vector))
                return;

            Vector3 direction = dragStart.rotation * AxisVector(dragAxis);
            Vector3 position = dragStart.position;
            Quaternion rotation = dragStart.rotation;
            Vector3 newScale = dragStart.scale;

            switch (tool)
            {
                case EditMode.ROTATE:
                    float angle = Mathf.Atan2(Vector3.Dot(Vector3.Cross(dragStartVector, vector), direction), Vector3.Dot(dragStartVector, vector)) * Mathf.Rad2Deg;
                    rotation = Quaternion.AngleAxis(Snap(angle, rotationSnapValue), direction) * dragStart.rotation;
                    break;
                case EditMode.SCALE:
                    // Dragging by one axis length doubles the scale along that axis.
                    float factor = 1 + Snap((param - dragStartParam) / AxisLength(Camera.main), scaleSnapValue);
                    factor = Mathf.Max(factor, 0.01f);
                    if (dragAxis == 0) newScale.x *= factor;
                    else if (dragAxis == 1) newScale.y *= factor;
                    else newScale.z *= factor;
                    break;
                default:
                    position += direction * Snap(param - dragStartParam, positionSnapValue);
                    break;
            }

            SetTRS(position, rotation, newScale);
            OnHandleMove?.Invoke(new EditorTransform(position, rotation, newScale));
        }

        static float Snap(float value, float step)
        {
            return step > 0 ? SnapUtility.Snap(value, step) : value;
        }

        /// <summary>
        /// The parameter t of the point of the line p + a t nearest to the ray, and the distance
        /// between the two; false when they are parallel.
        /// </summary>
        static bool ClosestOnAxis(Ray ray, Vector3 p, Vector3 a, out float t, out float distance)
        {
            Vector3 d = ray.direction;
            Vector3 w = p - ray.origin;
            float b = Vector3.Dot(a, d);
            float den = 1 - b * b;
            t = 0;
            distance = float.MaxValue;
            if (den < 1e-6f)
                return false;

            float dw = Vector3.Dot(d, w);
            t = (b * dw - Vector3.Dot(a, w)) / den;
            float s = dw + b * t;
            if (s < 0)
                return false;

            distance = (w + a * t - d * s).magnitude;
            return true;
        }

        static bool RayPlane(Ray ray, Vector3 point, Vector3 normal, out Vector3 hit)
        {
            hit = Vector3.zero;
            float dn = Vector3.Dot(ray.direction, normal);
            if (Mathf.Abs(dn) < 1e-4f)
                return false;

            float s = Vector3.Dot(point - ray.origin, normal) / dn;
            if (s < 0)
                return false;

            hit = ray.origin + ray.direction * s;
            return true;
        }
    }
}
