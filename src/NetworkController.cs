/*
 * Keeps the player's session for the whole game on one instance that survives scene loads: the API
 * token, user id and login credentials. Each request method forwards to WebApi, passing the stored
 * token where the endpoint takes it. A successful Login saves email and password to an
 * AES-encrypted file under Application.persistentDataPath. LoadCredentials, run at startup, reads
 * that file back and raises OnCredentialsLoaded so the UI can fill its fields.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using UnityEngine;


namespace TeldaLin
{
    public class NetworkController : MonoBehaviourSingleton<NetworkController>
    {
        public delegate void OnCredentialsLoadedEvent();
        public event OnCredentialsLoadedEvent OnCredentialsLoaded;
        /// <summary>
        /// Appends the handler, or makes it the first one; adding the same handler twice makes it
        /// run twice per load.
        /// </summary>
        public void AddOnCredentialsLoadedEvent(OnCredentialsLoadedEvent del)
        {
            if (OnCredentialsLoaded != null)
                OnCredentialsLoaded += del;
            else
                OnCredentialsLoaded = del;
        }

        /// <summary>
        /// Empty means no session; the shown code sets it only after a successful Login, and
        /// IsLoggedIn tests it.
        /// </summary>
        public string apiToken = "";
        /// <summary>
        /// Stays -1 until a login succeeds.
        /// </summary>
        public int userId = -1;
        public string email = "";
        /// <summary>
        /// Plain-text password as typed or loaded; it is written to the credentials file after
        /// login.
        /// </summary>
        public string password = "";
        public bool skippedLogin = false;
        public Multiplayer mp = new Multiplayer();

        // Start is called before the first frame update
        void Start()
        {
            // Keeps this object, and so the session, alive when scenes change.
            DontDestroyOnLoad(this);
            LoadCredentials();
        }

        protected override void Initialize()
        {
            // Start loads credentials as well, so the file may be read and the event raised more
            // than once.
            LoadCredentials();
        }

        public void SkipLogin(bool skip)
        {
            skippedLogin = skip;
        }

        public Boolean IsLoggedSkipped()
        {
            return skippedLogin;
        }

        public async Task<WebApi.API_REASON> Login()
        {
            // The token and user id are updated and the credentials saved only on success; the
            // reason is returned either way so the caller can pick a message.
            var response = await WebApi.LoginAsync(email, password);
            if (response.success)
            {
                this.apiToken = response.token;
                Debug.Log("Logged in.");
                this.userId = response.decodedData.userId;
                StoreCredentials();
            }
            return response.reason;
        }

        public async Task<WebApi.ApiChangeLogResponse> GetChangeLog()
        {
            return await WebApi.ChangeLogAsync();
        }

        public async Task<WebApi.ApiTrackListResponse> GetTrackList(int sceneId, int creatorId = -1, string filterStr = "", int offset = 0, int limit = 10)
        {
            return await WebApi.TrackListAsync(this.apiToken, sceneId, creatorId, filterStr, offset, limit);
        }

        public async Task<WebApi.ApiTrackResponse> GetTrack(int trackid)
        {
            return await WebApi.TrackAsync(this.apiToken, trackid);
        }

        public async Task<WebApi.ApiTrackLeaderBoardResponse> GetTrackLeaderBoard(int trackid, int offset, int limit)
        {
            return await WebApi.TrackLeaderBoardAsync(this.apiToken, trackid, offset, limit);
        }

        public async Task<WebApi.ApiResponse> AddRaceTime(int trackid, Ghost ghost)
        {
            return await WebApi.AddRaceTimeAsync(this.apiToken, trackid, ghost);
        }

        public async Task<WebApi.ApiGhostResponse> GetGhost(int ghostId)
        {
            return await WebApi.GhostAsync(this.apiToken, ghostId);
        }

        public async Task<WebApi.ApiResponse> AddTrack(string trackName, int sceneId, string trackJson)
        {
            return await WebApi.AddTrackAsync(this.apiToken, trackName, sceneId, trackJson);
        }

        public async Task<WebApi.ApiResponse> DeleteTrack(int trackId)
        {
            return await WebApi.DeleteTrackAsync(this.apiToken, trackId);
        }

        public async Task<WebApi.ApiRoomListResponse> GetRoomList()
        {
            return await WebApi.RoomListAsync(this.apiToken);
        }

        public bool IsLoggedIn()
        {
            return (this.apiToken != "");
        }

        /// <summary>
        /// Appended directly to persistentDataPath; the leading slash makes it a file inside that
        /// folder.
        /// </summary>
        private static string credStore = "/data";

        /// <summary>
        /// Shared by StoreCredentials and LoadCredentials; its 16-byte length selects AES-128. Only
        /// the IV changes with each save.
        /// </summary>
        static byte[] key = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        private void StoreCredentials()
        {
            try
            {
                // FileMode.Create replaces any earlier file, so only the latest credentials are
                // kept.
                using (FileStream fileStream = new FileStream(Application.persistentDataPath + credStore, FileMode.Create))
                {
                    using (Aes aes = Aes.Create())
                    {
                        aes.Key = key;

                        // Aes.Create makes a random IV; it is written unencrypted at the start of
                        // the file because decryption needs it.
                        byte[] iv = aes.IV;
                        fileStream.Write(iv, 0, iv.Length);

                        using (CryptoStream cryptoStream = new CryptoStream(fileStream, aes.CreateEncryptor(), CryptoStreamMode.Write))
                        {
                            using (StreamWriter encryptWriter = new StreamWriter(cryptoStream))
                            {
                                var request = new WebApi.ApiLoginRequest();
                                request.email = email;
                                request.password = password;
                                // The file body is the email and password as one line of JSON;
                                // disposing the writer and CryptoStream flushes the final padded
                                // block.
                                encryptWriter.WriteLine(JsonUtility.ToJson(request));
                            }
                        }
                    }
                }
                Debug.Log("Stored credentials.");
            }
            catch
            (Exception)
            {
                // Failures are only logged; the login itself still counts as successful.
                Debug.Log("Storing credentials failed.");
            }
        }

        private async void LoadCredentials()
        {
            try
            {
                using (FileStream fileStream = new FileStream(Application.persistentDataPath + credStore, FileMode.Open))
                {
                    using (Aes aes = Aes.Create())
                    {
                        byte[] iv = new byte[aes.IV.Length];
                        int numBytesToRead = aes.IV.Length;
                        int numBytesRead = 0;
                        // Read may return fewer bytes than asked, so it loops until the IV is full
                        // or the file ends.
                        while (numBytesToRead > 0)
                        {
                            int n = fileStream.Read(iv, numBytesRead, numBytesToRead);
                            if (n == 0) break;

                            numBytesRead += n;
                            numBytesToRead -= n;
                        }

                        // The stream is now past the IV, so the decryptor reads only the
                        // ciphertext that follows it.
                        using (CryptoStream cryptoStream = new CryptoStream(fileStream, aes.CreateDecryptor(key, iv), CryptoStreamMode.Read))
                        {
                            using (StreamReader decryptReader = new StreamReader(cryptoStream))
                            {
                                string decryptedMessage = await decryptReader.ReadToEndAsync();
                                WebApi.ApiLoginRequest request = new WebApi.ApiLoginRequest();
                                request = JsonUtility.FromJson<WebApi.ApiLoginRequest>(decryptedMessage);
                                this.email = request.email;
                                this.password = request.password;
                                Debug.Log("Loaded credentials.");
                                // Raised only after the file was read and parsed without an
                                // exception.
                                if (OnCredentialsLoaded != null)
                                {
                                    OnCredentialsLoaded();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // A missing file, as before any login, ends up here and leaves the fields
                // unchanged.
                Debug.Log("Loading credentials failed.");
            }
        }
    }

}
