// Stand-in for the game's multiplayer server: a room relay over WebSocket speaking the binary protocol of
// the game's message classes (little-endian; strings as u16 length + UTF-8; header u8 type, u32 clientId).
using System.Buffers.Binary;
using System.Net.WebSockets;
using System.Text;
using System.Threading.Channels;

namespace TeldaLin.Server;

sealed class Relay
{
    const byte InitClient = 1, InitServer = 2, Chat = 3, Event = 4, State = 5;
    const byte EvJoin = 1, EvLeave = 2, EvRestart = 4, EvMaster = 7, EvLap = 8, EvFinish = 9;
    const byte StatusOk = 0, StatusError = 1, StatusWrongPassword = 2, StatusFull = 3;
    const int MaxMembers = 8;

    sealed class Client
    {
        public uint Id;
        public string Nick = "";
        public Room? Room;
        public readonly Channel<byte[]> Out = Channel.CreateUnbounded<byte[]>();
    }

    sealed class Room
    {
        public uint Id, SceneId, TrackId;
        public string Name = "", Password = "";
        public readonly List<Client> Members = new();
        public Client Master = null!;
    }

    readonly Store store;
    readonly List<Room> rooms = new();
    uint nextClientId = 1, nextRoomId = 1;

    public Relay(Store store)
    {
        this.store = store;
    }

    public object[] RoomList()
    {
        lock (rooms)
            return rooms.Select(r => (object)new { name = r.Name, roomId = r.Id, sceneId = r.SceneId, trackId = r.TrackId, owner = r.Master.Nick }).ToArray();
    }

    public async Task Serve(WebSocket ws, CancellationToken stopping)
    {
        Client? me = null;
        Task? sending = null;
        var buffer = new MemoryStream();
        var chunk = new byte[4096];
        try
        {
            while (ws.State == WebSocketState.Open)
            {
                buffer.SetLength(0);
                WebSocketReceiveResult r;
                do
                {
                    r = await ws.ReceiveAsync(chunk, stopping);
                    if (buffer.Length < 65536)
                        buffer.Write(chunk, 0, r.Count);
                } while (!r.EndOfMessage);
                if (r.MessageType == WebSocketMessageType.Close)
                    break;
                var msg = buffer.ToArray();
                if (msg.Length < 5 || msg.Length > 65536)
                    continue;
                if (me == null)
                {
                    if (msg[0] != InitClient)
                        continue;
                    me = Join(msg, out byte status);
                    if (me == null)
                        await ws.SendAsync(Message(InitServer, 0, w => w.Write(status)), WebSocketMessageType.Binary, true, stopping);
                    else
                        sending = Send(ws, me, stopping);
                }
                else if (me.Room != null)
                {
                    Handle(me, msg);
                }
            }
        }
        catch (Exception e) when (e is WebSocketException or OperationCanceledException or EndOfStreamException)
        {
        }
        if (me != null)
        {
            Leave(me);
            await sending!;
        }
        if (ws.State == WebSocketState.Open || ws.State == WebSocketState.CloseReceived)
        {
            try
            {
                await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).WaitAsync(TimeSpan.FromSeconds(2));
            }
            catch (Exception)
            {
            }
        }
    }

    static async Task Send(WebSocket ws, Client client, CancellationToken stopping)
    {
        try
        {
            await foreach (var m in client.Out.Reader.ReadAllAsync(stopping))
                await ws.SendAsync(m, WebSocketMessageType.Binary, true, stopping);
        }
        catch (Exception e) when (e is WebSocketException or OperationCanceledException)
        {
        }
    }

    // InitClient: header, u32 version, u8 command (0 create, 1 join), u32 sceneId, trackId, roomId,
    // then token, roomName, roomPassword. On success the client is in its room and has had its replies.
    Client? Join(byte[] msg, out byte status)
    {
        status = StatusError;
        var r = new BinaryReader(new MemoryStream(msg, 5, msg.Length - 5));
        uint version = r.ReadUInt32();
        byte command = r.ReadByte();
        uint sceneId = r.ReadUInt32(), trackId = r.ReadUInt32(), roomId = r.ReadUInt32();
        string token = ReadString(r), roomName = ReadString(r), password = ReadString(r);
        var user = store.CheckToken(token);
        if (version != 0 || user == null || command > 1)
            return null;
        lock (rooms)
        {
            Room? room;
            if (command == 0)
            {
                room = new Room { Id = nextRoomId++, Name = roomName, Password = password, SceneId = sceneId, TrackId = trackId };
                rooms.Add(room);
            }
            else
            {
                room = rooms.FirstOrDefault(x => x.Id == roomId);
                if (room == null)
                    return null;
                if (room.Password != password)
                {
                    status = StatusWrongPassword;
                    return null;
                }
                if (room.Members.Count >= MaxMembers)
                {
                    status = StatusFull;
                    return null;
                }
            }
            var me = new Client { Id = nextClientId++, Nick = user.NickName, Room = room };
            if (command == 0)
                room.Master = me;
            room.Members.Add(me);
            status = StatusOk;
            me.Out.Writer.TryWrite(Message(InitServer, me.Id, w => w.Write(StatusOk)));
            foreach (var m in room.Members)
            {
                me.Out.Writer.TryWrite(EventMessage(EvJoin, m));
                if (m != me)
                    m.Out.Writer.TryWrite(EventMessage(EvJoin, me));
            }
            return me;
        }
    }

    void Handle(Client me, byte[] msg)
    {
        lock (rooms)
        {
            var room = me.Room!;
            // The sender's id is the one the server gave it, whatever the header says.
            BinaryPrimitives.WriteUInt32LittleEndian(msg.AsSpan(1), me.Id);
            switch (msg[0])
            {
                case Chat:
                    if (msg.Length < 8 || msg[5] != 0)
                        return;
                    var r = new BinaryReader(new MemoryStream(msg, 6, msg.Length - 6));
                    var text = me.Nick + ": " + ReadString(r);
                    SendTo(room.Members, Message(Chat, me.Id, w => { w.Write((byte)0); WriteString(w, text); }));
                    break;
                case Event:
                    if (msg.Length < 6)
                        return;
                    byte ev = msg[5];
                    if (ev == EvLap || ev == EvFinish || (ev == EvRestart && room.Master == me))
                        SendTo(room.Members, msg);
                    else if (ev != EvJoin && ev != EvLeave && ev != EvMaster && ev != EvRestart)
                        SendTo(room.Members.Where(m => m != me), msg);
                    break;
                case State:
                    SendTo(room.Members.Where(m => m != me), msg);
                    break;
            }
        }
    }

    void Leave(Client me)
    {
        lock (rooms)
        {
            var room = me.Room!;
            room.Members.Remove(me);
            me.Room = null;
            me.Out.Writer.TryComplete();
            if (room.Members.Count == 0)
            {
                rooms.Remove(room);
                return;
            }
            SendTo(room.Members, EventMessage(EvLeave, me));
            if (room.Master == me)
            {
                room.Master = room.Members[0];
                room.Master.Out.Writer.TryWrite(EventMessage(EvMaster, room.Master));
            }
        }
    }

    static void SendTo(IEnumerable<Client> clients, byte[] msg)
    {
        foreach (var c in clients)
            c.Out.Writer.TryWrite(msg);
    }

    // Join, Leave and Master events: header with the member's id, u8 event type, nickname.
    static byte[] EventMessage(byte ev, Client about) => Message(Event, about.Id, w => { w.Write(ev); WriteString(w, about.Nick); });

    static byte[] Message(byte type, uint clientId, Action<BinaryWriter> body)
    {
        var stream = new MemoryStream();
        var w = new BinaryWriter(stream);
        w.Write(type);
        w.Write(clientId);
        body(w);
        return stream.ToArray();
    }

    static void WriteString(BinaryWriter w, string s)
    {
        var bytes = Encoding.UTF8.GetBytes(s);
        w.Write((ushort)bytes.Length);
        w.Write(bytes);
    }

    static string ReadString(BinaryReader r) => Encoding.UTF8.GetString(r.ReadBytes(r.ReadUInt16()));
}
