using System;
using Google.Protobuf;
using Newtonsoft.Json;
using Scripts.Application.Models;
using UnityEngine.Networking;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Sends a command with its request to a database of the game server and reads the answer:
    /// the request goes as JSON (protobuf messages in their JSON form) in a POST to
    /// "{gateway}/skynet/{db}/{cmd}", and the answer's JSON body is read into the wanted type.
    /// </summary>
    public static class Skynet
    {
        /// <summary>Sends the command and hands back the answer (default when it failed).</summary>
        public static async FSTask<T> Send<T>(RedisDb db, int cmd, object request)
        {
            string text = await Post(db, cmd, request);
            if (string.IsNullOrEmpty(text))
            {
                return default(T);
            }
            try
            {
                if (typeof(IMessage).IsAssignableFrom(typeof(T)))
                {
                    var message = (IMessage)Activator.CreateInstance(typeof(T));
                    return (T)JsonParser.Default.Parse(text, message.Descriptor);
                }
                return JsonConvert.DeserializeObject<T>(text);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError($"[Skynet] {db}/{cmd}: cannot read the answer: {e.Message}");
                return default(T);
            }
        }

        /// <summary>Sends the command without waiting for an answer's content.</summary>
        public static async FSTask Send(RedisDb db, int cmd, object request)
        {
            await Post(db, cmd, request);
        }

        private static async FSTask<string> Post(RedisDb db, int cmd, object request)
        {
            string body = request is IMessage message
                ? JsonFormatter.Default.Format(message)
                : JsonConvert.SerializeObject(request);
            string url = $"{GlobalSettings.HttpGatewayUrl}/skynet/{db}/{cmd}";
            using (var req = UnityWebRequest.Post(url, body, "application/json"))
            {
                await VeryFS.Framework.Runtime.UnityAsyncExtensions.AsTask(req.SendWebRequest());
                if (!string.IsNullOrEmpty(req.error))
                {
                    UnityEngine.Debug.LogError($"[Skynet] {db}/{cmd}: {req.error}");
                    return null;
                }
                return req.downloadHandler?.text;
            }
        }
    }
}
