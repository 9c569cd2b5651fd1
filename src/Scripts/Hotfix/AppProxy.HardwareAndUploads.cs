/*
 * Connects the app proxy to its backend for several features: material version checks, signed HTTP
 * requests, profile saving, agreement loading, face upload, experience-course QR requests,
 * error-log upload, ad campaign config, a periodic device heartbeat, hardware binding and code
 * download, and live class queries. Backend calls go through requestHandler.ClassCenterRequest or
 * a UnityWebRequest, and replies are judged by their info.status field or handed to HandlerUtil.
 * The heartbeat splits its work between OnDeviceReportUpdate on the update loop and a background
 * thread in HeavyProbeLoop. Those two share static cached fields, and _heavyProbeRequested is the
 * hand-off between them. Log upload is driven from Update through needReport and is held back
 * while isAutoUploading is true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading;
using Agora.Rtc;
using BestHTTP;
using I18N;
using I18N.Codes;
using LitJson;
using ScratchIDE;
using ScratchIDE.Proxy;
using VeryFS.Framework.App;
using DeviceInfo = VeryFS.Framework.App.DeviceInfo;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using Scripts.Application;
using Scripts.Application.Models;
using Scripts.Brush;
using SensorsAnalytics;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

//文件用于维系游戏中数据模块
namespace Scripts.Hotfix
{
    using Application = UnityEngine.Application;

    public partial class AppProxy : VeryProxy, IAppProxyClassCenterHandle
    {
        /// <summary>
        /// Picks a per-platform application identifier. Mac and Windows players share one value,
        /// iPhone and Android each have their own, and every other platform (editors included) gets
        /// the last value. The result is sent by RequestAgreement and DoUploadLog.
        /// </summary>
        public static string AppID
        {
            get
            {
                if (Application.platform == RuntimePlatform.OSXPlayer ||
                    Application.platform == RuntimePlatform.WindowsPlayer)
                {
                    return "com.dravilix101.mac.DravilixMac";
                }
                else if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    return "com.rutangtech.coding";
                }
                else if (Application.platform == RuntimePlatform.Android)
                {
                    return "com.sytatro.platform";
                }

                return "com.dravilix101.scratch";
            }
        }

        // ================= 伴学动态素材 =================

        public async FSTask CheckMaterialUpdateAsync(long userId)
        {
            // The free version is always sent; members also send the paid folder's version, or 0
            // if no paid folder is set. Reading a version also creates the folder if it is missing.
            long nowVersionNum = GetVersionNum(false);
            // The free-folder version is always read first, and that read also creates the folder
            // when it is missing.
            bool hasMembership = HaveMembership();
            long paidVersionNum = 0;
            if (HaveMembership())
            {
                paidVersionNum = PaidCharacterFolder == "" ? 0 : GetVersionNum(true);
            }

            // Non-members send -1 as paidMemberVersionNum, while members send the stored paid
            // version or 0. For example, a member with an empty PaidCharacterFolder sends 0, and a
            // non-member sends -1 whatever the folders hold.
            var materialParamData = new
            {
                userID = userId,
                freeMemberVersionNum = nowVersionNum,
                paidMemberVersionNum = hasMembership ? paidVersionNum : -1
            };
            // The reply is handed to HandlerUtil together with a fresh MaterialsInfo, which takes
            // in the parsed content. Nothing is returned to the caller, and a failed request is
            // left to the handler.
            var requestData = await requestHandler.ClassCenterRequest("/api/scratch/user/role/config", "post", materialParamData);
            HandlerUtil.HandleRequestContent(requestData, new MaterialsInfo());
            return;
        }

        /// <summary>
        /// Returns the version number stored as {"version": n} in the folder's versionFile, or 0
        /// when the file does not exist. Paths are built by plain string concatenation, so any
        /// separator must already be part of dynamicMaterialDirectory, PaidCharacterFolder or
        /// versionFile.
        /// </summary>
        private long GetVersionNum(bool isPaidCharacter)
        {
            var folder = isPaidCharacter ? dynamicMaterialDirectory + PaidCharacterFolder : dynamicMaterialDirectory;
            if (!Directory.Exists(folder))
            {
                // The folder is created even on a read, so the first check leaves an empty folder
                // behind and reports version 0.
                Directory.CreateDirectory(folder);
            }

            var filePath = folder + versionFile;
            var fileExists = File.Exists(filePath);

            long versionNum = 0;
            if (fileExists)
            {
                var jsonString = File.ReadAllText(filePath);
                JsonData data = JsonMapper.ToObject(jsonString);
                // If the file lacks a version key or holds a value that cannot be converted to
                // long, the lookup or cast throws, and the exception reaches the caller of
                // CheckMaterialUpdateAsync.
                versionNum = (long)data["version"];
            }

            return versionNum;
        }

        /// <summary>
        /// Sends a request and returns the raw response body. It returns null after a network error
        /// or any exception, and in both cases sets NetFailRef. method must be exactly GET, POST or
        /// PATCH in upper case; anything else, including "post", becomes HTTPMethods.Undefined.
        /// Deploy clients go through RequestDataWithoutAop. All other clients build a signed
        /// request through HTTPUtils.GetRequest, with url used as the path under HttpGatewayUrl.
        /// </summary>
        public static async FSTask<byte[]> RequestData(string url, string method = "GET", JsonData param = null, Dictionary<string, string> additionalHeader = null)
        {
            string requeryUrl = url;
            string verb;
            switch (method)
            {
                case "GET":
                    verb = HTTPMethods.Get;
                    break;
                case "POST":
                    verb = HTTPMethods.Post;
                    break;
                case "PATCH":
                    verb = HTTPMethods.Patch;
                    break;
                default:
                    verb = HTTPMethods.Undefined;
                    break;
            }

            try
            {
                Log.Debug($"[RequestData] url: {requeryUrl}, path: {url}");
                Log.Debug($"[RequestData] method: {verb}, param: {param?.ToJson() ?? ""}");

                // 私有部署（自定义API URL）不需要AOP签名，直接用BestHTTP
                bool isDeployClient = DeviceCustomAbilityUtil.UseDeployClient();
                if (isDeployClient)
                {
                    // Only this path turns a null param into an empty JsonData; the signed path
                    // passes param on as it is.
                    byte[] bytes = await AppProxy.RequestDataWithoutAop(requeryUrl, verb, param ?? new JsonData(), additionalHeader);
                    Log.Debug($"[RequestData] Response: {(bytes != null ? System.Text.Encoding.UTF8.GetString(bytes) : "null")}");
                    return bytes;
                }

                // AOP 签名：始终对 path 参数签名（path 始终以 / 开头），url 始终是完整 URL
                string aopHost = new Uri(GlobalSettings.HttpGatewayUrl).AbsoluteUri;
                Log.Debug($"[RequestData] AOP host: {aopHost}, path: {url}");
                // AOP 签名也会漏掉自定义 header，需要手动追加进去
                var contentTypeHeaders = new Dictionary<string, string>();
                // Only POST and PATCH get a JSON Content-Type. Caller headers are merged
                // afterwards, so a caller-supplied Content-Type replaces this one.
                if (verb == HTTPMethods.Post || verb == HTTPMethods.Patch)
                {
                    contentTypeHeaders[HTTPRequestHeaders.ContentType] = "application/json";
                }
                if (additionalHeader != null)
                {
                    foreach (var kv in additionalHeader)
                        contentTypeHeaders[kv.Key] = kv.Value;
                }

                // When no header was collected, null is passed instead of an empty dictionary.
                // enableEncode is false for every request made here.
                using (UnityWebRequest unityWebRequest = await HTTPUtils.GetRequest(
                    aopHost,
                    url,
                    param,
                    verb,
                    additionalHeaders: contentTypeHeaders.Count > 0 ? contentTypeHeaders : null,
                    enableEncode: false))
                {
                    // A DownloadHandlerBuffer is attached so that downloadHandler.data holds the
                    // whole body once the send completes.
                    unityWebRequest.downloadHandler = new DownloadHandlerBuffer();
                    await unityWebRequest.SendWebRequest();

                    // Only a network error counts as failure here. A reply with an HTTP error
                    // status still returns whatever body came back.
                    if (unityWebRequest.isNetworkError)
                    {
                        NetFailRef = true;
                        return null;
                    }
                    else
                    {
                        // Spaces are stripped from Set-Cookie before the value is stored globally.
                        // A reply without that header leaves the stored cookies as they were.
                        var cookies = unityWebRequest.GetResponseHeader("Set-Cookie")?.Replace(" ", "");
                        if (!string.IsNullOrEmpty(cookies))
                        {
                            GlobalSettings.Cookies = cookies;
                        }
                    }
                    byte[] bytes = unityWebRequest.downloadHandler.data;
                    Log.Debug($"[RequestData] Response: {(bytes != null ? System.Text.Encoding.UTF8.GetString(bytes) : "null")}");

                    return bytes;
                }
            }
            catch (Exception e)
            {
                // Any exception ends here with null and NetFailRef set. This includes a malformed
                // HttpGatewayUrl rejected by the Uri constructor.
                NetFailRef = true;
                Log.Debug($"[RequestData] Error: {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// Posts the editable profile fields for student id and maps the reply to a ResourceError
        /// code. The JSON keys are the property names themselves (Name, FaceUrl, Gender), and
        /// Gender is sent as its integer value.
        /// </summary>
        public async FSTask<int> SaveUserData(long id, EditableUserInfo newData)
        {
            var responseData = await requestHandler.ClassCenterRequest(
                $"/api/scratch/school/{id}/student",
                "post",
                new JsonData()
                {
                    [nameof(newData.Name)] = newData.Name,
                    [nameof(newData.FaceUrl)] = newData.FaceUrl,
                    [nameof(newData.Gender)] = (int)newData.Gender,
                }
                );

            // A null reply, or a reply without info, is reported as NetworkingError, the same code
            // returned for any status not listed below.
            var infoObject = responseData?["info"];
            if (infoObject == null)
            {
                return (int)ResourceError.NetworkingError;
            }
            // int.Parse throws when info.status is missing or not numeric. That exception is not
            // caught in this method.
            var errorStatus = int.Parse(infoObject[nameof(HttpResult.status)].ToString());
            switch (errorStatus)
            {
                // Status 0 maps to Success, 3331201 maps to InappropriateContent, and every other
                // value maps to NetworkingError.
                case 0:
                    return (int)ResourceError.Success;
                case 3331201:
                    return (int)ResourceError.InappropriateContent;

                default:
                    return (int)ResourceError.NetworkingError;
            }
        }

        /// <summary>
        /// Requests the head url list and passes the reply through HandlerUtil.HandleRequestContent
        /// into a new HeadUrlCollectionInfo. Nothing is returned to the caller.
        /// </summary>
        public async FSTask RequestHeadUrlList()
        {
            await requestHandler.ClassCenterListRequest(
                "/api/scratch/user/head_url/list",
                "post",
                HandlerUtil.HandleRequestContent,
                new HeadUrlCollectionInfo()
            );
        }

        /// <summary>
        /// Membership is read from the agreement data. It is true as soon as any entry in
        /// multiBodyInfoList has a non-empty secondProtocols list, and false for a null or empty
        /// list.
        /// </summary>
        public bool HaveMembership()
        {
            if (multiBodyInfoList != null && multiBodyInfoList.Count > 0)
            {
                for (int i = 0; i < multiBodyInfoList.Count; i++)
                {
                    var second = multiBodyInfoList[i].secondProtocols;
                    if (second != null && second.Count > 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        #region 签进免签
        /// <summary>
        /// Fetches agreement info with a GET whose query string is the Base64 of the JSON
        /// parameters, signed by AopFilter over that same path. On status 0 with data, the data
        /// goes through HandlerUtil.getMessageItems into processData. A reply without info, or
        /// status 0 without data, falls back to ConstructDefault. Any other status, and a network
        /// error, leave the current lists unchanged.
        /// </summary>
        public async FSTask RequestAgreement()
        {
            // 签进免签也要对 path 签名，先用本地最小数据构造参数
            string aopHost = GlobalSettings.HttpGatewayUrl;
            // seriesNum and vendor are sent empty. The same object is serialized for the query and
            // passed to the signer, so both see identical values.
            var tempParam = new
            {
                appId = AppID,
                deviceVersion = Application.productName,
                systemVersion = Application.platform.ToString(),
                version = Application.unityVersion,
                seriesNum = "",
                userId = UserId,
                vendor = ""
            };
            byte[] paramBytes = Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(tempParam));
            // The Base64 text is appended without URL encoding, so characters such as +, / and =
            // appear raw in the query.
            string path = "/api/scratch/school/user/member_agreement/info?" + Convert.ToBase64String(paramBytes);
            // The signer may return null; the loop below then adds no headers and the request goes
            // out with none.
            Dictionary<string, string> headers = AopFilter.GenerateAopHeader(aopHost, path, "GET", tempParam);

            using (var unityWebRequest = UnityWebRequest.Get(GlobalSettings.HttpGatewayUrl + path))
            {
                if (headers != null)
                {
                    foreach (var pair in headers)
                    {
                        unityWebRequest.SetRequestHeader(pair.Key, pair.Value);
                    }
                }
                await unityWebRequest.SendWebRequest();

                // Only a network error stops here. An HTTP error body is parsed below like any
                // other reply.
                if (unityWebRequest.isNetworkError)
                {
                    Log.Debug(unityWebRequest.error);
                    return;
                }

                var bytes = unityWebRequest.downloadHandler.data;

                var resultJson = HandlerUtil.HandleData(Encoding.UTF8.GetString(bytes));

                var infoData = resultJson["info"];
                if (infoData == null)
                {
                    Log.Debug("IS OK_1");
                    ConstructDefault();
                    return;
                }

                // info.status must be numeric, or int.Parse throws. Since only case 0 is handled,
                // any non-zero status ends the method with no change.
                var errorCode = int.Parse(infoData[nameof(HttpResult.status)].ToString());
                switch (errorCode)
                {
                    case 0:
                        if (!resultJson.Keys.Contains(nameof(HttpResult.data)))
                        {
                            ConstructDefault();
                            return;
                        }

                        // The data node is serialized back to JSON, then passed through a byte
                        // array, a MemoryStream and a StreamReader. UTF-8 encoding and decoding
                        // give back the same text, so content equals json when getMessageItems
                        // reads it.
                        var json = resultJson["data"]?.ToJson();
                        if (json != null)
                        {
                            Encoding encodingType = Encoding.GetEncoding("UTF-8");

                            byte[] byteArray = encodingType.GetBytes(json);
                            MemoryStream memoryStream = new MemoryStream(byteArray);

                            StreamReader streamReader = new StreamReader(memoryStream);
                            string content = streamReader.ReadToEnd();

                            var messageItem = HandlerUtil.getMessageItems(content);

                            processData(messageItem);
                        }
                        else
                        {
                            Log.Debug("IS OK_3");
                            ConstructDefault();
                        }

                        break;
                }
            }
        }

        #endregion

        /// <summary>
        /// Replaces the agreement list with four local entries: user protocol, privacy, child
        /// privacy and qualification certificate. Each entry pairs a localized title with a fixed
        /// url. The dictionary is cleared but not refilled, so GetMultiBodyInfo finds nothing
        /// afterwards.
        /// </summary>
        private void ConstructDefault()
        {
            multiBodyInfoList.Clear();
            multiBodyInfoDic.Clear();

            multiBodyInfoList.Add(new MultiBodyInfo(I18NEx.Str("UserProtocol2").Value,
                UIUtil.UserProtocolUrl));
            multiBodyInfoList.Add(new MultiBodyInfo(
                I18NEx.Str("PrivacyProtocol2"),
                UIUtil.PrivacyUrl));
            multiBodyInfoList.Add(new MultiBodyInfo(
                I18NEx.Str("ChildPrivacyProtocol2"),
                UIUtil.ChildrenPrivacyUrl));
            multiBodyInfoList.Add(new MultiBodyInfo(
                I18NEx.Str("QualificationCertificate2"), GlobalSettings.QualificationUrl));
        }

        /// <summary>
        /// TryGetValue leaves the out value at its default when the key is missing, so an unknown
        /// id yields default(MultiBodyInfo).
        /// </summary>
        public MultiBodyInfo GetMultiBodyInfo(int multiBodyId)
        {
            multiBodyInfoDic.TryGetValue(multiBodyId, out var multiBodyInfo);
            return multiBodyInfo;
        }

        /// <summary>
        /// Returns the live list itself, not a copy, so a caller that changes it changes the
        /// proxy's state.
        /// </summary>
        public List<MultiBodyInfo> GetMultiBodyInfoList()
        {
            return multiBodyInfoList;
        }

        /// <summary>
        /// Returns the live dictionary itself. ConstructDefault empties it, so after a fallback
        /// this dictionary is empty while the list holds four entries.
        /// </summary>
        public Dictionary<int, MultiBodyInfo> GetmultiBodyDic()
        {
            return multiBodyInfoDic;
        }

        /// <summary>
        /// Uploads a face photo in steps. It fetches temporary storage credentials, then an object
        /// name and callback url, then uploads the bytes through APP.aLiYunHelper, and finally asks
        /// the server to capture features. The method returns when fsTask completes, and only
        /// OnUploadCalback completes it. So the method finishes only after the helper calls back.
        /// </summary>
        public async FSTask UploadFaceData(long userId, byte[] jpgBytes)
        {
            var getOpcUrl = new
            {
                userId = userId
            };

            var dataJson = await requestHandler.ClassCenterRequest("/api/scratch/oss/sts/token", "post", getOpcUrl);

            if (dataJson == null)
            {
                UnityEngine.Debug.LogError("上传失败：获取STS 凭证失败");
                return;
            }

            // A missing field keeps the previously stored credential rather than clearing it.
            AccessKeyId = dataJson["accessKeyId"]?.ToString() ?? AccessKeyId;
            AccessKeySecret = dataJson["accessKeySecret"]?.ToString() ?? AccessKeySecret;
            SecurityToken = dataJson["securityToken"]?.ToString() ?? SecurityToken;

            // The same userId payload is used for the upload-path request. dataJson is reused to
            // hold this second reply.
            dataJson = await requestHandler.ClassCenterRequest("/api/scratch/user/ai_face/upload", "post", getOpcUrl);

            if (dataJson == null)
            {
                UnityEngine.Debug.LogError("上传失败：获取上传路径失败");
                return;
            }

            // The method finishes only when this task is completed, in the callback below: on
            // capture status 0, or once the capture has failed for good.
            FSTask fsTask = new FSTask();
            // Either value is null if the reply lacks it, and it is passed to the helper
            // unchanged.
            string objectname = dataJson["object"]?.ToString();
            string calbackUrl = dataJson["callbackUrl"]?.ToString();

            // count allows one retry in total, shared by all three failure branches. The first
            // failing capture waits 1000 ms and calls the callback again with null. The second
            // failure logs an error and completes fsTask.
            int count = 1;
            async void UploadToAliObs()
            {
                // The helper is given OnUploadCalback and calls it when it reports the upload
                // result.
                APP.aLiYunHelper.UploadPublicByteData(jpgBytes, objectname, calbackUrl, OnUploadCalback);
            }


            // Runs when the helper reports the upload, with str set to the helper's result text.
            // On the retry, str is null, so the error logs of a retried capture show path: null.
            async void OnUploadCalback(string str)
            {
                Log.Info("上传结果  " + str);
                var captureParam = new
                {
                    userId = userId
                };
                var resultJson = await requestHandler.ClassCenterRequest("/api/scratch/user/ai_face/capture", "post", captureParam);
                if (resultJson == null)
                {
                    UnityEngine.Debug.LogError("上传失败：人脸特征提取失败");
                    fsTask.SetResult();
                    return;
                }

                // The capture status is parsed from info.status. 0 means success, and 431003,
                // 431011 and any other value each get one retry and then their own log message.
                int status = Int32.Parse(resultJson["info"]["status"].ToString());
                if (status == 0)
                {
                    // The face record refresh is triggered before fsTask completes, so the
                    // awaiting caller resumes after it.
                    AppProxyFactory.instance.UpdateFaceRecordRefresh();
                    Log.Info("人脸特征提取成功:" + str);
                    fsTask.SetResult();
                }
                else if (status == 431003)
                {
                    if (count > 0)
                    {
                        count--;
                        // The retry is a nested call that is not awaited, and this call returns
                        // right away. fsTask stays pending until the nested call completes it.
                        await FSTask.Delay(1000);
                        OnUploadCalback(null);
                        return;
                    }

                    UnityEngine.Debug.LogError("人脸图片非法, path: " + str);
                }
                else if (status == 431011)
                {
                    if (count > 0)
                    {
                        count--;
                        await FSTask.Delay(1000);
                        OnUploadCalback(null);
                        return;
                    }

                    UnityEngine.Debug.LogError("该人脸重复注册, path: " + str);
                }
                else
                {
                    if (count > 0)
                    {
                        count--;
                        await FSTask.Delay(1000);
                        OnUploadCalback(null);
                        return;
                    }

                    UnityEngine.Debug.LogError("人脸特征提取失败, status: " + status);
                }
                // A capture that is not retried any more ends the upload too.
                fsTask.SetResult();
            }

            UploadToAliObs();


            // Callers wait here until capture succeeds or has failed.
            await fsTask;
        }

        /// <summary>
        /// Prepares an experience-course request. The body's user id is blanked, and a ClassHour of
        /// 0 is raised to 1 in the same JSON kind it had. The device flags and the edited body are
        /// packed into param and fired as ExpEvent.FireGetWorkUrl, and then UploadWork is awaited
        /// with that body. body is edited in place, so the caller's JsonData changes as well.
        /// </summary>
        public async FSTask RequestExpWorkQRUrl(string uuId, JsonData body, bool needMic, bool needCamera, bool needFaceInput, string boardName)
        {
            JsonData param = new JsonData();
            // A non-null Read result means the key is present, so only a present user id is
            // overwritten with an empty string.
            if (body.Read(I18N.I18N.string_list.UserID.ToString()) != null)
            {
                Log.Info("清空体验课userId");
                body[I18N.I18N.string_list.UserID.ToString()] = "";
            }

            // The test compares the node's serialized JSON with "0". An int 0 matches, but a
            // string "0" serializes with quotes and is left alone. The branches below write 1 as
            // an int, double or string to match the node's kind.
            if (body.Read(I18N.I18N.string_list.ClassHour.ToString()) != null && body[I18N.I18N.string_list.ClassHour.ToString()].ToJson() == "0")
            {
                if (body[I18N.I18N.string_list.ClassHour.ToString()].IsInt)
                {
                    body[I18N.I18N.string_list.ClassHour.ToString()] = 1;
                }
                else if (body[I18N.I18N.string_list.ClassHour.ToString()].IsDouble)
                {
                    body[I18N.I18N.string_list.ClassHour.ToString()] = 1.0;
                }
                else
                {
                    body[I18N.I18N.string_list.ClassHour.ToString()] = "1";
                }
            }
            // The anonymous object is converted through JsonMapper to get a JsonData carrying
            // needMic, needCamera, needFaceInput and boardName.
            param["deviceInfo"] = JsonMapper.ToObject(JsonMapper.ToJson(new
            {
                needMic = needMic,
                needCamera = needCamera,
                needFaceInput = needFaceInput,
                boardName = boardName
            }));

            // 追加发送给 gateway 的字段
            param["body"] = body;
            // The parameters are handed to whoever listens for this event; the work itself is
            // posted by UploadWork, whose answer carries the QR url.
            Event.FireOut(ExpEvent.FireGetWorkUrl, param);
            await UploadWork(uuId, body, needMic, needCamera, needFaceInput, boardName);
        }

        #region CheckUploadLog

        /// <summary>
        /// Hooks Update into AppModule.onUpdate and asks once right away. Removing the handler
        /// before adding it keeps repeated calls from subscribing Update twice.
        /// </summary>
        public void InitCheckUploadLog()
        {
            UnityEngine.Debug.Log("enable check...");
            AppModule.onUpdate -= Update;
            AppModule.onUpdate += Update;

            Ask4CheckUploadLog();
        }

        /// <summary>
        /// Runs every frame. It adds up frame time and calls Ask4CheckUploadLog once logDeltaTime
        /// exceeds askInterval, then starts an upload when needReport is set. While isAutoUploading
        /// is true, needReport stays set, so the report waits for a later frame rather than being
        /// dropped.
        /// </summary>
        private void Update()
        {
            logDeltaTime += Time.deltaTime;
            if (logDeltaTime > askInterval)
            {
                Ask4CheckUploadLog();
                // The timer resets to 0 rather than subtracting askInterval, so the overshoot is
                // discarded. For example, with askInterval 10 and a sum of 10.3, the next interval
                // starts from 0, not from 0.3.
                logDeltaTime = 0;
            }

            if (needReport)
            {
                if (isAutoUploading)
                    return;
                needReport = false;
                // PlayerNeedUpload is not awaited. It sets isAutoUploading before its first await,
                // so the following frames see the flag and do not start a second upload.
                PlayerNeedUpload();
            }
        }

        #endregion

        #region UploadLog

        /// <summary>
        /// Builds and uploads an error report. It asks the server for an upload address, captures a
        /// screenshot, and zips the game log and runtime logs in memory. It then registers the
        /// report with the server and PUTs the zip to the returned url, using the signature headers
        /// from that registration. It returns ezvizObject once it reaches the upload, or null when
        /// the address request fails or comes back with info.
        /// </summary>
        public async FSTask<string> DoUploadLog(bool tocast)
        {
            var pf = playerLogManager;

            //先拿上传地址
            var getOpcUrl = new
            {
                isWindow = Application.platform == RuntimePlatform.MetroPlayerARM ||
                           Application.platform == RuntimePlatform.MetroPlayerX64 ||
                           Application.platform == RuntimePlatform.MetroPlayerX86 ||
                           Application.platform == RuntimePlatform.WSAPlayerARM ||
                           Application.platform == RuntimePlatform.WSAPlayerX64 ||
                           Application.platform == RuntimePlatform.WSAPlayerX86
            };
            // isWindow is true only on Metro and WSA platforms, so a standalone Windows player
            // sends false.
            var dataJson = await requestHandler.ClassCenterRequest("/api/scratch/sys/player_error/addr", "post", getOpcUrl);

            if (dataJson == null)
            {
                UnityEngine.Debug.LogError("上传失败：网络异常");
                return null;
            }

            // A reply carrying info is treated as a failure here. Its info and any
            // data.bussinessError are logged, and null is returned. A usable reply has data and no
            // info.
            if (dataJson["info"] != null)
            {
                string message = "---info---: " + dataJson["info"];
                message += "\n---bussinessError---: " + (dataJson["data"] == null ? "null" : dataJson["data"].Keys.Contains("bussinessError") ? dataJson["data"]["bussinessError"].ToString() : "null");
                UnityEngine.Debug.Log(message);
                return null;
            }

            // All five data fields must be present; a missing one makes the indexer throw, and the
            // exception ends the method.
            pf.OssUploadUrl = dataJson["data"]["callbackUrl"].ToString();
            var url = dataJson["data"]["url"].ToString();
            var ossBucket = dataJson["data"]["ossBucket"].ToString();
            var ezvizObject = dataJson["data"]["ezvizObject"].ToString();
            var ossPath = dataJson["data"]["ossPath"].ToString();
            var version = dataJson["data"]["version"].ToString();
            string logInfo = Logger.GetGameLog();
            // gameId names the zip (gameId.zip) and is also passed to UploadScreen for the
            // screenshot.
            string gameId = StringUtil.GenUUID();

            UnityEngine.Debug.Log("上传日志的地址:" + url);
            UnityEngine.Debug.Log("ossBucket=" + ossBucket);
            UnityEngine.Debug.Log("ezvizObject=" + ezvizObject);
            UnityEngine.Debug.Log("ossPath=" + ossPath);

            //截屏
            FSTask screenShotTask = FSTask.Create();
            CaptureHandle captureHandle = new CaptureHandle();
            captureHandle.CaptureScreenShotCamera(null, null, (resultTexture) =>
            {
                screenShotTask.SetResult();
            },
            new RectInt(0, 0, (int)VirtualConst.VIRTUAL_WIDTH, (int)VirtualConst.VIRTUAL_HEIGHT)
            );

            await screenShotTask;

            // param holds the zip in memory. Disposing the archive also closes this stream, but
            // MemoryStream.ToArray still works on a closed stream, so its bytes can be read twice
            // below.
            var param = new MemoryStream();
            string ossRequestPath = url;
            string ossFilename = gameId + ".zip";
            string screenPhoto;
            using (var zipFile = new ZipArchive(param, ZipArchiveMode.Create))
            {
                //页面截图
                screenPhoto = pf.brushModel.UploadScreen(gameId);

                //游戏log文件
                StreamWriter gameLog =
                    new StreamWriter(zipFile.CreateEntry(pf.GameLogFile).Open(), System.Text.Encoding.UTF8);
                gameLog.Write(logInfo);
                gameLog.Flush();
                gameLog.Close();

                // Runtime log files are added and pending pf.fsTasks awaited while the archive is
                // still open.
                await InitZipEntry(zipFile);

                // Disposing inside the block writes the zip's central directory into param before
                // ToArray reads it. The second dispose from the using block does nothing more.
                zipFile.Dispose();
            }

            //做日志上传
            JsonData jsonData = new JsonData();
            jsonData["ossBucket"] = ossBucket;
            jsonData["ossPath"] = ossPath;
            jsonData["url"] = url;
            jsonData["version"] = version;
            jsonData["userId"] = UserId;
            // graphicsDeviceVersion carries a flag here: "0" when the graphics device is
            // unsupported, otherwise "1".
            jsonData["graphicsDeviceVersion"] = UnityEngine.SystemInfo.graphicsDeviceUnsupported ? "0" : "1"; ;
            // The object name is built from local time in the form
            // Assets/error/yyyyMMdd/<DeviceId>_yyyyMMddHHmmss_fff_<gameId>.zip.
            jsonData["fileName"] = "Assets/error/" + DateTime.Now.ToString("yyyyMMdd") + "/" +
                                   APP.settingModel.DeviceId + "_" + DateTime.Now.ToString("yyyyMMddHHmmss_fff") + "_" + ossFilename;
            jsonData["appId"] = AppID;
            jsonData["systemVersion"] = SystemInfo.operatingSystem;
            jsonData["deviceVersion"] = DeviceInfo.Model;
            jsonData["versionName"] = Application.version;
            jsonData["boardSystemName"] = UnityEngine.SystemInfo.operatingSystem;
            jsonData["boardMachinerName"] = DeviceInfo.Model;
            jsonData["boardDeviceCore"] = UnityEngine.SystemInfo.processorCount;
            jsonData["boardDevicePhoneNumber"] = UnityEngine.SystemInfo.deviceModel;
            jsonData["boardDeviceMemory"] = UnityEngine.SystemInfo.systemMemorySize;
            jsonData["boardDeviceSDK"] = UnityEngine.SystemInfo.graphicsDeviceVersion;
            jsonData["boardDeviceSeq"] = UnityEngine.SystemInfo.deviceUniqueIdentifier;

            // When the operating-system string is not a plain integer, systemVersion is replaced
            // with "0". Only a purely numeric string keeps its value, and only a positive one
            // triggers the block below.
            if (!int.TryParse(jsonData["systemVersion"].ToString(), out int systedm))
            {
                systedm = 0;
                jsonData["systemVersion"] = "0";
            }

            // For a positive number, versionName takes the board system name and deviceVersion
            // takes the board machine name.
            if (systedm > 0)
            {
                jsonData["versionName"] = jsonData["boardSystemName"];
                jsonData["deviceVersion"] = jsonData["boardMachinerName"];
                jsonData["systemVersion"] = jsonData["systemVersion"];
            }
            jsonData["userVersion"] = APP.playerInfo.AppVerion;
            jsonData["logFile"] = ezvizObject;
            // The screenshot field is the literal prefix ${playerLog} followed by the name
            // UploadScreen returned.
            jsonData["screenShot"] = "${playerLog}" + screenPhoto;
            jsonData["clientTime"] = TimeUtil.GetTimestampMillisecond();

            // save decodes the zip bytes as UTF-8 text only so that its length can appear in the
            // failure log.
            string save = System.Text.Encoding.UTF8.GetString(param.ToArray());

            // This registration reply supplies the signature, date and token for the PUT below. If
            // the reply is null or lacks data, the header lines throw.
            var uploadData = await requestHandler.ClassCenterRequest("/api/scratch/sys/player_error", "post", jsonData);

            //再上传到aliyun
            UnityEngine.Debug.Log("获取服务器上传地址: " + ossRequestPath);
            // The PUT goes to the url from the address request, with an unsigned-payload marker
            // and the zip as a raw body.
            using (var unityWebRequest = new UnityWebRequest(ossRequestPath) { method = "PUT" })
            {
                unityWebRequest.SetRequestHeader("Content-Type", "application/zip");
                unityWebRequest.SetRequestHeader("authorization", uploadData["data"]["uploadSignature"]?.ToString());
                unityWebRequest.SetRequestHeader("x-oss-date", uploadData["data"]["uploadOssDate"]?.ToString());
                unityWebRequest.SetRequestHeader("x-oss-content-sha256", "UNSIGNED-PAYLOAD");
                unityWebRequest.SetRequestHeader("x-oss-security-token", uploadData["data"]["securityToken"]?.ToString());

                unityWebRequest.uploadHandler = new UploadHandlerRaw(param.ToArray());
                unityWebRequest.downloadHandler = new DownloadHandlerBuffer();
                await unityWebRequest.SendWebRequest();
                // Both HTTP errors and network errors count as failure here, unlike RequestData,
                // which only checks for network errors.
                if (unityWebRequest.isHttpError || unityWebRequest.isNetworkError)
                {
                    Debug.LogError("ZipUpload: " + unityWebRequest.error + ", log=" + logInfo.Length + ", zip=" + save.Length);
                    ToastUtil.Info("日志提交失败，网络异常");
                }
                else
                {
                    try
                    {
                        UnityEngine.Debug.Log("上传日志的响应文本: " + unityWebRequest.downloadHandler.text);
                        var retJson = HandlerUtil.HandleData(unityWebRequest.downloadHandler.text);
                        if (int.Parse(retJson["info"]["status"].ToString()) == 0)
                        {
                            UnityEngine.Debug.Log("zip上传成功");
                            // The toast depends on reachability: value 0 (NotReachable) shows
                            // Toast_ErrorReported, and any other value shows Toast_ErrorRetry.
                            if (0 == UnityEngine.Application.internetReachability)
                            {
                                ToastUtil.Info(I18NEx.Str(I18NCodes.Toast_ErrorReported));
                            }
                            else
                            {
                                ToastUtil.Info(I18NEx.Str(I18NCodes.Toast_ErrorRetry));
                            }
                        }
                        else
                        {
                            UnityEngine.Debug.LogError("ZipUploaded: " + unityWebRequest.error);
                            ToastUtil.Info(I18NEx.Str(I18NCodes.Toast_ErrorReportFailed));
                        }
                    }
                    catch (Exception)
                    {
                        UnityEngine.Debug.LogError("ZipUploadErrors:" + unityWebRequest.error);
                    }
                }
            }

            return ezvizObject;
        }

        /// <summary>
        /// Copies every .txt file under persistentDataPath/RuntimeLogs into the archive under
        /// RuntimeLogs/&lt;new uuid&gt;/, then awaits each task in pf.fsTasks. Other files still
        /// get an entry, but it stays empty and only a warning is logged. A missing folder adds no
        /// entries.
        /// </summary>
        private async FSTask InitZipEntry(ZipArchive zipFile)
        {
            var pf = playerLogManager;

            var directory = "RuntimeLogs";
            var entryDirectory = directory + "/" + StringUtil.GenUUID();
            var ioDirectory = IOUtil.AppendPath(Application.persistentDataPath, directory);

            //截图合成
            if (Directory.Exists(ioDirectory))
            {
                foreach (var file in Directory.GetFiles(ioDirectory))
                {
                    var shotFile = zipFile.CreateEntry(entryDirectory + "/" + Path.GetFileName(file)).Open();
                    // using var disposes the writer at the end of each pass. The explicit Close
                    // below has already closed the entry stream by then, so the next CreateEntry
                    // can open.
                    using var streamWriter = new StreamWriter(shotFile, System.Text.Encoding.UTF8);
                    if (file.EndsWith(".txt"))
                    {
                        // The whole custom log is read into memory before it is written, which is
                        // why its length can be logged first.
                        var customLog = await GetCustomLog(file);

                        UnityEngine.Debug.Log("txt大小：" + customLog.Length);
                        streamWriter.Write(customLog);
                    }
                    else
                    {
                        Debug.LogWarning("file: " + shotFile);
                    }

                    streamWriter.Flush();
                    streamWriter.Close();
                }
            }

            // ToArray takes a snapshot, so tasks added to pf.fsTasks while these are awaited are
            // not waited for.
            foreach (var task in pf.fsTasks.ToArray())
            {
                await task;
            }

            return;

        }

        /// <summary>
        /// Wraps DoUploadLog with isAutoUploading, so Update does not start another upload in the
        /// meantime. The returned object name is only logged.
        /// </summary>
        public async FSTask PlayerNeedUpload()
        {
            isAutoUploading = true;
            var videoUrl = await DoUploadLog(false);
            UnityEngine.Debug.Log("上传地址" + videoUrl);
            isAutoUploading = false;
            await FSTask.CompletedTask;
        }

        #endregion

        #region 广告投放

        /// <summary>
        /// Loads the ad campaign config at most once a minute. It sets the four IsShow flags on
        /// playerInfo, fetches the four poster images into slots 0 to 3, and refreshes the game
        /// item. A disabled campaign hides all four features whatever the per-feature flags say.
        /// </summary>
        public async FSTask RequestAdCampaignConfig()
        {
            // The timestamp is stored before the request is sent, so a failed request also blocks
            // any new attempt for a minute unless ResetAdCampaign clears it.
            if ((Ticks.Now - _lastRequestAdCampaignTime) < 1 * TimeSpan.TicksPerMinute)
                return;
            _lastRequestAdCampaignTime = Ticks.Now;

            UnityWebRequest request = UnityWebRequest.Get(GlobalSettings.AdCampaignUrl);
            await request.SendWebRequest();

            // Only request.error decides success. The body is then parsed by LitJson into
            // AdCampaignResult.
            if (request.error == null)
            {
                UnityEngine.Debug.Log(request.downloadHandler.text);

                var adCampaignResult = JsonMapper.ToObject<AdCampaignResult>(request.downloadHandler.text);
                if (adCampaignResult == null)
                {
                    UnityEngine.Debug.Log("adCampaignResult is null");
                }
                else
                {

                    APP.playerInfo.CurrentAdCampaignId = adCampaignResult.adCampaignId;

                    if (adCampaignResult.adCampaignEnable == 0)
                    {
                        APP.playerInfo.IsShowTeachingPlan = false;
                        APP.playerInfo.IsShowProductTest = false;
                        APP.playerInfo.IsShowSelfLearningCourse = false;
                        APP.playerInfo.IsShowCampCourse = false;
                    }
                    else
                    {
                        // Each funNEnable shows its feature only when it is exactly 1. For
                        // example, a value of 2 hides the feature just as 0 does.
                        APP.playerInfo.IsShowTeachingPlan = adCampaignResult.fun1Enable == 1 ? true : false;
                        APP.playerInfo.IsShowProductTest = adCampaignResult.fun2Enable == 1 ? true : false;
                        APP.playerInfo.IsShowSelfLearningCourse = adCampaignResult.fun3Enable == 1 ? true : false;
                        APP.playerInfo.IsShowCampCourse = adCampaignResult.fun4Enable == 1 ? true : false;
                    }

                    // queue multiple requests of poster image
                    try
                    {
                        // Each poster is fetched in its own try, one after another, so a failed
                        // fetch is logged and the remaining posters still load.
                        var imageTask = EasyRequestImage(adCampaignResult.fun1PosterImageUrl);
                        await imageTask;
                        // TryAdd keeps an image already stored for a slot, so a later call does
                        // not replace posters loaded earlier.
                        adCampaignPosterImages.TryAdd(0, imageTask.Result);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }

                    try
                    {
                        var imageTask = EasyRequestImage(adCampaignResult.fun2PosterImageUrl);
                        await imageTask;
                        adCampaignPosterImages.TryAdd(1, imageTask.Result);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }

                    try
                    {
                        var imageTask = EasyRequestImage(adCampaignResult.fun3PosterImageUrl);
                        await imageTask;
                        adCampaignPosterImages.TryAdd(2, imageTask.Result);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }

                    try
                    {
                        var imageTask = EasyRequestImage(adCampaignResult.fun4PosterImageUrl);
                        await imageTask;
                        adCampaignPosterImages.TryAdd(3, imageTask.Result);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }

                    RefreshAdCampaignGameItem();
                }

                Debug.Log("RequestAdCampaignConfig 请求成功");
            }
            else
            {
                Debug.Log("Error: " + request.error);
            }
        }
        public void ResetAdCampaign()
        {
            // Zeroing the timestamp lets the next RequestAdCampaignConfig call pass the one-minute
            // check.
            _lastRequestAdCampaignTime = 0;
        }

        #endregion

        #region 实时心跳自动上传（test1 A/B）

        /// <summary>
        /// 开始系统级无条件定时上报（test1 = A/B 实验）
        /// 不依赖任何 Scratch VM 脚本状态，每 60s 调用一次 TrackDeviceReport
        /// </summary>
        public void StartDeviceReport()
        {
            // Outside the DeviceReport test group, nothing is started: no probe thread and no
            // update handler.
            if (!IsAbTestHit(EABTestBatchType.DeviceReport)) return;

            // 第一次上报立即发，后续每 60s 一次
            _lastDeviceReportTime = -60f;
            // 心跳首次也立即触发一次重量级单例探针，随后按设备间隔刷新
            _lastHeavyProbeTime = -HeavyProbeInterval;

            EnsureHeavyProbeThreadRunning();

            // Unsubscribing first keeps a single handler when StartDeviceReport is called again.
            AppModule.onUpdate -= OnDeviceReportUpdate;
            AppModule.onUpdate += OnDeviceReportUpdate;
        }

        /// <summary>
        /// Stops the heartbeat and clears the running flag. The probe thread notices at its next
        /// wake-up, within about a second, and leaves its loop.
        /// </summary>
        public void StopDeviceReport()
        {
            AppModule.onUpdate -= OnDeviceReportUpdate;
            _heavyProbeLoopRunning = false;
        }

        /// <summary>
        /// Low-memory devices probe every 300 s, and others use uploadDuration.
        /// </summary>
        private static float HeavyProbeInterval => DeviceInfo.LowMemoryDevice ? 300f : uploadDuration;

        /// <summary>
        /// Starts the probe thread only when none is alive. The thread is a background thread, so
        /// it does not keep the process running at exit.
        /// </summary>
        private static void EnsureHeavyProbeThreadRunning()
        {
            if (_heavyProbeThread != null && _heavyProbeThread.IsAlive) return;
            _heavyProbeLoopRunning = true;
            _heavyProbeThread = new Thread(HeavyProbeLoop)
            {
                IsBackground = true
            };
            _heavyProbeThread.Start();
        }

        /// <summary>
        /// Limits reports to one per 60 s of real time. Because _lastDeviceReportTime starts at
        /// -60, the first frame passes: at 5 s, 5 - (-60) = 65, which is not under 60.
        /// </summary>
        private void OnDeviceReportUpdate()
        {
            if (Time.realtimeSinceStartup - _lastDeviceReportTime < 60f) return;
            _lastDeviceReportTime = Time.realtimeSinceStartup;
            TrackDeviceReport();
        }

        /// <summary>
        /// 采集系统级快速字段 + 后台线程最近一次重量级探针缓存。
        /// 心跳线程不会阻塞在任何导致主线程停顿的 I/O 上。
        /// </summary>
        private void TrackDeviceReport()
        {
            try
            {
                // ---- 快速 / 主线程可读字段（每次心跳重新读）----
                var properties = BuildCommonTrackProperties(false);
                properties["cpu_usage"] = (int)HTAPMUtil.GetCpuUsagePercent();
                properties["app_memory_mb"] = (int)HTAPMUtil.GetAppMemoryUsage();
                // fps comes from the last frame only, and the 0.0001 s floor keeps the division
                // finite. For example, a deltaTime of 0.02 gives 50.
                properties["fps"] = (int)(1f / Mathf.Max(Time.deltaTime, 0.0001f));
                float batteryLevel = SystemInfo.batteryLevel;
                // batteryLevel runs from 0 to 1, or is negative when unknown. 0.734 becomes 73,
                // and an unknown level becomes -1.
                properties["battery_level"] = batteryLevel >= 0f ? Mathf.RoundToInt(batteryLevel * 100f) : -1;
                // A full battery is also reported as charging.
                properties["battery_charging"] = SystemInfo.batteryStatus == BatteryStatus.Charging || SystemInfo.batteryStatus == BatteryStatus.Full;
                properties["network_availability"] = Application.internetReachability.ToString();
                properties["location_enabled"] = UnityEngine.Input.location.isEnabledByUser;
                properties["bluetooth_keyboard_connected"] = BluetoothLEHardwareInterface.IsBluetoothKeyboardConnect();
                properties["audio_speaker_mode"] = GetAudioOutputDevice();
                properties["resource_version"] = VeryFS.Framework.Runtime.ResourceModule.AssetVersion;
                properties["is_in_live"] = isInLiveCourse;
                properties["user_id"] = UserId;

                // 重量级字段：从后台线程的最近缓存读，首次心跳尚未拿到探针结果时暂时缺失。
                RefreshHeavyPropsIfNeeded();
                // Cached heavy values are copied last, so they overwrite any fast field with the
                // same key.
                foreach (var kv in _cachedHeavyProps)
                {
                    properties[kv.Key] = kv.Value;
                }

                // The collected properties go to SensorsDataAPI as the u3d_device_report event.
                SensorsDataAPI.Track("u3d_device_report", properties);
            }
            catch (Exception e)
            {
                // Any failure is only logged, for example a Java call that throws. The next report
                // is still attempted 60 s later.
                HotLog.Error("[DeviceReport] Track failed: " + e.Message);
            }
        }

        /// <summary>
        /// 如果距离上次探针已超过间隔，则提交新请求。
        /// 这里不做任何阻塞 I/O；后台线程消费请求。
        /// </summary>
        private void RefreshHeavyPropsIfNeeded()
        {
            // Non-Android platforms never request probes, so their reports carry no heavy fields.
            if (!IsAndroid) return;

            // Like the heartbeat timer, _lastHeavyProbeTime starts at minus one interval, so the
            // first call passes.
            if (Time.realtimeSinceStartup - _lastHeavyProbeTime < HeavyProbeInterval) return;

            _lastHeavyProbeTime = Time.realtimeSinceStartup;
            // This flag is the only signal to the probe thread, which clears it before probing.
            _heavyProbeRequested = true;

            // 把当前缓存同步入 _cachedHeavyProps 让本次心跳也带上（首次心跳缓存为空是正常的）
            if (_cachedCpuTempValid)
            {
                _cachedHeavyProps["cpu_temp"] = _cachedCpuTemp;
                HotLog.Info($"[DeviceReport] cpu_temp written: {_cachedCpuTemp}°C");
            }

            HotLog.Info($"[DeviceReport] proxy cache: valid={_cachedProxyValid}, enabled={_cachedProxyEnabled}, host={_cachedProxyHost ?? "(null)"}");
            if (_cachedProxyValid)
            {
                _cachedHeavyProps["proxy_enabled"] = _cachedProxyEnabled;
                // proxy_host is removed when the proxy is off or the host is null, so an earlier
                // host does not stay in the report.
                if (_cachedProxyEnabled && _cachedProxyHost != null)
                    _cachedHeavyProps["proxy_host"] = _cachedProxyHost;
                else
                    _cachedHeavyProps.Remove("proxy_host");
            }

            // Wi-Fi signal is copied only once the thread has read it at least once.
            HotLog.Info($"[DeviceReport] wifi cache: valid={_cachedWifiValid}, rssi={_cachedWifiRssi}");
            if (_cachedWifiValid)
            {
                _cachedHeavyProps["wifi_signal_rssi"] = _cachedWifiRssi;
            }
        }

        /// <summary>
        /// 当前音频输出设备：Android 区分蓝牙 A2DP / 有线耳机 / 扬声器，其它平台取扬声器模式。
        /// </summary>
        private static string GetAudioOutputDevice()
        {
            if (IsAndroid)
            {
                try
                {
                    // using var releases each Java reference when the try block exits, on return
                    // or on exception.
                    using var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                    using var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                    using var audioManager = activity.Call<AndroidJavaObject>("getSystemService", "audio");
                    // Bluetooth is checked first, so a wired headset with A2DP also active reports
                    // BluetoothA2DP.
                    if (audioManager.Call<bool>("isBluetoothA2dpOn")) return "BluetoothA2DP";
                    if (audioManager.Call<bool>("isWiredHeadsetOn")) return "WiredHeadset";
                    return "Speaker";
                }
                catch (Exception e)
                {
                    HotLog.Warn("[DeviceReport] audio output probe failed: " + e.Message);
                    return "Unknown";
                }
            }

            // Other platforms report the name of Unity's AudioSpeakerMode value, such as Stereo.
            return AudioSettings.speakerMode.ToString();
        }

        /// <summary>
        /// 后台探针循环。
        ///
        /// 重量级调用全部集中在这里：
        ///   • File.ReadAllText（CPU 温度）
        ///   • AndroidJavaClass/getProperty（代理探测，多 JNI 转发）
        ///   • AndroidJavaClass/WifiInfo.getRssi（WiFi 信号，每次多次 JNI 转发）
        /// </summary>
        private static void HeavyProbeLoop()
        {
            // Unity 2019 的 AndroidJNI.AttachCurrentThread 是无参数形式
            AndroidJNI.AttachCurrentThread();
            // The thread is attached to the JVM before any Java call and detached in finally.
            UnityEngine.Debug.Log("[DeviceReport] HeavyProbeLoop started, JVM attached");
            try
            {
                while (_heavyProbeLoopRunning)
                {
                    // Each pass sleeps 1 s, so a request or a stop is seen within about a second.
                    Thread.Sleep(1000);
                    if (!_heavyProbeLoopRunning) break;
                    if (!_heavyProbeRequested) continue;

                    // The flag is cleared before probing, so a request raised during the probes
                    // triggers another pass.
                    _heavyProbeRequested = false;

                    // ---- CPU 温度 ----
                    // 不要 AppModule.onUpdate 上层做 ReadAllText；这里只在后台线程跑。
                    try
                    {
                        UnityEngine.Debug.Log("[DeviceReport] thermal thread: reading /sys/class/thermal/thermal_zone0/temp");
                        // The thermal file holds millidegrees Celsius, which is why the reading is
                        // divided by 1000. For example, 45000 becomes 45.0.
                        string raw = File.ReadAllText("/sys/class/thermal/thermal_zone0/temp").Trim();
                        UnityEngine.Debug.Log($"[DeviceReport] thermal thread: raw='{raw}'");
                        // A reading that is not an integer leaves the previous cached temperature
                        // and its valid flag unchanged.
                        if (int.TryParse(raw, out int milli))
                        {
                            _cachedCpuTemp = milli / 1000f;
                            _cachedCpuTempValid = true;
                            UnityEngine.Debug.Log($"[DeviceReport] thermal thread: parsed {milli} -> {_cachedCpuTemp}°C");
                        }
                    }
                    catch (Exception e)
                    {
                        UnityEngine.Debug.LogWarning($"[DeviceReport] thermal thread failed: {e.GetType().Name}: {e.Message}");
                    }

                    // ---- 代理 ----
                    // java.lang.System 是标准 Java 类，后台线程可直接调用。
                    try
                    {
                        using var systemClass = new AndroidJavaClass("java.lang.System");
                        string proxyHost = systemClass.CallStatic<string>("getProperty", "http.proxyHost");
                        string proxyPort = systemClass.CallStatic<string>("getProperty", "http.proxyPort");

                        // A null or empty proxyHost counts as no proxy. The port is only logged,
                        // never cached.
                        _cachedProxyEnabled = !string.IsNullOrEmpty(proxyHost);
                        _cachedProxyHost = proxyHost;
                        _cachedProxyValid = true;
                        UnityEngine.Debug.Log($"[DeviceReport] proxy thread ok: enabled={_cachedProxyEnabled}, host={proxyHost ?? "(null)"}, port={proxyPort ?? "(null)"}");
                    }
                    catch (Exception e)
                    {
                        UnityEngine.Debug.LogWarning($"[DeviceReport] proxy thread failed: {e.GetType().Name}: {e.Message}");
                    }

                    // ---- WiFi 信号 ----
                    try
                    {
                        UnityEngine.Debug.Log("[DeviceReport] wifi thread: begin");
                        using var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                        using var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                        using var wifiManager = activity.Call<AndroidJavaObject>("getSystemService", "wifi");
                        using var wifiInfo = wifiManager.Call<AndroidJavaObject>("getConnectionInfo");
                        // getRssi returns dBm, for example -55, and the value is cached as it is.
                        int rssi = wifiInfo.Call<int>("getRssi");
                        _cachedWifiRssi = rssi;
                        _cachedWifiValid = true;
                        UnityEngine.Debug.Log($"[DeviceReport] wifi thread ok: rssi={rssi}dBm");
                    }
                    catch (Exception e)
                    {
                        UnityEngine.Debug.LogWarning($"[DeviceReport] wifi thread failed: {e.GetType().Name}: {e.Message}");
                    }
                }
            }
            finally
            {
                // finally detaches the thread and clears the running flag even when the loop exits
                // by an exception.
                AndroidJNI.DetachCurrentThread();
                UnityEngine.Debug.Log("[DeviceReport] HeavyProbeLoop exited, JVM detached");
                _heavyProbeLoopRunning = false;
            }
        }

        #endregion

        #region 硬件功能

        // ─────────── 硬件本地缓存 ───────────
        public VeryFS.Framework.Utility.UserCacheUtil HardwareCache
        {
            get
            {
                // The cache is created lazily for the UserId of the first call and then kept. A
                // later UserId change does not rebuild it in this getter.
                if (_hardwareCache == null)
                {
                    _hardwareCache = new VeryFS.Framework.Utility.UserCacheUtil(UserId.ToString(), "Hardware");
                }

                return _hardwareCache;
            }
        }

        #region 1. 绑定硬件

        /// <summary>
        /// 扫码绑定 + 连接设备
        /// </summary>
        /// <param name="deviceName">设备名称（可为空）</param>
        /// <param name="macAddress">设备 MAC 地址</param>
        /// <returns>绑定是否成功</returns>
        public async FSTask<bool> BindDevice(string deviceName, string macAddress)
        {
            var bean = new BindDeviceBean
            {
                MacAddress = macAddress
            };

            byte[] responseBody = await requestHandler.ClassCenterPostBytes("/api/scratch/hardware/user/bind", bean);

            // A null body is handled as a failed bind, with the generic failure toast.
            if (responseBody == null)
            {
                Log.Warning("bindDevice failed");
                ToastUtil.Info(I18NEx.Str(I18NCodes.Scratch_Hardware_Device_Bind_Fail));
                return false;
            }

            var bindResponse = ParseBindResponse(responseBody);

            if (bindResponse.IsOk)
            {
                ToastUtil.Info(I18NEx.Str(I18NCodes.Scratch_Hardware_Device_Bind_Success));
                // 扫码绑定成功后自动重命名设备
                if (!string.IsNullOrEmpty(deviceName))
                {
                    // The rename needs the device's current BLE name. When none is known, the new
                    // name is passed as the old name too.
                    string originalName = GetScratchDeviceName(macAddress);
                    if (string.IsNullOrEmpty(originalName))
                    {
                        originalName = deviceName;
                    }

                    // A failed rename is only logged, and the bind still counts as successful.
                    var renameResult = await RenameBleDevice(macAddress, originalName, deviceName);
                    if (renameResult.IsOk)
                    {
                        // 重命名成功后更新本地缓存中的设备名称
                        HardwareOnlineInfo.SaveDeviceName(macAddress, deviceName);
                        Log.Debug($"Auto-renamed device {macAddress} to {deviceName}");
                    }
                    else
                    {
                        Log.Warning($"Auto-rename failed for {macAddress}: {renameResult.Message}");
                    }
                }

                // 扫码/换号绑定成功后，本地缓存的硬件列表和角色配置已绑定到旧 userId，
                // 必须清空并触发重新扫描+上传，以确保路由表与最新角色一致
                ClearAllHardwareDownloadCache();
                HardwareCache.SetBool(UserCacheKey.HARDWARE_SCAN_COMPLETED, false);
                UnityEngine.Debug.Log("[HARDWARE-DIAG] 绑定后清空扫描缓存，下次进页面将重新扫描");

                // 扫描并自动连接设备
                await GetHardwareOnlineStatus();
                return true;
            }
            else if (!string.IsNullOrEmpty(bindResponse.Message))
            {
                ToastUtil.Info(bindResponse.Message);
                return false;
            }
            else
            {
                Log.Warning($"bindDevice failed, err={HttpErrorCode.Describe(bindResponse.Code)}");
                ToastUtil.Info(I18NEx.Str(I18NCodes.Scratch_Hardware_Device_Bind_Fail));
                return false;
            }
        }

        #endregion

        #region 首次进入拉取下拉框配置

        /// <summary>
        /// 获取指定开发板当前在线设备，并合并为下拉框选项缓存
        /// </summary>
        public async FSTask FetchAndCacheOnlineDropdownOptions(string boardName)
        {
            // ✅ 换号加载中时，禁止请求，避免使用旧的 userId
            if (Status == AppStatus.LoadingUserInfo)
            {
                Log.Warning($"FetchAndCacheOnlineDropdownOptions 已跳过：换号加载中，暂不请求 board={boardName}");
                return;
            }

            try
            {
                if (string.IsNullOrEmpty(boardName))
                {
                    UnityEngine.Debug.LogWarning("[HARDWARE-DIAG] boardName 为空，取消接口7请求");
                    return;
                }

                // userId is read here, after the loading check, so the request carries the current
                // user.
                var param = new
                {
                    boardName = boardName,
                    userId = UserId,
                };
                UnityEngine.Debug.LogWarning($"[HARDWARE-DIAG] 请求接口7 /api/scratch/hardware/registry/mac boardName=[{boardName}] userId={UserId}");
                var json = await requestHandler.ClassCenterRequest("/api/scratch/hardware/registry/mac", "post", param);
                // A null reply makes this line throw. The catch below then only logs it.
                UnityEngine.Debug.LogWarning($"[HARDWARE-DIAG] 接口7响应 info={json["info"]?.ToJson() ?? "null"}");
                int status = HandlerUtil.HandleResultStatus(json);
                UnityEngine.Debug.LogWarning($"[HARDWARE-DIAG] 接口7 boardName={boardName} status={status}");
                if (status == 0)
                {
                    // Status 0 hands the reply to a HardwareDropdownWifiInfo for this board
                    // through HandlerUtil, and its contents are then logged.
                    var wifiInfo = new HardwareDropdownWifiInfo(boardName);
                    HandlerUtil.HandleRequestContent(json, wifiInfo);
                    LogDropdownDetail(boardName, wifiInfo);
                }
                else
                {
                    UnityEngine.Debug.LogWarning($"[HARDWARE-DIAG] 接口7 boardName={boardName} 返回非0状态");
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning($"[HARDWARE-DIAG] FetchAndCacheOnlineDropdownOptions 异常 board={boardName}: {e.Message}");
            }
        }

        /// <summary>
        /// 获取所有开发板的 WiFi 状态列表并合并为下拉框选项缓存
        /// </summary>
        public async FSTask FetchAllWifiBoardDropdownOptions()
        {
            // 换号加载中时，禁止请求，避免使用旧的 userId
            if (Status == AppStatus.LoadingUserInfo)
            {
                UnityEngine.Debug.LogWarning("[HARDWARE-DIAG] FetchAllWifiBoardDropdownOptions 已跳过：换号加载中");
                return;
            }

            try
            {
                var json = await requestHandler.ClassCenterRequest("/api/scratch/hardware/registry/mac", "post");

                // A missing info or status is read as "0" and treated as success.
                if (json != null && Convert.ToInt32(json["info"]?["status"]?.ToString() ?? "0") == 0)
                {
                    if (json.Keys.Contains("data"))
                    {
                        var dataJson = json["data"];
                        if (dataJson != null && dataJson.IsArray)
                        {
                            var wifiInfo = new AllBoardDropdownWifiInfo();
                            // The dropdown cache is cleared and marked loaded only when data is an
                            // array, so any other reply keeps the old cache.
                            IHardwareIDECache.ClearAllDropdownCache();
                            IHardwareIDECache.CachedIDEInfo = true;

                            foreach (JsonData item in dataJson)
                            {
                                var boardName = item["boardName"]?.ToString();

                                // Each array item is parsed into its own HardwareDropdownWifiInfo,
                                // keyed by the item's boardName.
                                var boardModel = new HardwareDropdownWifiInfo(boardName);
                                boardModel.HandleRequestContent(item);
                                wifiInfo.boardModels.Add(boardModel);
                                UnityEngine.Debug.Log($"[HARDWARE-DIAG] FetchAllWifiBoardDropdownOptions board={boardName} count={boardModel.Count}");
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning($"[HARDWARE-DIAG] FetchAllWifiBoardDropdownOptions 异常: {e.Message}");
            }
        }

        #endregion

        #region 2. 在线设备状态上报（后端缓存接口）

        /// <summary>
        /// Reloads HardwareOnlineInfos from the registry list. It is skipped while user info is
        /// loading or while AccessToken is empty. The list is replaced only when status is 0 and
        /// data is an array; any other reply keeps the previous list.
        /// </summary>
        public async FSTask GetHardwareOnlineStatus()
        {
            // ✅ 换号加载中时，禁止请求，避免使用旧的 userId
            if (Status == AppStatus.LoadingUserInfo)
            {
                Log.Warning("GetHardwareOnlineStatus 已跳过：换号加载中，暂不请求");
                return;
            }

            // 验证 token 是否可用：如果 token 为空说明 userId 已改变但 token 还没换
            if (string.IsNullOrEmpty(AccessToken))
            {
                Log.Warning($"GetHardwareOnlineStatus 已跳过：Token 为空（UserId={UserId} Params.UserId={Params?.UserId}），等待换号完成");
                return;
            }

            var json = await requestHandler.ClassCenterRequest(
                $"/api/scratch/hardware/registry/mac",
                "post"
            );

            if (json != null && Convert.ToInt32(json["info"]?["status"]?.ToString() ?? "0") == 0)
            {
                if (json.Keys.Contains("data"))
                {
                    var dataJson = json["data"];
                    if (dataJson != null && dataJson.IsArray)
                    {
                        // The list is cleared and refilled with no await in between, so no other
                        // code on this thread sees it half filled.
                        HardwareOnlineInfos.Clear();
                        foreach (JsonData item in dataJson)
                        {
                            var info = HardwareOnlineInfo.FromJson(item);
                            HardwareOnlineInfos.Add(info);
                        }

                        UnityEngine.Debug.Log($"[HARDWARE-DIAG] 接口7(旧) 返回 {HardwareOnlineInfos.Count} 条设备");
                        foreach (var info in HardwareOnlineInfos)
                        {
                            UnityEngine.Debug.Log($"  -> device={info.HardwareDevice} mac={info.MacAddress} role={info.AssciatedCharater} online={info.IsOnline}");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Linear search on the exact, case-sensitive MAC string. It returns the first match, or
        /// null.
        /// </summary>
        public IHardwareOnlineInfo GetHardwareInfoByMac(string macAddress)
        {
            foreach (var info in HardwareOnlineInfos)
            {
                if (info.MacAddress == macAddress)
                {
                    return info;
                }
            }

            return null;
        }

        #endregion

        #region 3. 下载代码到硬件

        /// <summary>
        /// 供脚本调用的代码下载函数，按 BLE/WiFi 路由分发。
        /// </summary>
        /// <param name="unitId">章节 ID，来自脚本 blockInstance.Unit_id</param>
        /// <param name="questionId">课件 ID，来自脚本 blockInstance.Question_id</param>
        /// <param name="macAddress">目标硬件 MAC，空字符串表示标准版/默认路由</param>
        /// <param name="pyCode">要下载的 Python 代码</param>
        /// <param name="callback">完成回调：参数 1=成功，-1=设备忙碌，-2=代码非法</param>
        public async FSTask<int> TryDownloadCodeToHardware(int unitId, int questionId,
            string macAddress, string pyCode, Action<int> callback)
        {
            // With an empty MAC, the device is looked up by the empty string. The route is then
            // chosen by which block list has an entry with Unit_id 0 and Question_id 0, checking
            // the BLE list first and then the Wi-Fi list. If neither matches, or no device is
            // found, nothing is sent and 0 is returned.
            if (string.IsNullOrEmpty(macAddress))
            {
                var info = GetHardwareInfoByMac(macAddress) as HardwareOnlineInfo;
                var bleBlockInfo = APP.hardwareModel.BleBlockInfos.Find(t => t.Unit_id == 0 && t.Question_id == 0);
                if (bleBlockInfo != null && info != null)
                {
                    // Downloads are spaced out. If the last one started less than 0.8 s ago, the
                    // code waits 900 ms. LastDownTime is then stamped before sending.
                    if (IBlockDownLoader.LastDownTime > 0 && (Ticks.Now - IBlockDownLoader.LastDownTime) < 0.8f * TimeSpan.TicksPerSecond)
                    {
                        await FSTask.Delay(900);
                    }

                    IBlockDownLoader.LastDownTime = Ticks.Now;

                    // 提交请求成功后，再往连续下载里面塞值！
                    ble_block_info info1 = new()
                    {
                        Strs = pyCode,
                        Mac = info.MacAddress,
                        Unit_id = unitId,
                        Task = FSTask.Create(),
                        Callback = callback,
                        Question_id = questionId,
                        QuestionModel = APP.uIModel.QuestionModel,
                    };
                    // The callback keeps the board's status code and completes the task, so the
                    // wait below resumes when the download reports back.
                    await IBlockDownLoader.DownLoadCode(info1.Strs, info1.Unit_id, info1.Question_id, info.MacAddress, (result, mCode) =>
                    {
                        // The callback stores the device code in info1.Code, passes result to the
                        // caller's callback, and then completes the task.
                        info1.Code = mCode;
                        info1.Callback?.Invoke(result);
                        info1.Task.SetResult();
                    });
                    await info1.Task;

                    // Device codes map as follows: 0 gives 1, 5004 or 5028 gives -1, and 5005
                    // gives -2. Any other code falls through to return 0.
                    if (info1.Code == 0)
                    {
                        return 1;
                    }
                    else if (info1.Code == 5004 || info1.Code == 5028)
                    {
                        return -1;
                    }
                    else if (info1.Code == 5005)
                    {
                        return -2;
                    }
                }
                else
                {
                    var blockInfo = APP.hardwareModel.BlockInfos.Find(t => t.Unit_id == 0 && t.Question_id == 0);
                    if (blockInfo != null && info != null)
                    {
                        if (IBlockDownLoader.LastDownTime > 0 && (Ticks.Now - IBlockDownLoader.LastDownTime) < 0.8f * TimeSpan.TicksPerSecond)
                        {
                            await FSTask.Delay(900);
                        }

                        IBlockDownLoader.LastDownTime = Ticks.Now;

                        // WIFI 版本的
                        var param = new
                        {
                            questionId = questionId,
                            macAddress = macAddress,
                            code = pyCode.Base64Encode(),
                            userId = UserId,
                            unitId = unitId,
                        };

                        Log.Info("请求体:" + JsonMapper.ToJson(param));

                        // The Wi-Fi route posts the Base64 of pyCode to the download endpoint.
                        // Status 5006 maps to -1 and 5005 to -2.
                        JsonData json = await requestHandler.ClassCenterRequest("/api/scratch/hardware/code/download", "post", param);

                        if (json == null)
                        {
                            // A null reply returns 0 without the rescan and retry below.
                            return 0;
                        }

                        Log.Info($"wifi下载 unitId={unitId} questionId={questionId} path=/api/scratch/hardware/code/download"
                            + $" code= {param.code}"
                            + $" res = {json.ToJson()}"


                        );

                        int errorCode = HandlerUtil.HandleResultStatus(json);
                        if (errorCode == 0)
                        {
                            return 1;
                        }
                        else if (errorCode == 5006)
                        {
                            return -1;
                        }
                        else if (errorCode == 5005)
                        {
                            return -2;
                        }

                        // 扫描
                        await GetHardwareOnlineStatus();
                        if (info == null)
                        {
                            return 0;
                        }
                        IBlockDownLoader.LastDownTime = Ticks.Now;

                        // WIFI 版本的
                        param = new
                        {
                            questionId = questionId,
                            macAddress = macAddress,
                            code = pyCode.Base64Encode(),
                            userId = UserId,
                            unitId = unitId,
                        };

                        Log.Info("请求体:" + JsonMapper.ToJson(param));

                        json = await requestHandler.ClassCenterRequest("/api/scratch/hardware/code/download", "post", param);

                        if (json == null)
                        {
                            return 0;
                        }

                        Log.Info($"wifi下载 unitId={unitId} questionId={questionId} path=/api/scratch/hardware/code/download"
                            + $" code= {param.code}"
                            + $" res = {json.ToJson()}"


                        );

                        errorCode = HandlerUtil.HandleResultStatus(json);
                        if (errorCode == 0)
                        {
                            return 1;
                        }
                        else if (errorCode == 5006)
                        {
                            return -1;
                        }
                        else if (errorCode == 5005)
                        {
                            return -2;
                        }

                    }
                }
            }
            else
            {
                // A non-empty MAC always takes the server route, with the same pacing and the same
                // status mapping as the Wi-Fi route, but without a retry.
                if (IBlockDownLoader.LastDownTime > 0 && (Ticks.Now - IBlockDownLoader.LastDownTime) < 0.8f * TimeSpan.TicksPerSecond)
                {
                    await FSTask.Delay(900);
                }

                IBlockDownLoader.LastDownTime = Ticks.Now;

                var param = new
                {
                    questionId = questionId,
                    macAddress = macAddress,
                    code = pyCode.Base64Encode(),
                    userId = UserId,
                    unitId = unitId,
                };

                JsonData json = await requestHandler.ClassCenterRequest(
                    "/api/scratch/hardware/code/download",
                    "post",
                    param
                );

                if (json == null)
                {
                    return 0;
                }

                // This log records only the code length, not the code itself.
                Log.Info(
                    $"DownloadCodeToHardware unitId={unitId} questionId={questionId} path=/api/scratch/hardware/code/download"
                    + $" codeSize={pyCode.Length}B"
                    + $" res = {json.ToJson()}"
                );

                int errorCode = HandlerUtil.HandleResultStatus(json);
                if (errorCode == 0)
                {
                    return 1;
                }
                else if (errorCode == 5006)
                {
                    return -1;
                }
                else if (errorCode == 5005)
                {
                    return -2;
                }
            }

            // Every path that does not return earlier ends here with 0. For example, status 5004
            // on the server route gives 0, while the BLE route maps 5004 to -1.
            return 0;
        }

        /// <summary>
        /// Returns data.status of download record codeId as an int. It returns 0 when the request
        /// fails, when the status is not 0, or when data is missing.
        /// </summary>
        public async FSTask<int> GetDownloadStatus(int codeId)
        {
            var param = new
            {
                codeId = codeId
            };

            JsonData json = await requestHandler.ClassCenterRequest("/api/scratch/hardware/code/download/status", "post", param);
            if (json == null)
            {
                return 0;
            }

            int errorCode = HandlerUtil.HandleResultStatus(json);
            if (errorCode == 0)
            {
                if (json.Keys.Contains("data"))
                {
                    // A missing data.status reads as "0". A value that is not numeric makes
                    // Convert throw.
                    return Convert.ToInt32(json["data"]?["status"]?.ToString() ?? "0");
                }
            }

            return 0;
        }


        /// <summary>
        /// 代码敏感字检测
        /// </summary>
        /// <param name="code">散装积木拼接后的python代码</param>
        /// <returns>true:通过 false:有敏感字</returns>
        public async FSTask<bool> HardwareSensitiveWordCheck(string code)
        {
            var param = new
            {
                code = code.Base64Encode(),
            };

            var result = await requestHandler.ClassCenterRequest("/api/scratch/hardware/code/sensitive", "post", param);

            if (result != null && result.Keys.Contains("info"))
            {
                var retCode = result["info"]["status"];
                Log.Info($"代码敏感字通过 {code}, {retCode}");
                // && binds tighter than ||, so a null status, an empty-string status or 0 passes.
                // Any other number fails, and text that is not numeric makes Convert throw.
                if (retCode == null || retCode.IsString && retCode.ToString() == "" || Convert.ToInt32(retCode.ToString()) == 0)
                {
                    return true;

                }
                else
                {
                    return false;
                }
            }

            // No reply, or a reply without info, counts as failing the check.
            return false;
        }

        #endregion

        #endregion

        /// <summary>
        /// 记录最近一次刷新请求发送时间（用于 UI 动画起始值）。
        /// </summary>
        public void SetLastLiveRequestTime(float t)
        {
            // This also moves the 60 s timer of UpdateLiveClasses, since both use
            // _lastRequestTime.
            _lastRequestTime = t;
        }

        #region 课程直播相关

        /// <summary>
        /// Sums the counts for every type. For example, entries {1: 2, 2: 3} give 5, and an empty
        /// dictionary gives 0.
        /// </summary>
        public int FutureLiveCount
        {
            get
            {
                int result = 0;
                foreach (var item in _futureLiveCounts)
                {
                    result = result + item.Value;
                }

                return result;
            }
        }

        public int TodayFutureLiveCount
        {
            get => _todayFutureCount;
        }

        public List<LiveClassInfo> ActiveLiveClasses
        {
            get => _activeLiveClasses;
        }
        public bool HasActiveLiveClass()
        {
            return _activeLiveClasses.Count > 0;
        }
        /// <summary>
        /// True when any active class has the given btype. An empty list gives false.
        /// </summary>
        public bool HasActiveLiveClass(eLiveType type)
        {
            foreach (var live in _activeLiveClasses)
            {
                if (live.btype == type) return true;
            }
            return false;
        }


        /// <summary>
        /// A type with no entry counts as 0 rather than throwing.
        /// </summary>
        public int GetFutureLiveCount(eLiveType type)
        {
            if (_futureLiveCounts.ContainsKey((int)type))
            {
                return _futureLiveCounts[(int)type];
            }
            else return 0;
        }
        /// <summary>
        /// Increments _session, empties all live state, and requests fresh data. Setting
        /// _lastRequestTime to now means UpdateLiveClasses waits a full 60 s before its first
        /// refresh.
        /// </summary>
        public void InitLiveClasses()
        {
            _session++;
            _activeLiveClasses.Clear();
            _futureLiveCounts.Clear();
            _todayFutureCount = 0;
            _lastRequestTime = Time.realtimeSinceStartup;
            GetLiveClassInfo();
        }
        /// <summary>
        /// 距上次请求超过 60 秒时刷新直播课程信息
        /// </summary>
        public void UpdateLiveClasses()
        {
            // The check needs strictly more than 60 s, so at exactly 60.0 nothing happens. The
            // unit live list is refreshed as well while in ClassCenter_Unit with a known learning
            // level.
            if (Time.realtimeSinceStartup - _lastRequestTime > 60)
            {
                _lastRequestTime = Time.realtimeSinceStartup;
                GetLiveClassInfo();
                if (Status == AppStatus.ClassCenter_Unit)
                {
                    var clevel = GetLearningLevel();
                    if (clevel != null)
                    {
                        RequestUnitLiveList(clevel.subjectId, clevel.courseCategoryId, clevel);
                    }
                }
            }
        }
        /// <summary>
        /// 直播课，type 1-直播中课程，2-未来课程
        /// </summary>
        public async FSTask<List<LiveClassInfo>> RequestLiveClassesByType(eLiveType type, LiveClassPageInfo liveClassPageInfo)
        {
            // One page of the given type is requested, using the page size and page number from
            // liveClassPageInfo.
            var param = new
            {
                page = liveClassPageInfo.current,
                pageSize = liveClassPageInfo.pageSize,
                type = (int)type,
            };

            var requestData = await requestHandler.ClassCenterRequest(
                "/api/scratch/live/homepage/live/info",
                "post", param);

            // Fetches one page of live info for a type. Active classes are sent to
            // HandlerUtil.handleMsg after the LiveFilter, and future classes are added per type
            // through AddFutureLive. onlineUsers yields a count of entries with isLeave true,
            // fired as FireOnlineUsers, and totalCount is fired as text. The returned list is
            // _activeLiveClasses, holding whatever the handlers stored, not a list built here.
            var filter = new LiveFilter(0, 0, 0, 0, this);
            if (requestData != null)
            {
                int status = HandlerUtil.HandleResultStatus(requestData);
                UnityEngine.Debug.LogWarning($"[ClassCourse.Diag] 接口14153 type={type} status={status}");
                // 解析 activeClasses/futureClasses/onlineUsers/totalCount
                if (requestData.Keys.Contains("data"))
                {
                    var dataJson = requestData["data"];
                    if (dataJson != null)
                    {
                        if (dataJson["activeClasses"] != null)
                        {
                            // The LiveFilter goes first in the list, so the handler sees it before
                            // the class entries.
                            var list = new List<IServerData>();
                            list.Add(filter);
                            foreach (JsonData item in dataJson["activeClasses"])
                            {
                                LiveClassInfo info = new LiveClassInfo();
                                info.FromJson(item);
                                UnityEngine.Debug.LogWarning($"[ClassCourse.Diag] 14153直播中 {info.Describe()}");
                                list.Add(info);
                            }
                            HandlerUtil.handleMsg(list);
                        }
                        if (dataJson["futureClasses"] != null)
                        {
                            foreach (JsonData item in dataJson["futureClasses"])
                            {
                                LiveClassInfo info = new LiveClassInfo();
                                info.FromJson(item);
                                UnityEngine.Debug.LogWarning($"[ClassCourse.Diag] 14153未来课 {info.Describe()}");
                                AddFutureLive(type, info);
                            }
                        }
                        if (dataJson["onlineUsers"] != null)
                        {
                            int count = 0;
                            foreach (JsonData item in dataJson["onlineUsers"])
                            {
                                if (item["isLeave"] != null)
                                {
                                    // The cast to bool throws if isLeave is present but not a JSON
                                    // boolean.
                                    if ((bool)item["isLeave"])
                                    {
                                        count++;
                                    }
                                }
                            }
                            Event.FireOut(ExpEvent.FireOnlineUsers, count);
                        }
                        if (dataJson["totalCount"] != null)
                        {
                            //总数量
                            Event.FireOut(ExpEvent.FireOnlineTotalCount, dataJson["totalCount"].ToString());
                        }
                    }
                }
            }
            else
            {
                UnityEngine.Debug.LogWarning($"[ClassCourse.Diag] 接口14153 type={type} requestData=null (请求失败)");
            }
            return _activeLiveClasses;
        }

        // 清空
        public void ClearRealTimeLiveData()
        {
            // Unlike InitLiveClasses, this leaves _todayFutureCount, _session and the request
            // timer unchanged.
            _activeLiveClasses.Clear();
            _futureLiveCounts.Clear();
        }

        #endregion

    }
}
