using System;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Uploads a code lesson's snapshot image and project code to storage and gives back their
    /// URLs (null when an upload fails).
    /// </summary>
    public class ProjectUrlDal
    {
        private const string CaptureDirectory = "ide/capture";
        private const string ProjectDirectory = "ide/project";

        private readonly OssProxy _oss = new OssProxy_Aliyun_UnityWebRequest();

        private static long UserId
        {
            get
            {
                AppProxy appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                return appProxy != null ? appProxy.UserId : 0;
            }
        }

        /// <summary>Uploads the first <paramref name="length"/> bytes of a snapshot image (png).</summary>
        public FSTask<string> UploadCaptureAsync(byte[] data, int length)
        {
            if (data == null || length <= 0)
            {
                return FSTask.FromResult<string>(null);
            }
            byte[] bytes = data;
            if (length < data.Length)
            {
                bytes = new byte[length];
                Array.Copy(data, bytes, length);
            }
            return _oss.AsyncUploadToOSS(UserId, CaptureDirectory, Guid.NewGuid().ToString("N") + ".png", bytes, null, null);
        }

        /// <summary>
        /// Uploads the project code (UTF-8) into save slot <paramref name="slotId"/>; the filter
        /// <paramref name="operations"/> applied to it are named in the file name.
        /// </summary>
        public FSTask<string> UploadProjectAsync(string codes, int slotId = 0, string[] operations = null)
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(codes ?? string.Empty);
            string ops = operations != null && operations.Length > 0 ? "_" + string.Join("-", operations) : string.Empty;
            string fileName = Guid.NewGuid().ToString("N") + "_slot" + slotId + ops + CppConstDefine.CodeSuffix;
            return _oss.AsyncUploadToOSS(UserId, ProjectDirectory, fileName, bytes, null, null);
        }
    }
}
