/*
 * The 5-byte header at the start of every network message: one type byte followed by a
 * little-endian UInt32 client id. Every message class reads or writes it first, so each body
 * starts at byte 5.
 */
using System.IO;
using UnityEngine;

namespace TeldaLin
{
    public class MessageHead
    {
        public MessageType type;
        public uint clientId;
        public bool valid;
        public void serialize(BinaryWriter writer)
        {
            // Seeking to 0 puts the head at the start of the stream, so it must be written before
            // any body bytes.
            writer.Seek(0, SeekOrigin.Begin);
            writer.Write((byte)type);
            writer.Write(clientId);

        }

        public bool read(BinaryReader reader)
        {
            try {
                valid = false;
                // Rewinding makes read work wherever the reader was left, for example after
                // Multiplayer has already read the head to pick a handler.
                reader.BaseStream.Seek(0, SeekOrigin.Begin);
                if(reader.BaseStream.Length < 5)
                {
                    return valid;
                }
                byte t = reader.ReadByte();
                // Type bytes at or above Count are rejected.
                if(t >= (byte)MessageType.Count) 
                { 
                    return valid; 
                }
                type = (MessageType)t;
                clientId = reader.ReadUInt32();
            }
            catch (System.Exception e)
            {
                Debug.Log(e);
                return valid;
            }
            valid = true;
            return valid;
        }
    }
}
