/*
 * Runs one client connection to a multiplayer room server over a secure WebSocket. Connect stores
 * the room settings and wires the socket callbacks. Once the socket opens, an init message with
 * the token and room data goes out, and the server's InitServer reply either assigns the client id
 * and raises OnCreated or ends the session through Disconnect. Incoming binary messages are
 * decoded by their head type and passed to OnChat, OnEvent or OnState; Update must be called
 * regularly to dispatch the socket's queued messages. The Send methods stamp the assigned client
 * id and drop messages until initialization succeeds, and Disconnect raises OnDisconnect once and
 * then clears every subscriber.
 */
using System;
using System.IO;
using NativeWebSocket;
using UnityEngine;


namespace TeldaLin
{
    public class Multiplayer
    {
        public delegate void OnCreatedEvent();
        public delegate void OnDisconnectEvent(DisconnectReason reason);
        public delegate void OnEventMsg(EventMessage m);
        public delegate void OnChatMsg(ChatMessage m);
        public delegate void OnStateMsg(StateMessage m);

        public enum RoomType : byte
        {
            Master,
            Client,
        };

        /// <summary>
        /// Values 1 to 3 are the status bytes an InitServer reply may carry, cast straight into
        /// this enum. ConnectionLost is used locally when the socket closes, and None when the
        /// socket reports an error.
        /// </summary>
        public enum DisconnectReason : byte
        {
            None = 0,
            ServerError,
            WrongPassword,
            ServerFull,
            ConnectionLost = 16
        }

        public event OnCreatedEvent OnCreated;
        public event OnDisconnectEvent OnDisconnect;
        public event OnEventMsg OnEvent;
        public event OnStateMsg OnState;
        public event OnChatMsg OnChat;
        WebSocket mWebsocket;
        /// <summary>
        /// Assigned from the head of the server's InitServer reply and zero until then. It is
        /// stamped into the head of each outgoing chat, event and state message.
        /// </summary>
        uint clientId;

        private string roomName = "";
        private string roomPassword = "";
        private RoomType roomType;
        private uint sceneId;
        private uint trackId;
        private uint roomId;
        /// <summary>
        /// True only between a successful InitServer reply (status 0) and Disconnect; the Send
        /// methods drop messages while it is false.
        /// </summary>
        private bool initialized = false;
        /// <summary>
        /// Guards Disconnect so that its callbacks and cleanup run once per session, even when both
        /// the error and the close callbacks fire.
        /// </summary>
        private bool connected = false;

        public bool IsSelf(uint id)
        {
            // Before the server assigns an id, clientId is 0, so an id of 0 matches.
            return clientId == id;
        }

        /// <summary>
        /// The settings are stored first because the init message is built from these fields later,
        /// inside the OnOpen callback. roomId defaults to 0.
        /// </summary>
        public async void Connect( string host, string token, string roomName, string roomPassword, RoomType type, uint sceneId, uint trackId, uint roomId = 0)
        {
            this.roomType = type;
            this.sceneId = sceneId;
            this.trackId = trackId;
            this.roomId = roomId;

            this.roomName = roomName;
            this.roomPassword = roomPassword;

            mWebsocket = new WebSocket("wss://" + host);

            mWebsocket.OnOpen += () =>
            {
                connected = true;
                Debug.Log("Connection open!");
                
                // The init message can only be sent once the socket is open, and its reply is what
                // sets initialized.
                InitMessage(token);
            };

            mWebsocket.OnError += (e) =>
            {
                Debug.Log("Error! " + e);
                Disconnect(DisconnectReason.None);
            };

            mWebsocket.OnClose += (e) =>
            {
                Debug.Log("Connection closed!");
                // Closing the socket from Disconnect also arrives here, but connected is already
                // false by then, so this second call returns at once.
                Disconnect(DisconnectReason.ConnectionLost);
            };

            mWebsocket.OnMessage += (bytes) =>
            {
                try
                {
                    BinaryReader reader = new BinaryReader(new MemoryStream(bytes));

                    MessageHead head = new MessageHead();
                    // MessageHead.read requires at least 5 bytes and a type byte below
                    // MessageType.Count; anything else is dropped silently.
                    if (!head.read(reader))
                    {
                        return;
                    }

                    // Each message reader reads its own head again from the start of the buffer.
                    reader.BaseStream.Seek(0, SeekOrigin.Begin);
                    // Only these four types are handled; an InitClient message or any other valid
                    // type is ignored.
                    switch (head.type)
                    {
                        case MessageType.InitServer:
                            {
                                onServerInit(ref reader);
                            }
                            break;
                        case MessageType.Chat:
                            {
                                onChat(ref reader);
                            }
                            break;
                        case MessageType.Event:
                            {
                                onEvent(ref reader);
                            }
                            break;
                        case MessageType.State:
                            {
                                onState(ref reader);
                            }
                            break;
                    }
                }
                catch (System.Exception e)
                {
                    // The try also covers the subscriber callbacks raised by the handlers, so an
                    // exception from a subscriber is logged here instead of escaping the socket
                    // callback.
                    Debug.Log(e);
                }
            };

            // Set before the attempt, so that a failed connect's OnError reaches Disconnect.
            connected = true;
            await mWebsocket.Connect();
        }

        public void Update()
        {
            if(mWebsocket == null)
            {
                return;
            }

            // Received messages wait in the socket's queue until this call dispatches them, so the
            // handlers and the events they raise run on the thread that calls Update.
            mWebsocket.DispatchMessageQueue();
        }
        
        public void SendChat(string message)
        {
            if(mWebsocket == null)
            {
                return;
            }

            // Messages sent before the server has accepted the client are dropped without notice,
            // as are messages sent while the socket is not open.
            if (!initialized) { return; }

            if (mWebsocket.State == WebSocketState.Open)
            {
                ChatMessage c = new ChatMessage();
                c.head.clientId = clientId;
                // ChatMessage.read rejects any messageType other than 0, so 0 is the only type
                // receivers accept.
                c.messageType = 0;
                c.message = message;
                mWebsocket.Send(c.serialize());
            }
        }
        public void SendEvent(EventMessage e)
        {
            if (mWebsocket == null) { return; }
            if (!initialized) { return; }

            if (mWebsocket.State == WebSocketState.Open)
            {
                // This overwrites the client id already in the caller's head, so receivers see
                // this client's assigned id.
                e.head.clientId = clientId;
                mWebsocket.Send(e.serialize());
            }
        }
        public void SendState(StateMessage message)
        {
            if(mWebsocket == null)
            {
                return;
            }

            if (!initialized) { return; }
            if (mWebsocket.State == WebSocketState.Open)
            {
                message.head.clientId = clientId;
                mWebsocket.Send(message.serialize());
            }
        }
        async void InitMessage(string token)
        {
            if (mWebsocket == null)
            {
                return;
            }

            if (mWebsocket.State == WebSocketState.Open)
            {
                InitClientMessage i = new InitClientMessage();
                // The head's client id is fixed at 1 because no id has been assigned yet; the real
                // id comes back in the InitServer reply.
                i.head.clientId = 1;
                // command carries the RoomType byte: 0 for Master, 1 for Client.
                i.command = (byte)roomType;
                i.sceneId = sceneId;
                i.trackId = trackId;
                i.roomId = roomId;
                i.token = token;
                i.roomName = roomName;
                i.roomPassword = roomPassword;
                await mWebsocket.Send(i.serialize());
            }

        }

        void onServerInit(ref BinaryReader reader)
        {
            InitServerMessage m = new InitServerMessage();
            if (!m.read(reader))
            {
                return;
            }
            // A nonzero status is cast to DisconnectReason, so 2 becomes WrongPassword;
            // InitServerMessage.read has already rejected values above 3.
            if (m.status > 0)
            {
                DisconnectReason r = (DisconnectReason)m.status;
                Debug.Log("onServerInit status: failed: " + r.ToString());
                Disconnect(r);
                return;
            }
            // The assigned id is taken from the reply's head, not from a body field.
            clientId = m.head.clientId;
            Debug.Log("assigned client id: " + m.head.clientId);
            initialized = true;

            if(OnCreated != null)
            {
                OnCreated();
            }
        }
        void onChat(ref BinaryReader reader)
        {
            ChatMessage m = new ChatMessage();
            if (!m.read(reader))
            {
                return;
            }
            if(OnChat != null)
            {
                OnChat(m);
            }
        }
        void onEvent(ref BinaryReader reader)
        {
            EventMessage m = new EventMessage();
            if (!m.read(reader))
            {
                Debug.Log("Could not read event");
                return;
            }

            if (OnEvent != null)
            {
                OnEvent(m);
            }
        }
        void onState(ref BinaryReader reader)
        {
            StateMessage m = new StateMessage();
            if (!m.read(reader))
            {
                return;
            }

            if (OnState != null)
            {
                OnState(m);
            }
        }
        
        // When we leave, close websocket and cleanup.
        public async void Disconnect(DisconnectReason reason)
        {
            // connected is cleared before anything is awaited, so a re-entrant call from the close
            // callback triggered below stops here.
            if(connected == false)
            {
                return;
            }
            connected = false;
            initialized = false;

            if(OnDisconnect != null)
            {
                // Subscribers are told the reason before they are removed.
                OnDisconnect(reason);
            }

            // All five events are emptied, so a later Connect on this instance starts with no
            // subscribers.
            OnCreated = null;
            OnDisconnect = null;
            OnEvent = null;
            OnState = null;
            OnChat = null;

            if (mWebsocket != null)
            {
                await mWebsocket.Close();
            }
            // After this, Update and the Send methods find a null socket and return at once.
            mWebsocket = null;
        }
    } // Multiplayer
}
