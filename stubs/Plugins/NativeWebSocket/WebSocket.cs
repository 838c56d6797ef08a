// Replacement for the NativeWebSocket plug-in: a WebSocket client over System.Net.WebSockets.ClientWebSocket.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace NativeWebSocket
{
    public class WebSocket : IWebSocket
    {
        public event WebSocketOpenEventHandler OnOpen;
        public event WebSocketMessageEventHandler OnMessage;
        public event WebSocketErrorEventHandler OnError;
        public event WebSocketCloseEventHandler OnClose;

        private readonly Uri uri;
        private ClientWebSocket socket;
        private readonly CancellationTokenSource cancel = new CancellationTokenSource();
        private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);
        private readonly object queueLock = new object();
        private List<byte[]> queue = new List<byte[]>();

        /// <summary>
        /// Takes only the URL, unlike the NativeWebSocket plug-in, whose constructor also accepts
        /// request headers to send with the handshake.
        /// </summary>
        public WebSocket(string url)
        {
            uri = new Uri(url);
        }

        public WebSocketState State
        {
            get
            {
                if (socket == null)
                {
                    return WebSocketState.Closed;
                }
                switch (socket.State)
                {
                    case System.Net.WebSockets.WebSocketState.None:
                    case System.Net.WebSockets.WebSocketState.Connecting:
                        return WebSocketState.Connecting;
                    case System.Net.WebSockets.WebSocketState.Open:
                        return WebSocketState.Open;
                    case System.Net.WebSockets.WebSocketState.CloseSent:
                    case System.Net.WebSockets.WebSocketState.CloseReceived:
                        return WebSocketState.Closing;
                    default:
                        return WebSocketState.Closed;
                }
            }
        }

        // As the plug-in does: OnOpen, OnError and OnClose are raised here, on the caller's context
        // (the main thread under the player), and the task ends when the connection ends.
        public async Task Connect()
        {
            socket = new ClientWebSocket();
            try
            {
                await socket.ConnectAsync(uri, cancel.Token);
                OnOpen?.Invoke();
                WebSocketCloseCode code = await Task.Run(Receive);
                OnClose?.Invoke(code);
            }
            catch (Exception e)
            {
                OnError?.Invoke(e.Message);
                OnClose?.Invoke(WebSocketCloseCode.Abnormal);
            }
            finally
            {
                cancel.Cancel();
                socket.Dispose();
            }
        }

        // Runs on a background thread; whole messages are queued for DispatchMessageQueue.
        private async Task<WebSocketCloseCode> Receive()
        {
            byte[] buffer = new byte[8192];
            try
            {
                while (socket.State == System.Net.WebSockets.WebSocketState.Open)
                {
                    MemoryStream message = new MemoryStream();
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), cancel.Token);
                        message.Write(buffer, 0, result.Count);
                    }
                    while (!result.EndOfMessage);

                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        if (socket.State == System.Net.WebSockets.WebSocketState.CloseReceived)
                        {
                            await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", cancel.Token);
                        }
                        return result.CloseStatus.HasValue && Enum.IsDefined(typeof(WebSocketCloseCode), (int)result.CloseStatus.Value)
                            ? (WebSocketCloseCode)(int)result.CloseStatus.Value
                            : WebSocketCloseCode.Undefined;
                    }
                    lock (queueLock)
                    {
                        queue.Add(message.ToArray());
                    }
                }
            }
            catch (Exception)
            {
            }
            return WebSocketCloseCode.Abnormal;
        }

        public void DispatchMessageQueue()
        {
            List<byte[]> messages;
            lock (queueLock)
            {
                if (queue.Count == 0)
                {
                    return;
                }
                messages = queue;
                queue = new List<byte[]>();
            }
            foreach (byte[] message in messages)
            {
                OnMessage?.Invoke(message);
            }
        }

        public async Task Send(byte[] bytes)
        {
            await sendLock.WaitAsync().ConfigureAwait(false);
            try
            {
                await socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Binary, true, cancel.Token).ConfigureAwait(false);
            }
            finally
            {
                sendLock.Release();
            }
        }

        public async Task Close()
        {
            if (State == WebSocketState.Open)
            {
                try
                {
                    await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", cancel.Token);
                }
                catch (OperationCanceledException)
                {
                    // The connection ended while closing: it is closed.
                }
            }
        }
    }
}
