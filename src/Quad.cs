/*
 * Runs a simulated quadcopter in Unity by linking a Rigidbody with a flight-controller simulation
 * held in bf. Init finds the scene cameras, the OSD and the input object, then starts bf;
 * ReloadConfig writes frame, propeller, motor and battery values into bf.stateInit before calling
 * bf.Init(). Each FixedUpdate copies stick channels, orientation, velocities, position, prop
 * damage, ground effect and contact state into bf.stateInput, calls bf.Update(), then writes the
 * velocities in stateInput back to the Rigidbody. Each frame Update mirrors motor RPM and
 * temperature, handles the camera angle and FOV buttons, sets video noise and repaints changed OSD
 * cells, and LateUpdate aims the FPV camera.
 */
using System;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace TeldaLin
{
    public class Quad : MonoBehaviour
    {
        // input
        public float osdOverlayTimeout = 1.0f;

        /// <summary>
        /// Its values array is read by index: 0-7 are forwarded as RC channels in FixedUpdate, 9
        /// and 10 lower and raise the camera angle, and 11 and 12 lower and raise the FOV. A value
        /// above 0.5 counts as pressed. Init replaces this reference with the component on
        /// "RaceInputInstance" when that object exists.
        /// </summary>
        public CustomInputInstance inputInstance;

        /// <summary>
        /// Upper clamp used by CamAngleUp; with camAngleMinRaw the defaults keep
        /// preferences.cameraAngle within 0..110.
        /// </summary>
        public float camAngleMaxRaw = 110.0f;
        [Header("camera angle")]
        public float camAngleMinRaw = 00.0f;
        /// <summary>
        /// Amount added or removed per press or per auto-repeat step. With the defaults, holding up
        /// raises the angle by 1 at once, then by 1 about every 0.2 s once the first second has
        /// passed.
        /// </summary>
        public float camAngleStep = 1.0f;
        public float camAngleHoldThresholdTime = 1.0f;
        public float camAngleHoldStepTime = 0.2f;
        /// <summary>
        /// Set by every step and cleared by HandleCameraAngle once camAngleTextFadeOutTime has
        /// passed since the last step; while true, the "ANG" text is written to the OSD each frame.
        /// </summary>
        public bool camAngleTextEnabled = false;
        public float camAngleTextFadeOutTime = 2.0f;

        /// <summary>
        /// Set on the frame the button first crosses 0.5 so that a press steps only once. Both
        /// flags are cleared together, and only when both buttons are released.
        /// </summary>
        bool camAngleUpTimerStarted = false;
        bool camAngleDownTimerStarted = false;
        /// <summary>
        /// Shared by up and down: the time of the first press, used to wait
        /// camAngleHoldThresholdTime before auto-repeat starts.
        /// </summary>
        float camAngleLastAutoStepTriggerTime = 0.0f;
        float camAngleLastStepTime = 0.0f;
        float camAngleTextFadeStartTime = 0.0f;

        /// <summary>
        /// Works like the camera angle block but for preferences.cameraFOV, kept within 60..155 by
        /// default and driven by inputs 11 and 12.
        /// </summary>
        [Header("camera fov")]
        public float camFovMinRaw = 60.0f;
        public float camFovMaxRaw = 155.0f;
        public float camFovStep = 1.0f;
        public float camFovHoldThresholdTime = 1.0f;
        public float camFovHoldStepTime = 0.2f;
        public bool camFovTextEnabled = false;
        public float camFovTextFadeOutTime = 2.0f;

        /// <summary>
        /// Edge-detect flags for the FOV buttons, with the same release rule as the angle flags.
        /// </summary>
        bool camFovUpTimerStarted = false;
        bool camFovDownTimerStarted = false;
        float camFovLastAutoStepTriggerTime = 0.0f;
        float camFovLastStepTime = 0.0f;
        float camFovTextFadeStartTime = 0.0f;

        //physics
        public Rigidbody rigidBody;

        //preferences
        public QuadPreferences preferences;

        //config
        public QuadConfig config;

        // misc
        public Motor motor1;
        public Motor motor2;
        public Motor motor3;
        public Motor motor4;

        /// <summary>
        /// Their damage values are sent to bf.stateInput.propDamage each FixedUpdate, taken from
        /// the ghost replay when one runs, and zeroed by Repair.
        /// </summary>
        public Propeller prop1;
        public Propeller prop2;
        public Propeller prop3;
        public Propeller prop4;

        /// <summary>
        /// Receives bf.beep every frame in UpdateQuadData unless a ghost replay is running.
        /// </summary>
        public Beeper beeper;

        /// <summary>
        /// Copied from config in setInitPhysicsParams and sent to bf.stateInit.quadMotorPos;
        /// getGroundEffectFactor reads the config values directly.
        /// </summary>
        public Vector3 motor1pos;
        public Vector3 motor2pos;
        public Vector3 motor3pos;
        public Vector3 motor4pos;

        /// <summary>
        /// Only x is ever assigned, with the negated camera angle in LateUpdate, so y and z stay
        /// zero.
        /// </summary>
        private Vector3 fpvCameraRotation;

        public Camera fpvCamera;
        public Camera fpvOsdCamera;
        /// <summary>
        /// Mount whose world pose the FPV camera copies in LateUpdate after its local pitch is set.
        /// </summary>
        public Transform fpvCameraTransform;

        /// <summary>
        /// HandleVideoNoise sets _strength on both every frame and OnDisable zeroes it;
        /// InitVideoSystem decides which one is passed to Configuration as the active video
        /// material.
        /// </summary>
        public Material analogNoiseMaterial;
        public Material hdZeroNoiseMaterial;

        public Transform playerPosition;
        public Canvas osdCanvas;
        public Tilemap osdTileMap;
        /// <summary>
        /// Counts down by frame time in UpdateOsd. HandleCameraAngle and HandleCameraFov reset it
        /// to osdOverlayTimeout while their text shows, and the overlay is cleared on the frame it
        /// runs out.
        /// </summary>
        public float osdOverlayTimer = 0.0f;
        [SerializeField] public TileBase[] osdTiles;
        /// <summary>
        /// Copy of the last OSD bytes drawn, 480 bytes laid out as 30 columns by 16 rows; UpdateOsd
        /// compares against it so that it repaints only the cells that changed.
        /// </summary>
        private byte[] osdDataTemp = new byte[15 * 2 * 16];

        /// <summary>
        /// Created in Init; Update, FixedUpdate and ReloadConfig all dereference it, so Init has to
        /// run before the first frame uses this component.
        /// </summary>
        public Betaflight bf;

        /// <summary>
        /// Hold the velocities last applied from bf.stateInput in the no-contact branch of
        /// FixedUpdate; they are not updated while contacts exist.
        /// </summary>
        public Vector3 linearVel = new Vector3(0, 0, 0);
        public Vector3 angularVel = new Vector3(0, 0, 0);

        /// <summary>
        /// Receives the Rigidbody's own computed tensor in setInitPhysicsParams, just before that
        /// tensor is replaced.
        /// </summary>
        public Vector3 inertiaTensor = new Vector3(0, 0, 0);

        /// <summary>
        /// Both are realtime-since-startup seconds; FixedUpdate uses their difference to reset
        /// fixedUpdateCalls about once per second.
        /// </summary>
        public double timeSinceStart = 0;
        public double timeSinceLastPackageCount = 0;
        /// <summary>
        /// Blend weights for the Vector3.Lerp in FixedUpdate during contact: each gives the share
        /// of the Rigidbody's current velocity that is kept, and the rest comes from bf.stateInput.
        /// </summary>
        [NonSerialized] public float angularContactInfluence = 0.3f;
        [NonSerialized] public float linearContactInfluence = 0.6f;

        /// <summary>
        /// Number of collisions currently touching. OnCollisionEnter raises it and OnCollisionExit
        /// lowers it, never below zero. Any positive value sends contact = 1 to bf and switches
        /// FixedUpdate to blended velocities. ResetQuad and Repair set it to zero.
        /// </summary>
        [NonSerialized]
        [Header("Physics")]
        public int contacts = 0;

        [Header("Effects")]
        public ParticleGroundEffect particleEffect;
        public TrailRenderer trailRenderer;

        /// <summary>
        /// Counts FixedUpdate calls and is reset once more than 1.0 s of real time has passed since
        /// the last reset.
        /// </summary>
        private uint fixedUpdateCalls = 0;

        /// <summary>
        /// When set and running, UpdateQuadData takes pose, RPM and prop damage from it instead of
        /// from bf.
        /// </summary>
        private GhostReplayer ghostReplayer = null;

        /// <summary>
        /// While true, FixedUpdate stops forwarding input and forces channels 4-7 to -1.
        /// </summary>
        bool armLocked = false;

        /// <summary>
        /// Stops the simulator when the component is destroyed; bf is still null if Init never ran.
        /// </summary>
        void OnDestroy()
        {
            if (bf != null)
            {
                bf.Stop();
            }
        }

        /// <summary>
        /// Turns the FPV camera and the OSD canvas back on when they are assigned.
        /// </summary>
        void OnEnable()
        {
            if (fpvCamera != null)
            {
                fpvCamera.enabled = true;
            }

            if (osdCanvas != null)
            {
                osdCanvas.enabled = true;
            }
        }

        /// <summary>
        /// The noise materials are shared assets, so zeroing _strength here stops a disabled quad
        /// from leaving its last noise level on them.
        /// </summary>
        void OnDisable()
        {
            if (analogNoiseMaterial != null)
            {
                analogNoiseMaterial.SetFloat("_strength", 0);
            }

            if (hdZeroNoiseMaterial != null)
            {
                hdZeroNoiseMaterial.SetFloat("_strength", 0);
            }
        }

        // Start is called before the first frame update
        void Start()
        {
        }

        /// <summary>
        /// Scene objects are looked up by name and replace inspector references only when found, so
        /// a missing object keeps whatever was assigned. playerPosition falls back to this
        /// transform, and HandleVideoNoise measures the signal path from the FPV camera to it. If
        /// bf.Start() fails, ReloadConfig is skipped and stateInit stays unfilled.
        /// </summary>
        public void Init(QuadConfig conf)
        {
            GameObject inputObject = GameObject.Find("RaceInputInstance");

            if (inputObject != null)
            {
                inputInstance = inputObject.GetComponent<CustomInputInstance>();
            }

            GameObject fpvcamera = GameObject.Find("FpvCamera");

            if (fpvcamera != null)
            {
                fpvCamera = fpvcamera.GetComponent<Camera>();
            }

            var fpvosdcamera = GameObject.Find("FpvOsdCamera");

            if (fpvosdcamera != null)
            {
                fpvOsdCamera = fpvosdcamera.GetComponent<Camera>();
            }

            GameObject osd = GameObject.Find("OsdCanvas");
            if (osd != null)
            {
                osdCanvas = osd.GetComponent<Canvas>();
            }

            GameObject osdtm = GameObject.Find("OsdTilemap");
            if (osdtm != null)
            {
                osdTileMap = osdtm.GetComponent<Tilemap>();
            }

            if (playerPosition == null)
            {
                playerPosition = transform;
            }

            // Both timers start at the same value, so the first per-second reset in FixedUpdate
            // comes about a second after Init.
            timeSinceStart = Time.realtimeSinceStartupAsDouble;
            timeSinceLastPackageCount = timeSinceStart;

            preferences = GetComponent<QuadPreferences>();

            rigidBody = GetComponent<Rigidbody>();

            loadOsdTiles();

            // The data folder is the persistent data path plus "/config/quad/", and the file name
            // is conf.GetFileName() with ".bin" appended.
            bf = new Betaflight(Application.persistentDataPath + "/config/quad/", conf.GetFileName() + ".bin");

            //init betaflight
            if (!bf.Start())
            {
                Debug.Log("betaflight start failed");
            }
            else
            {
                ReloadConfig(conf);
            }
        }

        //call on craft select reload
        public void ReloadConfig(QuadConfig conf)
        {
            // Returns without doing anything when the simulator did not start, so no parameters
            // reach it; Init never calls this method in that case.
            if (!bf.started)
            {
                return;
            }

            // Assigned before InitVideoSystem and setInitPhysicsParams because both read
            // this.config, not conf.
            config = conf;

            InitVideoSystem();

            //init simulator
            setInitPhysicsParams();

            setFrameParams(config.frameDragArea, config.frameDragConstant);
            setPropParams(
                config.propellerConfig.bladeCount,
                config.propellerConfig.propMaxRpm,
                config.propellerConfig.propAFactor,
                config.propellerConfig.propTorqueFactor,
                config.propellerConfig.propInertia,
                config.propellerConfig.propThrustFactor,
                config.propellerConfig.propHarmonic1Amp,
                config.propellerConfig.propHarmonic2Amp,
                config.propellerConfig.durability
            );

            // Each of the four motors gets its own multiplier on KV, R and I0, indexed 0-3. For
            // example, a motorKV of 2000 with motorVariance[1] = 1.02 gives motor 1 a KV of 2040.
            // Rth, Cth and maxT are shared, so every call writes the same values.
            var motorVariance = config.motorVariance;

            setInitMotorParams(
                0,
                config.motorConfig.motorKV * motorVariance[0],
                config.motorConfig.motorR * motorVariance[0],
                config.motorConfig.motorI0 * motorVariance[0],
                config.motorConfig.motorRth,
                config.motorConfig.motorCth,
                config.motorConfig.motorMaxT
            );

            setInitMotorParams(
                1,
                config.motorConfig.motorKV * motorVariance[1],
                config.motorConfig.motorR * motorVariance[1],
                config.motorConfig.motorI0 * motorVariance[1],
                config.motorConfig.motorRth,
                config.motorConfig.motorCth,
                config.motorConfig.motorMaxT
            );

            setInitMotorParams(
                2,
                config.motorConfig.motorKV * motorVariance[2],
                config.motorConfig.motorR * motorVariance[2],
                config.motorConfig.motorI0 * motorVariance[2],
                config.motorConfig.motorRth,
                config.motorConfig.motorCth,
                config.motorConfig.motorMaxT
            );
            setInitMotorParams(
                3,
                config.motorConfig.motorKV * motorVariance[3],
                config.motorConfig.motorR * motorVariance[3],
                config.motorConfig.motorI0 * motorVariance[3],
                config.motorConfig.motorRth,
                config.motorConfig.motorCth,
                config.motorConfig.motorMaxT
            );

            setQuadParams(config.batteryConfig.maxVoltageSag, config.batteryConfig.batCellCount, config.batteryConfig.batCapacityCharged, config.batteryConfig.batCapacity);

            // Called last, after every stateInit field has been written, so bf.Init() sees the
            // complete parameter set.
            bf.Init();
        }

        public void Restart()
        {
            bf.Restart();
        }

        public void SetGhostReplayer(GhostReplayer replayer)
        {
            ghostReplayer = replayer;
        }

        /// <summary>
        /// Steps preferences.cameraAngle and clamps it to the maximum, then restarts the text fade
        /// so each step keeps the readout visible for camAngleTextFadeOutTime.
        /// </summary>
        void CamAngleUp()
        {
            preferences.cameraAngle += camAngleStep;
            if (preferences.cameraAngle > camAngleMaxRaw)
            {
                preferences.cameraAngle = camAngleMaxRaw;
            }
            camAngleTextEnabled = true;
            camAngleTextFadeStartTime = Time.realtimeSinceStartup;
        }

        void CamAngleDown()
        {
            preferences.cameraAngle -= camAngleStep;
            if (preferences.cameraAngle < camAngleMinRaw)
            {
                preferences.cameraAngle = camAngleMinRaw;
            }
            camAngleTextEnabled = true;
            camAngleTextFadeStartTime = Time.realtimeSinceStartup;
        }

        /// <summary>
        /// Same as CamAngleUp but for preferences.cameraFOV and the FOV fade timer.
        /// </summary>
        void CamFovUp()
        {
            preferences.cameraFOV += camFovStep;
            if (preferences.cameraFOV > camFovMaxRaw)
            {
                preferences.cameraFOV = camFovMaxRaw;
            }
            camFovTextEnabled = true;
            camFovTextFadeStartTime = Time.realtimeSinceStartup;
        }

        void CamFovDown()
        {
            preferences.cameraFOV -= camFovStep;
            if (preferences.cameraFOV < camFovMinRaw)
            {
                preferences.cameraFOV = camFovMinRaw;
            }
            camFovTextEnabled = true;
            camFovTextFadeStartTime = Time.realtimeSinceStartup;
        }

        /// <summary>
        /// A kinematic body is not moved by Unity's physics, and zeroing the velocities means no
        /// motion carries over when UnFreezePhysics turns physics back on.
        /// </summary>
        public void FreezePhysics()
        {
            rigidBody.isKinematic = true;
            rigidBody.velocity = Vector3.zero;
            rigidBody.angularVelocity = Vector3.zero;
        }

        public void UnFreezePhysics()
        {
            rigidBody.isKinematic = false;
        }

        /// <summary>
        /// Moves the body through the Rigidbody rather than the transform and leaves its velocities
        /// unchanged.
        /// </summary>
        public void SetTransform(Transform t)
        {
            rigidBody.position = t.position;
            rigidBody.rotation = t.rotation;
        }

        public void LockArm()
        {
            armLocked = true;
        }

        public void UnLockArm()
        {
            armLocked = false;
        }

        //quad location reset (on real rigidbody only)
        public void ResetQuad()
        {
            // Lifts the quad 1 unit above its current position and levels its rotation, then sends
            // the reset command to the simulator. The contact count is cleared so the next
            // FixedUpdate does not treat the quad as touching.
            rigidBody.position = rigidBody.position + new Vector3(0, 1, 0);
            rigidBody.rotation = Quaternion.identity;
            Betaflight.simitl_command(Betaflight.CommandType.Reset);
            contacts = 0;
        }

        public void ResetTrail()
        {
            trailRenderer.Clear();
        }

        // Update is called once per frame
        void Update()
        {
            // Runs first so that motor1 and motor2 hold this frame's RPM when the particle check
            // reads them; the effect runs while either exceeds 1000.
            UpdateQuadData();
            particleEffect.running = motor1.currentRpm > 1000 || motor2.currentRpm > 1000;

            // The camera handlers run before UpdateOsd, so the ANG and FOV text they write and the
            // overlay timer they set are drawn in the same frame.
            HandleCameraAngle();

            HandleCameraFov();

            HandleVideoNoise();

            UpdateOsd(bf.osd.combined);
        }

        void LateUpdate()
        {
            // Runs after Update, so preferences changed by the camera buttons this frame are
            // applied, and all three references must be set. The mount is pitched by the negated
            // angle, so an angle of 30 gives an Euler x of -30; the camera then copies the mount's
            // world position and rotation.
            if (fpvCameraTransform != null && fpvCamera != null && fpvOsdCamera != null)
            {
                fpvCamera.fieldOfView = preferences.cameraFOV;
                fpvOsdCamera.fieldOfView = preferences.cameraFOV;

                fpvCameraRotation.x = -preferences.cameraAngle;
                fpvCameraTransform.localRotation = Quaternion.Euler(fpvCameraRotation);

                fpvCamera.transform.position = fpvCameraTransform.position;
                fpvCamera.transform.rotation = fpvCameraTransform.rotation;
            }
        }

        /// <summary>
        /// During a running ghost replay the pose, motor RPM and prop damage come from the
        /// replayer, and the method returns before temperatures, sound settings and the beeper are
        /// touched. Otherwise RPM and temperature come from bf's per-motor arrays, with index 0
        /// going to motor1, and the sound settings come from config.
        /// </summary>
        private void UpdateQuadData()
        {
            if (ghostReplayer != null && ghostReplayer.IsRunning())
            {
                gameObject.transform.position = ghostReplayer.replayPosition;
                gameObject.transform.rotation = ghostReplayer.replayRotation;
                motor1.currentRpm = ghostReplayer.motor1Rpm;
                motor2.currentRpm = ghostReplayer.motor2Rpm;
                motor3.currentRpm = ghostReplayer.motor3Rpm;
                motor4.currentRpm = ghostReplayer.motor4Rpm;
                prop1.damage = ghostReplayer.prop1Dmg;
                prop2.damage = ghostReplayer.prop2Dmg;
                prop3.damage = ghostReplayer.prop3Dmg;
                prop4.damage = ghostReplayer.prop4Dmg;
                return;
            }
            motor1.currentRpm = bf.motorRpm[0];
            motor2.currentRpm = bf.motorRpm[1];
            motor3.currentRpm = bf.motorRpm[2];
            motor4.currentRpm = bf.motorRpm[3];

            motor1.temp = bf.motorTemp[0];
            motor2.temp = bf.motorTemp[1];
            motor3.temp = bf.motorTemp[2];
            motor4.temp = bf.motorTemp[3];

            //set audio multipliers from prop config
            motor1.soundPitchFactor = config.propellerConfig.propAudioPitch;
            motor2.soundPitchFactor = config.propellerConfig.propAudioPitch;
            motor3.soundPitchFactor = config.propellerConfig.propAudioPitch;
            motor4.soundPitchFactor = config.propellerConfig.propAudioPitch;

            motor1.soundMaxRmp = config.soundMaxRpm;
            motor2.soundMaxRmp = config.soundMaxRpm;
            motor3.soundMaxRmp = config.soundMaxRpm;
            motor4.soundMaxRmp = config.soundMaxRpm;
            beeper.Beep(bf.beep);
        }

        /// <summary>
        /// Steps on the press edge and then auto-repeats. Crossing 0.5 steps once and starts the
        /// timer; after camAngleHoldThresholdTime of holding, another step fires whenever more than
        /// camAngleHoldStepTime has passed since the last one. With the defaults, a press at t = 0
        /// steps at 0, then just after 1.0, then every 0.2 s. Releasing both buttons re-arms the
        /// edge check, and holding both steps in both directions.
        /// </summary>
        public void HandleCameraAngle()
        {
            if (inputInstance.values[10] > 0.5f && camAngleUpTimerStarted == false)
            {
                camAngleLastAutoStepTriggerTime = Time.realtimeSinceStartup;
                camAngleLastStepTime = camAngleLastAutoStepTriggerTime;
                camAngleUpTimerStarted = true;
                CamAngleUp();
            }

            if (inputInstance.values[9] > 0.5f && camAngleDownTimerStarted == false)
            {
                camAngleLastAutoStepTriggerTime = Time.realtimeSinceStartup;
                camAngleLastStepTime = camAngleLastAutoStepTriggerTime;
                camAngleDownTimerStarted = true;
                CamAngleDown();
            }

            if (inputInstance.values[10] < 0.5f && inputInstance.values[9] < 0.5f)
            {
                camAngleUpTimerStarted = false;
                camAngleDownTimerStarted = false;
            }

            //auto step handler
            if (camAngleUpTimerStarted &&
                Time.realtimeSinceStartup - camAngleLastAutoStepTriggerTime > camAngleHoldThresholdTime &&
                Time.realtimeSinceStartup - camAngleLastStepTime > camAngleHoldStepTime)
            {
                CamAngleUp();
                camAngleLastStepTime = Time.realtimeSinceStartup;
            }

            if (camAngleDownTimerStarted &&
                Time.realtimeSinceStartup - camAngleLastAutoStepTriggerTime > camAngleHoldThresholdTime &&
                Time.realtimeSinceStartup - camAngleLastStepTime > camAngleHoldStepTime)
            {
                CamAngleDown();
                camAngleLastStepTime = Time.realtimeSinceStartup;
            }

            if (camAngleTextEnabled && Time.realtimeSinceStartup - camAngleTextFadeStartTime > camAngleTextFadeOutTime)
            {
                camAngleTextEnabled = false;
            }

            // Written at row 1, column 11 every frame while enabled. The overlay timer is
            // refreshed each time, so the text is cleared osdOverlayTimeout after the last write.
            if (camAngleTextEnabled)
            {
                bf.osd.Text(11, 1, "ANG " + preferences.cameraAngle.ToString());
                osdOverlayTimer = osdOverlayTimeout;
            }
        }

        /// <summary>
        /// Works like HandleCameraAngle, using input 12 for up, 11 for down and the camFov
        /// settings. Its text goes on row 2, so both readouts can show at once.
        /// </summary>
        public void HandleCameraFov()
        {
            if (inputInstance.values[12] > 0.5f && camFovUpTimerStarted == false)
            {
                camFovLastAutoStepTriggerTime = Time.realtimeSinceStartup;
                camFovLastStepTime = camFovLastAutoStepTriggerTime;
                camFovUpTimerStarted = true;
                CamFovUp();
            }

            if (inputInstance.values[11] > 0.5f && camFovDownTimerStarted == false)
            {
                camFovLastAutoStepTriggerTime = Time.realtimeSinceStartup;
                camFovLastStepTime = camFovLastAutoStepTriggerTime;
                camFovDownTimerStarted = true;
                CamFovDown();
            }

            if (inputInstance.values[12] < 0.5f && inputInstance.values[11] < 0.5f)
            {
                camFovUpTimerStarted = false;
                camFovDownTimerStarted = false;
            }

            //auto step handler
            if (camFovUpTimerStarted &&
                Time.realtimeSinceStartup - camFovLastAutoStepTriggerTime > camFovHoldThresholdTime &&
                Time.realtimeSinceStartup - camFovLastStepTime > camFovHoldStepTime)
            {
                CamFovUp();
                camFovLastStepTime = Time.realtimeSinceStartup;
            }

            if (camFovDownTimerStarted &&
                Time.realtimeSinceStartup - camFovLastAutoStepTriggerTime > camFovHoldThresholdTime &&
                Time.realtimeSinceStartup - camFovLastStepTime > camFovHoldStepTime)
            {
                CamFovDown();
                camFovLastStepTime = Time.realtimeSinceStartup;
            }

            if (camFovTextEnabled && Time.realtimeSinceStartup - camFovTextFadeStartTime > camFovTextFadeOutTime)
            {
                camFovTextEnabled = false;
            }

            if (camFovTextEnabled)
            {
                bf.osd.Text(11, 2, "FOV " + preferences.cameraFOV.ToString());
                osdOverlayTimer = osdOverlayTimeout;
            }
        }

        /// <summary>
        /// Chooses the noise material for the video output: the digital one only when it is
        /// assigned and vtxConfig.type is exactly "hdzero", otherwise the analog one. The OSD
        /// canvas is moved to layer 5 or 14 to match that choice.
        /// </summary>
        public void InitVideoSystem()
        {
            if (hdZeroNoiseMaterial != null && config.vtxConfig.type == "hdzero")
            {
                // switch to digital
                Configuration.instance.SetVideoMaterial(hdZeroNoiseMaterial);
                UnityUtils.SetLayer(osdCanvas.gameObject, 5);
            }
            else
            {
                // use analog
                Configuration.instance.SetVideoMaterial(analogNoiseMaterial);
                UnityUtils.SetLayer(osdCanvas.gameObject, 14);
            }
        }

        /// <summary>
        /// Noise rises with the distance from the FPV camera to playerPosition and with each
        /// collider on the straight line between them. The base term is distance/range capped at
        /// 0.5, each hit adds the same ratio capped at 0.2 × noiseFactor, and the sum is clamped to
        /// noiseFloor..1. Example: range 1000, distance 300, noiseFactor 1 and two hits give 0.3 +
        /// 0.2 + 0.2 = 0.7.
        /// </summary>
        public void HandleVideoNoise()
        {
            float distance = (playerPosition.position - fpvCamera.transform.position).magnitude;

            // RaycastAll returns every hit along the segment, not only the first, so each
            // obstruction adds to the noise.
            RaycastHit[] hits = Physics.RaycastAll(fpvCamera.transform.position, playerPosition.position - fpvCamera.transform.position, distance);

            var noiseValue = Mathf.Clamp((distance / config.vtxConfig.range), 0, .5f);
            for (int i = 0; i < hits.Length; i++)
            {
                noiseValue += Mathf.Clamp((distance / config.vtxConfig.range), 0, 0.2f * config.vtxConfig.noiseFactor);
            }

            noiseValue = Mathf.Clamp(noiseValue, config.vtxConfig.noiseFloor, 1);

            if (analogNoiseMaterial != null)
            {
                analogNoiseMaterial.SetFloat("_strength", noiseValue);
            }

            // Both materials receive the same value, whichever one is currently in use.
            if (hdZeroNoiseMaterial != null)
            {
                hdZeroNoiseMaterial.SetFloat("_strength", noiseValue);
            }
        }

        /// <summary>
        /// Sends the repair command to the simulator and zeroes the local prop damage, so the next
        /// FixedUpdate sends undamaged props; contacts are cleared as well.
        /// </summary>
        public void Repair()
        {
            Betaflight.simitl_command(Betaflight.CommandType.Repair);

            prop1.damage = 0;
            prop2.damage = 0;
            prop3.damage = 0;
            prop4.damage = 0;

            contacts = 0;
        }

        private void FixedUpdate()
        {
            // The simulator steps by Unity's fixed timestep, so its integration matches the
            // physics rate.
            bf.stateInput.delta = Time.fixedDeltaTime;
            timeSinceStart = Time.realtimeSinceStartupAsDouble;

            // Channels are copied only when one of them differs, which gives the same result as
            // copying every step. While locked, channels 0-3 keep their previous values and 4-7
            // are forced to -1 below.
            if (!armLocked)
            {
                if (bf.stateInput.rcData[0] != inputInstance.values[0] ||
                bf.stateInput.rcData[1] != inputInstance.values[1] ||
                bf.stateInput.rcData[2] != inputInstance.values[2] ||
                bf.stateInput.rcData[3] != inputInstance.values[3] ||
                bf.stateInput.rcData[4] != inputInstance.values[4] ||
                bf.stateInput.rcData[5] != inputInstance.values[5] ||
                bf.stateInput.rcData[6] != inputInstance.values[6] ||
                bf.stateInput.rcData[7] != inputInstance.values[7])
                {
                    bf.stateInput.rcData[0] = inputInstance.values[0];
                    bf.stateInput.rcData[1] = inputInstance.values[1];
                    bf.stateInput.rcData[2] = inputInstance.values[2];
                    bf.stateInput.rcData[3] = inputInstance.values[3];
                    bf.stateInput.rcData[4] = inputInstance.values[4];
                    bf.stateInput.rcData[5] = inputInstance.values[5];
                    bf.stateInput.rcData[6] = inputInstance.values[6];
                    bf.stateInput.rcData[7] = inputInstance.values[7];
                }
            }

            if (armLocked)
            {
                bf.stateInput.rcData[4] = -1;
                bf.stateInput.rcData[5] = -1;
                bf.stateInput.rcData[6] = -1;
                bf.stateInput.rcData[7] = -1;
            }

            // Built from a copy of localRotation; the nine matrix entries are sent row by row, so
            // rotation[0] holds m00, m01 and m02.
            Matrix4x4 rotmat = Matrix4x4.Rotate(new Quaternion(rigidBody.transform.localRotation.x, rigidBody.transform.localRotation.y, rigidBody.transform.localRotation.z, rigidBody.transform.localRotation.w));
            bf.stateInput.rotation[0].x = rotmat.m00;
            bf.stateInput.rotation[0].y = rotmat.m01;
            bf.stateInput.rotation[0].z = rotmat.m02;

            bf.stateInput.rotation[1].x = rotmat.m10;
            bf.stateInput.rotation[1].y = rotmat.m11;
            bf.stateInput.rotation[1].z = rotmat.m12;

            bf.stateInput.rotation[2].x = rotmat.m20;
            bf.stateInput.rotation[2].y = rotmat.m21;
            bf.stateInput.rotation[2].z = rotmat.m22;

            bf.stateInput.linearVelocity.x = rigidBody.velocity.x;
            bf.stateInput.linearVelocity.y = rigidBody.velocity.y;
            bf.stateInput.linearVelocity.z = rigidBody.velocity.z;

            bf.stateInput.angularVelocity.x = rigidBody.angularVelocity.x;
            bf.stateInput.angularVelocity.y = rigidBody.angularVelocity.y;
            bf.stateInput.angularVelocity.z = rigidBody.angularVelocity.z;

            bf.stateInput.position.x = rigidBody.position.x;
            bf.stateInput.position.y = rigidBody.position.y;
            bf.stateInput.position.z = rigidBody.position.z;

            //imbalance
            bf.stateInput.motor1Imbalance.x = config.motorConfig.motorImbalance.x;
            bf.stateInput.motor1Imbalance.y = config.motorConfig.motorImbalance.y;
            bf.stateInput.motor1Imbalance.z = config.motorConfig.motorImbalance.z;

            bf.stateInput.motor2Imbalance.x = config.motorConfig.motorImbalance.x;
            bf.stateInput.motor2Imbalance.y = config.motorConfig.motorImbalance.y;
            bf.stateInput.motor2Imbalance.z = config.motorConfig.motorImbalance.z;

            bf.stateInput.motor3Imbalance.x = config.motorConfig.motorImbalance.x;
            bf.stateInput.motor3Imbalance.y = config.motorConfig.motorImbalance.y;
            bf.stateInput.motor3Imbalance.z = config.motorConfig.motorImbalance.z;

            bf.stateInput.motor4Imbalance.x = config.motorConfig.motorImbalance.x;
            bf.stateInput.motor4Imbalance.y = config.motorConfig.motorImbalance.y;
            bf.stateInput.motor4Imbalance.z = config.motorConfig.motorImbalance.z;

            //frame noise
            bf.stateInput.gyroBaseNoiseAmp = config.gyroBaseNoiseAmp;

            bf.stateInput.gyrobaseNoiseFreq = config.gyrobaseNoiseFreq;

            bf.stateInput.frameHarmonic1Amp = config.frameHarmonic1Amp;
            bf.stateInput.frameHarmonic1Freq = config.frameHarmonic1Freq;

            bf.stateInput.frameHarmonic2Amp = config.frameHarmonic2Amp;
            bf.stateInput.frameHarmonic2Freq = config.frameHarmonic2Freq;

            //prop damage
            bf.stateInput.propDamage[0] = prop1.damage;
            bf.stateInput.propDamage[1] = prop2.damage;
            bf.stateInput.propDamage[2] = prop3.damage;
            bf.stateInput.propDamage[3] = prop4.damage;

            //ground effect
            bf.stateInput.groundEffect[0] = getGroundEffectFactor(0);
            bf.stateInput.groundEffect[1] = getGroundEffectFactor(1);
            bf.stateInput.groundEffect[2] = getGroundEffectFactor(2);
            bf.stateInput.groundEffect[3] = getGroundEffectFactor(3);

            //contacts
            bf.stateInput.contact = (byte)(contacts > 0 ? 1 : 0);

            // Called after every stateInput field has been written; the code below then reads the
            // velocities back from stateInput.
            bf.Update();

            fixedUpdateCalls++;

            if (timeSinceStart - timeSinceLastPackageCount > 1.0)
            {
                fixedUpdateCalls = 0;
                timeSinceLastPackageCount = timeSinceStart;
            }

            //apply contact friction, reduce angular and linear overall velocity on contacts
            if (bf.stateInput.contact == 1)
            {
                // Lerp(a, b, t) is a + (b - a)·t, so with linearContactInfluence 0.6 the result is
                // 40% stateInput velocity plus 60% of the Rigidbody's current velocity. For
                // example, stateInput vy 2 and Rigidbody vy 0 give 0.8. The angular blend at 0.3
                // keeps 30% of the current value.
                rigidBody.velocity = Vector3.Lerp(
					new Vector3(bf.stateInput.linearVelocity.x, bf.stateInput.linearVelocity.y, bf.stateInput.linearVelocity.z),
					rigidBody.velocity,
					linearContactInfluence
				);
                rigidBody.angularVelocity = Vector3.Lerp(
					new Vector3(bf.stateInput.angularVelocity.x, bf.stateInput.angularVelocity.y, bf.stateInput.angularVelocity.z),
					rigidBody.angularVelocity,
					angularContactInfluence
				);
            }
            else
            {
                // Without contact, the stateInput velocities replace the Rigidbody's outright.
                linearVel = new Vector3(bf.stateInput.linearVelocity.x, bf.stateInput.linearVelocity.y, bf.stateInput.linearVelocity.z);
                angularVel = new Vector3(bf.stateInput.angularVelocity.x, bf.stateInput.angularVelocity.y, bf.stateInput.angularVelocity.z);

                rigidBody.angularVelocity = angularVel;
                rigidBody.velocity = linearVel;
            }
        }

        /// <summary>
        /// Each exit removes one contact, and the count is held at zero so that extra exits cannot
        /// make it negative.
        /// </summary>
        void OnCollisionExit(Collision collision)
        {
            contacts--;
            if (contacts < 0)
            {
                contacts = 0;
            }
        }

        /// <summary>
        /// Uses this body's collider at the first contact point, so a hit on a propeller collider
        /// is passed to that Propeller. Every enter adds one contact, whatever part was hit.
        /// </summary>
        void OnCollisionEnter(Collision collision)
        {
            GameObject col = collision.GetContact(0).thisCollider.gameObject;

            var prop = col.GetComponent<Propeller>();
            if (prop != null)
            {
                prop.OnCollision(collision);
            }
            else
            {
                col.transform.IsChildOf(transform);
            }
            contacts++;
        }

        /// <summary>
        /// Logs the size of the serialized osdTiles array, from which UpdateOsd picks tiles by byte
        /// value.
        /// </summary>
        void loadOsdTiles()
        {
            Debug.Log("tile count: " + osdTiles.Length);
        }

        /// <summary>
        /// On the frame whose deltaTime exceeds the time left, the timer reaches or passes zero and
        /// the overlay is cleared once; for example, 0.01 s left with a deltaTime of 0.016 clears
        /// it. Then bf.osd.Update() runs and the bytes are compared one by one with the last drawn
        /// copy.
        /// </summary>
        void UpdateOsd(byte[] osdData)
        {
            if (osdOverlayTimer > 0)
            {
                if (Time.deltaTime > osdOverlayTimer)
                {
                    bf.osd.ClearOverlay();
                }
                osdOverlayTimer -= Time.deltaTime;
            }
            bf.osd.Update();
            if (osdDataTemp == osdData)
            {
                return;
            }
            for (int i = 0; i < osdData.Length; i++)
            {
                if (osdData[i] != osdDataTemp[i])
                {
                    // Cell i sits at column i % 30 and row i / 30. The tilemap position shifts
                    // columns by -15 and counts rows down from 8, so i = 31 gives x 1, y 1 and
                    // tile position (-14, 7).
                    int x = i % 30;
                    int y = i / 30;

                    int cellIndex = (y * 30) + x;

                    if (cellIndex < osdData.Length)
                    {
                        byte c = osdData[cellIndex];

                        // Splitting c into the column and row of a 36-wide sheet and joining them
                        // again gives back c, so the tile index equals the byte value: 75 gives tx
                        // 3 and ty 2, which give 75. Bytes with no tile leave the cell unchanged.
                        int tx = c % 36;
                        int ty = c / 36;
                        int tileIndex = (ty * 36) + tx;

                        if (tileIndex < osdTiles.Length)
                        {
                            osdTileMap.SetTile(new Vector3Int(-15 + x, 8 - y, 0), osdTiles[tileIndex]);
                        }
                    }
                }
            }

            // Saves the drawn state so that the next call repaints only the differences.
            Array.Copy(osdData, osdDataTemp, osdData.Length);
        }

        ////////////////////////////////////////
		/// SIMITL
		///////////////////////////////////////

        void setInitPhysicsParams()
        {
            // Caches the motor positions on this component, then copies them one component at a
            // time into stateInit.
            motor1pos = config.motor1Pos;
            motor2pos = config.motor2Pos;
            motor3pos = config.motor3Pos;
            motor4pos = config.motor4Pos;

            bf.stateInit.quadMotorPos[0].x = motor1pos.x;
            bf.stateInit.quadMotorPos[0].y = motor1pos.y;
            bf.stateInit.quadMotorPos[0].z = motor1pos.z;
            bf.stateInit.quadMotorPos[1].x = motor2pos.x;
            bf.stateInit.quadMotorPos[1].y = motor2pos.y;
            bf.stateInit.quadMotorPos[1].z = motor2pos.z;
            bf.stateInit.quadMotorPos[2].x = motor3pos.x;
            bf.stateInit.quadMotorPos[2].y = motor3pos.y;
            bf.stateInit.quadMotorPos[2].z = motor3pos.z;
            bf.stateInit.quadMotorPos[3].x = motor4pos.x;
            bf.stateInit.quadMotorPos[3].y = motor4pos.y;
            bf.stateInit.quadMotorPos[3].z = motor4pos.z;

            // A fixed ambient temperature is sent to the simulator; it is not read from config.
            bf.stateInit.ambientTemp = 22.0f; //ambient temperature

            // Total mass is the frame plus four motors, four propellers and one battery; for
            // example, 0.3 + 4×0.03 + 4×0.005 + 0.2 = 0.64. The same value goes to the Rigidbody
            // and to the simulator, so both work with one mass.
            float mass =
				config.mass +
				config.motorConfig.mass * 4 +
				config.propellerConfig.mass * 4 +
				config.batteryConfig.mass;

            rigidBody.mass = mass;
            bf.stateInit.quadMass = mass;

            //invert it for simulator, to use the same values as possible

            rigidBody.inertiaTensorRotation = Quaternion.identity;
            // Stores Unity's computed tensor before it is replaced below.
            inertiaTensor = rigidBody.inertiaTensor;

            // y is negated for the simulator, and the matrix below negates it again, so Unity gets
            // the inverse of config.invInertia with its original signs.
            bf.stateInit.quadInvInertia.x = config.invInertia.x;
            bf.stateInit.quadInvInertia.y = -config.invInertia.y;
            bf.stateInit.quadInvInertia.z = config.invInertia.z;

            //force invert tensor on unity
            Matrix4x4 tmat = new Matrix4x4(
				new Vector4(bf.stateInit.quadInvInertia.x, 0, 0, 0),
				new Vector4(0, -bf.stateInit.quadInvInertia.y, 0),
				new Vector4(0, 0, bf.stateInit.quadInvInertia.z, 0),
				new Vector4(0, 0, 0, 1)
			);
            // Inverting a diagonal matrix takes the reciprocal of each entry, so invInertia (200,
            // 100, 200) gives an inertia tensor of (0.005, 0.01, 0.005).
            Matrix4x4 invtmat = tmat.inverse;
            rigidBody.inertiaTensor = new Vector3(invtmat.m00, invtmat.m11, invtmat.m22);
        }

        /// <summary>
        /// Writes the per-motor electrical values at motorIndex, which must be 0-3. The thermal and
        /// maximum values are single fields shared by all motors, so the last call sets them.
        /// </summary>
        public void setInitMotorParams(int motorIndex, float Kv, float R, float I0, float Rth, float Cth, float maxT)
        {
            bf.stateInit.motorKV[motorIndex] = Kv;
            bf.stateInit.motorR[motorIndex] = R;
            bf.stateInit.motorI0[motorIndex] = I0;
            bf.stateInit.motorRth = Rth;
            bf.stateInit.motorCth = Cth;
            bf.stateInit.motorMaxT = maxT;
        }

        /// <summary>
        /// Sends one propeller setup for all four props and also sets each local Propeller's
        /// durability.
        /// </summary>
        public void setPropParams(byte bladeCount, float rpm, float a, float torque_fac, float inertia, Vector3 thrust, float harmonic1Amp, float harmonic2Amp, float durability)
        {
            bf.stateInit.propBladeCount = bladeCount;
            bf.stateInit.propMaxRpm = rpm;
            bf.stateInit.propAFactor = a;
            bf.stateInit.propTorqueFactor = torque_fac;
            bf.stateInit.propInertia = inertia;
            bf.stateInit.propThrustFactor.x = thrust.x;
            bf.stateInit.propThrustFactor.y = thrust.y;
            bf.stateInit.propThrustFactor.z = thrust.z;
            bf.stateInit.propHarmonic1Amp = harmonic1Amp;
            bf.stateInit.propHarmonic2Amp = harmonic2Amp;

            //update current props
            prop1.durability = durability;
            prop2.durability = durability;
            prop3.durability = durability;
            prop4.durability = durability;
        }

        /// <summary>
        /// Copies the drag area for each axis and the drag constant into stateInit.
        /// </summary>
        public void setFrameParams(Vector3 drag_area, float drag_c)
        {
            bf.stateInit.frameDragArea.x = drag_area.x;
            bf.stateInit.frameDragArea.y = drag_area.y;
            bf.stateInit.frameDragArea.z = drag_area.z;
            bf.stateInit.frameDragConstant = drag_c;
        }

        /// <summary>
        /// Battery values that are only passed into stateInit; this component does not use them
        /// itself.
        /// </summary>
        public void setQuadParams(float MaxVoltageSag, byte CellCount, float BatCapacityCharged, float BatCapacity)
        {
            bf.stateInit.maxVoltageSag = MaxVoltageSag;
            bf.stateInit.quadBatCellCount = CellCount;
            bf.stateInit.quadBatCapacityCharged = BatCapacityCharged;
            bf.stateInit.quadBatCapacity = BatCapacity;
        }

        /// <summary>
        /// Returns 0 when the ray misses and rises linearly toward 1 as the ground nears the ray
        /// origin; for example, maxGroundEffectDist 0.5 and a hit at 0.1 give 0.8. The config motor
        /// offset is added to the world position as it stands, and the ray points along the quad's
        /// own down direction. Any index outside 0-3 casts from the body origin.
        /// </summary>
        public float getGroundEffectFactor(int motorIndex)
        {
            Vector3 pos = gameObject.transform.position;
            switch (motorIndex)
            {
                case 0:
                    pos += config.motor1Pos;
                    break;
                case 1:
                    pos += config.motor2Pos;
                    break;
                case 2:
                    pos += config.motor3Pos;
                    break;
                case 3:
                    pos += config.motor4Pos;
                    break;
            }

            // Inverting the mask makes the ray hit every layer except those whose bits are set in
            // 68.
            int layer_mask = 68;

            layer_mask = ~layer_mask;
            bool didHit = Physics.Raycast(pos, gameObject.transform.rotation * Vector3.down, out RaycastHit hit, config.maxGroundEffectDist, layer_mask);

            float groundFactor = 0.0f;

            if (didHit)
            {
                groundFactor = 1.0f - ((hit.distance) / config.maxGroundEffectDist);
            }
            return groundFactor;
        }

        /// <summary>
        /// Cubic ease-in-out: t is scaled by half the duration d. The first half rises as c/2·t³
        /// from b, and the second half mirrors it to reach b + c at t = d. With b 0, c 1 and d 1, t
        /// = 0.25 gives 0.0625 and t = 0.75 gives 0.9375.
        /// </summary>
        private double CubicInOut(double t, double b, double c, double d)
        {
            t /= d / 2;
            if (t < 1)
            {
                return c / 2 * t * t * t + b;
            }

            t -= 2;
            return c / 2 * (t * t * t + 2) + b;
        }
    }
}
