/*
 * Checks a text upload by round trip. The text is encoded as UTF-8 and uploaded as a .txt under
 * /appUploads; the returned url is then downloaded and decoded, and the result is compared with
 * the original. The outcome is one of the four public codes, and every failure is logged through
 * HotLog.
 */
using System;
using System.Text;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public static class OssTextUtil
    {
        private const string TAG = "[OssTextUtil]";

        public const int ERR_SUCCESS = 0;
        public const int ERR_CONTENT_MISMATCH = 1;
        public const int ERR_UPLOAD_FAILED = -1;
        public const int ERR_DOWNLOAD_FAILED = -2;

        /// <summary>
        /// 上传字符串到oss，然后反向下载同一url并比较与原字符串是否相同
        /// </summary>
        /// <returns>
        /// ERR_SUCCESS (0): 上传并验证匹配成功
        /// ERR_CONTENT_MISMATCH (1): 下载内容与原字符串不一致
        /// ERR_UPLOAD_FAILED (-1): 上传失败（url为空）
        /// ERR_DOWNLOAD_FAILED (-2): 下载失败
        /// </returns>
        public static async FSTask<int> UploadAndVerifyText(string text, long userId, string fileName)
        {
            // Null or empty text returns ERR_UPLOAD_FAILED, the same code as a real upload
            // failure, so callers cannot tell the two apart.
            if (string.IsNullOrEmpty(text))
            {
                HotLog.Error(TAG + " text is null or empty");
                return ERR_UPLOAD_FAILED;
            }

            // 1. 将字符串转为byte
            byte[] textBytes = Encoding.UTF8.GetBytes(text);

            // 2. 上传到oss
            string uploadUrl = await WebAPI.Instance.UploadToOss(userId, textBytes, ".txt", "/appUploads", fileName:fileName);
            if (string.IsNullOrEmpty(uploadUrl))
            {
                HotLog.Error(TAG + " upload failed, url is empty");
                return ERR_UPLOAD_FAILED;
            }

            HotLog.Debug(TAG + $" upload success, url={uploadUrl}");

            // 3. 反向下载
            byte[] downloadedBytes = await WebRequestUtil.DownLoadFile(uploadUrl);
            // An empty body counts as a download failure. Since the text is non-empty, its UTF-8
            // bytes can never be zero-length anyway.
            if (downloadedBytes == null || downloadedBytes.Length == 0)
            {
                HotLog.Error(TAG + $" download failed, url={uploadUrl}");
                return ERR_DOWNLOAD_FAILED;
            }

            string downloadedText = Encoding.UTF8.GetString(downloadedBytes);

            // 4. 比较是否匹配
            if (downloadedText == text)
            {
                HotLog.Debug(TAG + " verify success, content matches");
                return ERR_SUCCESS;
            }
            else
            {
                HotLog.Error(TAG + $" verify failed, content mismatch. original={text}, downloaded={downloadedText}");
                return ERR_CONTENT_MISMATCH;
            }
        }
    }
}
