/*
 * Contract exposing a socket's open, message, error and close events together with its current
 * connection state.
 */
namespace NativeWebSocket
{
    public interface IWebSocket
    {
        event WebSocketOpenEventHandler OnOpen;
        event WebSocketMessageEventHandler OnMessage;
        event WebSocketErrorEventHandler OnError;
        event WebSocketCloseEventHandler OnClose;

        WebSocketState State { get; }
    }
}
