/*
 * Collects device, memory, graphics, screen and live-class facts into one JSON object and hands it
 * to an embedded web page. ReportDeviceInfo passes the JSON directly as a script argument.
 * MortonH5ReportDeviceInfo Base64-encodes it and posts it as a 'deviceInfo' message through a page
 * or iframe bridge function.
 */
using System;
using UnityEngine;
using LitJson;
using UnityEngine.Profiling;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public static class CodeCommonH5DevInfo
    {

        public static void ReportDeviceInfo(EmbeddedBrowser browser)
        {
            if (browser == null) return;
            string dataStr = GetJsonData();
            // The JSON text becomes an object literal argument, e.g.
            // SetDeviceInfo({"platform":...}).
            browser.CallFunction("SetDeviceInfo(" + dataStr + ")");
        }
        
        public static void MortonH5ReportDeviceInfo(EmbeddedBrowser browser, bool isIframeMode)
        {
            if (browser == null) return;
            var dataStr = GetJsonData();
            var dataBytes= System.Text.Encoding.UTF8.GetBytes(dataStr);
            // Base64 turns the JSON into a quote-free string for the message call.
            var data64Str = Convert.ToBase64String(dataBytes);
            
            // isIframeMode picks the iframe bridge function instead of the page's own.
            string funStr = isIframeMode ? "window.U3dSendMessageToIframe" : "window.SendMessageToJs";
            
            if (browser == null) return;
            {
                browser.EvaluateJavaScript(funStr + "('deviceInfo', \"" + data64Str + "\")", null, true);
            }
        }


        private static int GetAvailableMemoryMB()
        {
            // 系统物理内存 * 0.7 用于游戏
            long systemTotal = (long)SystemInfo.systemMemorySize * 1024 * 1024; // MB -> Bytes
            long usedMemory = Profiler.GetTotalAllocatedMemoryLong(); // 已用内存
            // System memory minus this process's allocated bytes, clamped at 0: 4096 MB with 1 GiB
            // allocated gives 3072 MB.
            long available = Math.Max(systemTotal - usedMemory, 0);

            return (int)(available / (1024 * 1024)); // bytes -> MB
        }

        private static string GetJsonData()
        {
            JsonData data = new JsonData();
            data["platform"] = UnityEngine.Application.platform.ToString();
            data["os"] = SystemInfo.operatingSystem;
            data["device_model"] = SystemInfo.deviceModel;
            data["device_mem"] = SystemInfo.systemMemorySize;
            data["available_device_mem"] = GetAvailableMemoryMB();
            data["device_graphics"] = SystemInfo.graphicsDeviceName;
            data["device_graphics_memory"] = SystemInfo.graphicsMemorySize;
            data["device_cpu"] = SystemInfo.processorType;
            data["screen_resolution"] = $"{Screen.currentResolution.width}x{Screen.currentResolution.height}";
            AppProxy appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            // A missing AppProxy reports false for both live and replay.
            data["is_live"] = appProxy != null && appProxy.isInLiveCourse;
            data["is_replay"] = appProxy != null && appProxy.CurLiveClassInfo != null && appProxy.CurLiveClassInfo.IsRecord;
            return JsonMapper.ToJson(data); 
        }
    }
}
