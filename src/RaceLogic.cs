/*
 * Runs one quadcopter race scene as a singleton. PrepareRace caches the quad, creates the ghost
 * recorder and picks single or multiplayer mode; StartRace then resets timing and starts a
 * countdown, and the end of that countdown sets running and begins ghost recording. Each frame,
 * Update advances the countdown and the race clock, handles the reset/restart switch on input
 * channel 8, takes ghost samples and sends network state. FixedUpdate sweeps the quad's movement
 * since the last physics step against the gates to advance currentGateId, count laps and finish at
 * maxLaps. Network events keep one NetworkQuad per client id, and only the master broadcasts
 * restarts; PrepareRace must run before StartRace, because tts, quad and the ghost recorder are
 * set only there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static TeldaLin.Multiplayer;
using TMPro;
using static TeldaLin.WebApi;
using System.Threading.Tasks;

namespace TeldaLin
{
    public class RaceLogic : MonoBehaviourSingleton<RaceLogic>
    {
        /// <summary>
        /// Its transform feeds gate checks, ghost samples and network state. PrepareRace takes its
        /// Quad component, and FixedUpdate does nothing while it is unassigned.
        /// </summary>
        public GameObject quadObject;

        public GameObject osdCanvas;        
        public GameObject raceHudCanvas;
        public GameObject replayCanvas;
        public GameObject leaderBoardCanvas;
        public GameObject helpCanvas;
        public GameObject leaderBoardHudButton;

        public Chat chat;
        public NetworkResults networkResults;

        public PanelToggle errorPanel;
        public TextMeshProUGUI errorMessageText;        
        public GameObject loadingSpinner;

        public TextMeshProUGUI quadNameText;
        public TextMeshProUGUI trackNameText;
        public StartCountDown startCountDown;

        public LapTimeManager lapTimes;
        public RaceFinish raceFinish;

        public QuadStatus quadStatus;
        public CustomInputInstance customInputInstance;
        public LeaderBoard leaderBoard;
        public GateIconHud gateIconHud;

        /// <summary>
        /// LapPass finishes the race when the completed-lap count reaches this value, so with 3 the
        /// third lap pass ends it.
        /// </summary>
        public int maxLaps = 3;

        /// <summary>
        /// Completed laps, starting at 0; currentGateId is the gateId of the next gate that must be
        /// crossed.
        /// </summary>
        public int lap = 0;
        public int currentGateId = 0;
        /// <summary>
        /// startTime and lapStartTime are Time.timeAsDouble stamps; while running, the race clock
        /// shows now minus startTime.
        /// </summary>
        public double startTime = 0;

        public double lapStartTime = 0;
        public double endTime = 0;
        public bool running = false;
        public bool finished = false;

        /// <summary>
        /// Seconds on resetTriggerTimer, which counts unscaled time since the last reset. If the
        /// switch is released after resetTimeOut, physics unfreezes; if it is held past
        /// restartTimeout, the race restarts; if it is released after rearmTimeOut, the arm
        /// unlocks.
        /// </summary>
        public float resetTimeOut = 0.66f;
        public float restartTimeout = 0.75f;
        public float rearmTimeOut = 1f;
        public bool armLock = false;

        // start countdown: 3,2,1,GO!
        public double countDownStartTime = 0;
        public bool countDownRunning = false;
        /// <summary>
        /// Update ends the countdown once more than this many seconds have passed since
        /// countDownStartTime, and shows the remaining time, e.g. 3.9 - 1.5 = 2.4 after 1.5 s.
        /// </summary>
        public double countDownTime = 3.9;

        /// <summary>
        /// Crossing order comes from each TrackGate's data.gateId, not from list position. Ids are
        /// expected to run 0 to Count-1, because reaching Count completes a lap.
        /// </summary>
        public List<GameObject> gates = new List<GameObject>();
        /// <summary>
        /// Checked in list order on each physics step; the first one crossed repairs the quad.
        /// </summary>
        public List<GameObject> repairGates = new List<GameObject>();
        /// <summary>
        /// Given the start position and the quad in PrepareRace. Its failed flag, read when the
        /// countdown ends, marks an early start.
        /// </summary>
        public StartProtection startProtection = new StartProtection();

        private Transform startQuadTransform;
        private Quad quad;
        private GhostRecorder ghostRecorder;
        public GhostReplayer ghostReplayer;
        private bool showingGhostReplay = false;
        

        public int onlineTrackId = -1;
        public int quadCopterId = -1;

        public bool mIsNetworkMode = false;
        public bool mIsMaster = false;
        /// <summary>
        /// Started with a 1/30 s period in network mode; UpdateNetworking sends state only when the
        /// timer reports a tick.
        /// </summary>
        private Timer mNetworkTimer = new Timer();
        /// <summary>
        /// One entry per client id taken from message headers, added on Join and removed on Leave.
        /// The local client also has an entry, but its object is deactivated.
        /// </summary>
        public Dictionary<uint, NetworkQuad> mNetworkQuads = new Dictionary<uint, NetworkQuad>();
        public GameObject mNetworkQuadPrefab = null;
        /// <summary>
        /// Reused for every state send, with every field overwritten before sending.
        /// </summary>
        StateMessage mStateMessage = new StateMessage();

        public GhostQuad ghostQuad1;

        TTS tts;
        public AudioSource audioSource;
        public AudioClip startSoundAudioClip;
        public AudioClip lapPassSoundAudioClip;
        public AudioClip finishPassSoundAudioClip;

        /// <summary>
        /// Minimum gap in seconds between unforced ghost samples.
        /// </summary>
        double ghostSampleTime = 0.1f;

        /// <summary>
        /// Position changes shorter than eps per physics step are ignored and oldPos is kept, so
        /// slow drift builds up until it exceeds eps. epsFwd starts each gate ray that far behind
        /// oldPos and lengthens it by the same amount, so a crossing right at oldPos is still hit.
        /// </summary>
        float eps = 0.001f;
        float epsFwd = 0.002f;
        /// <summary>
        /// oldPos, diff and dir are shared between FixedUpdate and the two gate checks for the
        /// current physics step.
        /// </summary>
        Vector3 oldPos = Vector3.zero;
        Vector3 diff = Vector3.zero;
        Vector3 dir = Vector3.zero;

        /// <summary>
        /// Set together by QueueResetUnlock and cleared one at a time in Update, once each timeout
        /// has passed with the switch released.
        /// </summary>
        bool resetTriggered = false;
        bool rearmTriggered = false;
        float resetTriggerTimer = 0f;
        double ghostLastSampleTime;
        /// <summary>
        /// Ghost timeline in seconds: the sum of the real gaps between samples since ResetGhost.
        /// </summary>
        double ghostTime;
        bool isGhostRecording;

        /// <summary>
        /// Does nothing when no error panel is assigned.
        /// </summary>
        public void ShowError(string error)
        {
            if (errorPanel == null) return;
            errorPanel.Show();
            errorMessageText.text = error;
        }

        public void ExitToMainMenu()
        {
            MonoBehaviourSingleton<TrackLoader>.instance.LoadMainMenu();
        }

        /// <summary>
        /// Must run before StartRace. A negative trackId hides the leaderboard button. Host and
        /// join modes both enable network mode, but only the host starts as master. Ends by
        /// repairing the quad and subscribing to network events, or hiding chat and results when
        /// offline.
        /// </summary>
        public void PrepareRace(Transform start, int trackId, int quadId, string trackName, string quadName, SceneMode mode)
        {
            tts = MonoBehaviourSingleton<TTS>.instance;
            startCountDown.CountDownFinished();
            quadNameText.text = quadName;
            trackNameText.text = trackName;
            onlineTrackId = trackId;
            quadCopterId = quadId;

            startQuadTransform = start;
            if (quadObject != null)
            {
                Debug.Log("setting quad...");
                quad = quadObject.GetComponent<Quad>();
            }
            // A missing quad is only logged; later calls check quad for null before using it.
            if (quad == null)
            {
                Debug.LogError("No quad set!");
            }
            ghostRecorder = new GhostRecorder(trackId, quadId);
            if (onlineTrackId < 0)
            {
                leaderBoardHudButton.SetActive(false);
            }
            // A leaderboard pick starts a ghost download that ends either in a replay or in a race
            // opponent.
            leaderBoard.OnReplayGhostSelected = (int ghostId) => { OnReplayGhostSelected(ghostId); };
            leaderBoard.OnRaceOpponentSelected = (int ghostId) => { OnRaceOpponentSelected(ghostId); };
            startProtection.startPos = start.position;
            startProtection.quad = quadObject;
            mIsNetworkMode = (mode == SceneMode.MultiPlayerRaceHost) || (mode == SceneMode.MultiPlayerRaceJoin);
            mIsMaster = (mode == SceneMode.MultiPlayerRaceHost);

            RepairQuad();
            SetUpNetworking();
        }

        /// <summary>
        /// The start time set here is replaced when CountDownElapsed resets the race again at GO.
        /// </summary>
        public void StartRace()
        {
            ResetRace();
            StartCountDown();
        }

        void StartCountDown()
        {
            countDownStartTime = Time.timeAsDouble;
            countDownRunning = true;
            startCountDown.CountDownStarted();
            if (tts != null)
                tts.Play("3, 2, 1, and GO!", true);
            if (audioSource != null)
                audioSource.PlayOneShot(startSoundAudioClip);
        }

        /// <summary>
        /// running is set first so that StartFailed's StopRace can clear it. On a clean start,
        /// ResetRace runs again so lap and total times count from GO, not from the countdown start.
        /// StartGhostRecording already takes one forced sample, so the Start-tagged sample lands at
        /// the same ghost time, since both run in the same frame.
        /// </summary>
        void CountDownElapsed()
        {
            countDownRunning = false;
            running = true;
            startCountDown.CountDownFinished();
            if (startProtection.failed)
            {
                StartFailed();
                return;
            }
            ResetRace();
            ResetGhost();
            StartGhostRecording();
            SampleGhost(true, GhostEvent.Start);
            StartGhostQuads();
        }

        public void StartFailed()
        {
            Debug.Log("early start detected");
            StopRace();
            raceFinish.RaceDNF();
        }

        

        /// <summary>
        /// The Finish sample must be taken before StopRace, because StopRace stops recording and
        /// SampleGhost would then record nothing. The upload starts after StopRace, so the recorded
        /// ghost is complete.
        /// </summary>
        void RaceFinished(double time)
        {
            SendMultiplayerRaceTime(time);
            SampleGhost(true, GhostEvent.Finish);
            StopRace();
            raceFinish.RaceFinished();
            StartCoroutine(UploadGhostDataAsync());
        }

        /// <summary>
        /// In network mode, sends the lap time to other clients; it also tags a Lap sample on the
        /// ghost.
        /// </summary>
        void LapFinished(double time)
        {
            SendMultiplayerLapTime(time);
            SampleGhost(true, GhostEvent.Lap);
        }

        /// <summary>
        /// Also used for early starts and when a replay opens. It stops recording and hides the
        /// ghost opponent but does not clear lap times.
        /// </summary>
        public void StopRace()
        {
            running = false;
            finished = true;
            countDownRunning = false;
            StopGhostRecording();
            StopGhostQuads();
        }

        /// <summary>
        /// Both clocks restart at the current time; lapTimes.UpdateTime(0, false) shows zero until
        /// Update takes over while running.
        /// </summary>
        public void ResetRace()
        {
            lapTimes.ClearTimes();
            raceFinish.RaceStarted();
            lap = 0;
            currentGateId = 0;
            startProtection.Restart();
            lapStartTime = Time.timeAsDouble;
            startTime = lapStartTime;
            endTime = 0;
            lapTimes.UpdateTime(0, false);
        }

        /// <summary>
        /// In network mode the master only broadcasts Restart and does not restart here; receivers
        /// restart locally in OnRestart. Everyone else restarts immediately without sending
        /// anything, including single-player, where mIsMaster stays false.
        /// </summary>
        public void RestartRace()
        {
            Debug.Log("Restart Race");

            if (mIsMaster)
            {
                SendMultiplayerRestart();
            }
            else
            {
                ExecRaceRestart();
            }
        }

        /// <summary>
        /// The quad is moved back with its arm locked and physics frozen, and QueueResetUnlock
        /// leaves the unlocking to Update after the switch is released. finished is cleared before
        /// a fresh countdown starts.
        /// </summary>
        void ExecRaceRestart()
        {
            StopRace();
            ResetQuadToStartPos();
            RepairQuad();
            finished = false;
            StartRace();
        }

        void RepairQuad()
        {
            if (quad != null)
            {
                Debug.Log("Repair quad...");
                quad.Repair();
            }
        }

        /// <summary>
        /// Uses the quad's own ResetQuad instead of the start transform used by
        /// ResetQuadToStartPos. Arm and physics stay locked until Update releases them through the
        /// queued timers.
        /// </summary>
        void ResetQuad()
        {            
            if (quad != null && startQuadTransform != null)
            {
                Debug.Log("Reset quad...");
                quad.LockArm();
                quad.FreezePhysics();
                quad.ResetTrail();
                quad.ResetQuad();
                quad.ResetTrail();
            }
            QueueResetUnlock();
        }


        void ResetQuadToStartPos()
        {
            if (quad != null && startQuadTransform != null)
            {
                Debug.Log("Reset quad...");
                quad.LockArm();
                quad.FreezePhysics();
                quad.ResetTrail();
                quad.SetTransform(startQuadTransform);
                quad.ResetTrail();
            }
            QueueResetUnlock();
        }

        /// <summary>
        /// Restarts resetTriggerTimer at zero and arms both release steps; it runs even when the
        /// quad or the start transform is missing.
        /// </summary>
        void QueueResetUnlock()
        {
            resetTriggerTimer = 0f;
            resetTriggered = true;
            rearmTriggered = true;
        }

        /// <summary>
        /// Like UnlockQuadArm, does nothing until PrepareRace has set a start transform.
        /// </summary>
        void UnlockQuadPhysics()
        {
            if (quad != null && startQuadTransform != null)
            {
                Debug.Log("Unlock quad physics...");
                quad.UnFreezePhysics();
                quad.ResetTrail();
            }
        }

        void UnlockQuadArm()
        {
            if (quad != null && startQuadTransform != null)
            {
                Debug.Log("Unlock quad arm...");
                quad.UnLockArm();
                quad.ResetTrail();
            }
        }

        /// <summary>
        /// Polls the upload task each frame with WaitUntil. It uploads only for an online track id
        /// and a logged-in user, and only logs the result. The spinner is shown for the whole
        /// coroutine, even when nothing is uploaded.
        /// </summary>
        IEnumerator UploadGhostDataAsync()
        {
            if (loadingSpinner != null)
            {
                loadingSpinner.SetActive(true);
            }
            if (onlineTrackId != -1 && MonoBehaviourSingleton<NetworkController>.instance.IsLoggedIn())
            {
                Task<ApiResponse> task = MonoBehaviourSingleton<NetworkController>.instance.AddRaceTime(onlineTrackId, ghostRecorder.GetGhostRef());
                yield return new WaitUntil(() => task.IsCompleted);
                if (task.Result.success)
                {
                    Debug.Log("UploadGhostDataAsync AddRaceTime success!");
                }
                else
                {
                    Debug.Log("UploadGhostDataAsync AddRaceTime failed!");
                }
            }
            if (loadingSpinner != null)
            {
                loadingSpinner.SetActive(false);
            }
        }

        /// <summary>
        /// Hides all five canvases so each Open method can then show exactly one.
        /// </summary>
        void CloseAllCanvas()
        {
            raceHudCanvas.SetActive(false);
            replayCanvas.SetActive(false);
            leaderBoardCanvas.SetActive(false);
            osdCanvas.SetActive(false);
            helpCanvas.SetActive(false);
        }

        public void OpenLeaderBoard()
        {
            CloseAllCanvas();
            leaderBoardCanvas.SetActive(true);
            leaderBoard.Open(onlineTrackId);
        }

        /// <summary>
        /// Detaches and stops any replay before restoring the race HUD and the OSD.
        /// </summary>
        public void ExitCanvas()
        {
            CloseAllCanvas();
            if (quad != null)
            {
                quad.SetGhostReplayer(null);
            }
            if (ghostReplayer != null)
            {
                ghostReplayer.Stop();
            }
            showingGhostReplay = false;
            raceHudCanvas.SetActive(true);
            osdCanvas.SetActive(true);
        }

        public void OpenHelp()
        {
            CloseAllCanvas();
            helpCanvas.SetActive(true);
        }

        /// <summary>
        /// Chat exists only in network mode.
        /// </summary>
        public void ToggleChat()
        {
            if (!mIsNetworkMode)
                return;

            chat.Toggle();
        }

        /// <summary>
        /// The callback always runs, and receives null when the user is not logged in or the
        /// request failed. On success the ghost is parsed from the JSON string in
        /// response.data.data.
        /// </summary>
        public IEnumerator GetGhost(int ghostId, System.Action<Ghost> callback = null)
        {
            Debug.Log("GetGhost: " + ghostId);
            Ghost ghost = null;

            if (loadingSpinner != null)
            {
                loadingSpinner.SetActive(true);
            }
            if (MonoBehaviourSingleton<NetworkController>.instance.IsLoggedIn())
            {
                Task<ApiGhostResponse> task = MonoBehaviourSingleton<NetworkController>.instance.GetGhost(ghostId);
                yield return new WaitUntil(() => task.IsCompleted);
                ApiGhostResponse response = task.Result;

                if (response.success)
                {
                    ghost = JsonUtility.FromJson<Ghost>(response.data.data);
                }
                else
                {
                    Debug.Log("GetGhost failed!");
                }
            }
            if (loadingSpinner != null)
            {
                loadingSpinner.SetActive(false);
            }
            callback?.Invoke(ghost);
        }

        private void SetupGhostReplay(Ghost ghost)
        {
            // Without a ghost (not logged in, or the download failed) the race goes on.
            if (ghost == null)
                return;
            // Order matters: OpenGhostReplay first loads the player's own recording into
            // ghostReplayer, and the Setup call after it replaces that with the downloaded ghost.
            // The same ghost is also kept as the opponent for later races.
            SetupGhostOpponent(ghost);
            StopRace();
            OpenGhostReplay();
            ghostReplayer.Setup(ref ghostQuad1.ghost);
        }

        /// <summary>
        /// The ghost appears only when the next race's countdown ends, through StartGhostQuads.
        /// </summary>
        private void SetupGhostOpponent(Ghost ghost)
        {
            ghostQuad1.ghost = ghost;
            ghostQuad1.replayer.Setup(ref ghostQuad1.ghost);
        }

        /// <summary>
        /// Shows the opponent only when a ghost has been assigned.
        /// </summary>
        void StartGhostQuads()
        {
            if (ghostQuad1.ghost != null)
            {
                ghostQuad1.gameObject.SetActive(true);
                ghostQuad1.replayer.Stop();
                ghostQuad1.replayer.Play();
                ghostQuad1.ResetTrail();
            }
        }

        /// <summary>
        /// Runs on every stop, with or without a ghost.
        /// </summary>
        void StopGhostQuads()
        {
            ghostQuad1.ResetTrail();
            ghostQuad1.gameObject.SetActive(false);
        }

        public void OnReplayGhostSelected(int ghostId)
        {
            Debug.Log("OnReplayGhostSelected: " + ghostId);
            StartCoroutine(GetGhost(ghostId, SetupGhostReplay));
        }

        public void OnRaceOpponentSelected(int ghostId)
        {
            Debug.Log("OnRaceOpponentSelected: " + ghostId);
            StartCoroutine(GetGhost(ghostId, SetupGhostOpponent));
        }

        /// <summary>
        /// None is reported when no connection was made; reasons not listed keep the generic
        /// disconnect text.
        /// </summary>
        public void OnDisconnectEvent(DisconnectReason reason)
        {
            string msg = "Disconnected from server.";
            switch(reason)
            {
                case DisconnectReason.None:
                {
                   msg = "Could not connect to server.";
                   break;
                }
                case DisconnectReason.ServerError:
                {
                   msg = "Server encountered an error.";
                   break;
                }
                case DisconnectReason.WrongPassword:
                {
                    msg = "Wrong Password.";
                    break;
                }
                case DisconnectReason.ServerFull:
                {
                    msg = "Server full.";
                    break;
                }

            }            
            ShowError(msg);
        }

        /// <summary>
        /// Repair, QuadChange and TrackChange events are received but ignored here.
        /// </summary>
        public void OnEventMsg(EventMessage m)
        {
           switch(m.eventType)
           {
               case EventMessage.EventType.Join:
               {
                   OnJoinEvent(m);
                   break;
               }
               case EventMessage.EventType.Leave:
               {
                   OnLeaveEvent(m);
                   break;
               }
               case EventMessage.EventType.Restart:
               {
                   OnRestart(m);
                   break;
               }
               case EventMessage.EventType.Master:
               {
                   OnMaster(m);
                   break;
               }
               case EventMessage.EventType.Lap:
               {
                   OnLap(m);
                   break;
               }
               case EventMessage.EventType.Finish:
               {
                   OnFinish(m);
                   break;
               }
               case EventMessage.EventType.Repair:
               case EventMessage.EventType.QuadChange:
               case EventMessage.EventType.TrackChange:
               {
                   break;
               }
               default:
               {
                   Debug.Log("unknown event received");
                   break;
               }
           }
        }

        /// <summary>
        /// Repeated joins for a known id are ignored. The own client also gets an entry, so its
        /// times are pushed to the results, but its object is deactivated so no second quad is
        /// drawn.
        /// </summary>
        void OnJoinEvent(EventMessage m)
        {

            uint id = m.head.clientId;
            Debug.Log("Joined: " + m.nickName + "(" + id + ")");
            if (mNetworkQuads.ContainsKey(id))
            {
                return;
            }
            GameObject go = Instantiate(mNetworkQuadPrefab, Vector3.zero, Quaternion.identity);
            NetworkQuad networkQuad = go.GetComponent<NetworkQuad>();
            networkQuad.clientId = id;
            networkQuad.nickName = m.nickName;
            if (networkQuad != null)
            {
                mNetworkQuads.Add(m.head.clientId, networkQuad);
            }
            else
            {
                Destroy(go);
            }
            if (MonoBehaviourSingleton<NetworkController>.instance.mp.IsSelf(id))
            {
                go.SetActive(false);
            }
        }

        /// <summary>
        /// States from ids without a Join entry are dropped.
        /// </summary>
        public void OnStateMsg(StateMessage m)
        {
            uint senderId = m.head.clientId;
            if (mNetworkQuads.ContainsKey(senderId))
            {
                mNetworkQuads[senderId].SetState(m);
            }
        }

        /// <summary>
        /// The quad is deactivated and removed from the dictionary before its object is destroyed.
        /// </summary>
        void OnLeaveEvent(EventMessage m)
        {
            uint id = m.head.clientId;
            Debug.Log("OnLeaveEvent:" + id);
            if (mNetworkQuads.ContainsKey(id))
            {
                Debug.Log("mNetworkQuads exists");
                Component c = mNetworkQuads[id];
                c.gameObject.SetActive(false);
                mNetworkQuads.Remove(id);
                Destroy(c.gameObject);
            }            
        }

        /// <summary>
        /// Clears every client's times before this client restarts its own race.
        /// </summary>
        void OnRestart(EventMessage m)
        {
            ClearMultiplayerRaceTimes();
            ExecRaceRestart();
        }

        /// <summary>
        /// From now on, RestartRace broadcasts Restart instead of restarting locally.
        /// </summary>
        void OnMaster(EventMessage m)
        {
            mIsMaster = true;
        }

        /// <summary>
        /// Events from unknown ids are ignored. Otherwise the lap is stored, posted to chat and the
        /// results view is refreshed.
        /// </summary>
        public void OnLap(EventMessage m)
        {
            uint id = m.head.clientId;
            if (!mNetworkQuads.ContainsKey(id))
            {
                return;
            }
            NetworkQuad networkQuad = mNetworkQuads[id];
            networkQuad.AddLapTime(m.time);
            chat.AddMessage(networkQuad.nickName + ": lap time " + LapTime.TimeToString(m.time));
            UpdateMultiplayerRaceTimes();
        }

        /// <summary>
        /// Same flow as OnLap, but sets the total race time.
        /// </summary>
        public void OnFinish(EventMessage m)
        {
            uint id = m.head.clientId;
            if (!mNetworkQuads.ContainsKey(id))
            {
                return;
            }
            NetworkQuad networkQuad = mNetworkQuads[id];
            networkQuad.SetRaceTime(m.time);
            chat.AddMessage(networkQuad.nickName + ": finished race " + LapTime.TimeToString(m.time));
            UpdateMultiplayerRaceTimes();
        }

        public void OnChatMsg(ChatMessage m)
        {
            chat.AddMessage(m.message);
        }

        /// <summary>
        /// Pushes every client's times first, then refreshes the view once.
        /// </summary>
        void UpdateMultiplayerRaceTimes()
        {
            foreach (uint id in mNetworkQuads.Keys)
            {
                NetworkQuad networkQuad = mNetworkQuads[id];
                networkResults.UpdateResult(networkQuad);
            }
            networkResults.UpdateView();
        }

        void ClearMultiplayerRaceTimes()
        {
            foreach (uint id in mNetworkQuads.Keys)
            {
                NetworkQuad networkQuad = mNetworkQuads[id];
                networkQuad.ClearTimes();
            }
            networkResults.Clear();
        }

        /// <summary>
        /// The time is narrowed to float for the message.
        /// </summary>
        void SendMultiplayerLapTime(double time)
        {
            if (mIsNetworkMode)
            {
                EventMessage m = new EventMessage();
                m.eventType = EventMessage.EventType.Lap;
                m.time = (float)time;
                MonoBehaviourSingleton<NetworkController>.instance.mp.SendEvent(m);
            }
        }

        void SendMultiplayerRaceTime(double time)
        {
            if (mIsNetworkMode)
            {
                EventMessage m = new EventMessage();
                m.eventType = EventMessage.EventType.Finish;
                m.time = (float)time;
                MonoBehaviourSingleton<NetworkController>.instance.mp.SendEvent(m);
            }
        }

        /// <summary>
        /// Checks both flags again, so nothing is sent offline.
        /// </summary>
        void SendMultiplayerRestart()
        {
            if (mIsNetworkMode && mIsMaster)
            {
                EventMessage m = new EventMessage();
                m.eventType = EventMessage.EventType.Restart;
                MonoBehaviourSingleton<NetworkController>.instance.mp.SendEvent(m);
            }
        }

        /// <summary>
        /// Handlers are attached to mp only in network mode; offline, the chat and results panels
        /// are hidden.
        /// </summary>
        void SetUpNetworking()
        {
            chat.Setup();
            if (mIsNetworkMode)
            {
                mNetworkTimer.Start(1f/30f, false);
                MonoBehaviourSingleton<NetworkController>.instance.mp.OnDisconnect += OnDisconnectEvent;
                MonoBehaviourSingleton<NetworkController>.instance.mp.OnEvent += OnEventMsg;
                MonoBehaviourSingleton<NetworkController>.instance.mp.OnState += OnStateMsg;
                MonoBehaviourSingleton<NetworkController>.instance.mp.OnChat += OnChatMsg;
            }
            else
            {
                chat.Deactivate();
                networkResults.Hide();
            }
        }

        /// <summary>
        /// mp.Update and the state send both run only on timer ticks and only with a quad present.
        /// Rotation goes out as Euler angles in degrees. Exceptions are caught and logged, so a
        /// network error does not escape Update.
        /// </summary>
        void UpdateNetworking()
        {
            if (!mIsNetworkMode)
            {
                return;
            }

            try
            {
                // send with network rate
                if (mNetworkTimer.Update(Time.deltaTime))
                {
                    if (quadObject != null && quad != null)
                    {
                        MonoBehaviourSingleton<NetworkController>.instance.mp.Update();
                        mStateMessage.timestamp = Time.timeAsDouble;
                        Transform t = quadObject.transform;
                        mStateMessage.x = t.position.x;
                        mStateMessage.y = t.position.y;
                        mStateMessage.z = t.position.z;
                        Vector3 r = t.rotation.eulerAngles;
                        mStateMessage.rx = r.x;
                        mStateMessage.ry = r.y;
                        mStateMessage.rz = r.z;

                        mStateMessage.m1rpm = quad.motor1.currentRpm;
                        mStateMessage.m2rpm = quad.motor2.currentRpm;
                        mStateMessage.m3rpm = quad.motor3.currentRpm;
                        mStateMessage.m4rpm = quad.motor4.currentRpm;


                        MonoBehaviourSingleton<NetworkController>.instance.mp.SendState(mStateMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.Log(ex);
            }
        }

        /// <summary>
        /// Input channel 8 is the reset switch, and a value above 0.75 counts as pressed. Example:
        /// pressing at t=0 resets the quad. Releasing at 0.5 s unfreezes physics on the first frame
        /// past 0.66 s and unlocks the arm past 1 s, while holding past 0.75 s restarts the race.
        /// </summary>
        public void Update()
        {
            // calc time elapsed if waiting for quad reset
            if (resetTriggered || rearmTriggered)
            {
                // Unscaled time keeps the timeouts running even if timeScale changes.
                resetTriggerTimer += Time.unscaledDeltaTime;
            }
            // update gui
            if (quad != null)
            {
                quadStatus.UpdatePropStatus(quad.prop1.damage, quad.prop2.damage, quad.prop3.damage, quad.prop4.damage);
                quadStatus.UpdateRpm(quad.motor1.currentRpm, quad.motor2.currentRpm, quad.motor3.currentRpm, quad.motor4.currentRpm);
                quadStatus.UpdateTemp(quad.motor1.temp, quad.motor2.temp, quad.motor3.temp, quad.motor4.temp);
            }

            // countdown
            if (countDownRunning)
            {
                startProtection.Update();
                // show count down
                startCountDown.UpdateTime(countDownTime - (Time.timeAsDouble - countDownStartTime));
                if (countDownStartTime + countDownTime < Time.timeAsDouble)
                {
                    CountDownElapsed();
                }
            }

            // update race time
            if (running)
            {
                lapTimes.UpdateTime(Time.timeAsDouble - MonoBehaviourSingleton<RaceLogic>.instance.startTime, false);
            }
            // Without an input instance the method returns here, so reset handling, ghost sampling
            // and network sends all stop.
            if (customInputInstance == null)
            {
                return;
            }
            // reset quad
            if (customInputInstance.values[8] > 0.75f && !resetTriggered && quad != null)
            {
                Debug.Log("Reset quad...");
                ResetQuad();
            }
            if (resetTriggered && customInputInstance.values[8] < 0.75f && resetTriggerTimer > resetTimeOut)
            {
                resetTriggered = false;   
                UnlockQuadPhysics();
            }
            else if (resetTriggered && customInputInstance.values[8] > 0.75f && resetTriggerTimer > restartTimeout)
            {
                resetTriggered = false;  
                Debug.Log("Restart race...");
                RestartRace();
            }
            // unlock arming
            if (rearmTriggered && customInputInstance.values[8] < 0.75f && resetTriggerTimer > rearmTimeOut)
            {
                rearmTriggered = false;             
                UnlockQuadArm();
            }

            // Unforced: a sample is taken only after ghostSampleTime has passed.
            SampleGhost(false);
            UpdateNetworking();
        }

        /// <summary>
        /// Sets the last sample time to now, so the first forced sample adds nothing to ghostTime.
        /// </summary>
        void StartGhostRecording()
        {
            isGhostRecording = true;
            ghostLastSampleTime = Time.timeAsDouble;
            SampleGhost(true);
        }

        void StopGhostRecording()
        {
            isGhostRecording = false;
        }

        void ResetGhost()
        {
            ghostTime = 0;
            ghostLastSampleTime = 0;
            if (ghostRecorder != null)
            {
                ghostRecorder.clear();
            }
        }

        /// <summary>
        /// ghostTime grows by the real gap, not by ghostSampleTime. At 60 fps an unforced sample
        /// happens on the first frame past 0.1 s, about 0.117 s, and ghostTime advances by that
        /// amount. Forced samples bypass the interval but still add their gap.
        /// </summary>
        void SampleGhost(bool forceSample, GhostEvent ghostEvent = GhostEvent.None)
        {
            if (ghostRecorder != null && isGhostRecording)
            {
                double timeDiff = Time.timeAsDouble - ghostLastSampleTime;
                bool sampleTimeReached = timeDiff > ghostSampleTime;
                if (forceSample || sampleTimeReached)
                {
                    ghostTime += timeDiff;
                    ghostRecorder.addSample(ghostTime, quadObject.transform, ref quad, ghostEvent);
                    ghostLastSampleTime = Time.timeAsDouble;
                }
            }
        }        

        /// <summary>
        /// Loads the player's own last recording into the replayer.
        /// </summary>
        public void OpenGhostReplay()
        {
            CloseAllCanvas();            
            showingGhostReplay = true;
            replayCanvas.SetActive(true);
            if (ghostReplayer != null)
            {
                ghostReplayer.Setup(ref ghostRecorder.GetGhostRef());
            }
        }

        /// <summary>
        /// The quad gets the replayer before playback starts; ExitCanvas and StopGhostReplay detach
        /// it again.
        /// </summary>
        public void PlayGhostReplay()
        {
            if (quad != null)
            {
                quad.SetGhostReplayer(ghostReplayer);
            }
            if (ghostReplayer != null)
            {
                ghostReplayer.Play();
            }
        }

        public void PauseGhostReplay()
        {
            if (ghostReplayer != null)
            {
                ghostReplayer.Pause();
            }
        }

        public void StopGhostReplay()
        {
            if (quad != null)
            {
                quad.SetGhostReplayer(null);
            }
            if (ghostReplayer != null)
            {
                ghostReplayer.Stop();
            }
        }

        /// <summary>
        /// Lap 3 gives "Lap 3: ".
        /// </summary>
        string LapToTTSString(int lap)
        {
            return String.Format("Lap {0:0}: ", lap);
        }

        /// <summary>
        /// Example: 75.25 s gives m=1, s=15, ms=250, spoken as "1 minutes 15.250 seconds"; ms is
        /// padded to three digits, so 0.05 s reads as "0.050".
        /// </summary>
        string TimeToTTSString(double timeInSec)
        {
            // Negative times are read as their absolute value, and milliseconds are truncated, not
            // rounded.
            float secAbs = Mathf.Abs((float)timeInSec);
            int m = (int)(secAbs / 60);
            int s = (int)((secAbs % 60));
            int ms = (int)(((secAbs - (int)secAbs)) * 1000);
            if (m == 0)
            {
                return String.Format("{0:0}.{1:000} seconds", s, ms);
            }
            else
            {
                return String.Format("{0:0} minutes {1:0}.{2:000} seconds", m, s, ms);
            }
        }

        /// <summary>
        /// Also reachable from the inspector context menu. Tags a Gate sample, then expects the
        /// next gate id.
        /// </summary>
        [ContextMenu("fake gate pass")]
        void GatePass()
        {
            SampleGhost(true, GhostEvent.Gate);
            currentGateId += 1;
        }

        /// <summary>
        /// Trace with maxLaps 3: lap is 0, 1 and 2 on the three passes and becomes 3 after the
        /// third, which finishes the race. lapTimes receives the lap index before the increment,
        /// while the spoken lap number is the one after it. currentGateId returns to 0, so the
        /// first gate is expected again.
        /// </summary>
        [ContextMenu("fake lap pass")]
        void LapPass()
        {
            currentGateId = 0;
            double lapTime = Time.timeAsDouble - lapStartTime;
            double totalTime = Time.timeAsDouble - startTime;
            lapTimes.OnLapFinish(lap, lapTime, totalTime);
            LapFinished(lapTime);
            lapStartTime = Time.timeAsDouble;
            lap += 1;
            if (lap == maxLaps)
            {
                lapTimes.OnRaceFinish(totalTime);
                RaceFinished(totalTime);
                if (tts != null)
                    tts.Play("The race is completed. " + LapToTTSString(lap) + TimeToTTSString(lapTime) + ". Total time: " + TimeToTTSString(totalTime), false);
                if (audioSource != null)
                    audioSource.PlayOneShot(finishPassSoundAudioClip);
            }
            else
            {
                if (tts != null)
                    tts.Play(LapToTTSString(lap) + TimeToTTSString(lapTime), false);
                if (audioSource != null)
                    audioSource.PlayOneShot(lapPassSoundAudioClip);
            }
        }

        /// <summary>
        /// Finds the gate whose gateId equals currentGateId and casts a ray along this step's
        /// movement, starting epsFwd behind oldPos with length diff.magnitude + epsFwd. It returns
        /// true only on a crossing, which lets FixedUpdate check the following gate in the same
        /// step. Example: with 5 gates, crossing id 4 raises currentGateId to 5, which is at least
        /// Count, so a lap completes. If no gate id matches, it returns false.
        /// </summary>
        bool CheckGatePass()
        {            
            foreach (GameObject g in gates)
            {
                TrackGate gate = g.GetComponent<TrackGate>();
                if (gate == null)
                    continue;
                if (gate.data.gateId == currentGateId)
                {
                    if (gateIconHud != null)
                    {
                        // The HUD points at the expected gate even when that gate isn't crossed
                        // this step.
                        gateIconHud.SetCurrentGatePos(gate.icon.transform.position);
                    }
                    dir = diff.normalized;
                    if (gate.CheckPass(oldPos - dir * epsFwd, dir, diff.magnitude + epsFwd))
                    {                        
                        GatePass();
                        if (currentGateId >= gates.Count)
                        {
                            LapPass();
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the same ray as CheckGatePass on every step with movement, even outside a running
        /// race, and repairs at most once per step.
        /// </summary>
        void CheckRepairGatePass()
        {
            foreach (GameObject g in repairGates)
            {
                RepairGate gate = g.GetComponent<RepairGate>();
                if (gate == null)
                    continue;
                dir = diff.normalized;
                if (gate.CheckPass(oldPos - dir * epsFwd, dir, diff.magnitude + epsFwd))
                {
                    SampleGhost(true, GhostEvent.Repair);
                    RepairQuad();
                    return;
                }
            }
        }

        /// <summary>
        /// Gate checks run only while running. The loop tries up to gates.Count crossings, so a
        /// fast quad passing several gates in one step counts them all; it stops at the first miss.
        /// </summary>
        void FixedUpdate()
        {
            if (quadObject == null)
                return;
            diff = quadObject.transform.position - oldPos;
            // Returning here skips updating oldPos, so small moves accumulate into the next check.
            if (diff.magnitude < eps)
                return;
            if (running)
            {
                // check sequential gate pass (first one is start number)
                for (int i = 0; i < gates.Count; i++)
                {
                    if (!CheckGatePass())
                    {
                        break;
                    }
                }
            }
            //check for repair gate pass
            CheckRepairGatePass();

            oldPos = quadObject.transform.position;
        }

        void ShowLoadingSpinner(bool show)
        {
            Debug.LogError("RaceLogic::ShowLoadingSpinner");
            loadingSpinner.SetActive(show);
        }
    }
}
