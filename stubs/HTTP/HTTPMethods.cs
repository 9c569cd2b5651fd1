// Stand-in for the HTTP client library's HTTP.HTTPMethods (the library is not here): the request
// methods it sends.
namespace HTTP
{
    /// <summary>The method of a request.</summary>
    public enum HTTPMethods
    {
        Get,
        Head,
        Post,
        Put,
        Delete,
        Patch,
    }
}
