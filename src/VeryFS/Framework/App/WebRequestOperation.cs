using VeryFS.Utilities.Async;

namespace VeryFS.Framework.App
{
    /// <summary>A download under way; <see cref="Response"/> completes with its answer.</summary>
    public class WebRequestOperation
    {
        public WebRequestOperation(string url, FSTask<WebGetResponse> response)
        {
            Url = url;
            Response = response;
        }

        public string Url { get; }

        public FSTask<WebGetResponse> Response { get; }
    }
}
