// Stand-in for the game's web API server: JSON over HTTPS, state in memory, accounts from the command line.
using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace TeldaLin.Server;

record User(int Id, string Email, string Password, string NickName);
record Track(int Id, string Name, int SceneId, int CreatorId, string Data);
record RaceTime(int GhostId, int TrackId, int UserId, string NickName, double Time, double[] Laps, string Ghost);

record LoginRequest(string Email, string Password);
record TrackRequest(string Name, int SceneId, string Data);
record RaceTimeRequest(string Data);

sealed class Store
{
    public readonly List<User> Users = new();
    public readonly List<Track> Tracks = new();
    public readonly List<RaceTime> Times = new();
    public readonly string Version;
    public int NextTrackId = 1;
    public int NextGhostId = 1;
    readonly byte[] key = RandomNumberGenerator.GetBytes(32);

    public Store(IEnumerable<string> users, string version)
    {
        Version = version;
        foreach (var u in users)
        {
            // email:password:nickname; the password may itself hold colons.
            int first = u.IndexOf(':'), last = u.LastIndexOf(':');
            if (first < 0 || last == first)
                throw new ArgumentException("user must be email:password:nickname: " + u);
            Users.Add(new User(Users.Count + 1, u[..first], u[(first + 1)..last], u[(last + 1)..]));
        }
    }

    // A JWT-like token: header.payload.signature, base64url, HMAC-SHA256 with a key made at start.
    public string MakeToken(User user)
    {
        string header = B64("{\"alg\":\"HS256\",\"typ\":\"JWT\"}");
        string payload = B64(JsonSerializer.Serialize(new { userId = user.Id, nickName = user.NickName }));
        return header + "." + payload + "." + Sign(header + "." + payload);
    }

    public User? CheckToken(string? token)
    {
        var parts = (token ?? "").Split('.');
        if (parts.Length != 3 || !CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(Sign(parts[0] + "." + parts[1])), Encoding.ASCII.GetBytes(parts[2])))
            return null;
        int id = JsonDocument.Parse(Base64Url.DecodeFromChars(parts[1])).RootElement.GetProperty("userId").GetInt32();
        lock (this)
            return Users.FirstOrDefault(u => u.Id == id);
    }

    string Sign(string text) => Base64Url.EncodeToString(HMACSHA256.HashData(key, Encoding.ASCII.GetBytes(text)));
    static string B64(string text) => Base64Url.EncodeToString(Encoding.UTF8.GetBytes(text));
}

static class WebApiServer
{
    static readonly object[] releases =
    {
        new { version = "0.7.2", date = "2024-11-02", change = new[] { "Leaderboard paging.", "Chat in multiplayer rooms." } },
        new { version = "0.8.0", date = "2025-03-15", change = new[] { "Track editor upload.", "Web radio." } },
        new { version = "0.8.1", date = "2025-05-20", change = new[] { "Fixed ghost replay at the finish.", "Faster track list." } },
        new { version = "0.9.0", date = "2025-09-01", change = new[] { "Repair gates online.", "New quad configs.", "Race a ghost from the leaderboard." } },
    };

    public static void Map(RouteGroupBuilder api, Store store, Relay relay)
    {
        api.MapGet("/changelog", () => Ok(new { releases }));

        api.MapPost("/login", (HttpContext c, LoginRequest r) =>
        {
            if (!VersionOk(c, store))
                return Fail("API_VERSION_MISMATCH", 400);
            User? user;
            lock (store)
                user = store.Users.FirstOrDefault(u => string.Equals(u.Email, r.Email, StringComparison.OrdinalIgnoreCase) && u.Password == r.Password);
            if (user == null)
                return Fail("LOGIN_WRONG_CREDENTIALS", 401);
            return Results.Json(new { success = true, reason = "SUCCESS", token = store.MakeToken(user), decodedData = new { userId = user.Id } });
        });

        api.MapGet("/tracks", (HttpContext c, int sceneId, int? creatorId, string? filter, int? offset, int? limit) => Guard(c, store, user =>
        {
            var tracks = store.Tracks
                .Where(t => t.SceneId == sceneId && (creatorId is null or -1 || t.CreatorId == creatorId)
                    && t.Name.Contains(filter ?? "", StringComparison.OrdinalIgnoreCase))
                .OrderBy(t => t.Name, StringComparer.OrdinalIgnoreCase)
                .Skip(offset ?? 0).Take(limit ?? 10)
                .Select(t => new { id = t.Id, name = t.Name });
            return Ok(new { tracks = tracks.ToList() });
        }));

        api.MapGet("/tracks/{id:int}", (HttpContext c, int id) => Guard(c, store, user =>
        {
            var t = store.Tracks.FirstOrDefault(t => t.Id == id);
            if (t == null)
                return Fail("ERROR", 404);
            return Ok(new { trackData = new { id = t.Id, name = t.Name, sceneId = t.SceneId, creatorId = t.CreatorId, data = t.Data } });
        }));

        api.MapPost("/tracks", (HttpContext c, TrackRequest r) => Guard(c, store, user =>
        {
            if (string.IsNullOrWhiteSpace(r.Name) || string.IsNullOrEmpty(r.Data))
                return Fail("ERROR", 400);
            if (store.Tracks.Any(t => string.Equals(t.Name, r.Name, StringComparison.OrdinalIgnoreCase)))
                return Fail("TRACK_ALREADY_EXISTS", 409);
            var track = new Track(store.NextTrackId++, r.Name, r.SceneId, user.Id, r.Data);
            store.Tracks.Add(track);
            return Ok(new { id = track.Id });
        }));

        api.MapDelete("/tracks/{id:int}", (HttpContext c, int id) => Guard(c, store, user =>
        {
            var t = store.Tracks.FirstOrDefault(t => t.Id == id);
            if (t == null)
                return Fail("ERROR", 404);
            if (t.CreatorId != user.Id)
                return Fail("ERROR", 403);
            store.Tracks.Remove(t);
            store.Times.RemoveAll(r => r.TrackId == id);
            return Ok(new { });
        }));

        api.MapGet("/tracks/{id:int}/leaderboard", (HttpContext c, int id, int? offset, int? limit) => Guard(c, store, user =>
        {
            var board = store.Times.Where(r => r.TrackId == id)
                .OrderBy(r => r.Time).ThenBy(r => r.GhostId)
                .Skip(offset ?? 0).Take(limit ?? 100)
                .Select(r => new { ghostId = r.GhostId, nickName = r.NickName, time = r.Time, timeLap1 = r.Laps[0], timeLap2 = r.Laps[1], timeLap3 = r.Laps[2] });
            return Ok(new { trackLeaderBoard = board.ToList() });
        }));

        api.MapPost("/tracks/{id:int}/times", (HttpContext c, int id, RaceTimeRequest r) => Guard(c, store, user =>
        {
            if (!store.Tracks.Any(t => t.Id == id))
                return Fail("ERROR", 404);
            var result = RaceResult(r.Data);
            if (result == null)
                return Fail("ERROR", 400);
            // The leaderboard keeps each pilot's best time on a track, with its ghost.
            var old = store.Times.FirstOrDefault(t => t.TrackId == id && t.UserId == user.Id);
            if (old != null && old.Time <= result.Value.time)
                return Ok(new { ghostId = old.GhostId });
            if (old != null)
                store.Times.Remove(old);
            var entry = new RaceTime(store.NextGhostId++, id, user.Id, user.NickName, result.Value.time, result.Value.laps, r.Data);
            store.Times.Add(entry);
            return Ok(new { ghostId = entry.GhostId });
        }));

        api.MapGet("/ghosts/{id:int}", (HttpContext c, int id) => Guard(c, store, user =>
        {
            var r = store.Times.FirstOrDefault(t => t.GhostId == id);
            if (r == null)
                return Fail("ERROR", 404);
            return Ok(new { data = r.Ghost });
        }));

        api.MapGet("/rooms", (HttpContext c) => Guard(c, store, user => Ok(new { rooms = relay.RoomList() })));
    }

    // Race time and lap times from the ghost's samples: time from the Start event (1) to the Finish
    // event (3), each lap up to its Lap event (2). Null when the ghost has no start or finish.
    static (double time, double[] laps)? RaceResult(string? ghostJson)
    {
        try
        {
            double? start = null, finish = null;
            var marks = new List<double>();
            foreach (var s in JsonDocument.Parse(ghostJson ?? "").RootElement.GetProperty("samples").EnumerateArray())
            {
                double time = s.GetProperty("time").GetDouble();
                int ev = s.TryGetProperty("ghostEvent", out var e) && e.ValueKind == JsonValueKind.Number ? e.GetInt32() : 0;
                if (ev == 1 && start == null)
                    start = time;
                else if (ev == 2 && start != null && finish == null)
                    marks.Add(time);
                else if (ev == 3 && start != null && finish == null)
                    finish = time;
            }
            if (start == null || finish == null)
                return null;
            if (marks.Count == 0 || marks[^1] < finish)
                marks.Add(finish.Value);
            var laps = new double[3];
            for (int i = 0; i < 3 && i < marks.Count; i++)
                laps[i] = marks[i] - (i == 0 ? start.Value : marks[i - 1]);
            return (finish.Value - start.Value, laps);
        }
        catch (Exception e) when (e is JsonException or KeyNotFoundException or InvalidOperationException or FormatException)
        {
            return null;
        }
    }

    // The client sends "major.minor.build" in X-Client-Version; major and minor must match.
    static bool VersionOk(HttpContext c, Store store)
    {
        var v = c.Request.Headers["X-Client-Version"].ToString().Split('.');
        return v.Length >= 2 && v[0] + "." + v[1] == store.Version;
    }

    static IResult Guard(HttpContext c, Store store, Func<User, IResult> handle)
    {
        if (!VersionOk(c, store))
            return Fail("API_VERSION_MISMATCH", 400);
        var auth = c.Request.Headers.Authorization.ToString();
        var user = store.CheckToken(auth.StartsWith("Bearer ") ? auth[7..] : null);
        if (user == null)
            return Fail("ERROR", 401);
        lock (store)
            return handle(user);
    }

    static IResult Ok(object data) => Results.Json(new { success = true, reason = "SUCCESS", data });
    static IResult Fail(string reason, int status) => Results.Json(new { success = false, reason }, statusCode: status);
}
