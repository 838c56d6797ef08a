/*
 * Encodes and decodes a chat message: a 5-byte head, one message-type byte that must be 0, then
 * the text as a UInt16 length followed by UTF-8 bytes. read fills the fields from a received
 * buffer, returns whether it succeeded and keeps that result in valid; serialize builds the
 * outgoing bytes.
 */
using System.IO;
using System.Net.NetworkInformation;
using UnityEngine;

namespace TeldaLin
{
    public class ChatMessage
    {
        public MessageHead head;
        public byte messageType;
        public string message = "";
        public bool valid;

        public ChatMessage() 
        {
            head = new MessageHead();
            head.type = MessageType.Chat;

        }
        public bool read(BinaryReader reader)
        {
            try
            {
                valid = false;
                if (!head.read(reader))
                {
                    Debug.Log("ChatMessage: invalid message head");
                    return valid;
                }
                messageType = reader.ReadByte();
                // Any type other than 0 is rejected, and the text is not read.
                if (messageType > 0)
                {
                    Debug.Log("ChatMessage: invalid messageType");
                    return valid;
                }
                // readString returns an empty string when the declared length runs past the
                // buffer, and the message still counts as valid.
                message = SerialUtil.readString(reader);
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
            // 512 is only the starting capacity; the stream grows to fit longer text.
            MemoryStream stream = new MemoryStream(512);
            BinaryWriter writer = new BinaryWriter(stream);

            head.serialize(writer);
            writer.Write(messageType);
            SerialUtil.writeString(writer, message);
            
            return stream.ToArray();
        }
    }
}
