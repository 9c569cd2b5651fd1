using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>Data the app keeps while it runs: the public URLs of uploaded files.</summary>
    public class DataCache
    {
        private static DataCache _instance;

        private readonly Dictionary<string, string> _uploadUrls = new Dictionary<string, string>();

        public static DataCache Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DataCache();
                }
                return _instance;
            }
        }

        /// <summary>The public URL of an uploaded file from its path on the upload host (kept for the next ask).</summary>
        public string GetUploadFileUrl(string absolutePath)
        {
            if (string.IsNullOrEmpty(absolutePath))
            {
                return string.Empty;
            }
            string url;
            if (!_uploadUrls.TryGetValue(absolutePath, out url))
            {
                url = OssHelper.OSS_URL.TrimEnd('/') + "/" + absolutePath.TrimStart('/');
                _uploadUrls[absolutePath] = url;
            }
            return url;
        }
    }
}
