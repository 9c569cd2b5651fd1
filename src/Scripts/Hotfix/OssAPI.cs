/*
 * Uploads a byte array to cloud object storage and returns the URL of the stored file, or an empty
 * or null string when every attempt fails. A lazily created singleton owns one proxy per upload
 * route. UploadToOss first derives the file name, the folder and a dictionary of report
 * properties. When multi-CDN upload is enabled for a scene, it tries each server-supplied bucket
 * and domain in order. Otherwise, or after all of those fail, OldUploadToOss tries a fixed Aliyun
 * target and then a fixed Tencent target. UploadToAliOss and UploadToServer each make a single
 * attempt on one route.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using VeryFS.Framework.App;
using VeryFS.Framework.Utility;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public class OssAPI
    {
        /// <summary>
        /// Stays null until the first call to Instance, GetInstance or CreateInstance, so Init runs
        /// once on first use.
        /// </summary>
        static OssAPI s_instance = null;
        public static OssAPI Instance
        {
            get
            {
                if (s_instance == null)
                    CreateInstance();
                return s_instance;
            }
        }

        public static OssAPI GetInstance()
        {
            if (s_instance == null)
                CreateInstance();
            return s_instance;
        }

        public static void CreateInstance()
        {
            if (s_instance == null)
            {
                s_instance = new OssAPI();
                s_instance.Init();
            }
        }

        /// <summary>
        /// 代理
        /// </summary>
        OssProxy_Tencent_UnityWebRequest tencentUnityProxy;//腾讯
        /// <summary>
        /// This is the only proxy that is public, and Reset reaches into its ossUpTokenDic.
        /// </summary>
        public OssProxy_Aliyun_UnityWebRequest aliUnityProxy;//阿里
        /// <summary>
        /// Only created when AppDefines.isNewUpload is set at the time Init runs, and
        /// UploadToServer calls it with no null check.
        /// </summary>
        OssProxy_UploadToServer_UnityWebRequest serverUnityProxy;//新服务器代理
        // 是否使用阿里云作为默认OSS服务器
        bool UseAliyun = true;

        public void Init()
        {
            tencentUnityProxy = new OssProxy_Tencent_UnityWebRequest();
            aliUnityProxy = new OssProxy_Aliyun_UnityWebRequest();
            if (AppDefines.isNewUpload)
            {
                serverUnityProxy = new OssProxy_UploadToServer_UnityWebRequest();
            }
        }

        /// <summary>
        /// 得到错误信息
        /// </summary>
        /// <returns></returns>
        public string GetErrorInfo()
        {
            // Only the Tencent proxy's NetErrorInfo is reported, so a failure on the Aliyun proxy
            // alone returns an empty string here.
            if (!string.IsNullOrEmpty(tencentUnityProxy.NetErrorInfo))
                return tencentUnityProxy.NetErrorInfo;

            return "";
        }

        /// <summary>
        /// Builds the stored file name from a base name and fileExt. The base is fileName, or a new
        /// GUID as 32 hex digits with no hyphens when fileName is null or empty. With ".png" the
        /// result is base + ".png". With "png" the result is base + "." + "png". With "Log_x.txt"
        /// the result is "Log_x.txt", and the base is ignored.
        /// </summary>
        string CheckDestFileName(string fileExt, string fileName = "")
        {
            string destFileName;
            destFileName = string.IsNullOrEmpty(fileName) ? Guid.NewGuid().ToString("N") : fileName;
            if (fileExt.StartsWith("."))
            {
                destFileName += fileExt;
            }
            else if (fileExt.StartsWith("Log_"))
            {
                // A fileExt that starts with "Log_" is treated as the complete file name and
                // replaces any name the caller passed.
                destFileName = fileExt;
            }
            else
                destFileName = destFileName + "." + fileExt;
            return destFileName;
        }
        
        public async FSTask<string> UploadToServer(long userId, byte[] uploadData, string fileExt, Action<string> progressCallback, Action<string> failCallback, string destDir = "/appUploads", string fileName = "")
        {
            // The stored name is fileName or a fresh GUID with nothing appended, so this route
            // never goes through CheckDestFileName.
            string destFileName= string.IsNullOrEmpty(fileName) ? Guid.NewGuid().ToString("N") : fileName;
            return await serverUnityProxy.UploadToServer(destFileName, uploadData);
        }

        public async FSTask<string> UploadToOss(long userId, byte[] uploadData, string fileExt, Action<string> progressCallback, Action<string> failCallback, string destDir = "/appUploads", string fileName = "", MultiCdnUpload.SceneId sceneId = MultiCdnUpload.SceneId.None)
        {
            // This sets the process-wide .NET connection limit, so it affects every ServicePoint
            // created after this call, not only this upload.
            System.Net.ServicePointManager.DefaultConnectionLimit = 500;

            //generate a guid as file name
            string destFileName = CheckDestFileName(fileExt, fileName);
            // A leading slash marks a path relative to GlobalDefine.HTPlatform. For example,
            // "/appUploads" becomes HTPlatform + "/appUploads", and the trailing "/" is added
            // further down. A path without a leading slash is used as it is.
            string uploadDir = destDir.StartsWith("/") ? GlobalDefine.HTPlatform + destDir : destDir;
            string md5 = string.Empty;


            Dictionary<string, object> senorProp = new Dictionary<string, object>();
            // The operator id joins userId with local time to the millisecond, for example
            // "42_20240101093015123".
            senorProp["upload_opreator_id"] = userId.ToString() + "_" + System.DateTime.Now.ToString("yyyyMMddHHmmssfff");
            // The extension from Path.GetExtension includes its dot, and Substring(1) drops it.
            // destFileName must therefore have an extension, or Substring(1) on the empty string
            // throws.
            senorProp["context_sourceType"] = Path.GetExtension(destFileName).Substring(1);
            // Size is in whole kilobytes, rounded down by integer division: 1500 bytes gives 1,
            // and anything under 1024 bytes gives 0.
            senorProp["context_dataSize"] = (uint)(uploadData.Length / 1024);
            senorProp["tag"] = UtilityHelper.GetMD5(uploadData);
            senorProp["startTime"] = TimeUtil.GetTimestampMillisecond();
            // Every proxy receives the folder with a trailing slash. OldUploadToOss gets this same
            // string, so it must not add another slash.
            uploadDir += "/";

            List<UploadCdnConfig> cdnConfig = null;
            // The scene config is only fetched when the feature is on and a real scene is given.
            // With SceneId.None this whole block is skipped and the code goes straight to the
            // fallback.
            if (MultiCdnUpload.Instance.Enable && sceneId != MultiCdnUpload.SceneId.None)
            {
                Debug.Log("MultiCdnUpload enabled");
                cdnConfig = await MultiCdnUpload.Instance.GetCdnConfigBySceneId(sceneId);
            }

            //上传方式按优先级排序
            if (MultiCdnUpload.Instance.Enable && sceneId != MultiCdnUpload.SceneId.None && cdnConfig != null)
            {
                // Configs are tried in list order, and within each config every domain is tried in
                // turn. The first non-empty URL ends the method. Configs whose cloudId is neither
                // Ali nor Tencent are passed over.
                for (int i = 0; i < cdnConfig.Count; i++)
                {
                    UploadCdnConfig config = cdnConfig[i];
                    if (config.cloudId == (int)MultiCdnUpload.CloudId.Ali)
                    {
                        //阿里skey和序号
                        foreach (var cdnUrl in config.domains)
                        {
                            // A fresh credentials object is built per attempt from the config's
                            // temporary id, secret and token.
                            OssAliYun ossAliInfo = new OssAliYun();
                            ossAliInfo.accessKeySecret = config.tmpSecretKey;
                            ossAliInfo.accessKeyId = config.tmpSecretId;
                            ossAliInfo.securityToken = config.token;

                            UploadLog("Upload start ", config.bucketName, cdnUrl, sceneId, fileExt);
                            Debug.Log("[OSS]start ali upload:" + Time.realtimeSinceStartup + ", userId=" + userId + ", uploadDir=" + uploadDir + ",byteLength=" + uploadData.Length);
                            var url = await this.aliUnityProxy.AsyncUploadToOSSEx(userId, uploadDir, destFileName, uploadData, fileExt, progressCallback, failCallback, senorProp
                            , config.bucketName, cdnUrl, config.cdn, ossAliInfo);

                            Debug.Log("[OSS]end ali upload:" + Time.realtimeSinceStartup + ", userId=" + userId + ", uploadDir=" + uploadDir + ", ret =" + url);
                            if (!string.IsNullOrEmpty(url))
                            {
                                UploadLog("Upload success ", config.bucketName, cdnUrl, sceneId, fileExt);
                                return url;
                            }
                            else
                            {
                                UploadLog("Upload fail ", config.bucketName, cdnUrl, sceneId, fileExt, true);
                            }
                        }
                    }
                    //腾讯用由服务端生成的skey和序号
                    else if (config.cloudId == (int)MultiCdnUpload.CloudId.Tencent)
                    {
                        foreach (var cdnUrl in config.domains)
                        {
                            UploadLog("Upload start ", config.bucketName, cdnUrl, sceneId, fileExt);
                            Debug.Log("[OSS]start tencent upload:" + Time.realtimeSinceStartup);
                            // The Tencent proxy takes the temporary secret key, secret id and
                            // token as separate strings instead of a credentials object.
                            var url = await this.tencentUnityProxy.AsyncUploadToOSSEx(userId, uploadDir, destFileName, uploadData, fileExt, progressCallback, failCallback, senorProp
                            , config.bucketName, cdnUrl, config.cdn, config.tmpSecretKey, config.tmpSecretId, config.token);
                            Debug.Log("[OSS]end tencent upload:" + Time.realtimeSinceStartup + ", ret=" + url);
                            if (!string.IsNullOrEmpty(url))
                            {
                                UploadLog("Upload success ", config.bucketName, cdnUrl, sceneId, fileExt);
                                return url;
                            }
                            else
                            {
                                UploadLog("Upload fail ", config.bucketName, cdnUrl, sceneId, fileExt);
                            }
                        }
                    }
                }
            }

            // ret starts empty, so reaching this point always falls through to OldUploadToOss.
            // That happens when multi-CDN is off, when no config came back, or when every
            // configured domain failed.
            string ret = string.Empty;
            if (string.IsNullOrEmpty(ret))
            {
                ret = await this.OldUploadToOss(userId, uploadData, fileExt, progressCallback, failCallback, uploadDir, destFileName, senorProp);

            }
            return ret;
        }
        //旧方法
        public async FSTask<string> OldUploadToOss(long userId, byte[] uploadData, string fileExt, Action<string> progressCallback, Action<string> failCallback, string uploadDir,string destFileName, Dictionary<string, object> senorProp = null)
        {
            // Tries one fixed Aliyun bucket first, passing null credentials. The Tencent target is
            // only tried when the Aliyun attempt returns null or empty.
            string ret;
            UnityEngine.Debug.Log("[OSS]start ali upload:" + Time.realtimeSinceStartup
                + ", userId=" + userId + ", uploadDir=" + uploadDir + ",byteLength=" + uploadData.Length);
            
            ret = await this.aliUnityProxy.AsyncUploadToOSSEx(userId, uploadDir, destFileName, uploadData, fileExt, progressCallback, failCallback, senorProp
            , "sb2-assets", "oss-accelerate.aliyuncs.com", "https://sb2.ossfiles.example", null);
            
            UnityEngine.Debug.Log("[OSS]end ali upload:" + Time.realtimeSinceStartup + ", userId=" + userId + ", uploadDir=" + uploadDir + ", ret =" + ret);
            if (string.IsNullOrEmpty(ret))
            {
                UnityEngine.Debug.Log("[OSS]start tencent upload:" + Time.realtimeSinceStartup);
                // Empty strings are passed for the key, id and token, unlike the multi-CDN path,
                // which passes server-issued values.
                ret = await this.tencentUnityProxy.AsyncUploadToOSSEx(userId, uploadDir, destFileName, uploadData, fileExt, progressCallback, failCallback, senorProp
                    , "sb2-YOUR_APP_ID.cos", "ap-beijing.myqcloud.com", "https://sb2-tx.ossfiles.example", "", "", "");

                UnityEngine.Debug.Log("[OSS]end tencent upload:" + Time.realtimeSinceStartup + ", ret=" + ret);
            }
            // Returns whatever the last attempt produced, so a total failure may come back as null
            // or empty. Callers should test with string.IsNullOrEmpty.
            return ret;
        }
        
        /// <summary>
        /// Prepares the name, folder and report properties the same way UploadToOss does. It then
        /// makes exactly one Aliyun attempt against the caller's bucket, endpoint and URL, with no
        /// multi-CDN step and no Tencent fallback.
        /// </summary>
        public async FSTask<string> UploadToAliOss(long userId, byte[] uploadData, string fileExt, Action<string> progressCallback, Action<string> failCallback, string destDir, string fileName, string ossBucketName, string ossEndPoint, string ossURL)
        {
            System.Net.ServicePointManager.DefaultConnectionLimit = 500;

            //generate a guid as file name
            string destFileName = CheckDestFileName(fileExt, fileName);
            string uploadDir = destDir.StartsWith("/") ? GlobalDefine.HTPlatform + destDir : destDir;
            string md5 = string.Empty;


            Dictionary<string, object> senorProp = new Dictionary<string, object>();
            senorProp["upload_opreator_id"] = userId.ToString() + "_" + System.DateTime.Now.ToString("yyyyMMddHHmmssfff");
            senorProp["context_sourceType"] = Path.GetExtension(destFileName).Substring(1);
            senorProp["context_dataSize"] = (uint)(uploadData.Length / 1024);
            senorProp["tag"] = UtilityHelper.GetMD5(uploadData);
            senorProp["startTime"] = TimeUtil.GetTimestampMillisecond();
            uploadDir += "/";
            Debug.Log("[OSS]start ali upload:" + Time.realtimeSinceStartup + ", userId=" + userId + ", uploadDir=" + uploadDir + ",byteLength=" + uploadData.Length);
            var url = await aliUnityProxy.AsyncUploadToOSSEx(userId, uploadDir, destFileName, uploadData, fileExt, progressCallback, failCallback, senorProp
                , ossBucketName, ossEndPoint, ossURL, null);
            
            Debug.Log("[OSS]end ali upload:" + Time.realtimeSinceStartup + ", userId=" + userId + ", uploadDir=" + uploadDir + ", ret =" + url);
            return url;
        }
        public void Reset()
        {
            // Replaces the dictionary with a new empty one, dropping all stored OssUpToken entries
            // on the Aliyun proxy. The Tencent and server proxies are left untouched.
            aliUnityProxy.ossUpTokenDic = new Dictionary<string, OssUpToken>();
        }

        private void UploadLog(string msg, string buketName, string endPoint, MultiCdnUpload.SceneId sceneId, string fileExt, bool isError = false)
        {
            // The URL in the message is written as bucket.endpoint, for example "bucket.domain".
            // Only calls that pass isError as true are logged at error level.
            if (isError)
                Log.Error($"[MultiUpload] error={msg} url={buketName}.{endPoint} sceneId={sceneId}, fileExt{fileExt}");
            else
                Log.Info($"[MultiUpload] info={msg} url={buketName}.{endPoint} sceneId={sceneId}, fileExt{fileExt}");
        }
    }

}
