using System;
using Scripts.Hotfix;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Application.Proxies.Product.Server
{
    /// <summary>Uploads the user's files (works, homework answers) to the file store.</summary>
    public class GeneFileProxy
    {
        /// <summary>
        /// Uploads <paramref name="fileData"/> as a file of the extension given (named
        /// <paramref name="fileName"/>, or by the store when empty); completes with its URL, or
        /// an empty text when the upload failed (<paramref name="failCallback"/> is told why).
        /// </summary>
        public async FSTask<string> UploadFile(string fileExt, byte[] fileData, Action<string> progressCallback = null, Action<string> failCallback = null, string fileName = "")
        {
            AppProxy app = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            long userId = app != null ? app.UserId : 0;
            string url = await WebAPI.Instance.UploadToOss(userId, fileData, fileExt, progressCallback, failCallback, "", fileName);
            return url ?? string.Empty;
        }
    }
}
