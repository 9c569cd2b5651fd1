/*
 * Recognises hardware-run QR links by parsing the query string, which must contain a fixed set of
 * non-empty parameters and a positive numeric userId. CanHandle and HandleAsync each run the same
 * parse and keep no state between them. On success HandleAsync downloads the work's source,
 * retrying while the user agrees. It then stores the filled context in a PureMVC proxy on the
 * facade and asks for the hardware view. Each failure instead returns a handled result that closes
 * the scanner and shows a toast.
 */
using System;
using System.Collections.Generic;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using UnityEngine;
using PureMVC.Interfaces;
using LitJson;

namespace Scripts.Hotfix
{
    // 协议： dravilix://do/run-to-hardware?userId=...&code=...&workId=...&needMic=true&needCamera=true
    public class RunToHardwareProtocolHandler : IQRProtocolHandler
    {
        public bool CanHandle(string code)
        {
            HardwareRunContext tempData;
            return TryParseHardwareQr(code, out tempData);
        }

        private Dictionary<string,string> ParseQuery(string url)
        {
            if (string.IsNullOrEmpty(url)) return null;
            // Everything after the first '?' is the query. With no '?' the whole string is used,
            // so 'userId=5&workId=a' still parses.
            var qIdx = url.IndexOf('?');
            var q = qIdx >= 0 ? url.Substring(qIdx + 1) : url;
            Dictionary<string, string> dict = new Dictionary<string, string>();
            var parts = q.Split('&');
            foreach (var part in parts)
            {
                if (string.IsNullOrEmpty(part)) continue;
                // Pairs without '=' are skipped, and extra '=' signs stay in the value, so 'x=a=b'
                // gives key x and value 'a=b'. Only values are percent-decoded, and a repeated key
                // keeps its last value.
                var kv = part.Split('=');
                if (kv.Length < 2) continue;
                var key = kv[0];
                var val = Uri.UnescapeDataString(string.Join("=", kv, 1, kv.Length - 1));
                dict[key] = val;
            }
            return dict;
        }

        private bool ValidateParameters(Dictionary<string, string> dict)
        {
            if(null == dict) return false;
            // 检验是否有必要字段
            string[] requiredFields = new string[] { "userId", "workId", "code", "workURL", "needMic", "needCamera", "needFaceInput" };

            // A key that is present but empty fails just like a missing one. 'code' is required
            // here even though it is never copied into the context.
            foreach (var field in requiredFields)
            {
                if (!dict.ContainsKey(field) || string.IsNullOrEmpty(dict[field]))
                {
                    return false;
                }
            }

            return true;
        }

        // 解析并填充HardwareRunContext
        private bool TryParseHardwareQr(string url, out HardwareRunContext data)
        {
            data = null;
            var dict = ParseQuery(url);
            if (!ValidateParameters(dict))
            {
                return false;
            }

            long userId = 0;
            // This rejects non-numeric, overflowing, zero or negative ids, such as userId=abc or
            // userId=0.
            if (!long.TryParse(dict["userId"], out userId) || userId <= 0)
            {
                return false;
            }

            // Each flag is true only for a case-insensitive 'true', so 'TRUE' enables it while '1'
            // or 'yes' leave it off. HardwareName comes from board info, not from the QR.
            data = new HardwareRunContext
            {
                UserId = userId,
                WorkId = dict["workId"],
                CodeUrl = dict["workURL"],
                NeedMic = string.Equals(dict["needMic"], "true", StringComparison.OrdinalIgnoreCase),
                NeedCamera = string.Equals(dict["needCamera"], "true", StringComparison.OrdinalIgnoreCase),
                NeedFaceInput = string.Equals(dict["needFaceInput"], "true", StringComparison.OrdinalIgnoreCase),
                HardwareName = Hardware.DravilixDog.BOARD_INFO.BoardName,
            };

            Debug.Log($"[QR] Parsed Hardware QR: " + 
                $"userId={data.UserId}, workId={data.WorkId}, codeUrl={data.CodeUrl}, " +
                $"needMic={data.NeedMic}, needCamera={data.NeedCamera}, needFaceInput={data.NeedFaceInput}");

            return true;
        }

        public async FSTask<QRRouteResult> HandleAsync(string code, VeryFacade facade)
        {
            Debug.Log("[QR] Route to hardware flow with code: " + code);

            // The parse is repeated because CanHandle keeps nothing. A failure here closes the
            // scanner with an invalid-code toast and no view.
            if (!TryParseHardwareQr(code, out var data))
            {
                Debug.LogError("[QR] QR parse/validate failed.");
                return new QRRouteResult
                {
                    Handled = true,
                    ViewName = null,
                    Payload = null,
                    CloseScanner = true,
                    HandlerDidNavigate = false,
                    ToastMessage = "二维码无效",
                    ToastDurationMs = 1500
                };
            }

            // 下载代码
            if(!string.IsNullOrEmpty(data.CodeUrl))
            {
                // Validation already requires workURL to be non-empty, so this download always
                // runs. A null or empty result, from user cancel or an exception, becomes a
                // fetch-failed toast.
                var code_source_str = await GetCodeFromUrl(data.CodeUrl);
                if(string.IsNullOrEmpty(code_source_str))
                {
                    Debug.LogError("[QR] request code failed.");
                    return new QRRouteResult
                    {
                        Handled = true,
                        ViewName = null,
                        Payload = null,
                        CloseScanner = true,
                        HandlerDidNavigate = false,
                        ToastMessage = "获取数据失败",
                        ToastDurationMs = 1500
                    };
                }

                data.CodeSource = code_source_str;
            }

            // 存入Proxy，供视图层读取
            // @note : 这个类只是个临时保存数据的类，但是不受Hotfix控制，因此借用了PureMVC的Proxy功能
            if (facade != null)
            {
                // A proxy already registered under this name is reused; otherwise a new one is
                // registered. With a null facade the context is never stored.
                var proxy = facade.RetrieveProxy("HardwareRouteProxy") as HardwareRouteProxy;
                if (proxy == null)
                {
                    proxy = new HardwareRouteProxy();
                    facade.RegisterProxy(proxy);
                }
                proxy.SetContext(data);
            }

            // 这个delay确保这个二维码读取的场景不再是当前Update的Stack中
            await FSTask.Delay(100);

            // Payload stays null and HandlerDidNavigate stays false, so the view gets its data
            // through the proxy, not through this result.
            return new QRRouteResult
            {
                Handled = true,
                ViewName = "MobileConnectHardwareView.Hardware",
                CloseScanner = true,
                ToastMessage = "扫码成功，正在加载作品...",
                ToastDurationMs = 1500
            };
        }

        // 从代码连接中或获取代码
        private async FSTask<string> GetCodeFromUrl(string url)
        {
            try
            {
                if (string.IsNullOrEmpty(url))
                {
                    Debug.LogError("[MobileConnectHardware] GetCodeFromUrl failed: url is null");
                    return null;
                }

                // The loop repeats until a download returns bytes or the message box returns 0,
                // waiting 500 ms between attempts. The bytes are decoded as UTF-8.
                while(true)
                {
                    var source_data = await PythonSoftUtil.DownloadProject(url);
                    if (null != source_data)
                    {
                        var strJson = System.Text.Encoding.UTF8.GetString(source_data);
                        return strJson;
                    }

                    Debug.LogError("[MobileConnectHardware] GetCodeFromUrl failed: download code failed from " + url);

                    var result = await UIModule.MsgBox("网络异常...", "请检查网络正常后重试");
                    if (result == 0)
                    {
                        Debug.LogError("[MobileConnectHardware] GetCodeFromUrl cancelled by user");
                        return null;
                    }

                    await FSTask.Delay(500);
                }
                
            }
            catch (Exception ex)
            {
                // Any exception, including one from the message box, ends the retries and gives
                // null.
                Debug.LogError("[MobileConnectHardware] GetCodeFromUrl failed: [" + url + "] msg:" + ex.Message);
                return null;
            }
        }

       
        /// <summary>
        /// Passes GetWorkInfo's result through, logging when it is null.
        /// </summary>
        private async FSTask<JsonData> PrepareSoftIdeInfoFromQrCode(long userId, string workId)
        {
            JsonData softIdeInfo = await GetWorkInfo(userId, workId);
            if(null == softIdeInfo)
            {
                Debug.LogError("GetRobotDogWorkInfo Failed");
                return null;
            }
            
            return softIdeInfo;
        }

        // 获取作品信息
        private async FSTask<JsonData> GetWorkInfo(long userId, string workId)
        {
            // These argument checks sit outside the try, so this is the only exception the
            // awaiting caller sees.
            if(userId<=0 || string.IsNullOrEmpty(workId))
                throw new System.NullReferenceException("GetRobotDogWorkInfo: invalid parameters");
            
            try
            {
                var _webAPI = WebAPI.Instance;
                await _webAPI.GetWorkData(userId, workId); 
                // Failure is reported through errorCode and errorMsg on WebAPI.Instance. A nonzero
                // code throws, and the empty catch turns that or any other exception into a null
                // return.
                if(_webAPI.errorCode != 0)
                {
                    Debug.LogError(_webAPI.errorMsg);
                    throw new System.Exception($"GetRobotDogWorkInfo Failed: {_webAPI.errorMsg}");
                }
                
                // On success the result is the "data" member of requestedData, read right after
                // the request.
                var data = _webAPI.requestedData["data"];
                return data;
            }
            catch
            {

            }
            
            return null;
        }

    }
}
