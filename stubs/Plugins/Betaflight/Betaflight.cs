// Replacement for the Betaflight flight-controller firmware (the simulated device the quad talks to): rate mode, arming, motors, battery, beeper, OSD and a plain flight model.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

public class Betaflight
{
    public enum CommandType
    {
        Reset,
        Repair
    }

    // Written once by the simulator before Init(); units SI, rpm, mAh, degrees Celsius.
    public class StateInit
    {
        public Vector3[] quadMotorPos = new Vector3[4];
        public float ambientTemp;
        public float quadMass;
        public Vector3 quadInvInertia;
        public float[] motorKV = new float[4];
        public float[] motorR = new float[4];
        public float[] motorI0 = new float[4];
        public float motorRth;
        public float motorCth;
        public float motorMaxT;
        public byte propBladeCount;
        public float propMaxRpm;
        public float propAFactor;
        public float propTorqueFactor;
        public float propInertia;
        public Vector3 propThrustFactor;
        public float propHarmonic1Amp;
        public float propHarmonic2Amp;
        public Vector3 frameDragArea;
        public float frameDragConstant;
        public float maxVoltageSag;
        public byte quadBatCellCount;
        public float quadBatCapacityCharged;
        public float quadBatCapacity;
    }

    // Written by the simulator before each Update(); the velocities are world space and hold the
    // firmware's output velocities after Update().
    public class StateInput
    {
        public float delta;
        public float[] rcData = new float[8];
        public Vector3[] rotation = new Vector3[3];
        public Vector3 linearVelocity;
        public Vector3 angularVelocity;
        public Vector3 position;
        public Vector3 motor1Imbalance;
        public Vector3 motor2Imbalance;
        public Vector3 motor3Imbalance;
        public Vector3 motor4Imbalance;
        public float gyroBaseNoiseAmp;
        public float gyrobaseNoiseFreq;
        public float frameHarmonic1Amp;
        public float frameHarmonic1Freq;
        public float frameHarmonic2Amp;
        public float frameHarmonic2Freq;
        public float[] propDamage = new float[4];
        public float[] groundEffect = new float[4];
        public byte contact;
    }

    // 30x16 character screen: the firmware's elements with the overlay text on top. Blank is a
    // space (0x20), as in the OSD font; an overlay byte of 0 is transparent.
    public class Osd
    {
        public const int Columns = 30;
        public const int Rows = 16;

        public byte[] combined = new byte[Columns * Rows];
        private byte[] overlay = new byte[Columns * Rows];
        private Betaflight fc;

        public Osd(Betaflight fc)
        {
            this.fc = fc;
            Array.Fill(combined, (byte)' ');
        }

        public void Text(int col, int row, string text)
        {
            Write(overlay, col, row, text);
        }

        public void ClearOverlay()
        {
            Array.Clear(overlay);
        }

        public void Update()
        {
            Array.Fill(combined, (byte)' ');
            if (fc.started && fc.initialized)
            {
                Write(combined, 1, 14, fc.voltage.ToString("0.0", CultureInfo.InvariantCulture) + "V");
                int seconds = (int)fc.armedTime;
                Write(combined, 24, 14, (seconds / 60).ToString("00") + ":" + (seconds % 60).ToString("00"));
                if (!fc.armed)
                {
                    Write(combined, 11, 10, "DISARMED");
                }
                if (fc.armingBlocked)
                {
                    Write(combined, 9, 11, "ARM BLOCKED");
                }
                else if (fc.lowBattery)
                {
                    Write(combined, 9, 11, "LOW BATTERY");
                }
            }
            for (int i = 0; i < combined.Length; i++)
            {
                if (overlay[i] != 0)
                {
                    combined[i] = overlay[i];
                }
            }
        }

        private static void Write(byte[] screen, int col, int row, string text)
        {
            if (row < 0 || row >= Rows)
            {
                return;
            }
            for (int i = 0; i < text.Length; i++)
            {
                int x = col + i;
                if (x < 0 || x >= Columns)
                {
                    continue;
                }
                char c = char.ToUpperInvariant(text[i]);
                screen[row * Columns + x] = (byte)(c < 128 ? c : '?');
            }
        }
    }

    const float Gravity = 9.81f;
    const float AirDensity = 1.225f;
    const float ThrustToWeight = 5.0f;       // all four motors at full rpm, in quad weights
    const float MotorIdle = 0.05f;           // armed motor command at zero throttle
    const float MotorTimeConstant = 0.03f;   // spool-up lag, seconds
    const float RateTimeConstant = 0.03f;    // how fast the rate loop reaches the set body rate
    const float BackEmfFraction = 0.8f;      // loaded rpm as a share of KV * applied voltage
    const float GroundEffectGain = 0.3f;     // extra thrust of a motor right above a surface
    const float GroundContact = 0.9f;        // ground-effect factor at which a motor rests on a surface
    const float LowCellVoltage = 3.5f;
    const float FullCellVoltage = 4.2f;
    const float EmptyCellVoltage = 3.3f;
    const string EepromMagic = "BFE1";

    static Betaflight running;

    public StateInit stateInit = new StateInit();
    public StateInput stateInput = new StateInput();
    public Osd osd;
    public float[] motorRpm = new float[4];
    public float[] motorTemp = new float[4];
    public bool beep;
    public bool started;

    private string configDir;
    private string eepromFile;
    private bool initialized;
    private bool armed;
    private bool armSwitchWasOn;
    private bool armingBlocked;
    private bool lowBattery;
    private float[] motorLoad = new float[4];
    private float averageLoad;
    private float usedMah;
    private float voltage;
    private float armedTime;
    private float beepClock;

    // Rate profile kept in the EEPROM, per axis roll, pitch, yaw.
    private float[] rcRate = { 1.0f, 1.0f, 1.0f };
    private float[] superRate = { 0.7f, 0.7f, 0.7f };
    private float[] rcExpo = { 0.0f, 0.0f, 0.0f };

    public Betaflight(string configDir, string eepromFile)
    {
        this.configDir = configDir;
        this.eepromFile = eepromFile;
        osd = new Osd(this);
    }

    // Boots the firmware: loads the EEPROM, writing the defaults when it is missing or invalid.
    public bool Start()
    {
        try
        {
            Directory.CreateDirectory(configDir);
            string path = Path.Combine(configDir, eepromFile);
            if (!ReadEeprom(path))
            {
                WriteEeprom(path);
            }
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
        {
            Debug.Log("betaflight eeprom: " + e.Message);
            return false;
        }
        started = true;
        running = this;
        return true;
    }

    // Takes stateInit and starts from rest: disarmed, motors stopped at ambient temperature,
    // a full battery. Arming needs the arm switch seen off first.
    public void Init()
    {
        initialized = true;
        armed = false;
        armSwitchWasOn = true;
        armingBlocked = false;
        lowBattery = false;
        usedMah = 0;
        averageLoad = 0;
        armedTime = 0;
        for (int i = 0; i < 4; i++)
        {
            motorLoad[i] = 0;
            motorRpm[i] = 0;
            motorTemp[i] = stateInit.ambientTemp;
        }
        voltage = RestingVoltage();
    }

    public void Stop()
    {
        started = false;
        armed = false;
        beep = false;
        if (running == this)
        {
            running = null;
        }
    }

    // A reboot: the EEPROM is read again and the state starts over from the last stateInit.
    public void Restart()
    {
        bool wasInitialized = initialized;
        Stop();
        if (Start() && wasInitialized)
        {
            Init();
        }
    }

    public static void simitl_command(CommandType command)
    {
        Betaflight fc = running;
        if (fc == null)
        {
            return;
        }
        switch (command)
        {
            case CommandType.Reset:
                fc.armed = false;
                for (int i = 0; i < 4; i++)
                {
                    fc.motorLoad[i] = 0;
                    fc.motorRpm[i] = 0;
                }
                break;
            case CommandType.Repair:
                for (int i = 0; i < 4; i++)
                {
                    fc.motorTemp[i] = fc.stateInit.ambientTemp;
                }
                break;
        }
    }

    // One firmware step of stateInput.delta seconds.
    public void Update()
    {
        float dt = stateInput.delta;
        float[] rc = stateInput.rcData;
        bool on = started && initialized;

        // Channels AETR: 0 roll, 1 pitch, 2 throttle, 3 yaw; 4 arm (AUX1), 5 beeper (AUX2).
        float throttle = Math.Clamp((rc[2] + 1) * 0.5f, 0, 1);
        bool armSwitch = on && rc[4] > 0.5f;
        if (!armSwitch)
        {
            armed = false;
        }
        else if (!armed && !armSwitchWasOn && throttle < 0.05f)
        {
            armed = true;
        }
        armSwitchWasOn = armSwitch;
        armingBlocked = armSwitch && !armed;

        float thrust = 0;
        if (on)
        {
            thrust = StepMotors(dt, armed ? MotorIdle + (1 - MotorIdle) * throttle : 0);
            if (armed)
            {
                armedTime += dt;
            }
        }

        lowBattery = on && stateInit.quadBatCellCount > 0 && voltage / stateInit.quadBatCellCount < LowCellVoltage;
        beepClock = (beepClock + dt) % 0.5f;
        beep = on && (rc[5] > 0.5f || ((armingBlocked || lowBattery) && beepClock < 0.25f));

        if (!armed)
        {
            stateInput.linearVelocity = new Vector3(0, 0, 0);
            stateInput.angularVelocity = new Vector3(0, 0, 0);
            return;
        }
        Fly(dt, thrust, rc);
    }

    // Spools the motors toward the command, then their rpm, currents, temperatures and the
    // battery. Returns the total thrust in newtons.
    float StepMotors(float dt, float command)
    {
        StateInit s = stateInit;
        float fullVoltage = s.quadBatCellCount * FullCellVoltage;
        float maxThrust = ThrustToWeight * s.quadMass * Gravity / 4;
        float spool = Math.Min(1, dt / MotorTimeConstant);
        float thrust = 0;
        float batteryCurrent = 0;
        float loadSum = 0;
        for (int i = 0; i < 4; i++)
        {
            // Disarming cuts the motors at once.
            motorLoad[i] = command == 0 ? 0 : motorLoad[i] + (command - motorLoad[i]) * spool;
            float load = motorLoad[i];
            float fullRpm = BackEmfFraction * s.motorKV[i] * fullVoltage;
            if (s.propMaxRpm > 0)
            {
                fullRpm = Math.Min(fullRpm, s.propMaxRpm);
            }
            motorRpm[i] = Math.Min(BackEmfFraction * s.motorKV[i] * voltage * load, fullRpm);

            float ratio = fullRpm > 0 ? motorRpm[i] / fullRpm : 0;
            float damage = Math.Clamp(stateInput.propDamage[i], 0, 1);
            thrust += maxThrust * ratio * ratio * (1 - 0.5f * damage) * (1 + GroundEffectGain * stateInput.groundEffect[i]);

            // Winding current from the voltage not taken by the back-EMF; the battery sees it
            // through the duty cycle.
            float current = load > 0 ? s.motorI0[i] + (1 - BackEmfFraction) * voltage * load / s.motorR[i] : 0;
            batteryCurrent += load * current;
            float heat = current * current * s.motorR[i];
            motorTemp[i] += (heat - (motorTemp[i] - s.ambientTemp) / s.motorRth) / s.motorCth * dt;
            loadSum += load;
        }
        usedMah += batteryCurrent * dt / 3.6f;
        averageLoad = loadSum / 4;
        voltage = Math.Max(0, RestingVoltage() - s.maxVoltageSag * averageLoad);
        return thrust;
    }

    float RestingVoltage()
    {
        float charge = stateInit.quadBatCapacity > 0 ? Math.Clamp((stateInit.quadBatCapacityCharged - usedMah) / stateInit.quadBatCapacity, 0, 1) : 0;
        return stateInit.quadBatCellCount * (EmptyCellVoltage + (FullCellVoltage - EmptyCellVoltage) * charge);
    }

    // Rate mode: the sticks set body rates, the thrust pushes along the body's up axis against
    // gravity and the frame's drag. rotation holds the rows of the body-to-world matrix, so its
    // columns are the body's right, up and forward axes in world space.
    void Fly(float dt, float thrust, float[] rc)
    {
        Vector3[] m = stateInput.rotation;
        Vector3 right = new Vector3(m[0].x, m[1].x, m[2].x);
        Vector3 up = new Vector3(m[0].y, m[1].y, m[2].y);
        Vector3 forward = new Vector3(m[0].z, m[1].z, m[2].z);

        // Pitch forward noses down (+x), yaw right is +y, roll right is -z (left-handed axes).
        const float degToRad = (float)(Math.PI / 180);
        float targetX = Rate(rc[1], 1) * degToRad;
        float targetY = Rate(rc[3], 2) * degToRad;
        float targetZ = -Rate(rc[0], 0) * degToRad;
        Vector3 w = stateInput.angularVelocity;
        float follow = Math.Min(1, dt / RateTimeConstant);
        float wx = Dot(w, right);
        float wy = Dot(w, up);
        float wz = Dot(w, forward);
        wx += (targetX - wx) * follow;
        wy += (targetY - wy) * follow;
        wz += (targetZ - wz) * follow;
        stateInput.angularVelocity = new Vector3(
            right.x * wx + up.x * wy + forward.x * wz,
            right.y * wx + up.y * wy + forward.y * wz,
            right.z * wx + up.z * wy + forward.z * wz);

        // Drag per body axis: 0.5 * rho * v|v| * area * drag constant.
        Vector3 v = stateInput.linearVelocity;
        float k = -0.5f * AirDensity * stateInit.frameDragConstant;
        float vx = Dot(v, right);
        float vy = Dot(v, up);
        float vz = Dot(v, forward);
        float dx = k * stateInit.frameDragArea.x * vx * Math.Abs(vx);
        float dy = thrust + k * stateInit.frameDragArea.y * vy * Math.Abs(vy);
        float dz = k * stateInit.frameDragArea.z * vz * Math.Abs(vz);
        float a = dt / stateInit.quadMass;
        float nx = v.x + (right.x * dx + up.x * dy + forward.x * dz) * a;
        float ny = v.y + (right.y * dx + up.y * dy + forward.y * dz) * a - Gravity * dt;
        float nz = v.z + (right.z * dx + up.z * dy + forward.z * dz) * a;

        // A motor right above a surface rests on it: the quad does not sink into it.
        float ground = Math.Max(Math.Max(stateInput.groundEffect[0], stateInput.groundEffect[1]), Math.Max(stateInput.groundEffect[2], stateInput.groundEffect[3]));
        if (ground >= GroundContact && ny < 0)
        {
            ny = 0;
        }
        stateInput.linearVelocity = new Vector3(nx, ny, nz);
    }

    // Betaflight rates in degrees per second: RC rate, super rate and expo of the axis.
    float Rate(float stick, int axis)
    {
        float x = Math.Clamp(stick, -1, 1);
        float ax = Math.Abs(x);
        float command = x * ax * ax * ax * rcExpo[axis] + x * (1 - rcExpo[axis]);
        float rate = 200 * rcRate[axis] * command;
        if (superRate[axis] != 0)
        {
            rate /= Math.Clamp(1 - ax * superRate[axis], 0.01f, 1);
        }
        return Math.Clamp(rate, -1998, 1998);
    }

    static float Dot(Vector3 a, Vector3 b)
    {
        return a.x * b.x + a.y * b.y + a.z * b.z;
    }

    // EEPROM: the magic "BFE1", then RC rate, super rate and expo for roll, pitch and yaw.
    bool ReadEeprom(string path)
    {
        if (!File.Exists(path) || new FileInfo(path).Length != EepromMagic.Length + 9 * sizeof(float))
        {
            return false;
        }
        using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
        {
            if (new string(reader.ReadChars(EepromMagic.Length)) != EepromMagic)
            {
                return false;
            }
            for (int axis = 0; axis < 3; axis++)
            {
                rcRate[axis] = reader.ReadSingle();
                superRate[axis] = reader.ReadSingle();
                rcExpo[axis] = reader.ReadSingle();
            }
        }
        return true;
    }

    void WriteEeprom(string path)
    {
        using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
        {
            writer.Write(EepromMagic.ToCharArray());
            for (int axis = 0; axis < 3; axis++)
            {
                writer.Write(rcRate[axis]);
                writer.Write(superRate[axis]);
                writer.Write(rcExpo[axis]);
            }
        }
    }
}
