using System;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The upload side of the mirror manager, as WebAPI's upload uses it: whether the multi-CDN
    /// upload is on for an API host and has configs for an upload scene, and the upload itself,
    /// which goes through the per-scene configs of <see cref="MultiCdnUpload"/>.
    /// </summary>
    public partial class MultiCdnMgr
    {
        /// <summary>
        /// Whether multi-CDN uploads are on (the white-list switch that the lobby sets) for
        /// this API host: the host the mirror configs were fetched from.
        /// </summary>
        public bool IsEnableMultiCdn(string host)
        {
            return MultiCdnUpload.Instance.Enable && !string.IsNullOrEmpty(host) && host == strHost;
        }

        /// <summary>Whether the upload scene has upload configs at the gateway.</summary>
        public bool HasMultiCdnConfig(MultiCdnUpload.SceneId sceneId)
        {
            return MultiCdnUpload.Instance.HasScene(sceneId);
        }

        /// <summary>
        /// Uploads the data through the scene's upload configs (each cloud and domain in turn,
        /// the fixed bucket last) for the logged-in user; returns the file's address, or "".
        /// </summary>
        public async FSTask<string> UploadAsync(byte[] uploadData, string fileExt, string destDir, MultiCdnUpload.SceneId sceneId,
            Action<string> progressCallback = null, Action<string> failCallback = null, string fileName = "")
        {
            if (_appProxy == null)
            {
                _appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            }
            long userId = _appProxy != null ? _appProxy.UserId : 0;
            string url = await OssAPI.Instance.UploadToOss(userId, uploadData, fileExt, progressCallback, failCallback, destDir, fileName, sceneId);
            return url ?? "";
        }
    }
}
