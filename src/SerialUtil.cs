using System;
using System.IO;
using NativeWebSocket;
using UnityEngine;

namespace TeldaLin
{
    // Class to manage data serialization.
    public class SerialUtil
    {
        // Static function to serialize a string.
        public static void writeString(BinaryWriter writer, string str)
        {
            // Convert string to a byte array using the UTF-8 encoding.
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(str);

            // Write the length of the string as a UInt16.
            writer.Write((UInt16)bytes.Length);
            
            // Write the byte array to the stream. Range is 0 to length - 1.
            writer.Write(bytes, 0, bytes.Length);
        }
        
        
        // Static function to de-serialize a string.
        public static string readString(BinaryReader reader)
        {
            // The prefix is the byte count written by writeString, not a character count.
            UInt16 size = reader.ReadUInt16();
            long total_size = reader.BaseStream.Length;
            long offset = reader.BaseStream.Position;

            // A length running past the buffer end gives an empty string instead of throwing, and
            // the position stays just after the prefix.
            if(total_size < offset + size)
            {
                Debug.Log("buffer to small");
                return "";
            }

            // An empty string needs no read.
            if(size == 0)
            {
                return "";
            }
            
            // convert a byte array to string data.
            return System.Text.Encoding.UTF8.GetString(reader.ReadBytes(size));
        }
        
    }
}
