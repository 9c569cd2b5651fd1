/*
 * Sends HTTP calls for speech-to-text, classroom state, background campaigns, face photos, robot
 * dog work, chat sessions and face comparison, as async methods on the partial WebAPI class. Most
 * methods build a URL from a host field plus query parameters, send it through
 * HttpRequest.Instance, and pass the raw reply to CommonResultHandler. The methods that return
 * values then read the shared errorCode and requestedData fields, so those reads must come after
 * the handler call in the same method. The two speech methods skip the handler, parse the JSON
 * reply themselves and join sentence texts. The outer catch blocks rethrow, so request failures
 * reach the caller.
 */
using System;
using System.Text;
using LitJson;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;
using VeryFS.Utilities.Network;

namespace Scripts.Hotfix
{
    public partial class WebAPI
    {
        #region AI Related

        /// <summary>
        /// Posts raw audio bytes as octet-stream to the speech recognizer. The token is pasted
        /// verbatim as the start of the query string, so it must already be in key=value form.
        /// Returns null for null audio, an empty reply, an unrecognised status or a parse error,
        /// and an empty string on status 40270002. Otherwise it returns the sentence texts joined
        /// with no separator: sentences "Hello" and " world" give "Hello world".
        /// </summary>
        public async FSTask<string> GetAliAudio2Txt(byte[] audioDatas, string token, string format)
        {
            try
            {
                if (audioDatas == null) return null;
                // The audio is always described to the service as 16000 Hz, whatever rate the
                // bytes were actually recorded at.
                var url = $"https://nls-gateway-cn-shanghai.aliyuncs.com/stream/v1/FlashRecognizer?{token}&format={format}&sample_rate=16000&special_word_filter=%7B%22system_reserved_filter%22%3Atrue%7D";
                var response = await HttpRequest.Instance.SendRequestWithBytes(url, audioDatas, WebRequestType.POST, true, "application/octet-stream");
                string result = response;
                // Any exception while parsing or reading the reply is logged and becomes null
                // here, so only failures of the request itself reach the outer rethrow.
                try
                {
                    if (string.IsNullOrEmpty(result)) return null;

                    JsonData obj = JsonMapper.ToObject(result);
                    if (obj["status"].ToString() == "20000000")
                    {
                        JsonData sentences = obj["flash_result"]["sentences"];
                        var sb = new StringBuilder();
                        foreach (JsonData data in sentences)
                        {
                            sb.Append(data["text"].ToString());
                        }
                        return sb.ToString();
                    }
                    else if (obj["status"].ToString() == "40270002")
                    {
                        // This status returns an empty string instead of null, so callers can tell
                        // it apart from a failure.
                        return "";
                    }

                    // Any other status reads the reply's message field, logs it and returns null.
                    string errorMessage = obj["message"].ToString();
                    Debug.LogError($"API Error: {errorMessage}");
                    return null;
                }
                catch (Exception e)
                {
                    Debug.LogError($"GetAliAudio2Txt Error: {e.Message}");
                    return null;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Does the same recognition as GetAliAudio2Txt, but hands the service the audio's URL
        /// instead of its bytes, and the request has no body. Unlike the byte version, a parse
        /// failure is not caught locally but rethrown, and no status maps to an empty string.
        /// </summary>
        private async FSTask<string> GetAliAudio2TxtByUrl(string audioUrl, string token, string format)
        {
            try
            {
                // audioUrl is escaped as data, so any "&" or "?" inside it stays part of the
                // audio_address value.
                var url = $"https://nls-gateway-cn-shanghai.aliyuncs.com/stream/v1/FlashRecognizer?{token}&format={format}&sample_rate=16000&audio_address={Uri.EscapeDataString(audioUrl)}&special_word_filter=%7B%22system_reserved_filter%22%3Atrue%7D";
                // The null body is cast to string so the string overload of SendRequest is chosen.
                var result = await HttpRequest.Instance.SendRequest(url, (string)null, WebRequestType.POST, false, "application/text");
                if (string.IsNullOrEmpty(result)) return null;

                JsonData obj = JsonMapper.ToObject(result);
                if (obj["status"].ToString() == "20000000")
                {
                    JsonData sentences = obj["flash_result"]["sentences"];
                    var sb = new StringBuilder();
                    foreach (JsonData data in sentences)
                    {
                        sb.Append(data["text"].ToString());
                    }
                    return sb.ToString();
                }

                string errorMessage = obj["message"].ToString();
                Debug.LogError($"API Error: {errorMessage}");
                return null;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        #endregion AI Related

        #region 智教室 API

        public async FSTask getSmartClassRoomState(long userId, int classId, int unitId, int templateId, int subjectId)
        {
            try
            {
                // The reply goes to CommonResultHandler and nothing is returned, so callers must
                // read its outcome from the shared result fields.
                var url = roomHost + $"/live-api/v1/userLiveInfoWithLiveInfo?userId={userId}&classId={classId}&unitId={unitId}&templateId={templateId}&subjectId={subjectId}&requiredFields=None";
                var result = await HttpRequest.Instance.SendRequest(url);
                CommonResultHandler(result, url);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        public async FSTask getSmartClassUnitSchedule(long userId, int subjectId, int templateId, int unitId)
        {
            try
            {
                var url = strHost + $"/einstein-logic/v1/gwpub/unit/info?userId={userId}&subjectId={subjectId}&templateId={templateId}&unitId={unitId}";
                var result = await HttpRequest.Instance.SendRequest(url);
                CommonResultHandler(result, url);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion 智教室 API

        #region 虚拟背景
        //获取可用的背景图列表
        public async FSTask getAllValidCampaign()
        {
            try
            {
                string host = IsTesting ? "https://tcp-api-sg.testing.dravilix101.com" : "https://tcp-api-sg.testing.dravilix101.com";
                var url = $"{host}/pangu3d-resource-api/v1/campaign";
                // errorCode and errorMsg are reset before the request so that values from an
                // earlier call don't linger if the handler leaves them alone. CommonResultHandler
                // gets an empty string here in place of the URL.
                errorCode = -1;
                errorMsg = "";

                var request = await HttpRequest.Instance.SendRequest(url, (string)null, WebRequestType.GET);
                CommonResultHandler(request, "");
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion

        #region AI人脸API
        public async FSTask SubmitFaceImage(long userId, string base64Img)
        {
            try
            {
                var url = PyApiHost + $"/third-proxy-service/v1/ai/user/headPhoto";
                // The face photo travels as a base64 string in a JSON body next to the userId.
                var data = new JsonData();
                data["userId"] = userId;
                data["headPhoto"] = base64Img;
                var result = await HttpRequest.Instance.SendRequest(url, data, WebRequestType.POST);
                CommonResultHandler(result, url);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        public async FSTask HasFaceImage(long userId)
        {
            try
            {
                var url = PyApiHost + $"/third-proxy-service/v1/ai/user/hasHeadPhoto?userId={userId}";
                var result = await HttpRequest.Instance.SendRequest(url, (string)null, WebRequestType.GET, true);
                CommonResultHandler(result, url);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion

        #region AI语言播报

        public async FSTask PlayAIRobotMsg(long userId, long workId) {
            try
            {
            } catch (Exception e)
            {
                throw e;
            }
        }

        #endregion //AI语言播报

        #region 机器狗
        /// <summary>
        /// Forwards the caller's JSON body unchanged to the robot dog work endpoint, and leaves the
        /// outcome in the shared result fields.
        /// </summary>
        public async FSTask robotDogWork(JsonData body)
        {
            try
            {
                var url = strHost + $"/einstein-logic/uauth/v1/robot-dog/work";
                var result = await HttpRequest.Instance.SendRequest(url, body, WebRequestType.POST, true);
                CommonResultHandler(result, url);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion //机器狗

        #region 大模型对话相关

        /// <summary>
        /// Returns requestedData["data"] only when errorCode is 0 after CommonResultHandler runs,
        /// and null for any other code.
        /// </summary>
        public async FSTask<JsonData> GetAIToken(long userId, string feature)
        {
            try
            {
                var url = $"{PyApiHost}/third-proxy-service/v1/ai/token?userId={userId}&feature={feature}";
                // string.Empty is passed as the body for this GET request.
                var resultStr = await HttpRequest.Instance.SendRequest(url, string.Empty, WebRequestType.GET);
                CommonResultHandler(resultStr, url);
                if (errorCode == 0) return requestedData["data"];
                return null;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        public async FSTask<string> CreateSession(long userId)
        {
            try
            {
                var url = $"{PyApiHost}/third-proxy-service/v1/ai/chat/session?userId={userId}";
                var resultStr = await HttpRequest.Instance.SendRequest(url, string.Empty, WebRequestType.GET);
                CommonResultHandler(resultStr, url);
                // Returns sessionId only when the call reports errorCode 0 and data holds that
                // key. A success reply without the key also gives null.
                if (errorCode == 0 && requestedData["data"].ContainsKey("sessionId"))
                    return requestedData["data"].ReadString("sessionId");
                return null;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        //调用对话接口
        public async FSTask<JsonData> Completions(long userId, string prompt)
        {
            try
            {
                var body = new JsonData()
                {
                    ["prompt"] = prompt
                };
                // On errorCode 0 the reply's data node is returned as it is; on any other code the
                // result is null.
                var url = $"{PyApiHost}/third-proxy-service/v1/ai/chat";
                var resultStr = await HttpRequest.Instance.SendRequest(url, body, WebRequestType.POST);
                CommonResultHandler(resultStr, url);
                if (errorCode == 0) return requestedData["data"];
                return null;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        #endregion //大模型对话相关

        #region 数字人相关

        /// <summary>
        /// Posts the user id and base64 image data and returns the match flag from data. A nonzero
        /// errorCode gives false, so false covers both a failed call and a non-match.
        /// </summary>
        public async FSTask<bool> FaceCompare(long userId, string base64Imgs)
        {
            try
            {
                var url = $"{PyApiHost}/third-proxy-service/v1/ai/face/compare";
                var body = new JsonData();
                body["userId"] = userId;
                body["base64Imgs"] = base64Imgs;
                var resultStr = await HttpRequest.Instance.SendRequest(url, body, WebRequestType.POST);
                CommonResultHandler(resultStr, url);
                if (errorCode == 0)
                    return (bool)requestedData["data"]["match"];
                return false;
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        #endregion
    }
}
