/*
 * Uploads byte arrays to object-storage buckets and hands back the resulting public URL.
 * OssHelper's static methods either drive the Aliyun OSS SDK client directly (a blocking PutObject
 * or BeginPutObject/EndPutObject callbacks) or delegate to TencentCloudUploadHelper or OssAPI, and
 * build the URL by joining a base URL, directory and file name. OssProxy_Aliyun_UnityWebRequest
 * takes a different path: it caches a temporary credential per bucket fetched through WebAPI,
 * signs a PUT itself with HMAC-SHA1, then polls a UnityWebRequest every 100 ms, reporting
 * progress, stalls and results to callbacks and LearningProxy.TrackUploadFile. Most failures come
 * back as null, an empty string or an "error_"-prefixed message instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Aliyun.OSS;
using Aliyun.OSS.Common;
using BestHTTP;
using LitJson;
using Scripts.Application;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using PutObjectRequest = Aliyun.OSS.PutObjectRequest;

namespace Scripts.Hotfix
{
    public partial class OssHelper
    {
        public const string OSS_ENDPOINT = "oss-accelerate.aliyuncs.com";
        public const string SB2_BUCKET_NAME = "project-uploads";
        /// <summary>
        /// Base for BuildUploadUrl; UploadToOSS and the static AsyncUploadToOSSEx write the same
        /// host as a literal, so changing this constant alone does not change their URLs.
        /// </summary>
        public const string OSS_URL = "https://uploads.example";
        
        //以上留着兼容老代码，这儿新增部分数据上传用，对经费严格控制，所以把地址放在中国，请勿轻易改变
        public const string ASR_BUCKET_NAME = "speech-clips";
        public const string ASR_OSS_ENDPOINT = "oss-cn-beijing-internal.aliyuncs.com";
        public const string ASR_OSS_URL = "https://speech-clips.example";

        /// <summary>
        /// Blocking upload into SB2_BUCKET_NAME under the key directory + fileName, so directory
        /// needs its own trailing '/'. For example, "a/b/" and "x.png" give key "a/b/x.png" and a
        /// URL ending in "/a/b/x.png". Empty or null data returns null before any client is
        /// created. Otherwise the method returns the URL, or null if any exception occurs.
        /// </summary>
        public static string UploadToOSS(string directory, string fileName, byte[] data, string accessKeyId, string accessKeySecret, string securityToken)
        {
            if (data == null || data.Length == 0) return null; // 没有传文件

            var ossClient = new OssClient(HttpsEndpoint(OSS_ENDPOINT), accessKeyId, accessKeySecret, securityToken);

            MemoryStream content = new MemoryStream(data);

            try
            {
                if (ossClient == null)
                {
                    Log.Error("ossClient == null");
                }

                if (content == null)
                {
                    Log.Error("content == null");
                }

                Log.Info($"filename: {fileName}");


                try
                {
                    // The inner catch logs and rethrows, so the outer handlers log the same
                    // failure again and turn it into null.
                    ossClient.PutObject(SB2_BUCKET_NAME, directory + fileName, content);
                }
                catch (Exception e)
                {
                    Log.Error("Exception: " + e);
                    throw;
                }

                // 如果这个桶是私有桶（默认即为私有桶），则访问存储空间内的文件时必须先添加身份验证签名。
                // 如果这个桶是公共读桶，则访问存储空间内的文件时不用添加身份验证签名。
                var url = $"https://uploads.example/{directory}{fileName}";
                return url;
            }
            catch (OssException e)
            {
                // RequestId and HostId are included so a failed call can be traced on the storage
                // side.
                Log.Error(
                    $"Failed with error code: {e.ErrorCode}; Error info: {e.Message}. " +
                    $"\nRequestID:{e.RequestId}\tHostID:{e.HostId}"
                );
                return null;
            }
            catch (Exception e)
            {
                Log.Error("Failed with error info: " + e.Message);
                return null;
            }
        }


        private static string HttpsEndpoint(string endpoint)
        {
            if (string.IsNullOrEmpty(endpoint)
                || endpoint.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                || endpoint.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                return endpoint;
            }
            return "https://" + endpoint.Trim();
        }

        /// <summary>
        /// Percent is computed in long integer arithmetic, so it truncates: 1000 of 3000 bytes
        /// gives 100000 / 3000 = 33.
        /// </summary>
        private static void streamProgressCallback(object sender, StreamTransferProgressArgs args)
        {
            Debug.LogErrorFormat("ProgressCallback - Progress: {0}%, TotalBytes:{1}, TransferredBytes:{2} ", (args.TransferredBytes * 100) / args.TotalBytes, args.TotalBytes, args.TransferredBytes);
        }

        /// <summary>
        /// Asynchronous variant of UploadToOSS for the same bucket, with a connection timeout in
        /// milliseconds and a time offset given to the client configuration. successCallback
        /// receives the URL on success and "error_" plus details if the transfer fails. It receives
        /// null for empty data or for a failure before the request starts.
        /// </summary>
        public static void AsyncUploadToOSSEx(string directory, string fileName, byte[] data, string accessKeyId, string accessKeySecret, string securityToken, Action<string> successCallback, Action<float> progressCallback, int timeout, long timeOffset)
        {
            // timeout 时间毫秒
            //用于传送文件,data为文件对应的数据
            try
            {
                if (data == null || data.Length == 0)
                {
                    successCallback(null);// 没有传文件
                    return;
                }

                var conf = new ClientConfiguration();
                conf.SetCustomEpochTicks(timeOffset);
                conf.ConnectionTimeout = timeout;
                var ossClient = new OssClient(HttpsEndpoint(OSS_ENDPOINT), accessKeyId, accessKeySecret, securityToken, conf);

                MemoryStream content = new MemoryStream(data);
                
                // Captured by the progress lambda so the OssException message in the completion
                // callback can say how far the upload got, as a fraction from 0 to 1.
                float progress = 0f;
                var state = "Notice user: put object finish";
                
                PutObjectRequest r =
                    new PutObjectRequest(SB2_BUCKET_NAME, directory + fileName, content);
                r.StreamTransferProgress += (object sender, StreamTransferProgressArgs args) =>
                {
                    // For example, 3 MB of 4 MB transferred reports 0.75. progressCallback is
                    // invoked without a null check, so callers must pass one.
                    progress = args.TransferredBytes / (float)args.TotalBytes;
                    progressCallback(progress);
                };
                // The completion lambda runs after this method has returned, so the outer
                // try/catch cannot see its errors. EndPutObject surfaces any transfer failure
                // there, which is why the lambda has its own handlers.
                ossClient.BeginPutObject(r, ar =>
                {        
                    try
                    {
                        ossClient.EndPutObject(ar);

                        if (successCallback != null)
                        {
                            // 如果这个桶是私有桶（默认即为私有桶），则访问存储空间内的文件时必须先添加身份验证签名。
                            // 如果这个桶是公共读桶，则访问存储空间内的文件时不用添加身份验证签名。
                            var url = $"https://uploads.example/{directory}{fileName}";
                            successCallback(url);
                        }
                    }
                    catch (OssException e)
                    {
                        var error = string.Format(
                        "code: {0}; Error info: {1}. \nRequestID:{2}\tHostID:{3}\tUploadProgress:{4}",
                            e.ErrorCode, e.Message, e.RequestId, e.HostId, progress);
                        
                        // The "error_" prefix is how the caller tells a failure from a URL, since
                        // both go through the one callback.
                        successCallback("error_" + error);
                    }
                    catch (Exception e)
                    {
                        Debug.LogErrorFormat("Failed with error info: {0}", e.Message);
                        successCallback("error_" + e.Message);
                    }
                },state);

            }
            catch (OssException e)
            {
                Debug.LogErrorFormat("Failed with error code: {0}; Error info: {1}. \nRequestID:{2}\tHostID:{3}",
                    e.ErrorCode, e.Message, e.RequestId, e.HostId);
                // The outer handlers only catch errors raised while configuring the client or
                // starting the request.
                successCallback(null);
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("Failed with error info: {0}", e.Message);
                successCallback(null);
            }
        }

        /// <summary>
        /// Same flow as AsyncUploadToOSSEx but without progress reporting, and bucket, endpoint and
        /// URL base come from the caller. The URL is ossUrl + "/" + directory + fileName, so ossUrl
        /// should have no trailing slash. For example, base "B", directory "d/" and file "f" give
        /// "B/d/f". Every exception in the completion lambda becomes "error_" plus its message.
        /// </summary>
        public static void AsyncUploadToOSS(string directory, string fileName, byte[] data, string accessKeyId, string accessKeySecret, string securityToken, Action<string> successCallback, int timeout, long timeOffset, string ossBucketName, string ossEndPoint, string ossUrl)
        {
            // timeout 时间毫秒
            //用于传送文件,data为文件对应的数据
            try
            {
                if (data == null || data.Length == 0)
                {
                    successCallback(null);// 没有传文件
                    return;
                }

                var conf = new ClientConfiguration();
                conf.SetCustomEpochTicks(timeOffset);
                conf.ConnectionTimeout = timeout;
                var ossClient = new OssClient(HttpsEndpoint(ossEndPoint), accessKeyId, accessKeySecret, securityToken, conf);

                MemoryStream content = new MemoryStream(data);

        
                var state = "Notice user: put object finish";
                ossClient.BeginPutObject(ossBucketName, directory + fileName, content, ar =>
                {
                     
                    try
                    {
                        ossClient.EndPutObject(ar);

                        if (successCallback != null)
                        {
                            // 如果这个桶是私有桶（默认即为私有桶），则访问存储空间内的文件时必须先添加身份验证签名。
                            // 如果这个桶是公共读桶，则访问存储空间内的文件时不用添加身份验证签名。
                            var url = $"{ossUrl}/{directory}{fileName}";
                            successCallback(url);
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogErrorFormat("Failed with error info: {0}", e.Message);
                        successCallback("error_" + e.Message);
                    }
                }, state);

            }
            catch (OssException e)
            {
                Debug.LogErrorFormat("Failed with error code: {0}; Error info: {1}. \nRequestID:{2}\tHostID:{3}",
                    e.ErrorCode, e.Message, e.RequestId, e.HostId);
                successCallback(null);
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("Failed with error info: {0}", e.Message);
                successCallback(null);
            }
        }

        public static void AsyncUploadToOSSMultiPart(string directory, string fileName, byte[] data, string accessKeyId, string accessKeySecret, string securityToken, Action<string> successCallback, int timeout)
        {
        }
        
        /// <summary>
        /// Only checks for empty data, then forwards the key directory + fileName to
        /// TencentCloudUploadHelper.UploadToTencentOSS, which reports through successCallback. Only
        /// exceptions thrown synchronously by that call are caught here, and they are reported as
        /// null.
        /// </summary>
        public static void AsyncUploadToTencentOSS(string directory, string fileName, byte[] data, Action<string> successCallback, long serverTimeDistance, TencentCloudUploadHelper.TencentConfig tencentConfig)
        {
            try
            {
                if (data == null || data.Length == 0)
                {
                    successCallback(null);// 没有传文件
                    return;
                }
                TencentCloudUploadHelper.UploadToTencentOSS(directory + fileName, data, successCallback, serverTimeDistance, tencentConfig);

            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("AsyncUploadToTencentOSS Failed with error info: {0}", e.Message);
                successCallback(null);
            }
        }

        public static string LastOssURL = "";

        /// <summary>
        /// A destDir starting with "/" is prefixed with GlobalDefine.HTPlatform (keeping its
        /// slash), and a trailing '/' is ensured. With platform P, "/proj" and "a" + ".zip", the
        /// result is OSS_URL + "/P/proj/a.zip". extFile must carry its own dot, and destDir must
        /// not be null.
        /// </summary>
        public static string BuildUploadUrl(string destDir, string fileName, string extFile)
        {
            string s= destDir.StartsWith("/") ? GlobalDefine.HTPlatform + destDir : destDir;
            if (!s.EndsWith('/'))
            {
                s += "/";
            }
            return OSS_URL + "/" + s + fileName + extFile;
        }

        /// <summary>
        /// Uploads a student's project under destDir with the given name and extension, for the
        /// signed-in user: the archive (the zipped files) as a ".zip", else the edited data itself
        /// (a ".cpp" is read back as its text). Returns the uploaded URL, or an empty string when
        /// the upload fails. The other parts (blocks, picture, json) are not uploaded here.
        /// </summary>
        public static async FSTask<string> UploadStudentProject(string destDir, string fileName, string fileExt,
            byte[] editeData, byte[] blocklyData, byte[] webpBytes, byte[] archive, string blocklyJson, string editableJson)
        {
            // Only the exact extension ".zip" selects the archive; every other extension uploads
            // editeData unchanged, with no text conversion here.
            byte[] data = fileExt == ".zip" ? archive : editeData;
            if (data == null || data.Length == 0) return "";
            // The AppProxy registered under "AppProxy" supplies the user id that OssAPI uploads
            // under.
            long userId = (VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).UserId;
            string url = await OssAPI.Instance.UploadToOss(userId, data, fileExt, null, null, destDir, fileName);
            // A null result from OssAPI becomes "", so callers only need to test for an empty
            // string.
            return url ?? "";
        }

        /// <summary>Logs the upload endpoint and bucket the IDE will use (no request is made).</summary>
        public static void Oss_Test()
        {
            IL2Log.LogOnline("oss endpoint " + HttpsEndpoint(OSS_ENDPOINT) + " bucket " + SB2_BUCKET_NAME, "OssHelper");
        }
    }

    /// <summary>
    /// Uploads with hand-signed UnityWebRequest PUTs instead of the SDK client, keeping a
    /// per-bucket credential cache and the last failure text on the instance.
    /// </summary>
    public class OssProxy_Aliyun_UnityWebRequest : OssProxy
    {
        /// <summary>
        /// Keyed by bucket name. Each bucket's OssUpToken instance is created once and re-parsed in
        /// place, so references handed out earlier also see refreshed values.
        /// </summary>
        public Dictionary<string, OssUpToken> ossUpTokenDic = new Dictionary<string, OssUpToken>();

        /// <summary>
        /// Reset to null at the start of each upload and filled on token or request failure. It
        /// stays null on success and when the upload throws an exception.
        /// </summary>
        public string NetErrorInfo = string.Empty;

        /// <summary>
        /// Counts poll iterations rather than seconds: 900 iterations at a 100 ms delay each is
        /// about 90 seconds of waiting plus processing time.
        /// </summary>
        private const int MaxWaitTime = 15 * 60;

        private const int bigFileSize = 8 * 1024 * 1024;

        /// <summary>
        /// Reuses the cached credential when the clock reading is positive and more than 300
        /// seconds remain before expirationUnix. For example, with expiry 1000, now 650 leaves 350
        /// and reuses it, while now 750 leaves 250 and refreshes. A refresh reads WebAPI's shared
        /// requestedData right after the await, so it relies on that field holding this request's
        /// response. Parse errors are only logged, so callers must check aliyun and errmsg.
        /// </summary>
        public async FSTask<OssUpToken> GetOSSToken(long userId, string bucketName)
        {
            OssUpToken upToken = null;
            if (this.ossUpTokenDic.TryGetValue(bucketName, out upToken))
            {
                if (upToken != null && upToken.aliyun != null)
                {
                    var time = TimeUtil.GetTimestampSecond();

                    if (time > 0  && upToken.aliyun.expirationUnix - time > 300)
                    {
                        Debug.Log("[OSS]--Use Old token, expirationUnix:" +  upToken.aliyun.expirationUnix);
                        return upToken;
                    }
                }
                
            }
            else
            {
                // Added to the dictionary before the request so that the TryParse below fills the
                // cached instance itself.
                upToken = new OssUpToken();
                this.ossUpTokenDic.Add(bucketName, upToken);
            }
            
            Debug.Log("[OSS]----ALI-start get token-----------------" + Time.realtimeSinceStartup);
            
            await WebAPI.Instance.RequestOSSToken(userId, bucketName);
            
            Debug.Log("[OSS]----ALI--finish get token-----------------" + Time.realtimeSinceStartup);
            
            JsonData data = null;
            try
            {
                data = WebAPI.Instance.requestedData["data"];
                
                upToken.TryParse(data);

                if (upToken.aliyun == null)
                {
                    Debug.Log("[OSS]----token-data is null----------");
                }

                data = null;
            }
            catch (System.Exception e)
            {
                Debug.LogError("[OSS]----ALI - token Exception : " + e.Message);
            }
            return upToken;
        }

        public async FSTask<string> AsyncUploadToOSS(long userId, string directory, string fileName, byte[] data, System.Action<string> progressCallback, System.Action<string> failCallback)
        {
            return null;
        }

        /// <summary>
        /// Uploads with a caller-supplied or cached credential, then polls until done, stalled or
        /// out of time. props must be non-null; it is written with step, timing, domain and URL and
        /// passed to TrackUploadFile with codes 5002 (token), 5051 (success), 5004 (request error),
        /// 5005 (timeout) or 5052 (exception). Returns ossURL + "/" + directory + fileName on
        /// success, otherwise null.
        /// </summary>
        public async FSTask<string> AsyncUploadToOSSEx(long userId, string directory, string fileName, byte[] data, string fileExt, Action<string> progressCallback, Action<string> failCallback, Dictionary<string, object> props, string ossBucketName, string ossEndPoint, string ossURL, OssAliYun aliYun = null)
        {
            this.NetErrorInfo = null;

            Debug.Log("[OSS]----ALI upload----1-------" + Time.realtimeSinceStartup);
            
            // Virtual-hosted style address: bucket "b", endpoint "e", directory "d/" and file
            // "f.png" give PUT host "b.e" and path "/d/f.png".
            var putUrl = "https://" + ossBucketName + "." + ossEndPoint + "/" + directory + fileName;
            var uri = new Uri(putUrl);
            props["cur_domain"] = uri.Host;

            var courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            props["step"] = "retry0-aliyunToken";
            // Later lines unbox this with an (Int64) cast, which requires the stored value to be a
            // boxed long.
            props["startTime"] = TimeUtil.GetTimestampMillisecond();
            // A credential passed in by the caller bypasses GetOSSToken and its cache.
            OssAliYun ossAliYun = aliYun;
            if (ossAliYun == null)
            {
                //1. 获取阿里云token
                            
                var upToken = await this.GetOSSToken( userId, ossBucketName);
                ossAliYun = upToken?.aliyun;
            }
        
            Debug.Log("[OSS]----ALI upload----2-------" + Time.realtimeSinceStartup);
            
            if (ossAliYun != null)
            {
                // A non-empty errmsg means the token service answered with an error, even though a
                // credential object exists.
                if (!string.IsNullOrEmpty(ossAliYun.errmsg))
                {
                    this.NetErrorInfo = "get token fail" + ossAliYun.errmsg;
                    if (failCallback != null)
                    {
                        failCallback("get aliyun token fail");
                    }
                        
                    Debug.Log("[OSS]----ALI upload----3-------" + Time.realtimeSinceStartup);
                        
                    props["totalDurationTime"] = TimeUtil.GetTimestampMillisecond() - (Int64)props["startTime"];
                    courseProxy.LearningProxy.TrackUploadFile(5002, ossAliYun.errmsg ?? "", props);
                    return null;
                }
            }
            else
            {
                                               
                Debug.Log("[OSS]----ALI upload----4-------" + Time.realtimeSinceStartup);
                    
                this.NetErrorInfo = "get token fail";
                if (failCallback != null)
                {
                    failCallback("get aliyun token fail");
                }
                    
                Debug.Log(NetErrorInfo);
                props["totalDurationTime"] = TimeUtil.GetTimestampMillisecond() - (Int64)props["startTime"];
                courseProxy.LearningProxy.TrackUploadFile(5002, "ossUpToken.aliyun is null", props);
                return null;    
            }
                        
            // From here on, tracking events are labelled as the upload phase rather than the token
            // phase.
            props["step"] = "retry0-aliyunOSS";
            const string method = "PUT";
            // Extension checks are exact and case-sensitive, so ".JPG" falls back to octet-stream.
            // The chosen type must match both the signed string and the Content-Type header.
            var msgType = "application/octet-stream";
            if(fileExt == ".jpg"  || fileExt == ".jpeg")
            {
                msgType  = "image/jpeg";
            }
            else if (fileExt == ".png")
            {
                msgType = "image/png";
            }
            else if(fileExt == ".py" || fileExt == ".cpp")
            {
                msgType = "text/plain; charset=utf-8";
            }else if(fileExt == ".wav")
            {
                msgType = "audio/wav";
            }

            // No Content-MD5 header is sent, so its slot in the signed string stays an empty line.
            const string md5 = "";
            // The same string goes into both the signature and the Date header; if they differ,
            // the signature check fails.
            var date = ToGMTString();
                        
            Debug.Log("[OSS]----ALI upload----5-------" + Time.realtimeSinceStartup);
            
            // String to sign in field order: verb, MD5, content type, date, the security-token
            // header, and the resource. For example:
            // "PUT\n\nimage/png\n<date>\nx-oss-security-token:<token>\n/b/d/f.png".
            var signstr = method + "\n" + md5 + "\n" + msgType + "\n" + date +"\nx-oss-security-token:" + ossAliYun.securityToken + "\n/" + ossBucketName + "/" + directory + fileName;
            var signature =  HmacSha1Sign(ossAliYun.accessKeySecret, signstr);
                        
            Debug.Log("[OSS]----ALI signature = " + signature + ", url=" + putUrl);
            System.GC.Collect();
            
            
            
            bool isTimeOut = false;
            var request = UnityWebRequest.Put(putUrl, data);
            try
            {
                // Authorization takes the form "OSS <accessKeyId>:<signature>", matching the key
                // whose secret signed the string.
                request.SetRequestHeader("Authorization", "OSS " + ossAliYun.accessKeyId + ":" + signature);
                request.method = method;
                request.SetRequestHeader("Content-Type", msgType);
                request.SetRequestHeader("x-oss-security-token", ossAliYun.securityToken);
                request.SetRequestHeader("Date", date);
                // UnityWebRequest.timeout is in seconds, so the stall and MaxWaitTime checks in
                // the loop below end the wait well before this limit.
                request.timeout = 20000;
                // Not awaited; the loop below polls isDone and the upload counters instead.
                request.SendWebRequest();




                int delayCount = 0;
                
                        
                
                ulong lastUploadedBytes = 0;
                int stableSeconds = 0;
                int maxStableSeconds = 20;
                // Each pass waits 100 ms. Every 10th pass (about one second) reports progress and
                // checks for a stall, and every 50th pass logs.
                while (delayCount < MaxWaitTime)
                {
                    if (delayCount % 50 == 0)
                    {
                        Debug.Log("[OSS]----ALI Progress--" + request.uploadProgress + "===" + request.uploadedBytes);
                    }

                    if (delayCount % 10 == 0)
                    {
                        // Fraction to whole percent, truncated: 0.427 reports "42".
                        var uploadProgress = (int)(request.uploadProgress * 100);
                        progressCallback?.Invoke(uploadProgress.ToString());
                        // stableSeconds counts consecutive one-second checks with no new bytes. A
                        // 21st such check aborts the request, which also applies while all bytes
                        // are sent and the response is pending.
                        if (request.uploadedBytes == lastUploadedBytes)
                        {
                            stableSeconds++;
                        }
                        else
                        {
                            lastUploadedBytes = request.uploadedBytes;
                            stableSeconds = 0;
                        }
                        if (stableSeconds > maxStableSeconds)
                        {
                            var errMsg = "[OSS]----ALI 进度不变超过20秒，自动取消";
                            isTimeOut = true;
                            Debug.Log(errMsg);
                            request.Abort();
                            failCallback?.Invoke(errMsg);
                            break;
                        }
                    }
                    // Checked on every pass, so completion is noticed within about 100 ms.
                    if(request.isDone)
                    {
                        Debug.Log($"[OSS]----ALI Done, Url={putUrl}, result = {request.result}");
                        if (request.result == UnityWebRequest.Result.Success)
                        {
                            // Disposed here because this return skips the disposal at the end of
                            // the method.
                            request.Dispose();
                            // The returned URL uses the caller's ossURL base, not the PUT host.
                            var ossUrl = $"{ossURL}/{directory}{fileName}";
                            Debug.Log($"[OSS]----ALI Done Sucess, ossUrl={ossUrl}");
                            props["totalDurationTime"] = TimeUtil.GetTimestampMillisecond() - (Int64)props["startTime"];
                            props["current_url"] = ossUrl;
                            props["step"] = "final-result";
                            courseProxy.LearningProxy.TrackUploadFile(5051, string.Format("ali upload success with file length {0},url={1}", data.Length, ossUrl), props);
                            return ossUrl;
                        }
                        else
                        {
                            // A finished request without success breaks out with isTimeOut still
                            // false, so it is tracked as 5004.
                            Debug.LogError($"[OSS]----ALI: url={putUrl} err={request.error}");
                            failCallback?.Invoke(request.error);
                            break;
                        }
                    }
                    ++delayCount;
                    await FSTask.Delay(100);
                }
                // Running out of iterations without completion is treated like a stall and tracked
                // as 5005.
                if(delayCount >= MaxWaitTime)
                {
                    isTimeOut = true;
                }
                props["totalDurationTime"] = TimeUtil.GetTimestampMillisecond() - (Int64)props["startTime"];
                if (isTimeOut)
                {
                    courseProxy.LearningProxy.TrackUploadFile(5005, string.Format("ali upload timeout has result {0} with file length {1}, uploaded length {2}", request.result, data.Length, request.uploadedBytes), props);
                    this.NetErrorInfo = string.Format("upload timeout with file length {0}, uploaded length {1}", data.Length, request.uploadedBytes);
                }
                else
                {
                    courseProxy.LearningProxy.TrackUploadFile(5004, string.Format("ali upload request error, has result {0} with file length {1}, uploaded length {2}", request.error, data.Length, request.uploadedBytes), props);
                    this.NetErrorInfo = string.Format("upload request error with file length {0}, uploaded length {1}", data.Length, request.uploadedBytes);
                }
                Debug.Log(this.NetErrorInfo);
                        
                request.Dispose();
                return null;
                        
            }
            catch (Exception e)
            {
                // Catches failures from header setup or polling; request.result is read only for
                // logging before disposal.
                props["totalDurationTime"] = TimeUtil.GetTimestampMillisecond() - (Int64)props["startTime"];
                Debug.LogError($"[OSS]----ALI Exception = {e}, request.result={request.result}");
                courseProxy.LearningProxy.TrackUploadFile(5052, string.Format("ali upload Exception{0},request.result= {1}", e.ToString(), request.result), props);
                request.Dispose();
                return null;
            }
        }
        
        /// <summary>
        /// Signs the UTF-8 bytes of strOrgData with an HMAC-SHA1 key made from the UTF-8 secret and
        /// Base64-encodes the 20-byte digest, which always gives 28 characters.
        /// </summary>
        public static string HmacSha1Sign(string secret, string strOrgData)
        {
            HMACSHA1 hmac = new HMACSHA1(System.Text.Encoding.UTF8.GetBytes(secret));
            byte[] bs = System.Text.Encoding.UTF8.GetBytes(strOrgData);
            byte[] hashValue = hmac.ComputeHash(bs);
            return Convert.ToBase64String(hashValue);
        }
        
        /// <summary>
        /// Adds timestamp × 10,000,000 ticks to 1970-01-01 08:00, so the result is shifted eight
        /// hours with an unspecified Kind. For example, 0 gives 1970-01-01 08:00:00.
        /// </summary>
        public static DateTime GetDateTimeSeconds(long timestamp)
        {
            long lTime = timestamp * 10000000;
            DateTime dateStart = new DateTime(1970, 1, 1, 8, 0, 0);
            long lDateStart = dateStart.Ticks;
            
            long lTimeUTC = lDateStart + lTime;
            var date = new DateTime(lTimeUTC);
            return date;
        }

        /// <summary>
        /// The "r" format prints the value as given with a "GMT" suffix and does no zone
        /// conversion, so the seconds must already count from the UTC epoch. For example, 86400
        /// gives "Fri, 02 Jan 1970 00:00:00 GMT".
        /// </summary>
        public static string ToGMTString()
        {
            var date = new DateTime(1970, 1, 1);
            // 获取GMT时间并转换为字符串，不然会报签名不匹配
            date = date.AddSeconds(TimeUtil.GetTimestampSecondBySinceStartup());
            return date.ToString("r");
        }

        //多块传送的方式
 
        public void AsyncUploadToOSSMultiPart(string directory, string fileName, byte[] data, string accessKeyId,
            string accessKeySecret, string securityToken, Action<string> successCallback, int timeout)
        {
        }
    }
}
