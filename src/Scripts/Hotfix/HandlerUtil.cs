using System.Collections.Generic;
using LitJson;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Reads the class-center server's replies, which have the shape
    /// <c>{"info": {"status": 0, ...}, "data": ...}</c>.
    /// </summary>
    public static class HandlerUtil
    {
        /// <summary>The status a reply without a readable <c>info.status</c> is given.</summary>
        public const int NoStatus = -1;

        /// <summary>Parses a reply's text; null or empty text gives null.</summary>
        public static JsonData HandleData(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            return JsonMapper.ToObject(text);
        }

        /// <summary>The reply's <c>info.status</c> (0 is success), or <see cref="NoStatus"/>.</summary>
        public static int HandleResultStatus(JsonData reply)
        {
            JsonData info = Child(reply, "info");
            JsonData status = Child(info, "status");
            if (status == null)
            {
                return NoStatus;
            }
            int value;
            return int.TryParse(status.ToString(), out value) ? value : NoStatus;
        }

        /// <summary>
        /// Hands the reply's <c>data</c> to <paramref name="target"/> when the status is 0;
        /// otherwise the target is left as it was.
        /// </summary>
        public static void HandleRequestContent(JsonData reply, IServerData target)
        {
            if (target == null || HandleResultStatus(reply) != 0)
            {
                return;
            }
            JsonData data = Child(reply, "data");
            if (data != null)
            {
                target.HandleRequestContent(data);
            }
        }

        /// <summary>
        /// Splits a reply's data text into its items: an array gives its elements, an object
        /// gives itself, empty text gives none.
        /// </summary>
        public static List<JsonData> getMessageItems(string content)
        {
            var items = new List<JsonData>();
            JsonData data = HandleData(content);
            if (data == null)
            {
                return items;
            }
            if (data.IsArray)
            {
                foreach (JsonData item in data)
                {
                    items.Add(item);
                }
            }
            else
            {
                items.Add(data);
            }
            return items;
        }

        /// <summary>
        /// Hands a list of server data on: when it starts with a <see cref="LiveFilter"/>, the
        /// filter gets the rest.
        /// </summary>
        public static void handleMsg(List<IServerData> messages)
        {
            if (messages == null || messages.Count == 0)
            {
                return;
            }
            var filter = messages[0] as LiveFilter;
            if (filter != null)
            {
                filter.Apply(messages.GetRange(1, messages.Count - 1));
            }
        }

        private static JsonData Child(JsonData parent, string key)
        {
            if (parent == null || !parent.IsObject || !parent.ContainsKey(key))
            {
                return null;
            }
            return parent[key];
        }
    }
}
