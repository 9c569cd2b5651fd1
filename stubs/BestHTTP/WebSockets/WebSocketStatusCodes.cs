// Stand-in for Best HTTP's Best.WebSockets.WebSocketStatusCodes (the library is not here): the
// close codes of the WebSocket protocol.
namespace Best.WebSockets
{
    /// <summary>WebSocket close status codes (RFC 6455).</summary>
    public enum WebSocketStatusCodes : ushort
    {
        NormalClosure = 1000,
        GoingAway = 1001,
        ProtocolError = 1002,
        WrongDataType = 1003,
        Reserved = 1004,
        NoStatusCode = 1005,
        ClosedAbnormally = 1006,
        DataError = 1007,
        PolicyError = 1008,
        TooBigMessage = 1009,
        ExtensionExpected = 1010,
        WrongRequest = 1011,
        TLSHandshakeError = 1015
    }
}
