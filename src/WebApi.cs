/*
 * Talks to the game's HTTP API. Each public method turns its arguments into a path, a query or a
 * JSON body and hands them to RequestAsync, which sends them through one shared HttpClient, reads
 * the reply's text and turns it into the matching response class. The nested classes mirror the
 * server's JSON: Newtonsoft fills a fresh instance, so any field the reply lacks keeps its
 * initializer, and lists and arrays come back empty rather than null. The calls share no state
 * beyond the client, so they can run in any order, and more than one can run at a time.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace TeldaLin
{
    /// <summary>
    /// Client of the game's web API. Every call answers with a response object, never null and
    /// never an exception: a transport failure is success=false with reason NONE.
    /// </summary>
    public static class WebApi
    {
        /// <summary>
        /// NONE and ERROR are the two reasons RequestAsync sets itself; every other value reaches a
        /// caller only from the server's JSON, read by name or by number.
        /// </summary>
        public enum API_REASON
        {
            NONE,
            ERROR,
            SUCCESS,
            RATE_LIMIT,
            LOGIN_WRONG_CREDENTIALS,
            LOGIN_ACCOUNT_VERIFICATION,
            LOGIN_ACCOUNT_DISABLED,
            API_VERSION_MISMATCH,
            TRACK_ALREADY_EXISTS
        }

        [Serializable]
        public class ApiResponse
        {
            public bool success;
            /// <summary>
            /// A reason string that names no member here makes Newtonsoft throw a JsonException, so
            /// the whole reply becomes success=false with reason ERROR, even if it said success was
            /// true.
            /// </summary>
            public API_REASON reason;
        }

        [Serializable]
        public class ApiLoginRequest
        {
            public string email;
            public string password;
        }

        [Serializable]
        public class ApiLoginDecodedData
        {
            /// <summary>
            /// Stays -1 whenever the reply has no userId, which includes every failure that
            /// RequestAsync builds itself.
            /// </summary>
            public int userId = -1;
        }

        [Serializable]
        public class ApiLoginResponse : ApiResponse
        {
            /// <summary>
            /// A failed login leaves this empty, and RequestAsync adds no Authorization header for
            /// a null or empty token, so later calls made with it go out unauthenticated.
            /// </summary>
            public string token = "";
            public ApiLoginDecodedData decodedData = new ApiLoginDecodedData();
        }

        [Serializable]
        public class ApiRelease
        {
            // "major.minor.build"
            public string version;
            public string date;
            public string[] change = new string[0];
        }

        [Serializable]
        public class ApiChangeLog
        {
            public ApiRelease[] releases = new ApiRelease[0];
        }

        [Serializable]
        public class ApiChangeLogResponse : ApiResponse
        {
            public ApiChangeLog data = new ApiChangeLog();
        }

        [Serializable]
        public class ApiTrackInfo
        {
            public string name;
            public int id;
        }

        [Serializable]
        public class ApiTrackList
        {
            public List<ApiTrackInfo> tracks = new List<ApiTrackInfo>();
        }

        [Serializable]
        public class ApiTrackListResponse : ApiResponse
        {
            public ApiTrackList data = new ApiTrackList();
        }

        [Serializable]
        public class ApiTrackData
        {
            // The saved track JSON.
            public string data;
        }

        [Serializable]
        public class ApiTrack
        {
            public ApiTrackData trackData = new ApiTrackData();
        }

        [Serializable]
        public class ApiTrackResponse : ApiResponse
        {
            public ApiTrack data = new ApiTrack();
        }

        [Serializable]
        public class ApiRaceTime
        {
            public int ghostId;
            public string nickName;
            public double time;
            public double timeLap1;
            public double timeLap2;
            public double timeLap3;
        }

        [Serializable]
        public class ApiTrackLeaderBoard
        {
            public List<ApiRaceTime> trackLeaderBoard = new List<ApiRaceTime>();
        }

        [Serializable]
        public class ApiTrackLeaderBoardResponse : ApiResponse
        {
            public ApiTrackLeaderBoard data = new ApiTrackLeaderBoard();
        }

        [Serializable]
        public class ApiGhost
        {
            // The ghost JSON.
            public string data;
        }

        [Serializable]
        public class ApiGhostResponse : ApiResponse
        {
            public ApiGhost data = new ApiGhost();
        }

        [Serializable]
        public class ApiRoom
        {
            public string name;
            public int roomId;
            public int sceneId;
            public int trackId;
            public string owner;
        }

        [Serializable]
        public class ApiRoomList
        {
            public List<ApiRoom> rooms = new List<ApiRoom>();
        }

        [Serializable]
        public class ApiRoomListResponse : ApiResponse
        {
            public ApiRoomList data = new ApiRoomList();
        }

        // The API lives on api.example; a hosts entry and SSL_CERT_FILE point it at the server stand-in.
        const string baseAddress = "https://api.example/api/";
        /// <summary>
        /// One client serves every call, several at once if need be; a reply slower than 20 seconds
        /// makes SendAsync throw, which RequestAsync reports as reason NONE.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };

        // Sends one JSON request with the token and the client version. A reply that is not an API
        // response is reason ERROR; no reply at all is reason NONE.
        static async Task<T> RequestAsync<T>(HttpMethod method, string path, string token = null, object body = null) where T : ApiResponse, new()
        {
            string text;
            try
            {
                using (var request = new HttpRequestMessage(method, baseAddress + path))
                {
                    request.Headers.Add("X-Client-Version", Version.VersionString());
                    if (!string.IsNullOrEmpty(token))
                    {
                        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    }
                    if (body != null)
                    {
                        request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                    }
                    // ConfigureAwait(false) lets the rest of this method run on a pool thread,
                    // where it touches no Unity objects; a caller that awaits the returned task
                    // still resumes on its own context.
                    using (var response = await client.SendAsync(request).ConfigureAwait(false))
                    {
                        // The status code is not checked, so an error status whose body is API
                        // JSON is parsed like any other: a 429 body carrying reason RATE_LIMIT
                        // reaches the caller as RATE_LIMIT.
                        text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    }
                }
            }
            catch (Exception)
            {
                // Anything thrown before the text is read lands here, such as a refused
                // connection, a failed name lookup or the timeout.
                return new T { success = false, reason = API_REASON.NONE };
            }
            try
            {
                // Text that is not JSON, such as an HTML error page, throws and falls through to
                // ERROR below; a body of just null deserializes to null and ends there too.
                T result = JsonConvert.DeserializeObject<T>(text);
                if (result != null)
                {
                    return result;
                }
            }
            catch (JsonException)
            {
            }
            return new T { success = false, reason = API_REASON.ERROR };
        }

        public static Task<ApiLoginResponse> LoginAsync(string email, string password)
        {
            // Login sends no token; the token in its reply is the one the other calls take.
            return RequestAsync<ApiLoginResponse>(HttpMethod.Post, "login", null, new ApiLoginRequest { email = email, password = password });
        }

        public static Task<ApiChangeLogResponse> ChangeLogAsync()
        {
            return RequestAsync<ApiChangeLogResponse>(HttpMethod.Get, "changelog");
        }

        public static Task<ApiTrackListResponse> TrackListAsync(string token, int sceneId, int creatorId, string filter, int offset, int limit)
        {
            // Only filter is escaped, with null counting as empty, so the filter "big loop" gives
            // "filter=big%20loop".
            string query = "tracks?sceneId=" + sceneId + "&creatorId=" + creatorId + "&filter=" + Uri.EscapeDataString(filter ?? "") + "&offset=" + offset + "&limit=" + limit;
            return RequestAsync<ApiTrackListResponse>(HttpMethod.Get, query, token);
        }

        public static Task<ApiTrackResponse> TrackAsync(string token, int id)
        {
            return RequestAsync<ApiTrackResponse>(HttpMethod.Get, "tracks/" + id, token);
        }

        public static Task<ApiTrackLeaderBoardResponse> TrackLeaderBoardAsync(string token, int id, int offset, int limit)
        {
            return RequestAsync<ApiTrackLeaderBoardResponse>(HttpMethod.Get, "tracks/" + id + "/leaderboard?offset=" + offset + "&limit=" + limit, token);
        }

        /// <summary>
        /// The ghost is serialized to a JSON string first and then sent as the string value of
        /// data, so the body carries the ghost as escaped text inside a second JSON object.
        /// </summary>
        public static Task<ApiResponse> AddRaceTimeAsync(string token, int trackId, Ghost ghost)
        {
            // The server reads the race and lap times from the ghost's Start, Lap and Finish samples.
            return RequestAsync<ApiResponse>(HttpMethod.Post, "tracks/" + trackId + "/times", token, new { data = JsonConvert.SerializeObject(ghost) });
        }

        public static Task<ApiGhostResponse> GhostAsync(string token, int id)
        {
            return RequestAsync<ApiGhostResponse>(HttpMethod.Get, "ghosts/" + id, token);
        }

        public static Task<ApiResponse> AddTrackAsync(string token, string name, int sceneId, string json)
        {
            // json goes in as a plain string, so, as with the ghost, it arrives as escaped text in
            // data next to name and sceneId.
            return RequestAsync<ApiResponse>(HttpMethod.Post, "tracks", token, new { name = name, sceneId = sceneId, data = json });
        }

        public static Task<ApiResponse> DeleteTrackAsync(string token, int id)
        {
            // Sends DELETE on the same path that TrackAsync reads with GET.
            return RequestAsync<ApiResponse>(HttpMethod.Delete, "tracks/" + id, token);
        }

        public static Task<ApiRoomListResponse> RoomListAsync(string token)
        {
            return RequestAsync<ApiRoomListResponse>(HttpMethod.Get, "rooms", token);
        }
    }
}
