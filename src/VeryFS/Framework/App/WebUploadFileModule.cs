/*
 * PUTs the whole of a local file to a URL with the engine's web request and returns an operation
 * wrapping the pending answer. SendAsync runs up to its first await as soon as UploadFile is
 * called. In the response, Ret is 0 on success, the HTTP status code on a failure that has one,
 * and -1 when nothing was sent or no status is known.
 */
using System;
using System.IO;
using UnityEngine.Networking;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;

namespace VeryFS.Framework.App
{
    /// <summary>Uploads: <c>await AppModule.WebUploadFile.UploadFile(url, type, path).Response</c> PUTs a local file to a URL.</summary>
    public class WebUploadFileModule
    {
        /// <summary>Starts the upload of the file at <paramref name="filePath"/> to <paramref name="url"/> with content type <paramref name="fileType"/>.</summary>
        public WebUploadFileOperation UploadFile(string url, string fileType, string filePath)
        {
            return new WebUploadFileOperation(SendAsync(url, fileType, filePath));
        }

        private static async FSTask<WebUploadFileResponse> SendAsync(string url, string fileType, string filePath)
        {
            // Ret starts at -1 so every early return reads as failure.
            var response = new WebUploadFileResponse { Ret = -1 };
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                response.Error = "no url or no file";
                return response;
            }
            // A URL that isn't absolute and well formed throws here, and the exception faults the
            // returned task instead of filling a response.
            response.URI = new Uri(url);
            // The file is read fully into memory before the request is made.
            using (UnityWebRequest request = UnityWebRequest.Put(url, File.ReadAllBytes(filePath)))
            {
                // With no type given, the body is sent as generic binary data.
                request.SetRequestHeader("Content-Type", string.IsNullOrEmpty(fileType) ? "application/octet-stream" : fileType);
                await request.SendWebRequest();
                response.Error = request.error;
                response.Ret = request.result == UnityWebRequest.Result.Success ? 0 : (int)request.responseCode;
                // A failed request can carry status 0, for example when no server was reached;
                // without this step it would read as success, so it becomes -1.
                if (response.Ret == 0 && request.result != UnityWebRequest.Result.Success)
                {
                    response.Ret = -1;
                }
            }
            return response;
        }
    }
}
