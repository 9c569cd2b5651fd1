using VeryFS.Utilities.Async;

namespace VeryFS.Framework.App
{
    /// <summary>An upload under way; <see cref="Response"/> completes with its answer.</summary>
    public class WebUploadFileOperation
    {
        public WebUploadFileOperation(FSTask<WebUploadFileResponse> response)
        {
            Response = response;
        }

        public FSTask<WebUploadFileResponse> Response { get; }
    }
}
