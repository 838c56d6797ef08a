/*
 * Message kinds stored in one byte; Count follows the last real kind with value 6.
 */
namespace TeldaLin
{
    public enum MessageType : byte
    {
        None,
        InitClient,
        InitServer,
        Chat,
        Event,
        State,
        Count,
    }
}
