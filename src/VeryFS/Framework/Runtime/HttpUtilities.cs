using VeryFS.Framework.App;
using VeryFS.Utilities.Async;

namespace VeryFS.Framework.Runtime
{
    /// <summary>Plain HTTP downloads through <see cref="HttpRequest"/>.</summary>
    public static class HttpUtilities
    {
        /// <summary>Gets the url; the result holds the status code and the body's bytes.</summary>
        public static async FSTask<HttpBytesResult> GetAsync(string url)
        {
            var response = await HttpRequest.Instance.SendRequestAsync(url, HTTP.HTTPMethods.Get);
            return new HttpBytesResult
            {
                code = response?.StatusCode ?? 0,
                data = response?.Data,
            };
        }
    }

    /// <summary>The answer to a download: status code and body.</summary>
    public class HttpBytesResult
    {
        public int code;
        public byte[] data;
    }
}
