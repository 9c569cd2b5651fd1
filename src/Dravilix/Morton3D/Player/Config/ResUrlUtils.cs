/*
 * Downloads a remote audio file into a webaudio folder under persistent storage as name.mp3.bytes
 * and registers it with MortonMistakeUtil as a local sound.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;

namespace Dravilix.Morton3D.Player.Config
{
    public class ResUrlUtils
    {
        public static async FSTask DownloadAudioRes(string url, string fileName)
        {
            var tempFileDir = Application.persistentDataPath + "/webaudio/";
            var filePath = tempFileDir + fileName + ".mp3.bytes";
            if (!Directory.Exists(tempFileDir))
            {
                Directory.CreateDirectory(tempFileDir);
            }
            // A file that already exists is kept and nothing is fetched.
            if (File.Exists(filePath))
                return;
            var req = UnityWebRequest.Get(url);
            req.downloadHandler = new DownloadHandlerBuffer();
            await req.SendWebRequest().AsTask();
            // On failure nothing is written or registered, so a later call tries again.
            if (req.result == UnityWebRequest.Result.Success)
            {
                var bytes = req.downloadHandler.data;
                File.WriteAllBytes(filePath, bytes);
                MortonMistakeUtil.AddLocalSound("webaudio/" + fileName + ".mp3");
            }
            req.Dispose();
        }
    }
}
