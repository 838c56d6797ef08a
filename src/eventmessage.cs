/*
 * Encodes and decodes game events. After the 5-byte head comes one byte holding the event type,
 * then a payload whose shape depends on that type: Join, Leave and Master carry a nickname string,
 * QuadChange one UInt32, TrackChange a scene id and a track id, and Lap and Finish one float time.
 * None, Repair, Restart and Count carry no payload. read and serialize use the same switch, so
 * both sides agree on the layout, and any field outside a type's payload keeps whatever value it
 * already had.
 */
using System.IO;
using UnityEngine;

namespace TeldaLin
{
    public class EventMessage
    {
        /// <summary>
        /// The declaration order gives the wire value, from None at 0 to Count at 10; for example,
        /// Join is 1 and Finish is 9.
        /// </summary>
        public enum EventType : uint
        {
            None = 0,
            Join,
            Leave,
            Repair,
            Restart,
            QuadChange,
            TrackChange,
            Master,
            Lap,
            Finish,
            Count
        }

        public MessageHead head;
        public EventType eventType;
        public string nickName = "";
        public uint quadId;
        public uint sceneId;
        public uint trackId;
        public float time;
        public bool valid;

        public EventMessage() 
        { 
            head = new MessageHead();
            head.type = MessageType.Event;
        }
        public bool read(BinaryReader reader)
        {
            try
            {
                valid = false;
                if (!head.read(reader))
                {
                    Debug.Log("EventMessage: invalid message head");
                    return valid;
                }

                byte command = reader.ReadByte();
                // A byte above Count's value of 10 is rejected before the cast.
                if (command > (byte)EventType.Count)
                {
                    Debug.Log("EventMessage: invalid messageType");
                    return valid;
                }
                eventType = (EventType)command;
                switch (eventType)
                {
                    case EventType.Join:
                    case EventType.Leave:
                    case EventType.Master:
                        nickName = SerialUtil.readString(reader);
                        break;
                    case EventType.QuadChange:
                        quadId = reader.ReadUInt32();
                        break;
                    case EventType.TrackChange:
                        sceneId = reader.ReadUInt32();
                        trackId = reader.ReadUInt32();
                        break;
                    case EventType.Lap:
                    case EventType.Finish:
                        // Lap and Finish share a single 4-byte float.
                        time = reader.ReadSingle();
                        break;
                }

            }
            catch (System.Exception e)
            {
                Debug.Log(e);
                return valid;
            }
            valid = true;
            return valid;
        }
        public byte[] serialize()
        {
            MemoryStream stream = new MemoryStream(512);
            BinaryWriter writer = new BinaryWriter(stream);

            head.serialize(writer);
            // The uint enum is narrowed to one byte on the wire. For example, TrackChange (6) is
            // written as one byte followed by two 4-byte ids, which makes 14 bytes with the head.
            writer.Write((byte)eventType);
            switch (eventType)
            {
                case EventType.Join:
                case EventType.Leave:
                case EventType.Master:
                    SerialUtil.writeString(writer, nickName);
                    break;
                case EventType.QuadChange:
                    writer.Write(quadId);
                    break;
                case EventType.TrackChange:
                    writer.Write(sceneId);
                    writer.Write(trackId);
                    break;
                case EventType.Lap:
                case EventType.Finish:
                    writer.Write(time);
                    break;
            }
            return stream.ToArray();
        }
    }
}
