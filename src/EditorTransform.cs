/*
 * Holds a position, rotation and scale that the editor uses to snapshot objects and to combine
 * handle deltas. A TRS matrix is cached and rebuilt only when a setter has marked it dirty. When
 * built from a Transform, position is taken in world space while rotation and scale are local. The
 * difference and sum operators are inverses: b + (a - b) gives back a's position, rotation and
 * scale, up to float rounding. Equality is compared component by component, and ISerializable
 * stores only the three components.
 */
using System;
using System.Runtime.Serialization;
using UnityEngine;

namespace TeldaLin {

    [Serializable]
    public class EditorTransform : IEquatable<EditorTransform>, ISerializable {
        [SerializeField] 
        Vector3 _position;

        [SerializeField]
        Quaternion _rotation;

        [SerializeField]
        Vector3 _scale;

        /// <summary>
        /// Every setter marks the cached matrix as stale.
        /// </summary>
        public Vector3 position { get { return _position; } set { dirty = true; _position = value; } }
        public Quaternion rotation { get { return _rotation; } set { dirty = true; _rotation = value; } }
        public Vector3 scale { get { return _scale; } set { dirty = true; _scale = value; } }

        Matrix4x4 matrix;
        bool dirty = true;

        /// <summary>
        /// Zero position, identity rotation and unit scale.
        /// </summary>
        public static readonly EditorTransform identity = new EditorTransform(Vector3.zero, Quaternion.identity, Vector3.one);

        
        /// <summary>
        /// The constructors assign through the setters, which set dirty, so each one clears dirty
        /// only after filling in the matrix.
        /// </summary>
        public EditorTransform() {
            position = Vector3.zero;
            rotation = Quaternion.identity;
            scale = Vector3.one;
            matrix = Matrix4x4.identity;
            dirty = false;
        }

        public EditorTransform(Vector3 position, Quaternion rotation, Vector3 scale) {
            this.position = position;
            this.rotation = rotation;
            this.scale = scale;
            matrix = Matrix4x4.TRS(position, rotation, scale);
            dirty = false;
        }

        public EditorTransform(Transform transform) {
            position = transform.position;
            rotation = transform.localRotation;
            scale = transform.localScale;
            matrix = Matrix4x4.TRS(position, rotation, scale);
            dirty = false;
        }

        public EditorTransform(EditorTransform transform) {
            position = transform.position;
            rotation = transform.rotation;
            scale = transform.scale;
            matrix = Matrix4x4.TRS(position, rotation, scale);
            dirty = false;
        }

        /// <summary>
        /// Stores the values under the keys position, rotation and scale, which the serialization
        /// constructor below reads back. The matrix is not stored.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("position",   _position, typeof(Vector3));
            info.AddValue("rotation",   _rotation, typeof(Quaternion));
            info.AddValue("scale",      _scale, typeof(Vector3));
        }

        public EditorTransform(SerializationInfo info, StreamingContext context) {
            _position = (Vector3)info.GetValue("position", typeof(Vector3));
            _rotation = (Quaternion)info.GetValue("rotation", typeof(Quaternion));
            _scale = (Vector3)info.GetValue("scale", typeof(Vector3));
            // With dirty set, the first GetMatrix call rebuilds the matrix from the restored
            // fields.
            dirty = true;
        }

        public void SetTRS(Transform trs) {
            position = trs.position;
            rotation = trs.localRotation;
            scale = trs.localScale;
            dirty = true;
        }

        /// <summary>
        /// Mathf.Epsilon is the smallest positive float, so a difference below it is zero, and this
        /// test passes only for equal components.
        /// </summary>
        bool Approx(Vector3 lhs, Vector3 rhs) {
            return  Mathf.Abs(lhs.x - rhs.x) < Mathf.Epsilon &&
                    Mathf.Abs(lhs.y - rhs.y) < Mathf.Epsilon &&
                    Mathf.Abs(lhs.z - rhs.z) < Mathf.Epsilon;
        }

        /// <summary>
        /// Components are compared directly, so q and -q, which describe the same rotation, compare
        /// unequal.
        /// </summary>
        bool Approx(Quaternion lhs, Quaternion rhs) {

            return  Mathf.Abs(lhs.x - rhs.x) < Mathf.Epsilon &&
                    Mathf.Abs(lhs.y - rhs.y) < Mathf.Epsilon &&
                    Mathf.Abs(lhs.z - rhs.z) < Mathf.Epsilon &&
                    Mathf.Abs(lhs.w - rhs.w) < Mathf.Epsilon;
        }

        public bool Equals(EditorTransform rhs) {
            return  Approx(position, rhs.position) && 
                    Approx(rotation, rhs.rotation) && 
                    Approx(scale, rhs.scale);
        }

        public override bool Equals(object rhs) {
            return (rhs is EditorTransform) && 
                    Equals((EditorTransform)rhs);
        }

        public override int GetHashCode() {
            // The hash combines the three component hashes with XOR.
            return position.GetHashCode() ^ rotation.GetHashCode() ^ scale.GetHashCode();
        }

        /// <summary>
        /// Rebuilds the matrix only when a setter has run since the last build, and returns the
        /// cached one otherwise.
        /// </summary>
        public Matrix4x4 GetMatrix() {
            if (!dirty) {
                return matrix;
            }

            dirty = false;
            matrix = Matrix4x4.TRS(position, rotation, scale);

            return matrix;
        }

        /// <summary>
        /// Position is subtracted, rotation becomes the inverse of rhs times lhs, and scale is
        /// divided component by component. For example, a scale of (2, 4, 1) minus (1, 2, 1) gives
        /// (2, 2, 1). A zero scale component in rhs yields an infinite or NaN float.
        /// </summary>
        public static EditorTransform operator -(EditorTransform lhs, EditorTransform rhs) {
            return new EditorTransform() {  position = lhs.position - rhs.position, 
                                            rotation = Quaternion.Inverse(rhs.rotation) * lhs.rotation, 
                                            scale = new Vector3(    lhs.scale.x / rhs.scale.x, 
                                                                    lhs.scale.y / rhs.scale.y, 
                                                                    lhs.scale.z / rhs.scale.z) };
        }
        /// <summary>
        /// This reverses operator -: for example, a scale of (1, 2, 1) plus (2, 2, 1) gives (2, 4,
        /// 1), and the rotation is multiplied on the right.
        /// </summary>
        public static EditorTransform operator +(EditorTransform lhs, EditorTransform rhs) {
            return new EditorTransform() {  position    = lhs.position + rhs.position,
                                            rotation    = lhs.rotation * rhs.rotation,
                                            scale       = new Vector3( lhs.scale.x * rhs.scale.x,
                                                                    lhs.scale.y * rhs.scale.y,
                                                                    lhs.scale.z * rhs.scale.z) };
        }

        /// <summary>
        /// Uses the Transform's world position but its local rotation and local scale.
        /// </summary>
        public static EditorTransform operator +(Transform lhs, EditorTransform rhs) {
            return new EditorTransform() {  position = lhs.position + rhs.position,
                                            rotation = lhs.localRotation * rhs.rotation,
                                            scale = new Vector3(    lhs.localScale.x * rhs.scale.x,
                                                                    lhs.localScale.y * rhs.scale.y,
                                                                    lhs.localScale.z * rhs.scale.z) };
        }

        public static bool operator ==(EditorTransform lhs, EditorTransform rhs) {
            // The reference checks come first, so two nulls are equal and a single null never
            // reaches Equals.
            if (ReferenceEquals(lhs, rhs)) {
                return true;
            }

            if (ReferenceEquals(lhs, null) || ReferenceEquals(rhs, null)) {
                return false;
            }

            return lhs.Equals(rhs);
        }

        public static bool operator !=(EditorTransform lhs, EditorTransform rhs) {
            return !(lhs == rhs);
        }

        /// <summary>
        /// The three direction properties rotate the unit axes by the stored rotation only,
        /// ignoring scale.
        /// </summary>
        public Vector3 up {
            get {
                return rotation * Vector3.up;
            }
        }

        public Vector3 forward {
            get {
                return rotation * Vector3.forward;
            }
        }

        public Vector3 right {
            get {
                return rotation * Vector3.right;
            }
        }

        public override string ToString() {
            // Prints three lines with two decimals per component.
            return position.ToString("F2") + "\n" +
                   rotation.ToString("F2") + "\n" +
                   scale.ToString("F2");
        }
    }
}
