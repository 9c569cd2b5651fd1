/*
 * Uploads byte arrays to object storage and posts template and material requests to einstein-logic
 * endpoints under strHost. UploadToOss picks one route from the AppDefines flags, and
 * TryUploadToOss runs a single callback-based OssHelper upload, to Aliyun when UseAliyun is set
 * and to Tencent otherwise. The upload waits by polling a flag that the completion callback sets,
 * then reports the outcome to the course proxy's learning tracker through the caller's props
 * dictionary. The request methods build a JSON body, await HttpRequest and pass the reply to
 * CommonResultHandler without returning it.
 */
using System;
using System.Collections.Generic;
using LitJson;
using Newtonsoft.Json;
using Scripts.Application;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using System.Runtime.InteropServices;
using UnityEngine.Networking;
using System.Security.Cryptography;
using VeryFS.Framework;
using VeryFS.Framework.Runtime;
using Hetu;
using UnityEngine.SceneManagement;
using VeryFS.Utilities.Async;
using VeryFS.Framework.App;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using Object = UnityEngine.Object;
using System.IO;
using VeryFS.Utilities;
using Scripts.Hotfix.Proxies;
using VeryFS.Framework.Utility;

namespace Scripts.Hotfix
{
    public partial class WebAPI
    {
        /// <summary>
        /// Posts the caller's body unchanged, then reports the elapsed time in milliseconds to
        /// RecordDelay if it has a subscriber; for example, a Time.time gap of 0.25 seconds is
        /// reported as 250.
        /// </summary>
        private async FSTask CheckSb2GcSwitchV3(JsonData body)
        {
            string preUrl = strHost + "/einstein-logic/v2/material/package";
            float recordTime = Time.time;
            var retData = await HttpRequest.Instance
                .SendRequest(preUrl, body, "POST", false, "application/json", false);
            CommonResultHandler(retData, "", false);
            RecordDelay?.Invoke((long)((Time.time - recordTime) * 1000));
        }

        /// <summary>
        /// The old-SDK flag takes precedence over the new-upload flag. Progress and fail callbacks
        /// reach only the last route: the .sb3 server route passes nulls and the SDK route drops
        /// them. Because both log lines read uploadData.Length, a null array throws before any
        /// route runs.
        /// </summary>
        public async FSTask<string> UploadToOss(long userId, byte[] uploadData, string fileExt, Action<string> progressCallback = null, Action<string> failCallback = null, string destDir = "", string fileName = "", MultiCdnUpload.SceneId sceneId = MultiCdnUpload.SceneId.Course)
        {
            if (AppDefines.isOldSDKUpload)
            {
                Debug.Log($"UploadToOss Use OldSDKUpload-userId={userId}, fileExt={fileExt},bytesLength={uploadData.Length}");
                return await UploadToOssBySDK(userId, uploadData, fileExt, destDir, fileName, sceneId);
            }
            Debug.Log($"UploadToOss Use UnityWebRequest-userId={userId}, fileExt={fileExt},bytesLength={uploadData.Length}");
            // The extension match is exact and case-sensitive, so ".SB3" takes the regular OssAPI
            // route.
            if (AppDefines.isNewUpload && fileExt == ".sb3")
            {
                return await OssAPI.Instance.UploadToServer(userId, uploadData, fileExt, null, null, destDir,
                    fileName);
            }
            return await OssAPI.Instance.UploadToOss(userId, uploadData, fileExt, progressCallback, failCallback,
                destDir, fileName, sceneId);
        }

        /// <summary>
        /// Returns the uploaded URL, or null on any failure, because the catch block swallows every
        /// exception. It writes tracking fields into the caller's props, and a startTime entry,
        /// when present, is unboxed as a long.
        /// </summary>
        async FSTask<string> TryUploadToOss(long userId, byte[] uploadData, string uploadDir, string fileName,
            short step, Dictionary<string, object> props, string ossBucketName, string ossEndPoint, string ossUrl,
            OssAliYun aliYun = null)
        {
            try
            {
                if (UseAliyun)
                {
                    // This URL is used only to read its host for the cur_domain tracking field;
                    // bucket "b" with endpoint "e.com" gives "b.e.com". A malformed value makes
                    // the Uri constructor throw, which lands in the catch block.
                    var url = "http://" + ossBucketName + "." + ossEndPoint + "/" + uploadDir + fileName;
                    Uri uri = new Uri(url);
                    props["cur_domain"] = uri.Host;
                    OssAliYun aliUp = aliYun;
                    // With no credentials from the caller, a token is fetched for "sb2-bucket".
                    if (aliUp == null)
                    {
                        var refresh = await OssAPI.Instance.aliUnityProxy.GetOSSToken(userId, "sb2-bucket");
                        aliUp = refresh.aliyun;
                    }

                    if (aliUp != null)
                    {
                        string uploadUrl = null;
                        // A token that carries an error message ends the attempt with null and
                        // sends no tracking event.
                        if (!string.IsNullOrEmpty(aliUp.errmsg))
                        {
                            return null;
                        }

                        // The callback sets finish and uploadUrl, and the polling loop below reads
                        // them.
                        bool finish = false;
                        OssHelper.AsyncUploadToOSS(uploadDir + "/", fileName, uploadData, aliUp.accessKeyId,
                            aliUp.accessKeySecret, aliUp.securityToken,
                            (url) =>
                            {
                                uploadUrl = url;
                                finish = true;
                            }, -1, TimeUtil.GetTimestampSecond(), ossBucketName, ossEndPoint, ossUrl);
                        int retryCount = 0;
                        // 600 checks at 100 ms give a budget of about 60 seconds, which is why a
                        // timeout records totalDurationTime as 60000. A callback that arrives
                        // after the method returns has no effect on the result.
                        while (!finish && retryCount < 600)
                        {
                            retryCount++;
                            await FSTask.Delay(100);
                        }


                        if (retryCount >= 600 && finish == false)
                        {
                            if (fileName.EndsWith(".sb3")) //仅作品才报送错误
                            {
                                // Timeout is code 4002 on the Aliyun path and 4004 on the Tencent
                                // path.
                                props["totalDurationTime"] = 60000;
                                (VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy).LearningProxy
                                    .TrackUploadFile(4002,
                                        $"upload timeout with file length {uploadData.Length}", props);
                            }

                            return null;
                        }

                        // Elapsed milliseconds since the caller's startTime; for example, a start
                        // at 1000 and a finish at 4500 records 3500.
                        if (props.ContainsKey("startTime"))
                            props["totalDurationTime"] =
                                TimeUtil.GetTimestampMillisecond() - (long)props["startTime"];
                        // The callback signals failure with an "error_" prefix. Here it is tracked
                        // as 4001 and returns null without the final-result event, whereas the
                        // Tencent path below still sends 4010.
                        if (!string.IsNullOrWhiteSpace(uploadUrl) && uploadUrl.StartsWith("error_"))
                        {
                            (VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy).LearningProxy
                                .TrackUploadFile(4001, $"{uploadUrl} with file length {uploadData.Length}",
                                    props);
                            return null;
                        }

                        // Success is tracked as 4010, with the URL and the final-result step.
                        props["current_url"] = uploadUrl;
                        props["step"] = "final-result";
                        (VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy).LearningProxy
                            .TrackUploadFile(4010, "", props);
                        return uploadUrl;
                    }

                    return null;
                }
                else
                {
                    bool finish = false;
                    string uploadUrl = null;
                    Scripts.Application.TencentCloudUploadHelper.TencentConfig tencentCfg = null;
                    // The Tencent config reuses the key id and secret carried by the aliYun
                    // object. Without that object, tencentCfg stays null and is passed to the
                    // helper as null.
                    if (aliYun != null)
                    {
                        tencentCfg = new Scripts.Application.TencentCloudUploadHelper.TencentConfig();
                        tencentCfg.ossBucketName = ossBucketName;
                        tencentCfg.ossEndPoint = ossEndPoint;
                        tencentCfg.ossUrl = ossUrl;
                        tencentCfg.secretKey = aliYun.accessKeySecret;
                        tencentCfg.secretId = aliYun.accessKeyId;
                    }

                    var url = "http://" + ossBucketName + "." + ossEndPoint + "/" + uploadDir + fileName;
                    Uri uri = new Uri(url);
                    props["cur_domain"] = uri.Host;
                    // Step 2 gives "retry-2TxOSSSDK". Unless a timeout returns first, the label is
                    // later overwritten with "final-result".
                    props["step"] = $"retry-{step.ToString()}TxOSSSDK";
                    OssHelper.AsyncUploadToTencentOSS(uploadDir + "/", fileName, uploadData,
                        (url) =>
                        {
                            uploadUrl = url;
                            finish = true;
                        }, TimeUtil.ServerTimeDistance, tencentCfg);
                    int retryCount = 0;
                    while (!finish && retryCount < 600)
                    {
                        retryCount++;
                        await FSTask.Delay(100);
                    }


                    if (retryCount >= 600 && finish == false)
                    {
                        if (fileName.EndsWith(".sb3")) //仅作品才报送错误
                        {
                            props["totalDurationTime"] = 60000;
                            (VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy).LearningProxy
                                .TrackUploadFile(4004,
                                    $"upload timeout with file length {uploadData.Length}", props);
                        }

                        return null;
                    }

                    if (props.ContainsKey("startTime"))
                        props["totalDurationTime"] = TimeUtil.GetTimestampMillisecond() - (long)props["startTime"];
                    if (!string.IsNullOrWhiteSpace(uploadUrl) && uploadUrl.StartsWith("error_"))
                    {
                        (VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy).LearningProxy
                            .TrackUploadFile(4003, $"{uploadUrl} with file length {uploadData.Length}", props);
                        // An error URL is tracked as 4003 and then cleared, so the 4010 event
                        // below records a null current_url and the method returns null.
                        uploadUrl = null;
                    }

                    props["current_url"] = uploadUrl;
                    props["step"] = "final-result";
                    (VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy).LearningProxy
                        .TrackUploadFile(4010, "", props);
                    return uploadUrl;
                }
            }
            catch (Exception e)
            {
                // The code, 4001 or 4003, is chosen by reading UseAliyun again when the exception
                // is caught.
                if (props.ContainsKey("startTime"))
                    props["totalDurationTime"] = TimeUtil.GetTimestampMillisecond() - (long)props["startTime"];
                if (UseAliyun)
                {
                    (VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy).LearningProxy
                        .TrackUploadFile(4001, e.Message, props);
                }
                else
                {
                    (VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy).LearningProxy
                        .TrackUploadFile(4003, e.Message, props);
                }

                Log.Error("in upload to oss has unknown e " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// The response is only passed to CommonResultHandler, and nothing is returned to the
        /// caller. A null id array throws in the foreach.
        /// </summary>
        public async FSTask RequestTemplateByIdsOne(long userId, int subjectId, int[] courseCategaryIds)
        {
            string strUrl = strHost + "/einstein-logic/v1/listTemplate";
            JsonData jsonData = new JsonData();
            jsonData["userId"] = userId;
            jsonData["subjectId"] = subjectId;
            JsonData categoryArr = new JsonData();
            // The array type is set explicitly so that an empty id list still serializes as a JSON
            // array.
            categoryArr.SetJsonType(JsonType.Array);
            foreach (var id in courseCategaryIds)
            {
                categoryArr.Add(id);
            }

            jsonData["courseCategoryId"] = categoryArr;
            var data = HttpRequest.Instance.SendRequest(strUrl, jsonData, "POST", false, "application/json", true);

            var result = await data;
            CommonResultHandler(result, "", false);
        }

        /// <summary>
        /// Each filter key is added only when its argument is non-null, so a null filter omits the
        /// key from the body.
        /// </summary>
        public async FSTask GetTemplate(long userId, int subjectId, int templateId, JsonData filterContentTypes,
            JsonData filterUnitShowTypes)
        {
            string strUrl = strHost + "/einstein-logic/v1/getTemplate";
            JsonData jsonData = new JsonData();
            jsonData["userId"] = userId;
            jsonData["subjectId"] = subjectId;
            jsonData["templateId"] = templateId;
            if (filterContentTypes != null)
            {
                jsonData["filterContentTypes"] = filterContentTypes;
            }

            if (filterUnitShowTypes != null)
            {
                jsonData["filterUnitShowTypes"] = filterUnitShowTypes;
            }

            // Only this request is awaited with ConfigureAwait(false), so the handler may run
            // without resuming on the original context.
            var data = HttpRequest.Instance.SendRequest(strUrl, jsonData, "POST", false, "application/json", true)
                .ConfigureAwait(false);
            var result = await data;
            CommonResultHandler(result, "", false);
        }
    }
}
