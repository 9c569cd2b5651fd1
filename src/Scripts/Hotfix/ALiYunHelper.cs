using System;
using System.IO;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Uploads to the storage service. The service is not here: a "public" upload is kept under
    /// the app's persistent data folder, by its object name, and the callback gets that path.
    /// </summary>
    public class ALiYunHelper
    {
        /// <summary>Stores <paramref name="bytes"/> as <paramref name="objectName"/>; <paramref name="onDone"/> gets the stored path, or the error.</summary>
        public void UploadPublicByteData(byte[] bytes, string objectName, string callbackUrl, Action<string> onDone)
        {
            string result;
            try
            {
                string name = string.IsNullOrEmpty(objectName) ? Guid.NewGuid().ToString("N") : objectName.TrimStart('/');
                string path = Path.Combine(UnityEngine.Application.persistentDataPath, "uploads", name);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, bytes ?? new byte[0]);
                result = path;
            }
            catch (Exception e)
            {
                result = "upload failed: " + e.Message;
            }
            onDone?.Invoke(result);
        }
    }
}
