/*
 * Moves raw byte packets over one IPv4 UDP socket through native send and receive calls, with one
 * background thread and one concurrent queue per direction. Server binds the address and starts
 * only the receive thread, which copies each datagram into a bounded queue; the main thread then
 * calls StageNextData and reads the staged bytes as a struct or a byte array. Client starts only
 * the send thread, which empties the queue that SendAsync fills, sending to the given endpoint.
 * Both threads set connectionLost, and Disconnect stops the threads before closing the socket.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using UnityEngine;


namespace TeldaLin
{
    public class UdpLink
    {
        /// <summary>
        /// A single IPv4 datagram socket serves both roles; the native calls use its handle.
        /// </summary>
        private readonly Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        private readonly TPWait receiveWait = new TPWait();
        /// <summary>
        /// The receive thread fills this and the main thread empties it through StageNextData; each
        /// entry is a full bufSize array, not trimmed to the datagram's length.
        /// </summary>
        private readonly ConcurrentQueue<byte[]> receiveQueue = new ConcurrentQueue<byte[]>();
        private int packagesReceived = 0;
        private readonly TPWait sendWait = new TPWait();
        private readonly ConcurrentQueue<byte[]> sendQueue = new ConcurrentQueue<byte[]>();
        private int packagesSent = 0;
        /// <summary>
        /// 8 KB is used for the socket buffers, each queued receive entry, the send scratch buffer
        /// and the unmanaged struct buffer.
        /// </summary>
        const int bufSize = 8 * 1024;

        /// <summary>
        /// Receive queue cap: the ninth queued packet pushes out the oldest, so a slow reader sees
        /// the newest packets.
        /// </summary>
        const int maxQueueSize = 8;


        /// <summary>
        /// Starts true, so isConnected is false until the first datagram arrives or a send goes out
        /// whole.
        /// </summary>
        private bool connectionLost = true;

        private Thread receiveThread;
        private Thread sendThread;
        private bool threadsRunning = false;
        private IPEndPoint endpoint;


        private bool server = false;
        private bool lowLatency = false;

        // Allows other sockets to bind() to this port, unless this socket is bound to a more specific address.
        private const bool ReuseAddress = true;
        private const int SioUdpConnreset = -1744830452;  // same as unchecked((int)0x9800000C)
        /// <summary>
        /// Each thread gets its own copy, so the send and receive threads never write into the same
        /// scratch buffer.
        /// </summary>
        [ThreadStatic] private static byte[] _sendToBuffer;
        [ThreadStatic] private static byte[] _endPointBuffer;
        private IntPtr dataPtr = IntPtr.Zero;

        /// <summary>
        /// Empty until the first StageNextData, so every Fill or Get call before that fails its
        /// size check.
        /// </summary>
        private byte[] stagedData = new byte[0];

        /// <summary>
        /// The unmanaged block allocated here is freed only by the finalizer.
        /// </summary>
        public UdpLink()
        {
            // Scratch area for PtrToStructure, as large as a staged packet, so every size the Fill
            // and Get methods accept fits in it.
            dataPtr = Marshal.AllocHGlobal(bufSize);
            
        }

        ~UdpLink()
        {
            Marshal.FreeHGlobal(dataPtr);
        }

        /// <summary>
        /// Parses the address (a malformed string throws from IPAddress.Parse), binds to it and
        /// starts only the receive thread; if the bind fails it logs and starts nothing.
        /// </summary>
        public void Server(string address, int port)
        {
            server = true;
            endpoint = new IPEndPoint(IPAddress.Parse(address), port);

            if (!BindSocket(socket, endpoint))
            {
                Debug.LogError("cannot start server...");
                return;
            }

            StartThreads();
        }

        /// <summary>
        /// Only records the destination and starts the send thread; the socket is not bound here,
        /// and every packet goes to endpoint.
        /// </summary>
        public void Client(string address, int port)
        {
            server = false;
            endpoint = new IPEndPoint(IPAddress.Parse(address), port);
            StartThreads();
        }

        /// <summary>
        /// When true, the threads pause on their wait objects for up to 1 ms between passes instead
        /// of sleeping for 1 ms.
        /// </summary>
        public void SetLowLatency(bool low) {
            lowLatency = low;
        }

        private void StartThreads()
        {
            threadsRunning = true;
            // Timeouts are also set here because the client path never calls BindSocket.
            socket.SendTimeout = 500;
            socket.ReceiveTimeout = 500;
            if (server)
            {
                receiveThread = new Thread(ReceiveThread);
                receiveThread.Start();
            }
            else
            {
                sendThread = new Thread(SendThread);
                sendThread.Start();
            }
        }

        /// <summary>
        /// Clears the loop flag, then gives each thread up to 1 s to leave its loop before aborting
        /// it; failures are logged, not thrown.
        /// </summary>
        private void StopThreads()
        {
            threadsRunning = false;
            try {
                if (receiveThread != null && !receiveThread.Join(1000))
                {
                    receiveThread.Abort();
                }
            } catch (Exception e)
            {
                Debug.LogError(e);
            }
            
            try {
                if (sendThread != null && !sendThread.Join(1000))
                {
                    sendThread.Abort();
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            
        }

        public bool isConnected()
        {
            return !connectionLost;
        }

        public void Disconnect()
        {
            StopThreads();
            socket.Close();
        }


        /// <summary>
        /// Receive loop: drains every waiting datagram into the queue, then pauses about 1 ms, and
        /// repeats until threadsRunning is cleared.
        /// </summary>
        private void ReceiveThread()
        {
            byte[] data = new byte[bufSize];
            byte[] dropped;
            bool draining = false;

            
            while (threadsRunning)
            {
                try
                {
                    draining = true;
                    while (draining)
                    {
                        // A 0 result, from an error that NativeReceiveFrom swallows or a
                        // zero-length read, ends the drain for this pass.
                        var num = NativeReceiveFrom(data, endpoint);

                        if (num > 0)
                        {
                            // A new array per packet, because data is reused by the next receive;
                            // the datagram length num is not kept.
                            byte[] tmp = new byte[bufSize];
                            Array.Copy(data, 0, tmp, 0, num);
                            receiveQueue.Enqueue(tmp);
                            packagesReceived++;
                            connectionLost = false;

                            // Checked after enqueueing, so the count can reach 9 for a moment
                            // before the oldest entry is dropped.
                            if (receiveQueue.Count > maxQueueSize)
                            {
                                receiveQueue.TryDequeue(out dropped);
                                
                            }
                        }
                        else
                        {
                            draining = false;
                        }
                    }

                    if (lowLatency)
                    {
                        receiveWait.Wait(1); // wait for data to become available for up to 1ms
                    }
                    else {
                        Thread.Sleep(1);
                    }
                    

                    
                } catch (Exception e)
                {
                    Debug.Log(e);

                    // Lost until the next datagram is received or sent whole.
                    connectionLost = true;
                    Thread.Sleep(16);
                }
            }
        }



        /// <summary>
        /// Send loop: empties the send queue with one native sendto per packet, then pauses about 1
        /// ms, and repeats until threadsRunning is cleared.
        /// </summary>
        private void SendThread()
        {
            byte[] data = new byte[bufSize];
            int num = 0;


            while (threadsRunning)
            {
                try
                {
                    while (sendQueue.Count > 0)
                    {
                        sendQueue.TryDequeue(out data);
                        
                        // Each queued array is sent whole from index 0, so NativeSendRaw never
                        // takes its copy-to-scratch path here.
                        num = NativeSendRaw(data, 0, data.Length, endpoint);

                        // A short, 0 or −1 result marks the link as lost; the packet is not queued
                        // again.
                        if (num < data.Length)
                        {
                            Debug.Log("sent " + num + "/" + data.Length + " bytes...");
                            connectionLost = true;
                        } else
                        {
                            packagesSent++;
                            connectionLost = false;
                        }
                        
                    }

                    
                    if (lowLatency)
                    {
                        sendWait.Wait(1); // wait for data to become available for up to 1ms
                    }
                    else
                    {
                        Thread.Sleep(1);
                    }

                }
                catch (Exception e)
                {
                    Debug.Log(e);
                    connectionLost = true;
                    Thread.Sleep(16);
                }
            }

        }


        /// <summary>
        /// The caller's array itself is queued, not a copy, so changing it before the send thread
        /// takes it changes what goes out. Returns false only if enqueueing or signalling throws.
        /// </summary>
        public bool SendAsync(byte[] data)
        {

            try
            {
                sendQueue.Enqueue(data);
                sendWait.Set();
            } catch (Exception e)
            {
                Debug.Log(e);
                return false;
            }

            return true;
        }


        /// <summary>
        /// Serialises obj by its marshalled layout into a new byte array, frees the unmanaged block
        /// even if marshalling throws, and then queues the array like any byte array.
        /// </summary>
        public bool SendAsync(object obj)
        {
            int rawSize = Marshal.SizeOf(obj);
            byte[] rawDatas = new byte[rawSize];

            IntPtr ptr = IntPtr.Zero;
            try
            {
                ptr = Marshal.AllocHGlobal(rawSize);
                Marshal.StructureToPtr(obj, ptr, true);
                Marshal.Copy(ptr, rawDatas, 0, rawSize);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }

            return SendAsync(rawDatas);
        }







        /// <summary>
        /// Also sets receiveWait, the object the receive thread waits on in low-latency mode.
        /// </summary>
        public bool HasNewData()
        {
            receiveWait.Set();
            return receiveQueue.Count > 0;
        }

        /// <summary>
        /// Makes the oldest queued packet the staged data that the Fill and Get methods read; when
        /// the queue is empty it returns false and keeps the old staged data.
        /// </summary>
        public bool StageNextData()
        {
            if (!HasNewData()) return false;

            return receiveQueue.TryDequeue(out stagedData);
        }


        /// <summary>
        /// Copies size bytes of stagedData, starting at offset, into the unmanaged buffer and
        /// marshals them into packet. size defaults to the marshalled size of T; a size equal to or
        /// above the staged length is logged and leaves packet as it was. Since a staged entry is
        /// 8192 bytes, any struct under 8192 bytes passes.
        /// </summary>
        public void FillPacketFromStagedData<T>(ref T packet, int receivedObjSize = -1, int offset = 0) where T : new() {
            int size = receivedObjSize;

            if (receivedObjSize == -1)
            {
                size = Marshal.SizeOf(packet);
            }


            if (size >= stagedData.Length)
            {
                Debug.Log("Obj size(" + size + ") is greater than Buffer size(" + stagedData.Length + ")");
                return;
            }

            
            Marshal.Copy(stagedData, offset, dataPtr, size);

            packet = Marshal.PtrToStructure<T>(dataPtr);
            
        }

        /// <summary>
        /// Copies staged bytes from offset into array. With length −1 it copies to the end of the
        /// full 8192-byte entry, so offset 4 copies 8188 bytes; array must be at least that large,
        /// or the call only logs.
        /// </summary>
        public void FillByteArrayFromStagedData(ref byte[] array, int length = -1, int offset = 0)
        {
            int size = length;

            if (length == -1)
            {
                size = stagedData.Length - offset;
            }

            if (array.Length < size)
            {
                Debug.Log("destination array size(" + array.Length + ") is less than copy size(" + size + ")");
                return;
            }

            Array.Copy(stagedData, offset, array, 0, size);
        }


        /// <summary>
        /// Same check and copy as FillPacketFromStagedData, but it returns a fresh
        /// default-constructed T when the size check fails.
        /// </summary>
        public T GetPacketFromStagedData<T>(int receivedObjSize = -1, int offset = 0) where T : new()
        {
            T packet = new T();

            int size = receivedObjSize;

            if (receivedObjSize == -1)
            {
                size = Marshal.SizeOf(packet);
            }

            if (size >= stagedData.Length)
            {
                Debug.Log("Obj size(" + size + ") is greater than Buffer size(" + stagedData.Length + ")");
            }
            else
            {
                Marshal.Copy(stagedData, offset, dataPtr, size);

                packet = Marshal.PtrToStructure<T>(dataPtr);
            }

            return packet;
        }



        /// <summary>
        /// Returns the count since the previous call and resets it, so calling it once per second
        /// gives packets per second.
        /// </summary>
        public int GetPackagesReceived()
        {
            int ret = packagesReceived;
            packagesReceived = 0;
            return ret;
        }

        /// <summary>
        /// The same read-and-reset counter, for sends that went out whole.
        /// </summary>
        public int GetPackagesSent()
        {
            int ret = packagesSent;
            packagesSent = 0;
            return ret;
        }






        public short Ttl
        {
            get
            {
                return 0;
            }
            internal set
            {
            }
        }





        /// <summary>
        /// Classifies a socket error. It returns true for not-connected, aborted, interrupted and
        /// not-a-socket errors, and NotConnected also marks the link lost. Message-size, reset and
        /// timeout errors return false silently, and any other code is logged before returning
        /// false.
        /// </summary>
        private bool ProcessError(SocketException ex)
        {

            switch (ex.SocketErrorCode)
            {
                case SocketError.NotConnected:
                    connectionLost = true;
                    return true;
                case SocketError.OperationAborted:
                //Blocking call interrupted (on Linux it's just "Interrupted system call")
                case SocketError.Interrupted:
                //Socket closed
                case SocketError.NotSocket:
                    return true;
                case SocketError.MessageSize:
                case SocketError.NetworkReset:
                //x64 connreset + icmp port unreachable bug
                case SocketError.ConnectionReset:
                case SocketError.TimedOut:
                    break;
                default:
                    Debug.LogError(string.Format("[R]Error code: {0} - {1}", (int)ex.SocketErrorCode, ex));
                    break;
            }

            return false;
        }

        /// <summary>
        /// Sets buffers, timeouts, blocking mode and socket options, then binds to ep; option
        /// failures are ignored or logged, and only the bind result decides the return value.
        /// </summary>
        private bool BindSocket(Socket socket, IPEndPoint ep)
        {


            //Setup socket
            socket.ReceiveTimeout = 500;
            socket.SendTimeout = 500;
            socket.ReceiveBufferSize = bufSize;
            socket.SendBufferSize = bufSize;

            socket.Blocking = true;



            if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
            {
                // try to suppress SocketError.ConnectionReset for UDP sockets on Windows
                try
                {
                    socket.IOControl(SioUdpConnreset, new byte[] { 0 }, null);
                }
                catch
                {
                }
            }



            // Errors from either option are swallowed, and binding still goes ahead.
            try
            {
                // try to suppress SocketError.AddressAlreadyInUse for reused socket
                socket.ExclusiveAddressUse = !ReuseAddress;
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, ReuseAddress);
            }
            catch
            {
            }

            //Set options and bind
            if (ep.AddressFamily == AddressFamily.InterNetwork)
            {
                //IPv4 settings
                try
                {
                    socket.EnableBroadcast = true;
                }
                catch (SocketException e)
                {
                    Debug.LogError(string.Format("[B]Broadcast error: {0}", e.SocketErrorCode));
                }

                // DontFragment is not set on macOS; elsewhere, a failure to set it is only logged.
                if (!System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.OSX))
                {
                    try
                    {
                        socket.DontFragment = true;
                    }
                    catch (SocketException e)
                    {
                        Debug.LogError(string.Format("[B]DontFragment error: {0}", e.SocketErrorCode));
                    }
                }
            }

            try
            {
                socket.Bind(ep);
                Debug.Log(string.Format("[B]Successfully binded to port: {0}, AF: {1}",
                    ((IPEndPoint)socket.LocalEndPoint).Port,
                    socket.AddressFamily));
            }
            catch (SocketException bindException)
            {
                switch (bindException.SocketErrorCode)
                {
                    //IPv6 bind fix
                    case SocketError.AddressFamilyNotSupported:
                        // The socket is IPv4 only, so an address of another family is not bound.
                        break;
                    // This link's socket is created as IPv4, so the IPv6 retry without dual mode
                    // does not run for it, and the error falls through to the log and a false
                    // result.
                    case SocketError.AddressAlreadyInUse:
                        if (socket.AddressFamily == AddressFamily.InterNetworkV6)
                        {
                            try
                            {
                                socket.DualMode = false;
                                socket.Bind(ep);
                            }
                            catch (SocketException ex)
                            {
                                Debug.LogError(string.Format("[B]Bind exception: {0}, errorCode: {1}", ex, ex.SocketErrorCode));
                                return false;
                            }

                            return true;
                        }

                        break;
                }
                Debug.LogError(string.Format("[B]Bind exception: {0}, errorCode: {1}", bindException, bindException.SocketErrorCode));
                return false;
            }

            return true;
        }





        // bit of a hack to allow for allocations accessing the native endpoint
        private byte[] convertEndPointToNative(IPEndPoint remoteEndPoint)
        {
            // Builds the native address for sendto and recvfrom in a 28-byte buffer that fits
            // either family: a 2-byte family low byte first, the port in network byte order, then
            // the IPv4 address at bytes 4–7 or the IPv6 address at bytes 8–23. An endpoint of
            // NativeEndPoint type supplies its own address bytes instead.
            byte[] buffer;
            if (remoteEndPoint is NativeEndPoint)
                buffer = ((NativeEndPoint)remoteEndPoint).NativeAddress;
            else
            {
                if (_endPointBuffer == null)
                    _endPointBuffer = new byte[28];

                buffer = _endPointBuffer;
                bool isIpv4 = remoteEndPoint.AddressFamily == AddressFamily.InterNetwork;
                short family = NativeSocket.GetNativeAddressFamily(remoteEndPoint);

                buffer[0] = (byte)family;
                buffer[1] = (byte)(family >> 8);

                // Port 7777 (0x1E61) gives the bytes 0x1E, 0x61.
                buffer[2] = (byte)(remoteEndPoint.Port >> 8);
                buffer[3] = (byte)(remoteEndPoint.Port >> 0);

                if (isIpv4)
                {
#pragma warning disable 618 // ip v4 needs to access address
                    long l_addr = remoteEndPoint.Address.Address;
#pragma warning restore 618
                    buffer[4] = (byte)(l_addr >> 0);
                    buffer[5] = (byte)(l_addr >> 8);
                    buffer[6] = (byte)(l_addr >> 16);
                    buffer[7] = (byte)(l_addr >> 24);
                }
                else
                {
                    Buffer.BlockCopy(remoteEndPoint.Address.GetAddressBytes(), 0, buffer, 8, 16);
                }
            }

            return buffer;
        }


        /// <summary>
        /// Sends length bytes of message to remoteEndPoint through native sendto on the socket
        /// handle; a nonzero start first copies that slice into the thread's 8 KB scratch buffer.
        /// Returns the byte count sent; 0 for interrupted, no-buffer, oversized or non-socket
        /// errors; and −1 for unreachable networks or hosts and other socket errors.
        /// </summary>
        internal int NativeSendRaw(byte[] message, int start, int length, IPEndPoint remoteEndPoint)
        {
            int result = 0;

            try
            {
                byte[] nativeAddress = convertEndPointToNative(remoteEndPoint);

                if (start > 0)
                {
                    if (_sendToBuffer == null)
                        _sendToBuffer = new byte[bufSize];

                    Buffer.BlockCopy(message, start, _sendToBuffer, 0, length);
                    message = _sendToBuffer;
                }

                // For unconnected case use sendto
                result = NativeSocket.SendTo(socket.Handle, message, length, nativeAddress, nativeAddress.Length);

                // A −1 from sendto is turned into a SocketException, so the switch below maps it
                // to a return code.
                if (result == -1)
                    throw NativeSocket.GetSocketException();
            }
            catch (SocketException ex)
            {
                switch (ex.SocketErrorCode)
                {
                    case SocketError.Interrupted:
                    case SocketError.NoBufferSpaceAvailable:
                        return 0;
                    case SocketError.MessageSize:
                        Debug.LogError(string.Format("[SRD] 10040, datalen: {0}", length));
                        return 0;
                    case SocketError.NetworkUnreachable:
                    case SocketError.HostUnreachable:
                        return -1;
                    default:
                        Debug.LogError(string.Format("[S] {0}", ex));
                        return -1;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(string.Format("[S] {0}", e));
                return 0;
            }

            return (result > 0) ? result : 0;
        }



        /// <summary>
        /// Receives one datagram of up to 8 KB into packet through native recvfrom, with the
        /// endpoint's address buffer as the sender output; errors do not throw here but come back
        /// as 0, the same value as a closed connection.
        /// </summary>
        private int NativeReceiveFrom(byte[] packet, IPEndPoint remoteEndPoint)
        {
            byte[] nativeAddress = convertEndPointToNative(remoteEndPoint);
            int nativeAddrLen = nativeAddress.Length;

            int rt = NativeSocket.RecvFrom(socket.Handle, packet, bufSize, nativeAddress, ref nativeAddrLen);
            
            if (rt == 0) return rt; //rt -> 0 : connection closed
            if (rt == -1) return 0; //rt -> -1: error occured, but it isn't actually problem

            return rt; //rt -> normal packet length
        }
    }
}
