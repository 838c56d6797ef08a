/*
 * Encodes and decodes a state message with a compressed pose. After the 5-byte head come a double
 * timestamp and three float coordinates, then each rotation angle and each of the four rpm values
 * in one byte, for 5 + 8 + 12 + 3 + 4 = 32 bytes. Reading scales each byte back into degrees or
 * rpm, so received values move in steps of about 1.41 degrees and about 235 rpm.
 */
using System.IO;
using UnityEngine;

namespace TeldaLin
{
    public class StateMessage
    {
        public MessageHead head;
        public double timestamp;
        public float x;
        public float y;
        public float z;
        public float rx;
        public float ry;
        public float rz;
        public float m1rpm;
        public float m2rpm;
        public float m3rpm;
        public float m4rpm;
        public bool valid;

        // 0 to 255 = 0 to 360 degrees, step is 360 / 255
        const float DegToByteFactor = 255.0f / 360.0f;
        const float ByteToDegFactor = 360.0f / 255.0f;

        // 0 to 255 = 0 to 60000 rpm, step is 60000 / 255
        const float RpmToByteFactor = 255.0f / 60000.0f;
        const float ByteToRpmFactor = 60000.0f / 255.0f;
        
        public StateMessage() 
        {
            head = new MessageHead();
            head.type = MessageType.State;
        }
        public bool read(BinaryReader reader)
        {
            try
            {
                valid = false;
                if (!head.read(reader))
                {
                    Debug.Log("StateMessage: invalid message head");
                    return valid;
                }

                timestamp = reader.ReadDouble();
                x = reader.ReadSingle();
                y = reader.ReadSingle();
                z = reader.ReadSingle();
                rx = byteToDeg(reader.ReadByte());
                ry = byteToDeg(reader.ReadByte());
                rz = byteToDeg(reader.ReadByte());
                m1rpm = byteToRpm(reader.ReadByte());
                m2rpm = byteToRpm(reader.ReadByte());
                m3rpm = byteToRpm(reader.ReadByte());
                m4rpm = byteToRpm(reader.ReadByte());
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
            // 28 is only the initial capacity; the stream grows to hold the 32 bytes written.
            MemoryStream stream = new MemoryStream(28);
            BinaryWriter writer = new BinaryWriter(stream);
            head.serialize(writer);

            writer.Write(timestamp);
            writer.Write(x);
            writer.Write(y);
            writer.Write(z);
            writer.Write(degToByte(rx));
            writer.Write(degToByte(ry));
            writer.Write(degToByte(rz));
            writer.Write(rpmToByte(m1rpm));
            writer.Write(rpmToByte(m2rpm));
            writer.Write(rpmToByte(m3rpm));
            writer.Write(rpmToByte(m4rpm));
            return stream.ToArray();
        }

        private byte degToByte(float d)
        {
            // Wraps one turn into the range 0 to 360. For example, -90 becomes 270, which maps to
            // 191.25, is sent as 191 and is read back as about 269.6.
            if (d < 0) d += 360;
            if (d > 360) d -= 360;
            return (byte)Mathf.RoundToInt(DegToByteFactor * d);
        }

        private float byteToDeg(byte b)
        {
            return ByteToDegFactor * b;
        }
        
        private byte rpmToByte(float rpm)
        {
            // 12000 rpm maps to exactly 51, which byteToRpm turns back into 12000.
            return (byte)Mathf.RoundToInt(RpmToByteFactor * rpm);
        }

        private float byteToRpm(byte b)
        {
            return ByteToRpmFactor * b;
        }
    }
}
