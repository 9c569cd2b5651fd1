// Stand-in for Best HTTP's Best.HTTP.HTTPRequestStates (the library is not here): where a request
// is in its life.
namespace Best.HTTP
{
    /// <summary>The state of a request; Finished and later are final.</summary>
    public enum HTTPRequestStates
    {
        Initial,
        Queued,
        Processing,
        Finished,
        Error,
        Aborted,
        ConnectionTimedOut,
        TimedOut
    }
}
