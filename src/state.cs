/*
 * Holds one decoded state sample: a timestamp, a position, an Euler rotation in degrees and four
 * rpm values, plus a position vector and a rotation quaternion derived from them.
 * StateInterpolator keeps a buffer of these samples and blends them.
 */
using UnityEngine;

namespace TeldaLin
{
    public class State
    {
        public double timestampRecorded;

        public float x;
        public float y;
        public float z;
        public float rx;
        public float ry;
        public float rz;
        public float m1rpm;
        public float m2rpm;
        public float m3rpm;
        public float m4rpm;

        public Vector3 position = new Vector3(0, 0, 0);
        /// <summary>
        /// A scratch vector used only while building rotation in Set(StateMessage).
        /// </summary>
        private Vector3 tempEuler = new Vector3(0, 0, 0);
        public Quaternion rotation = Quaternion.identity;
        

        public void Set(StateMessage m)
        {
            timestampRecorded = m.timestamp;
            x = m.x;
            y = m.y;
            z = m.z;
            rx = m.rx;
            ry = m.ry;
            rz = m.rz;
            m1rpm = m.m1rpm;
            m2rpm = m.m2rpm;
            m3rpm = m.m3rpm;
            m4rpm = m.m4rpm;

            position.x = x;
            position.y = y;
            position.z = z;
            tempEuler.x = m.rx;
            tempEuler.y = m.ry;
            tempEuler.z = m.rz;
            // The rotation is rebuilt from the decoded degree values, which move in steps of about
            // 1.41 degrees.
            rotation = Quaternion.Euler(tempEuler);
        }

        /// <summary>
        /// This copies the derived position and rotation directly instead of recomputing them from
        /// rx, ry and rz.
        /// </summary>
        public void Set(State m)
        {
            timestampRecorded = m.timestampRecorded;
            x = m.x;
            y = m.y;
            z = m.z;
            rx = m.rx;
            ry = m.ry;
            rz = m.rz;
            m1rpm = m.m1rpm;
            m2rpm = m.m2rpm;
            m3rpm = m.m3rpm;
            m4rpm = m.m4rpm;

            position = m.position;
            rotation = m.rotation;
        }
    }
}
