using System.Collections.Generic;
using UnityEngine;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 合包参数定义
    /// </summary>
    public static class MergeDefine
    {
        /// <summary>
        /// 应用名称
        /// </summary>
        public static string appName = "brarorio";

        /// <summary>
        /// 旧的应用名称(用于给之前的登陆做兼容或者其他业务)
        /// </summary>
        public static string oldAppName = "brarorio";
        
        /// <summary>
        /// The dictionary is keyed as "{appName}-{platform}". The keys are built once, when the
        /// class is initialised, so a later change to appName does not re-key it.
        /// </summary>
        private static  Dictionary<string, (string, string)> MergeAppInfo = new Dictionary<string, (string, string)>()
        {
             { $"{appName}-{RuntimePlatform.WindowsPlayer}", new ("RTProgramV2", "alsatro_student_gd") },
            { $"{appName}-{RuntimePlatform.OSXPlayer}", new ("RTProgramV2", "alsatro_student_gd") },
            { $"{appName}-{RuntimePlatform.Android}", new ("RTAndroidPadV2", "alsatro_student_gd") },
            { $"{appName}-{RuntimePlatform.IPhonePlayer}", new ("RTHetaoiPadV2", "alsatro_student_gd") },
        };

        /// <summary>
        ///  不同应用合包的参数
        /// </summary>
        /// <returns>第一个参数是产品，第二个参数是渠道</returns>
        public static (string, string) GetParams(string appName,RuntimePlatform platform)
        {
            //兼容处理
            if (appName == "FenroLio")
            {
                // This name skips the table lookup and always gets the desktop product and
                // channel, whatever the platform.
                return new ("RTProgramV2", "alsatro_student_gd");
            }
            else
            {
                // An app or platform missing from the table takes the fallback below. For example,
                // "brarorio" on Linux falls back to the desktop product.
                var key = $"{appName}-{platform}";
                if (MergeAppInfo.TryGetValue(key, out var tulpe))
                {
                    return tulpe;
                }
                else
                {
                    // Unknown combinations get the same values as the desktop entries, so this
                    // never returns null strings.
                    return new("RTProgramV2", "alsatro_student_gd") ;
                }
            }
        }
    }
}
