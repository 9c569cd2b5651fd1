using System.Text;
using LitJson;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Sends requests to the class-center API through <see cref="AppProxy.RequestData"/> (the
    /// gateway in the settings, signed by path) and parses the replies.
    /// </summary>
    public class ClassCenterRequestHandler
    {
        /// <summary>A reader of a reply into its target, e.g. <see cref="HandlerUtil.HandleRequestContent"/>.</summary>
        public delegate void ReplyReader(JsonData reply, IServerData target);

        /// <summary>
        /// Sends <paramref name="param"/> (JSON data, or any object, written as JSON) to
        /// <paramref name="path"/> with the method named (any case); the parsed reply, or null
        /// when the request failed.
        /// </summary>
        public async FSTask<JsonData> ClassCenterRequest(string path, string method, object param = null)
        {
            byte[] bytes = await AppProxy.RequestData(path, method.ToUpperInvariant(), ToJsonData(param));
            if (bytes == null)
            {
                return null;
            }
            return HandlerUtil.HandleData(Encoding.UTF8.GetString(bytes));
        }

        /// <summary>Requests <paramref name="path"/> and has <paramref name="reader"/> read the reply into <paramref name="target"/>.</summary>
        public async FSTask ClassCenterListRequest(string path, string method, ReplyReader reader, IServerData target, object param = null)
        {
            JsonData reply = await ClassCenterRequest(path, method, param);
            if (reply != null)
            {
                reader(reply, target);
            }
        }

        /// <summary>Posts <paramref name="bean"/> as JSON; the raw reply, or null when the request failed.</summary>
        public FSTask<byte[]> ClassCenterPostBytes(string path, object bean)
        {
            return AppProxy.RequestData(path, "POST", ToJsonData(bean));
        }

        private static JsonData ToJsonData(object param)
        {
            if (param == null)
            {
                return null;
            }
            JsonData data = param as JsonData;
            return data ?? JsonMapper.ToObject(JsonMapper.ToJson(param));
        }
    }
}
