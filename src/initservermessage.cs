/*
 * Holds the server's reply to a client's init message: the 5-byte head, whose client id is the one
 * assigned to this client, and one status byte where 0 means accepted. read checks both parts and
 * records the result in valid; serialize produces the same 6 bytes.
 */
using System;
using System.IO;
using UnityEngine;

namespace TeldaLin
{
    public class InitServerMessage
    {
        public MessageHead head;
        public byte status;
        public bool valid;

        public InitServerMessage()
        {
            head = new MessageHead();
            head.type = MessageType.InitServer;
        }
        
        public bool read(BinaryReader reader)
        {
            try
            {
                valid = false;
                if (!head.read(reader))
                {
                    Debug.Log("InitServerMessage: invalid message head");
                    return valid;
                }


                status = reader.ReadByte();
                // Only 0 to 3 pass; Multiplayer treats a nonzero status as a DisconnectReason
                // number: 1 ServerError, 2 WrongPassword, 3 ServerFull.
                if (status > (byte)Multiplayer.DisconnectReason.ServerFull)
                {
                    Debug.Log("InitServerMessage: invalid status");
                    return valid;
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
            // The head plus the status byte come to exactly 6 bytes.
            MemoryStream stream = new MemoryStream(6);
            BinaryWriter writer = new BinaryWriter(stream);
            head.serialize(writer);
            writer.Write(status);

            return stream.ToArray();
        }
    }
    
}
