using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using TeldaLin;
using UnityEngine;
using Xunit;
using static TeldaLin.Multiplayer;

namespace Tests
{
    // Rooms through the game's Multiplayer client and the server stand-in's relay on loopback, the frames
    // running on the engine stand-in's player; then the rules of the message readers.
    public class MultiplayerTests : IDisposable
    {
        // One game's client and what its handlers heard, a line each.
        sealed class Pilot
        {
            public readonly Multiplayer mp = new Multiplayer();
            public readonly List<string> heard = new List<string>();
            public uint id;
            public bool created;
            public DisconnectReason? reason;
        }

        readonly List<Pilot> pilots = new List<Pilot>();
        SynchronizationContext frames;

        // Everyone leaves on the frame loop, as the game does, until the server has no room left.
        public void Dispose()
        {
            if (pilots.Count == 0) return;
            var outside = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(frames);
            foreach (Pilot p in pilots) p.mp.Disconnect(DisconnectReason.None);
            string token = Token(0);
            Until(() => WebApi.RoomListAsync(token).GetAwaiter().GetResult().data.rooms.Count == 0);
            SynchronizationContext.SetSynchronizationContext(outside);
        }

        Pilot Connect(string token, RoomType type, string room, uint roomId = 0, string password = "pw", string host = "multiplayer.example")
        {
            if (pilots.Count == 0)
            {
                // The player's context is installed inside the test method, where xunit's own would wait for
                // Connect, an async void that lasts as long as its connection.
                Player.Reset();
                Player.AddScene("Empty", () => { });
                Player.Start();
                frames = SynchronizationContext.Current;
            }
            var p = new Pilot();
            p.mp.OnCreated += () => p.created = true;
            p.mp.OnDisconnect += r => p.reason = r;
            p.mp.OnChat += m => p.heard.Add("chat " + m.message);
            p.mp.OnState += m => p.heard.Add("state " + m.head.clientId + " " + m.x.ToString(CultureInfo.InvariantCulture));
            p.mp.OnEvent += m =>
            {
                if (m.eventType == EventMessage.EventType.Join && p.mp.IsSelf(m.head.clientId)) p.id = m.head.clientId;
                string detail = m.eventType >= EventMessage.EventType.Lap ? m.time.ToString(CultureInfo.InvariantCulture) : m.nickName;
                p.heard.Add((m.eventType + " " + m.head.clientId + " " + detail).Trim());
            };
            p.mp.Connect(host, token, room, password, type, 1, 2, roomId);
            pilots.Add(p);
            return p;
        }

        // Frames, each dispatching the clients' queues as RaceLogic does, until done (at most 5 s).
        bool Until(Func<bool> done)
        {
            for (var end = DateTime.UtcNow.AddSeconds(5); DateTime.UtcNow < end; Thread.Sleep(2))
            {
                Player.Frame();
                foreach (Pilot p in pilots) p.mp.Update();
                if (done()) return true;
            }
            return false;
        }

        static string Token(int user)
        {
            TestServer.Start();
            string[] u = TestServer.Users[user].Split(':');
            var r = WebApi.LoginAsync(u[0], u[1]).GetAwaiter().GetResult();
            Assert.True(r.success);
            return r.token;
        }

        static WebApi.ApiRoom Listed(string name) => WebApi.RoomListAsync(Token(0)).GetAwaiter().GetResult().data.rooms.Single(r => r.name == name);

        // Host hosts, Guest joins from the room list; both have heard both Joins.
        (Pilot host, Pilot guest) Room(string name)
        {
            Pilot host = Connect(Token(0), RoomType.Master, name);
            Assert.True(Until(() => host.created));
            Pilot guest = Connect(Token(1), RoomType.Client, "", (uint)Listed(name).roomId);
            Assert.True(Until(() => guest.heard.Count == 2 && host.heard.Count == 2));
            return (host, guest);
        }

        [Fact]
        public void HostAndJoinARoom()
        {
            var (host, guest) = Room("Hosted");
            var room = Listed("Hosted");
            Assert.Equal(("Host", 1, 2), (room.owner, room.sceneId, room.trackId));
            Assert.True(guest.created);
            Assert.True(host.id > 0 && guest.id > 0 && host.id != guest.id);
            var joins = new[] { $"Join {host.id} Host", $"Join {guest.id} Guest" };
            Assert.Equal(joins, host.heard);
            Assert.Equal(joins, guest.heard);
        }

        // State to the others; chat, laps, finishes and the master's restart to all; a guest's restart to none.
        [Fact]
        public void RoomRelaysStateChatAndEvents()
        {
            var (host, guest) = Room("Relaying");
            host.heard.Clear();
            guest.heard.Clear();
            host.mp.SendState(new StateMessage { x = 4.5f });
            host.mp.SendEvent(new EventMessage { eventType = EventMessage.EventType.Lap, time = 12.5f });
            host.mp.SendEvent(new EventMessage { eventType = EventMessage.EventType.Restart });
            guest.mp.SendEvent(new EventMessage { eventType = EventMessage.EventType.Restart });
            guest.mp.SendChat("hello");
            guest.mp.SendEvent(new EventMessage { eventType = EventMessage.EventType.Finish, time = 30.25f });
            var all = new[] { "chat Guest: hello", $"Lap {host.id} 12.5", $"Restart {host.id}", $"Finish {guest.id} 30.25" };
            Assert.True(Until(() => host.heard.Count >= 4 && guest.heard.Count >= 5));
            Assert.Equal(all.Order(), host.heard.Order());
            Assert.Equal(all.Append($"state {host.id} 4.5").Order(), guest.heard.Order());
        }

        [Fact]
        public void LeavingHostHandsTheRoomOn()
        {
            var (host, guest) = Room("Leaving");
            guest.heard.Clear();
            host.mp.Disconnect(DisconnectReason.None);
            Assert.Equal(DisconnectReason.None, host.reason);
            Assert.True(Until(() => guest.heard.Count == 2));
            Assert.Equal(new[] { $"Leave {host.id} Host", $"Master {guest.id} Guest" }, guest.heard);
        }

        [Fact]
        public void WrongPasswordAndFullRoomAreRefused()
        {
            Pilot host = Connect(Token(0), RoomType.Master, "Refusing");
            Assert.True(Until(() => host.created));
            uint roomId = (uint)Listed("Refusing").roomId;
            Pilot wrong = Connect(Token(1), RoomType.Client, "", roomId, "nope");
            Assert.True(Until(() => wrong.reason != null));
            Assert.Equal(DisconnectReason.WrongPassword, wrong.reason);
            var seven = Enumerable.Range(0, 7).Select(_ => Connect(Token(1), RoomType.Client, "", roomId)).ToList();
            Assert.True(Until(() => seven.All(p => p.created)));
            Pilot late = Connect(Token(1), RoomType.Client, "", roomId);
            Assert.True(Until(() => late.reason != null));
            Assert.Equal(DisconnectReason.ServerFull, late.reason);
            Assert.False(wrong.created || late.created);
        }

        // Reason None is what RaceLogic shows as "Could not connect to server.".
        [Fact]
        public void NoServerIsCouldNotConnect()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Pilot p = Connect("token", RoomType.Master, "Nowhere", host: "multiplayer.example:" + port);
            Assert.True(Until(() => p.reason != null));
            Assert.Equal(DisconnectReason.None, p.reason);
        }

        static BinaryReader Reader(params byte[] bytes) => new BinaryReader(new MemoryStream(bytes));

        [Fact]
        public void MessageReadersKeepTheirRules()
        {
            // Header: at least five bytes and a known type; the client id is little-endian.
            var head = new MessageHead();
            Assert.True(head.read(Reader(5, 7, 1, 0, 0)));
            Assert.Equal((MessageType.State, 263u), (head.type, head.clientId));
            Assert.False(new MessageHead().read(Reader(5, 7, 1, 0)));
            Assert.False(new MessageHead().read(Reader(6, 7, 1, 0, 0)));

            // Strings: a u16 count of UTF-8 bytes, then the bytes.
            var chat = new ChatMessage { message = "Grüße, Ωmega 🚁" };
            byte[] bytes = chat.serialize();
            Assert.Equal(Encoding.UTF8.GetByteCount(chat.message), BitConverter.ToUInt16(bytes, 6));
            var back = new ChatMessage();
            Assert.True(back.read(Reader(bytes)));
            Assert.Equal(chat.message, back.message);

            // Init status: 0 ok, then the DisconnectReasons ServerError, WrongPassword and ServerFull.
            for (byte status = 0; status <= 4; status++)
                Assert.Equal(status <= 3, new InitServerMessage().read(Reader(new InitServerMessage { status = status }.serialize())));
        }
    }
}
