using System;
using System.Collections.Generic;
using LitJson;
using Scripts.Application.Models;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.App;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>Members that AppProxy.HardwareAndUploads.cs uses (request plumbing, hardware, live classes, events).</summary>
    public partial class AppProxy
    {
        /// <summary>The app's log-upload state (upload address, screenshot source, pending writes).</summary>
        private readonly PlayerLogManager playerLogManager = new PlayerLogManager();

        /// <summary>The start parameters of the current account (null until set by whoever starts the app).</summary>
        public StartParams Params { get; set; }

        /// <summary>The parameters the app was started with.</summary>
        public class StartParams
        {
            /// <summary>The user id that the start parameters name.</summary>
            public long UserId;
        }

        /// <summary>Counts one more future class of <paramref name="type"/>.</summary>
        public void AddFutureLive(eLiveType type, LiveClassInfo info)
        {
            if (info == null)
            {
                return;
            }
            int count;
            _futureLiveCounts.TryGetValue((int)type, out count);
            _futureLiveCounts[(int)type] = count + 1;
        }

        /// <summary>Tells the listeners that the ad campaign's flags and posters changed.</summary>
        public void RefreshAdCampaignGameItem()
        {
            Event.FireOut(ClassCenterEvent.FireAdCampaignRefresh, adCampaignPosterImages);
        }

        /// <summary>Asks the server again whether the user's face is recorded.</summary>
        public void UpdateFaceRecordRefresh()
        {
            _ = RequestFaceRecordData(UserId);
        }

        /// <summary>Rebuilds the agreement list from the reply's items; no items gives the defaults.</summary>
        private void processData(List<JsonData> messageItems)
        {
            multiBodyInfoList.Clear();
            multiBodyInfoDic.Clear();
            if (messageItems != null)
            {
                foreach (JsonData item in messageItems)
                {
                    var info = new MultiBodyInfo();
                    info.Parse(item);
                    multiBodyInfoList.Add(info);
                    multiBodyInfoDic[info.multiBodyId] = info;
                }
            }
            if (multiBodyInfoList.Count == 0)
            {
                ConstructDefault();
            }
        }

        #region hardware

        /// <summary>Reads the bind reply (<c>{"info": {"status", "message"}}</c>).</summary>
        private static DeviceBindResult ParseBindResponse(byte[] responseBody)
        {
            try
            {
                JsonData reply = HandlerUtil.HandleData(System.Text.Encoding.UTF8.GetString(responseBody));
                int code = HandlerUtil.HandleResultStatus(reply);
                string message = null;
                if (reply != null && reply.IsObject && reply.ContainsKey("info"))
                {
                    JsonData info = reply["info"];
                    if (info != null && info.IsObject && info.ContainsKey("message") && info["message"] != null)
                    {
                        message = info["message"].ToString();
                    }
                }
                return new DeviceBindResult(code, code == 0 ? null : message);
            }
            catch (Exception e)
            {
                return new DeviceBindResult(HandlerUtil.NoStatus, e.Message);
            }
        }

        /// <summary>The name the device with <paramref name="macAddress"/> last reported, or null.</summary>
        private string GetScratchDeviceName(string macAddress)
        {
            var info = GetHardwareInfoByMac(macAddress);
            return info == null || string.IsNullOrEmpty(info.DeviceName) ? null : info.DeviceName;
        }

        /// <summary>
        /// Renames a board over Bluetooth. There is no Bluetooth here, so no device answers and the
        /// rename fails.
        /// </summary>
        private FSTask<DeviceBindResult> RenameBleDevice(string macAddress, string originalName, string newName)
        {
            return FSTask.FromResult(new DeviceBindResult(HandlerUtil.NoStatus, $"no Bluetooth device {macAddress}"));
        }

        /// <summary>Forgets the cached hardware lists, code-download entries and dropdown options.</summary>
        private void ClearAllHardwareDownloadCache()
        {
            HardwareOnlineInfos?.Clear();
            APP.hardwareModel.BleBlockInfos.Clear();
            APP.hardwareModel.BlockInfos.Clear();
            IHardwareIDECache.ClearAllDropdownCache();
            IHardwareIDECache.CachedIDEInfo = false;
        }

        /// <summary>The part of <see cref="HardwareOnlineInfo"/> that keeps local renames.</summary>
        public partial class HardwareOnlineInfo
        {
            /// <summary>
            /// Gives the cached device with <paramref name="macAddress"/> the name
            /// <paramref name="deviceName"/> (after a rename on the board); unknown MACs are ignored.
            /// </summary>
            public static void SaveDeviceName(string macAddress, string deviceName)
            {
                AppProxy proxy = AppProxy.Instance;
                var info = proxy?.GetHardwareInfoByMac(macAddress) as HardwareOnlineInfo;
                if (info != null)
                {
                    info.DeviceName = deviceName;
                }
            }
        }

        /// <summary>Logs what the dropdown reply for <paramref name="boardName"/> held.</summary>
        private static void LogDropdownDetail(string boardName, HardwareDropdownWifiInfo wifiInfo)
        {
            UnityEngine.Debug.Log($"[HARDWARE-DIAG] dropdown board={boardName} count={wifiInfo.Count} options=[{string.Join(",", wifiInfo.Options)}]");
        }

        #endregion

        #region requests

        /// <summary>Sends a request to the gateway (or a full URL) unsigned, through the app's HTTP helper.</summary>
        public static async FSTask<byte[]> RequestDataWithoutAop(string url, string verb, JsonData param, Dictionary<string, string> additionalHeader)
        {
            string fullUrl = url.StartsWith("/") ? GlobalSettings.HttpGatewayUrl.TrimEnd('/') + url : url;
            HTTP.HTTPMethods method;
            switch (verb)
            {
                case HTTPMethods.Post:
                    method = HTTP.HTTPMethods.Post;
                    break;
                case HTTPMethods.Patch:
                    method = HTTP.HTTPMethods.Patch;
                    break;
                default:
                    method = HTTP.HTTPMethods.Get;
                    break;
            }
            var headers = new List<KeyValuePair<string, string>>();
            if (additionalHeader != null)
            {
                headers.AddRange(additionalHeader);
            }
            string body = method == HTTP.HTTPMethods.Get ? null : param?.ToJson();
            HTTP.HTTPResponse response = await HttpRequest.Instance.SendRequestAsync(fullUrl, method, headers, body, "application/json");
            if (response == null)
            {
                NetFailRef = true;
                return null;
            }
            return response.Data;
        }

        /// <summary>The method names that <see cref="RequestData"/> maps its argument to.</summary>
        private static class HTTPMethods
        {
            public const string Get = "GET";
            public const string Post = "POST";
            public const string Patch = "PATCH";

            /// <summary>Any other name: sent as a GET.</summary>
            public const string Undefined = "";
        }

        /// <summary>Header names.</summary>
        private static class HTTPRequestHeaders
        {
            public const string ContentType = "Content-Type";
        }

        /// <summary>Whether the app talks to a privately deployed server.</summary>
        private static class DeviceCustomAbilityUtil
        {
            /// <summary>No private deployment is configured here: always the gateway.</summary>
            public static bool UseDeployClient()
            {
                return false;
            }
        }

        /// <summary>
        /// The gateway's request signing. No signing keys are here, so it gives no headers and
        /// requests go out unsigned.
        /// </summary>
        private static class AopFilter
        {
            public static Dictionary<string, string> GenerateAopHeader(string host, string path, string method, object param)
            {
                return null;
            }
        }

        /// <summary>Builds gateway requests.</summary>
        private static class HTTPUtils
        {
            /// <summary>
            /// A request for <paramref name="host"/> + <paramref name="path"/>: POST and PATCH carry
            /// <paramref name="param"/> as JSON, GET sends its fields as the query. Unsigned.
            /// </summary>
            public static FSTask<UnityWebRequest> GetRequest(string host, string path, JsonData param, string verb,
                Dictionary<string, string> additionalHeaders = null, bool enableEncode = false)
            {
                string url = host.TrimEnd('/') + path;
                string method = string.IsNullOrEmpty(verb) ? HTTPMethods.Get : verb;
                var request = new UnityWebRequest(url, method);
                if (method == HTTPMethods.Get)
                {
                    if (param != null && param.IsObject && param.Count > 0)
                    {
                        var parts = new List<string>();
                        foreach (string key in param.Keys)
                        {
                            string value = param[key]?.ToString() ?? "";
                            parts.Add(Uri.EscapeDataString(key) + "=" + Uri.EscapeDataString(value));
                        }
                        request.url = url + (url.Contains("?") ? "&" : "?") + string.Join("&", parts);
                    }
                }
                else if (param != null)
                {
                    request.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(param.ToJson()));
                }
                if (additionalHeaders != null)
                {
                    foreach (var pair in additionalHeaders)
                    {
                        request.SetRequestHeader(pair.Key, pair.Value);
                    }
                }
                return FSTask.FromResult(request);
            }
        }

        #endregion

        /// <summary>
        /// The proxy's publish/subscribe: listeners subscribe to an event name and
        /// <see cref="FireOut"/> hands them its argument, in the order they subscribed.
        /// </summary>
        public static class Event
        {
            private static readonly Dictionary<string, List<Action<object>>> listeners = new Dictionary<string, List<Action<object>>>();

            /// <summary>Hands <paramref name="arg"/> to every listener of <paramref name="name"/>.</summary>
            public static void FireOut(string name, object arg = null)
            {
                List<Action<object>> list;
                if (!listeners.TryGetValue(name, out list))
                {
                    return;
                }
                foreach (var listener in list.ToArray())
                {
                    try
                    {
                        listener(arg);
                    }
                    catch (Exception e)
                    {
                        UnityEngine.Debug.LogException(e);
                    }
                }
            }
        }
    }
}
