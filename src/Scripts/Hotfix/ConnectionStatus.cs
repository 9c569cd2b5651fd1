/*
 * Connection states with explicit codes: Unknown is -1, Connected is 0, and the numbering jumps
 * from 6 to 13.
 */
namespace Scripts.Hotfix
{
    public enum ConnectionStatus
    {
        Unknown = -1,
        Connected = 0,
        Connecting = 1,
        KickedByOtherClient = 2,
        NetworkUnavailable = 3,
        TokenIncorrect = 4,
        UserBlocked = 5,
        DisConnected = 6,
        Suspend = 13,
        Timeout = 14,
        CONNECT_FAILED = 15,
        RequetingToken = 16,
        TokenFailed = 17
    }
}
