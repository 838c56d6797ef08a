// Replacement for LiteNetLib's internal NativeSocket and NativeEndPoint: sendto/recvfrom of the system's libc on a socket handle.
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace TeldaLin
{
    internal static class NativeSocket
    {
        const short AF_INET = 2;
        internal const short AF_INET6 = 10;

        /// <summary>
        /// Only libc is bound here, unlike LiteNetLib's own NativeSocket, which also binds ws2_32
        /// for Windows and chooses between the two at run time.
        /// </summary>
        [DllImport("libc", EntryPoint = "sendto", SetLastError = true)]
        private static extern int sendto(IntPtr socket, byte[] buffer, IntPtr length, int flags, byte[] address, int addressLength);

        [DllImport("libc", EntryPoint = "recvfrom", SetLastError = true)]
        private static extern int recvfrom(IntPtr socket, byte[] buffer, IntPtr length, int flags, byte[] address, ref int addressLength);

        public static short GetNativeAddressFamily(IPEndPoint remoteEndPoint)
        {
            return remoteEndPoint.AddressFamily == AddressFamily.InterNetwork ? AF_INET : AF_INET6;
        }

        public static int SendTo(IntPtr socketHandle, byte[] data, int size, byte[] address, int addressSize)
        {
            return sendto(socketHandle, data, (IntPtr)size, 0, address, addressSize);
        }

        public static int RecvFrom(IntPtr socketHandle, byte[] data, int size, byte[] address, ref int addressSize)
        {
            return recvfrom(socketHandle, data, (IntPtr)size, 0, address, ref addressSize);
        }

        // The last call's errno, as the SocketError the callers tell apart.
        public static SocketException GetSocketException()
        {
            int errno = Marshal.GetLastPInvokeError();
            switch (errno)
            {
                case 4: return new SocketException((int)SocketError.Interrupted);
                case 11: return new SocketException((int)SocketError.WouldBlock);
                case 90: return new SocketException((int)SocketError.MessageSize);
                case 101: return new SocketException((int)SocketError.NetworkUnreachable);
                case 105: return new SocketException((int)SocketError.NoBufferSpaceAvailable);
                case 113: return new SocketException((int)SocketError.HostUnreachable);
                default: return new SocketException((int)SocketError.SocketError);
            }
        }
    }

    // An endpoint that carries its native sockaddr bytes (family, big-endian port, address).
    internal sealed class NativeEndPoint : IPEndPoint
    {
        public readonly byte[] NativeAddress;

        public NativeEndPoint(byte[] address) : base(IPAddress.Any, 0)
        {
            NativeAddress = (byte[])address.Clone();
            Port = (address[2] << 8) | address[3];
            short family = (short)(address[0] | (address[1] << 8));
            if (family == NativeSocket.AF_INET6)
            {
                byte[] bytes = new byte[16];
                Buffer.BlockCopy(address, 8, bytes, 0, 16);
                Address = new IPAddress(bytes);
            }
            else
            {
                Address = new IPAddress(BitConverter.ToUInt32(address, 4));
            }
        }
    }
}
