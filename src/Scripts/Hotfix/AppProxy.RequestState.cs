using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>Members that AppProxy.HardwareAndUploads.cs uses.</summary>
    public partial class AppProxy
    {
        /// <summary>Sends the class-center API requests.</summary>
        private readonly ClassCenterRequestHandler requestHandler = new ClassCenterRequestHandler();

        /// <summary>
        /// Set by <see cref="RequestData"/> when a request fails on the network (or throws); shared
        /// by all requests and never reset here.
        /// </summary>
        public static bool NetFailRef;

        /// <summary>The temporary storage credentials the server last handed out for uploads.</summary>
        private string AccessKeyId;

        /// <summary>The secret of <see cref="AccessKeyId"/>.</summary>
        private string AccessKeySecret;

        /// <summary>The session token that goes with <see cref="AccessKeyId"/>.</summary>
        private string SecurityToken;

        /// <summary>The ad campaign's poster images by entry (0 to 3); an entry once fetched is kept.</summary>
        private readonly Dictionary<int, Texture2D> adCampaignPosterImages = new Dictionary<int, Texture2D>();

        /// <summary>Downloads the image at <paramref name="url"/>; throws when the request fails.</summary>
        private static async FSTask<Texture2D> EasyRequestImage(string url)
        {
            using (UnityWebRequest request = UnityWebRequestTexture.GetTexture(url))
            {
                await request.SendWebRequest();
                if (request.error != null)
                {
                    throw new InvalidOperationException($"image request failed: {url}: {request.error}");
                }
                return DownloadHandlerTexture.GetContent(request);
            }
        }
    }
}
