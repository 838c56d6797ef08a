namespace NativeWebSocket
{
    /// <summary>
    /// The open handler receives no arguments.
    /// </summary>
    public delegate void WebSocketOpenEventHandler();
    /// <summary>
    /// The payload arrives as a raw byte array, and any text decoding is left to the handler.
    /// </summary>
    public delegate void WebSocketMessageEventHandler(byte[] data);
    /// <summary>
    /// Errors are reported as a message string only, with no exception object.
    /// </summary>
    public delegate void WebSocketErrorEventHandler(string errorMsg);
    /// <summary>
    /// The close code values are the numeric status codes. NotSet is 0, the enum's default, so an
    /// unassigned code reads as NotSet.
    /// </summary>
    public delegate void WebSocketCloseEventHandler(WebSocketCloseCode closeCode);

    /// <summary>
    /// No explicit values are given, so these are 0 to 3 in declaration order. Reordering changes
    /// any stored or compared number.
    /// </summary>
    public enum WebSocketState
    {
        /// <summary>
        /// Connecting is 0, so an unassigned WebSocketState field reads as Connecting.
        /// </summary>
        Connecting,
        Open,
        Closing,
        Closed
    }

    // https://www.rfc-editor.org/rfc/rfc6455#section-7.4.1
    public enum WebSocketCloseCode
    {
        /* Do NOT use NotSet - it's only purpose is to indicate that the close code cannot be parsed. */
        NotSet = 0,
        /* Indicates a normal closure, meaning that the purpose for	which the connection was established has been	fulfilled. */
        Normal = 1000,
        /* Indicates that an endpoint is "going away", such as a server going down or a browser having	navigated away from a page. */
        Away = 1001,
        /* Indicates that an endpoint is terminating the connection due	to a protocol error. */
        ProtocolError = 1002,
        /* Indicates that an endpoint is terminating the connection	because it has received a type of data it cannot accept	(e.g., an endpoint that understands only text data MAY send this if it receives a binary message). */
        UnsupportedData = 1003,
        /* Indicates that no status code was provided even though one was expected. */
        Undefined = 1004,
        /* Used to indicate that no status code was	present. */
        NoStatus = 1005,
        /* Used to indicate that a connection was closed	abnormally (that is, with no close frame being sent) when a status code is expected. */
        Abnormal = 1006,
        /* Indicates that an endpoint is terminating the connection	because it has received data within a message that was	not consistent with the type of the message	(e.g., non-UTF-8 [RFC3629] data within a text message). */
        InvalidData = 1007,
        /* Indicates that an endpoint is terminating the connection	because it has received a message that	"violates its policy". This	is a generic status code that can be returned when	there is no other more suitable status code (e.g.,	1003 or 1009) or if there is a need to hide	specific details about the policy */
        PolicyViolation = 1008,
        /* Indicates that an endpoint is terminating the connection	because it has received a message that is	too big for it to process. */
        TooBig = 1009,
        /* Indicates that an endpoint (client) is terminating the connection because it has expected the server to negotiate one or more extension, but the server didn't return them in the response message of the WebSocket handshake. */
        MandatoryExtension = 1010,
        /* Indicates that a server is terminating the connection because	it encountered an unexpected condition that prevented	it from fulfilling the request. */
        ServerError = 1011,
        /* indicates that the connection was closed due to a failure to perform a TLS handshake (e.g., the server certificate can't be verified), */
        TlsHandshakeFailure = 1015
    }
}
