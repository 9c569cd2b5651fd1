using System;
using Newtonsoft.Json;
using Scripts.Application.Models;
using UnityEngine.Networking;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Sends a command of the app's net layer and reads its answer: the request goes as JSON in a
    /// POST to "{gateway}/net/{cmd}", and the answer's JSON body is read into the wanted type.
    /// </summary>
    public static class VeryNetEventDispatcher
    {
        /// <summary>Sends the command and hands back the answer (default when it failed).</summary>
        public static async FSTask<T> FSSend<T>(int cmd, object request)
        {
            string url = $"{GlobalSettings.HttpGatewayUrl}/net/{cmd}";
            using (var req = UnityWebRequest.Post(url, JsonConvert.SerializeObject(request), "application/json"))
            {
                await VeryFS.Framework.Runtime.UnityAsyncExtensions.AsTask(req.SendWebRequest());
                string text = req.downloadHandler?.text;
                if (!string.IsNullOrEmpty(req.error) || string.IsNullOrEmpty(text))
                {
                    UnityEngine.Debug.LogError($"[Net] {cmd}: {req.error ?? "empty answer"}");
                    return default(T);
                }
                try
                {
                    return JsonConvert.DeserializeObject<T>(text);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogError($"[Net] {cmd}: cannot read the answer: {e.Message}");
                    return default(T);
                }
            }
        }
    }
}
