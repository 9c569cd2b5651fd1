/*
 * Links recording requests from a page in an embedded browser to the native microphone recorder,
 * and replies by running JavaScript with Base64-encoded UTF-8 payloads. StartRecord mutes the live
 * player's local audio, starts the recorder and reports an errCode/msg JSON. StopRecord then
 * either discards the take, or stops it to WAV, sends the WAV to a URL supplied by the page,
 * returns the server's reply and can also upload the WAV and send back its link. The static
 * isRecording flag joins these calls: stops do nothing unless a start returned 0, and stop paths
 * clear it and turn local audio back on. The IFrame variants reply to the iframe function and
 * force a five-second take.
 */
using System;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using UnityEngine;
using LitJson;

namespace Scripts.Hotfix
{
    public static class H5MicrophoneRecordHelper
    {
        private const string TAG="[H5MicrophoneRecordHelper]";
        /// <summary>
        /// Value of Time.realtimeSinceStartup, in seconds, at the last start that passed the 1.5 s
        /// throttle.
        /// </summary>
        private static float lastRecordTime = 0f; // 上次录音时间
        /// <summary>
        /// Set only when the recorder returns 0. It is cleared in the finally blocks of both stop
        /// methods.
        /// </summary>
        private static bool isRecording = false;

        /// <summary>
        /// When jsonData is null or "record" is false, nothing is sent to the page. iFrame picks
        /// which JavaScript function receives the result.
        /// </summary>
        public static void StartRecord(EmbeddedBrowser browser, JsonData jsonData, bool iFrame = false)
        {
            try
            {
                if (jsonData == null)
                {
                    return;
                }

                bool record = jsonData.ReadBool("record");
                if (!record)
                {
                    return;
                }

                string msg = string.Empty;
                ulong errCode = 0;

                // Example: a start passed at 10.0 s and the next click comes at 11.2 s. The gap of
                // 1.2 is under 1.5, so 1006 is sent and the recorder is not touched.
                if (Time.realtimeSinceStartup - lastRecordTime < 1.5f)
                {
                    msg = "录音按钮点击太频繁";
                    errCode = 1006;
                }
                else
                {
                    // When the keys are absent, the defaults are 60 seconds and 16000 Hz.
                    int second = jsonData.ReadInt("second", 60);
                    int frequency = jsonData.ReadInt("frequency", 16000);

                    // Local audio is turned off before the recorder starts. It is turned back on
                    // below if any error code results, or in the catch.
                    LivePlayerManager.Instance.CurLivePlayer?.EnableLocalAudio(false);

                    // The time is stored before the recorder is called, so a failed start still
                    // counts toward the throttle.
                    lastRecordTime = Time.realtimeSinceStartup;
                    // The callback shows message boxes for codes 101 to 103. The returned retCode
                    // is mapped separately into the page's error codes below.
                    int retCode=MicrophoneRecorder.Instance.StartRecord(second, frequency,(errCode)=>
                    {
                        if(errCode==101)
                        {
                            UIModule.MsgBoxMultiMian("", (string)I18NEx.Str("MicrophoneDeviceNotFound"),MsgBoxType.OK, "default");
                        }
                        else if(errCode == 102)
                        {
                            UIModule.MsgBoxMultiMian("",(string)I18NEx.Str("MicrophoneInitFailed"), MsgBoxType.OK, "default");
                        }
                        else if(errCode == 103)
                        {
                            UIModule.MsgBoxMultiMian("麦克风未授权","请到系统设置里为应用开启麦克风权限", MsgBoxType.OK, "default");
                        }
                    });
                    Debug.Log($"{TAG}StartRecord retCode:{retCode}");

                    // Codes 101, 102 and 103 become 1003, 1004 and 1005, as the inline notes
                    // describe. Any other non-zero retCode keeps errCode 0 and an empty msg,
                    // leaves isRecording unchanged and leaves local audio off.
                    if (retCode == 101)
                    {
                        //没有检测到麦克风
                        errCode = 1003;
                        msg = "no microphone";
                    }
                    else if (retCode == 102)
                    {
                        //麦克风初始化失败
                        errCode = 1004;
                        msg = "microphone init failed";
                    }
                    else if (retCode == 103)
                    {
                        //未获取麦克风权限
                        errCode = 1005;
                        msg = "microphone no authed";
                    }
                    else if (retCode == 0)
                    {
                        //开始录音
                        msg = "录音开始";
                        errCode = 0;
                        isRecording = true;
                    }
                }
                // Base64 lets the JSON sit inside a double-quoted JavaScript string literal with
                // no escaping.
                JsonData result = new JsonData();
                result["errCode"] = errCode;
                result["msg"] = msg;
                string jsonResult=JsonMapper.ToJson(result);
                byte[] utf8Bytes = System.Text.Encoding.UTF8.GetBytes(jsonResult);
                string base64 = Convert.ToBase64String(utf8Bytes);

                Debug.Log($"[H5MicrophoneRecordHelper] set start record result: {jsonResult} base64: {base64}");
                if (iFrame)
                {
                    browser?.EvaluateJavaScript(
                        "window.U3dSendMessageToIframe(\"startRecordResult\", \"" + base64 + "\")",
                        null,
                        true);
                }
                else
                {
                    browser?.EvaluateJavaScript(
                "window.SendMessageToJs(\"startRecordResult\", \"" + base64 + "\")",
                null,
                true);
                }

                if (errCode != 0)
                {
                    LivePlayerManager.Instance.CurLivePlayer?.EnableLocalAudio(true);
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"{TAG}{e}");
                LivePlayerManager.Instance.CurLivePlayer?.EnableLocalAudio(true);
            }
        }

        /// <summary>
        /// async void, so callers can't await it. Every early return still runs the finally, so
        /// even a null jsonData or record=false clears isRecording and turns audio back on.
        /// </summary>
        public static async void StopRecord(EmbeddedBrowser browser, JsonData jsonData)
        {
            try
            {
                if (jsonData == null)
                {
                    return;
                }

                bool record = jsonData.ReadBool("record");
                Debug.Log($"[H5MicrophoneRecordHelper]StopRecord {record} isRecording:{isRecording}");
                if (!record)
                {
                    return;
                }

                if(!isRecording)
                {
                    return;
                }

                //如果是被打断的，直接返回一个固定的字符串
                bool interrupted=jsonData.ReadBool("interrupted");
                Debug.Log($"[H5MicrophoneRecordHelper]interrupted {interrupted} browser is null?{browser==null}");
                // Interrupted stops send a fixed string under "interruptRecord" and discard the
                // take without stopping to WAV.
                if(interrupted)
                {
                    string interruptedStr="u3d interrupted recording";
                    byte[] base64Bytes = System.Text.Encoding.UTF8.GetBytes(interruptedStr);
                    string base64Str = Convert.ToBase64String(base64Bytes);
                    browser?.EvaluateJavaScript(
                    "window.SendMessageToJs(\"interruptRecord\", \"" + base64Str + "\")",
                    null,
                    true);
                    MicrophoneRecorder.Instance.InterruptRecording();
                    return;
                }

                // These two values are used only by the upload at the end.
                bool needStorage = jsonData.ReadBool("needStorage");
                string feature = jsonData.ReadString("feature");

                //是否需要识别
                bool needRecognize = jsonData.ReadBool("needRecognize");
                // Without recognition, the take is discarded, and a fixed string is sent as the
                // stopRecordResult.
                if(!needRecognize)
                {
                    string interruptedStr="Interrupted recording";
                    byte[] base64Bytes = System.Text.Encoding.UTF8.GetBytes(interruptedStr);
                    string base64Str = Convert.ToBase64String(base64Bytes);
                    browser?.EvaluateJavaScript(
                    "window.SendMessageToJs(\"stopRecordResult\", \"" + base64Str + "\")",
                    null,
                    true);
                    MicrophoneRecorder.Instance.InterruptRecording();
                    return;
                }

                // "url" holds Base64 of a UTF-8 URL. Invalid Base64 throws FormatException, so
                // nothing is sent to the page.
                string base64String = jsonData.ReadString("url");
                byte[] data = Convert.FromBase64String(base64String);
                string postUrl = System.Text.Encoding.UTF8.GetString(data);

                var bytes = MicrophoneRecorder.Instance.StopRecordWav();
                Debug.Log($"{TAG} StopRecord bytesLength = {bytes?.Length ?? 0}");

                string response = string.Empty;
                if (bytes != null && !string.IsNullOrEmpty(postUrl))
                {
                    // The WAV bytes are sent as the body with method POST, and the reply text
                    // becomes the result for the page.
                    response = await HttpRequest.Instance.PutRequest(
                                postUrl,
                                bytes,
                                "POST",
                                "application/octet-stream");
                }
                else if (bytes == null)
                {
                    response = "录音数据为null";
                }
                else if (string.IsNullOrEmpty(postUrl))
                {
                    response = "postUrl is null";
                }

                // An empty reply, including one from the upload, is replaced with a fixed message,
                // so the page always gets a non-empty result.
                if (string.IsNullOrEmpty(response))
                {
                    response = "未检测到声音";
                }

                byte[] responseBytes = System.Text.Encoding.UTF8.GetBytes(response);
                string base64 = Convert.ToBase64String(responseBytes);
                Debug.Log($"[H5MicrophoneRecordHelper] set stop record result: {response} base64: {base64}");
                
                browser?.EvaluateJavaScript(
                    "window.SendMessageToJs(\"stopRecordResult\", \"" + base64 + "\")",
                    null,
                    true);


                //需要存储
                if(needStorage && bytes!=null && bytes.Length>0)
                {
                    // The result has already reached the page by this point. A reply that isn't
                    // JSON, such as the fallback messages, throws here and skips the upload.
                    JsonData asrJson=JsonMapper.ToObject(response);
                    // Not awaited: the WAV upload runs on its own after this method's finally has
                    // already turned audio back on.
                    UploadWav(browser,bytes,asrJson,feature);
                }
            }catch(Exception e)
            {
                Debug.LogError($"{TAG}{e}");
            }
            finally
            {
				isRecording = false;
                LivePlayerManager.Instance.CurLivePlayer?.EnableLocalAudio(true);
            }
        }

        /// <summary>
        /// 开始录音并回调给h5
        /// </summary>
        /// <param name="browser"></param>
        /// <param name="jsonData"></param>
        public static bool StartRecordIFrame(EmbeddedBrowser browser, JsonData jsonData)
        {
            // The proxy is used without a null check. In a live course, recording requires the
            // student's AudioWork flag.
            AppProxy proxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            Debug.Log($"{TAG} StartRecordIFrame: liveCourse={proxy.isInLiveCourse},audioWork={proxy.SelfStudentData?.AudioWork}");
            if(proxy.isInLiveCourse)
            {
                // A missing student record counts as audio disabled. The reply reuses 1005, the
                // same code the recorder's no-authorization case gets.
                bool audioWork=proxy.SelfStudentData?.AudioWork ?? false;
                if(!audioWork)
                {
                    //音频功能未开启
                    int errCode = 1005;
                    string msg = "microphone no authed";

                    JsonData result = new JsonData();
                    result["errCode"] = errCode;
                    result["msg"] = msg;
                    string jsonResult=JsonMapper.ToJson(result);
                    byte[] utf8Bytes = System.Text.Encoding.UTF8.GetBytes(jsonResult);
                    string base64 = Convert.ToBase64String(utf8Bytes);

                    Debug.Log($"[H5MicrophoneRecordHelper] set start record result: {jsonResult} base64: {base64}");
                    browser?.EvaluateJavaScript(
                            "window.U3dSendMessageToIframe(\"startRecordResult\", \"" + base64 + "\")",
                            null,
                            true);
                            
                    return false;
                }
            }

            // These overwrite the caller's jsonData: the start is forced on and the take is set to
            // 5 seconds.
            jsonData["record"]=true;
            jsonData["second"]=5;
            StartRecord(browser,jsonData,true);
            // This returns the shared flag, so it is also true if an earlier take is still in
            // progress, for example after a throttled click.
            return isRecording;
        }

        /// <summary>
        /// 结束录音并回调给h5
        /// </summary>
        /// <param name="browser"></param>
        /// <param name="jsonData"></param>
        public static void StopRecordIFrame(EmbeddedBrowser browser, JsonData jsonData)
        {
            try
            {
                if (!isRecording)
                {
                    return;
                }

                // The take is stopped without producing WAV data, and nothing is sent to the page.
                MicrophoneRecorder.Instance.StopRecord();
            }
            catch(Exception e)
            {
                Debug.LogError($"{TAG}{e}");
            }
            finally
            {
                // This runs even when nothing was recording, so local audio is always turned back
                // on.
                isRecording = false;
                LivePlayerManager.Instance.CurLivePlayer?.EnableLocalAudio(true);
            }
        }

        /// <summary>
        /// 上传wav文件
        /// </summary>
        /// <param name="wavBytes"></param>
        private static async void UploadWav(EmbeddedBrowser browser,byte[] wavBytes,JsonData asrJson,string feature)
        {
            // Nothing happens for empty bytes or a null recognition JSON.
            if(wavBytes!=null&&wavBytes.Length>0 && asrJson!=null)
            {
                // Format "N" gives 32 hex digits without hyphens, so each upload gets a unique
                // name.
                string fileName=Guid.NewGuid().ToString("N");
                AppProxy appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                // The upload is keyed by the user's id, with a ".wav" extension and the "aigcASR"
                // folder tag.
                string url=await OssAPI.Instance.UploadToAliOss(appProxy.UserId,wavBytes,".wav",null,null,"aigcASR",fileName,
                "sample-user-aigc-asr",
                "oss-cn-beijing-internal.aliyuncs.com",
                "https://sample-user-aigc-asr.oss.example");

                // An empty URL means the upload failed. A disposed browser means the page is gone,
                // so nothing is sent in either case.
                if(!string.IsNullOrEmpty(url)&&!browser.IsDisposed)
                {
                    // wavUrl and feature are added to the recognition JSON already sent as the
                    // stop result, and the combined JSON is sent under "setOssUrl".
                    asrJson["wavUrl"]=url;
                    asrJson["feature"] = feature;
                    string jsonStr=asrJson.ToJson();
                    Debug.Log($"{TAG}UploadWav {jsonStr}");

                    byte[] utf8 = System.Text.Encoding.UTF8.GetBytes(jsonStr);
                    string base64 = Convert.ToBase64String(utf8);
                    browser.EvaluateJavaScript(
                    "window.SendMessageToJs(\"setOssUrl\", \"" + base64 + "\")",
                    null,
                    true);
                }
            }
        }
    }
}
