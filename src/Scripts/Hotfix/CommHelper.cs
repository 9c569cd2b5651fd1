/*
 * Picks a store URL from the build's channel string and keeps an on/off flag in player
 * preferences. ModifyUrl and IsAppStore branch on the same channel value. GetBrandToggle reads the
 * flag from PlayerPrefs, while SetBrandToggle writes it through UtilityHelper.SetString.
 */
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Utility;
using Scripts.Application.Models;

namespace Scripts.Hotfix
{
    public static class CommHelper
    {
        #region 声音开关
        private const string BRANDVOICETOGGLE = "BRANDVOICETOGGLE";
        #endregion
        public static string ModifyUrl(string url)
        {
            UnityEngine.Debug.Log("ModifyUrl url=" + url);
            string market_url = "scheme://jxw_app_market/detail?packageName=" + UnityEngine.Application.identifier;
            if (AppDefines.Channel == Channels.xiaomi.ToString() || AppDefines.Channel == Channels.miadvance.ToString())
            {
                UnityEngine.Debug.Log("ModifyUrl app_alps url " + market_url);
                return market_url;
            }
            // This is a substring match, unlike the exact comparisons above. Any other channel
            // gets the input URL back unchanged.
            if (AppDefines.Channel.Contains("bubugao"))
            {
                return "market://details?id=" + UnityEngine.Application.identifier + "&caller=" + UnityEngine.Application.identifier + "&callerName=" + GlobalSettings.AppName;
            }
            else
            {
                return url;
            }
        }

        public static bool GetBrandToggle()
        {
            // A missing key counts as enabled, so the flag defaults to on. Any stored value other
            // than "enable" reads as off.
            return UnityEngine.PlayerPrefs.GetString(BRANDVOICETOGGLE, "enable") == "enable";
        }

        public static void SetBrandToggle(bool enable)
        {
            UtilityHelper.SetString(BRANDVOICETOGGLE, enable ? "enable" : "disable");
        }

        /// <summary>
        /// 应用商店的接入
        /// </summary>
        public static bool IsAppStore
        {
            get
            {
                string channel = AppDefines.Channel;
                // This is an exact string match against four channel names. The two channels that
                // ModifyUrl redirects are among them.
                return (channel == Channels.xiaomi.ToString())
                       || (channel == Channels.miadvance.ToString())
                       || (channel == Channels.huaweiAppGallery.ToString())
                       || (channel == Channels.oppo.ToString());
            }
        }
    }
}
