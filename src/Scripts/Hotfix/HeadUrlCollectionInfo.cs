using System.Collections.Generic;
using LitJson;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The avatar pictures a user may choose from; once read they are the app's head icon list
    /// (<see cref="AppProxy.HeadIconList"/>), which the profile's avatar box offers.
    /// </summary>
    public class HeadUrlCollectionInfo : IServerData
    {
        /// <summary>The pictures' URLs.</summary>
        public readonly List<string> HeadUrls = new List<string>();

        /// <summary>Reads a list of URLs (text, or objects with "headUrl" or "url") and hands it to AppProxy.</summary>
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
            if (VeryFacade.Instance.RetrieveProxy("AppProxy") is AppProxy appProxy)
            {
                appProxy.HeadIconList = new List<string>(HeadUrls);
            }
        }
    }
}
