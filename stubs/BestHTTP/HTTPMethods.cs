// Stand-in for Best HTTP's Best.HTTP.HTTPMethods (the library is not here): the request verbs.
namespace Best.HTTP
{
    /// <summary>HTTP request methods.</summary>
    public enum HTTPMethods : byte
    {
        Get,
        Head,
        Post,
        Put,
        Delete,
        Patch,
        Trace,
        Options,
        Connect
    }
}
