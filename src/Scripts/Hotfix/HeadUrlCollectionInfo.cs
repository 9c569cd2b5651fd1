using System.Collections.Generic;
using LitJson;

namespace Scripts.Hotfix
{
    /// <summary>The avatar pictures a user may choose from.</summary>
    public class HeadUrlCollectionInfo : IServerData
    {
        /// <summary>The pictures' URLs.</summary>
        public readonly List<string> HeadUrls = new List<string>();

        /// <summary>Reads a list of URLs (text, or objects with "headUrl" or "url").</summary>
        public void HandleRequestContent(JsonData data)
        {
            HeadUrls.Clear();
            if (data == null || !data.IsArray)
            {
                return;
            }
            foreach (JsonData item in data)
            {
                if (item == null)
                {
                    continue;
                }
                if (!item.IsObject)
                {
                    HeadUrls.Add(item.ToString());
                }
                else if (item.ContainsKey("headUrl") && item["headUrl"] != null)
                {
                    HeadUrls.Add(item["headUrl"].ToString());
                }
                else if (item.ContainsKey("url") && item["url"] != null)
                {
                    HeadUrls.Add(item["url"].ToString());
                }
            }
        }
    }
}
