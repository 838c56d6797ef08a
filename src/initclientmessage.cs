/*
 * Builds the first message a client sends after connecting. It holds the 5-byte head, a UInt32
 * protocol version, the command byte, the scene, track and room ids as UInt32, then the token,
 * room name and password as length-prefixed UTF-8 strings. Only serialization exists here;
 * Multiplayer fills the fields and sends the bytes once the socket opens.
 */
using System.IO;

namespace TeldaLin
{
    public class InitClientMessage
    {

        public MessageHead head;
        public uint version;
        public byte command;
        public uint sceneId;
        public uint trackId;
        public uint roomId;
        public string token = "";
        public string roomName = "";
        public string roomPassword = "";
        public bool valid;

        public const uint currentVersion = 0;

        public InitClientMessage()
        {
            head = new MessageHead();
            head.type = MessageType.InitClient;
        }
        public byte[] serialize()
        {
            MemoryStream stream = new MemoryStream(512);
            BinaryWriter writer = new BinaryWriter(stream);

            head.serialize(writer);
            // serialize writes the currentVersion constant, not the version field. With three
            // empty strings the message is 5 + 4 + 1 + 12 + 6 = 28 bytes.
            writer.Write(currentVersion);
            writer.Write(command);
            writer.Write(sceneId);
            writer.Write(trackId);
            writer.Write(roomId);
            SerialUtil.writeString(writer, token);
            SerialUtil.writeString(writer, roomName);
            SerialUtil.writeString(writer, roomPassword);

            return stream.ToArray();
        }
    }
}
