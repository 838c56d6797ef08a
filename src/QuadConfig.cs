using System;
using System.Text;
using UnityEngine;

namespace TeldaLin
{
    /// <summary>
    /// The physical description of one quad, stored as JSON (JsonUtility). SI units: kg, m, N,
    /// V, A, s; temperatures in degrees C; capacities in mAh.
    /// </summary>
    [Serializable]
    public class QuadConfig
    {
        [Serializable]
        public class MotorConfig
        {
            public string name;
            public float motorKV;
            public float motorR;
            public float motorI0;
            // Thermal resistance (K/W) and capacity (J/K) of the winding, and its limit (C).
            public float motorRth;
            public float motorCth;
            public float motorMaxT;
            public Vector3 motorImbalance;
            public float mass;
        }

        [Serializable]
        public class PropellerConfig
        {
            public string name;
            public byte bladeCount;
            public float propMaxRpm;
            public float propAFactor;
            public float propTorqueFactor;
            public float propInertia;
            // z is the static thrust in N at propMaxRpm (the quad description shows it in grams).
            public Vector3 propThrustFactor;
            public float propHarmonic1Amp;
            public float propHarmonic2Amp;
            public float durability;
            public float propAudioPitch;
            public float mass;
        }

        [Serializable]
        public class BatteryConfig
        {
            public string name;
            public float maxVoltageSag;
            public byte batCellCount;
            public float batCapacityCharged;
            public float batCapacity;
            public float mass;
        }

        [Serializable]
        public class VtxConfig
        {
            // "hdzero" is digital video; anything else is analog.
            public string type;
            public float range;
            public float noiseFactor;
            public float noiseFloor;
        }

        public string name;
        // Frame with electronics and camera, without motors, props and battery.
        public float mass;
        public Vector3 frameDragArea;
        public float frameDragConstant;
        public Vector3 invInertia;
        public Vector3 motor1Pos;
        public Vector3 motor2Pos;
        public Vector3 motor3Pos;
        public Vector3 motor4Pos;
        // One factor per motor (x..w = motor 1..4) on its KV, R and I0.
        public Vector4 motorVariance = Vector4.one;
        public float gyroBaseNoiseAmp;
        public float gyrobaseNoiseFreq;
        public float frameHarmonic1Amp;
        public float frameHarmonic1Freq;
        public float frameHarmonic2Amp;
        public float frameHarmonic2Freq;
        public float soundMaxRpm;
        public float maxGroundEffectDist;

        public MotorConfig motorConfig = new MotorConfig();
        public PropellerConfig propellerConfig = new PropellerConfig();
        public BatteryConfig batteryConfig = new BatteryConfig();
        public VtxConfig vtxConfig = new VtxConfig();

        /// <summary>
        /// The name made safe as a file name (without extension): every character other than a
        /// letter, digit, '-', '_', '(', ')' or '.' becomes '_', so "vtx-slayer-one(4\")" gives
        /// "vtx-slayer-one(4_)".
        /// </summary>
        public string GetFileName()
        {
            StringBuilder sb = new StringBuilder(name ?? "");
            for (int i = 0; i < sb.Length; i++)
            {
                char c = sb[i];
                if (!(char.IsAsciiLetterOrDigit(c) || c == '-' || c == '_' || c == '(' || c == ')' || c == '.'))
                    sb[i] = '_';
            }
            return sb.ToString();
        }
    }
}
