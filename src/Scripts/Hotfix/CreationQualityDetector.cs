/*
 * Picks a quality level for the creation scene from the device. Known device model strings, plus
 * one operating-system string, map to fixed levels 0 or 1. Any other device falls back to the
 * default quality set on the CreationQualitySettings singleton.
 */
using Hetu.IDE;
using System;
using System.Linq;
using UnityEngine;
using VeryFS.Framework.Runtime;

namespace Scripts.Hotfix
{
    public static class CreationQualityDetector
    {
        public static int DetectQualityLevel()
        {
            var model = SystemInfo.deviceModel;
            var osinfo = SystemInfo.operatingSystem;
            // The checks run in order and the first match returns, so a model that matches several
            // patterns gets the level of the earliest branch. Some checks match a prefix with
            // StartsWith and others match a substring with Contains.
            if (model.StartsWith("YOUXUEPAI")) //音学派
                return 0;
            else if (model.StartsWith("Xiaomi MI PAD 4")) //小米 平板 学生机
                return 0;
            else if (model.StartsWith("iPad7"))
                return 0;
            else if (model.Contains("82F8 (LENOVO)"))
                return 1;
            else if (osinfo.Contains("Vostro 5370 (Dell Inc.)")) //戴尔，配置较低
                return 0;
            else if (model.Contains("MacBookPro14"))
                return 0;
            else if (model.StartsWith("EEBBK"))
                return 0;
            else if (model.StartsWith("READBOY"))
                return 0;
            else if (model.Contains("HONOR AGM3-AL09HN"))
                return 0;
            else if (model.Contains("LENOVO Lenovo TB-J607F") || model.Contains("82F8 (LENOVO)") || model.Contains("20KH0009CD (LENOVO)")) //联想笔记本
                return 1;
            else if (model.StartsWith("Xiaodu")) //小度学习机
                return 0;
            else if (model.Contains("30AGA41B00 (LENOVO)")) //联想学习机
                return 0;
            else if (model.Contains("HUAWEI PCE-W30")) //华为平板
                return 1;

            // Reached only when no listed string matched, so the level comes from the settings
            // instead of from the device.
            return MonoSingleton<CreationQualitySettings>.Instance.Default.Quality;
        }
    }
}
