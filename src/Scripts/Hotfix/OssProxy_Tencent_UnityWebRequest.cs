/*
 * Uploads a byte array to object storage with one signed HTTP PUT through UnityWebRequest and
 * returns the public URL of the stored file. GetTxkey chains EncryptToSHA1 and HmacSha1Sign into a
 * q-sign-* authorization string. The upload sends that string both as the sign query parameter and
 * as the Authorization header. AsyncUploadToOSSEx then polls the request every 100 ms, forwards
 * percent progress and aborts a stalled upload. It records each outcome in the caller's props
 * dictionary before reporting it through the course proxy's upload tracking.
 */
using Scripts.Hotfix.Proxies;
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine.Networking;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
		
    /// <summary>
    /// Stateless apart from NetErrorInfo, so one instance should run one upload at a time if that
    /// field is read afterwards.
    /// </summary>
    public class OssProxy_Tencent_UnityWebRequest : OssProxy
    {
        /// <summary>
        /// Fallback credentials, used by GetTxkey whenever the secretId or secretKey argument is
        /// null or empty.
        /// </summary>
        private const string TencentOssSecretId = "YOUR_TENCENT_COS_SECRET_ID";
        private const string TencentOssSecretKey = "YOUR_TENCENT_COS_SECRET_KEY";

        /// <summary>
        /// Default region, bucket and public host used by AsyncUploadToOSS; the request host is
        /// built as bucket + "." + region.
        /// </summary>
        public const string TencentOssRegion = "ap-beijing.myqcloud.com";
        public const string TencentOssBucket = "example-bucket-0000000000.cos";
        public const string TencentCDNHost = "https://cdn-storage.example";

        const int bigFileSize = 8 * 1024 * 1024;//分块上传触发大小
        /// <summary>
        /// Counts 100 ms polling ticks rather than seconds, so 900 ticks give roughly 90 seconds
        /// before the upload is treated as timed out.
        /// </summary>
        private const int MaxWaitTime = 60 * 15;

        /// <summary>
        /// Reset to null when an upload starts and set only on the stall, timeout or request-error
        /// paths; the exception and empty-data paths leave it null.
        /// </summary>
        public string NetErrorInfo = string.Empty;

        
		
        /// <summary>
        /// Hashes the UTF-8 bytes of the string and returns 40 lowercase hex characters; "X2"
        /// produces uppercase digits, which ToLower then lowercases.
        /// </summary>
        public static string EncryptToSHA1(string str)
        {
            var SHA1Data = System.Text.Encoding.UTF8.GetBytes(str);
            System.Security.Cryptography.SHA1 sha1 = System.Security.Cryptography.SHA1.Create();
            byte[] Result = sha1.ComputeHash(SHA1Data);

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < Result.Length; i++)
            {
                sb.Append(Result[i].ToString("X2"));
            }
            return sb.ToString().ToLower();
        }

        /// <summary>
        /// Unlike EncryptToSHA1, both key and text are converted with Encoding.Default, so
        /// non-ASCII input depends on that encoding; the "x2" format gives lowercase hex directly.
        /// </summary>
        public static string HmacSha1Sign(string EncryptText, string EncryptKey)
        {
            HMACSHA1 myHMACSHA1 = new HMACSHA1(Encoding.Default.GetBytes(EncryptKey));
            byte[] hashValue = myHMACSHA1.ComputeHash(Encoding.Default.GetBytes(EncryptText));
            StringBuilder sb = new StringBuilder();
            foreach (byte b in hashValue)
            {
                sb.AppendFormat("{0:x2}", b);
            }
            return sb.ToString();
        }


        /// <summary>
        /// strModel：HTTP请求方式，包括（put、get、post、head、delete），必须小写
        /// pathname：请求的654321/test.mp4路径，以/开头
        /// qheaderlist：需要校验的Header列表，编码后的以；连接的字符串，内有部分必见
        /// qurlparamlist需要校验的Parameter列表，编码后的以；连接的字符串
        /// 
        /// secretKey此判名计算签名的私钥
        /// secretId密钥ID
        /// </summary>
        /// <returns></returns>
        public static string GetTxkey(string strModel, string pathname, string qheaderlist, string qurlparamlist, string secretKey = "", string secretId = "")
        {
            strModel = strModel.ToLower();
            // IndexOf returns -1 when there is no slash at all, so "img/a.png" and "a.png" both
            // get a leading slash, while "/a.png" is kept as is.
            if (pathname.IndexOf("/") != 0)
            {
                pathname = "/" + pathname;
            }

            long PostStartTime = TimeUtil.GetTimestampSecondBySinceStartup();
            // The key stays valid for 15 seconds from the start time, so a request sent later than
            // that window after signing would be outside its key time.
            long PostEndTime = TimeUtil.GetTimestampSecondBySinceStartup() + 15;

            string qsigntime = PostStartTime.ToString() + ";" + PostEndTime.ToString();

            //SignKey: 使用 HMAC-SHA1 算法，将 KeyTime 中存储的有效期起始和结束时间作为密钥，对 SecretKey(SecretKey的本身,这里是固定的) 加密的结果即为`SignKey`，编码格式为[`小写 hex`]。
            string signKey = HmacSha1Sign(qsigntime, string.IsNullOrEmpty(secretKey) ? TencentOssSecretKey : secretKey);

            /*
            将 HttpString 作为源字符串，根据不同的算法存储格式，将 HttpString 进行编码后的校验结果即为 StringToSign。
            HttpString 是指 HTTP 消息关键信息经过规范化后拼接得到的字符串，编码格式为 [UTF-8]，拼接方式如下：
            HttpString=HttpMethod + "\n"  + UriPathname + "\n" + HttpParameters + "\n" + HttpHeaders + "\n"
            HttpString= 当前请求的HttpMethod + "\n"  +  去除域名的URL路径 + "\n" + 当前请求的HttpParameters + "\n" + 当前请求的HttpHeaders + "\n"
            且 HttpString 实例为：
            HttpString=put + "\n"  +  "/testfile" + "\n" + "" + "\n" + "required-header=value" + "\n"
            --此httpBuild 形成难点在headers，parameters的key，value需要有序排序
            */
            string httpBuild = strModel + "\n" + pathname + "\n" + qurlparamlist + "\n" + qheaderlist + "\n";

            /*
             *  Signature  : 使用 SignKey 对 StringToSign 作为密钥签名，对 HttpString 加密算法即为 Signature，编码格式为[`小写 hex`]。
               */
            string httpString = EncryptToSHA1(httpBuild);

            // The string to sign embeds the SHA-1 hex of the request string, not the request
            // string itself, and is then signed with the derived signKey rather than the raw
            // secret.
            string stringToSign = "sha1" + "\n" + qsigntime + "\n" + httpString + "\n";

            string Signature = HmacSha1Sign(stringToSign, signKey);

            // The same time window fills both q-sign-time and q-key-time, because signKey was
            // derived from exactly this string.
            string txSign = "q-sign-algorithm=" + "sha1" + "&q-ak=" + (string.IsNullOrEmpty(secretId) ? TencentOssSecretId : secretId) + "&q-sign-time=" + qsigntime + "&q-key-time=" + qsigntime + "&q-header-list=" + qheaderlist + "&q-url-param-list=" + qurlparamlist + "&q-signature=" + Signature;

            return txSign;
        }

        /// <summary>Uploads to the default bucket, region and CDN host with the built-in key.</summary>
        public FSTask<string> AsyncUploadToOSS(long userId, string directory, string fileName, byte[] data, Action<string> progressCallback, Action<string> failCallback)
        {
            // Path.GetExtension keeps the dot and the original case, so "photo.PNG" yields ".PNG",
            // which matches none of the lowercase checks and is sent as application/octet-stream.
            return AsyncUploadToOSSEx(userId, directory, fileName, data, System.IO.Path.GetExtension(fileName), progressCallback, failCallback,
                new System.Collections.Generic.Dictionary<string, object>(), TencentOssBucket, TencentOssRegion, TencentCDNHost);
        }

        public async FSTask<string> AsyncUploadToOSSEx(long userId, string directory, string fileName, byte[] data, string fileExt, Action<string> progressCallback, Action<string> failCallback, System.Collections.Generic.Dictionary<string, object> props, string ossBucketName, string ossEndPoint, string ossURL, string secretKey = "", string secretId = "", string token = "")
        {
            // Cleared first so a value left by an earlier upload is not read as this upload's
            // error.
            NetErrorInfo = null;
            CourseProxy courseProxy = VeryFacade.Instance.RetrieveProxy(nameof(CourseProxy)) as CourseProxy;
            // directory is joined directly to fileName, so it must end with "/" or be empty;
            // "img/" + "a.png" signs "/img/a.png".
            string strtxkey = GetTxkey("put", "/" + directory + fileName, "", "", secretKey, secretId); //建议header使用空，上传get无法直接打开当做下载
            string strurl = "https://" + ossBucketName + "." + ossEndPoint + "/" + directory + fileName + "?sign=" + strtxkey;
            // Parsed only to record the host in props; a malformed bucket or endpoint throws here,
            // before the try block.
            System.Uri tempuri = new System.Uri(strurl);
            props["cur_domain"] = tempuri.Host;
            props["step"] = "retry1-TxToken";
            // Stored as a boxed value that later lines unbox with (long), so it must remain a long
            // for the duration calculations to work.
            props["startTime"] = TimeUtil.GetTimestampMillisecond();

            Debug.Log("[OSS]----Tencent upload----1-------" + UnityEngine.Time.realtimeSinceStartup);
            // Null or empty data returns null at once, without calling failCallback, setting
            // NetErrorInfo or sending any tracking event.
            if (data != null && data.Length > 0) //限制文件大小
            {
                Debug.Log("[OSS]----Tencent upload----2-------" + UnityEngine.Time.realtimeSinceStartup + ", strurl=" + strurl);
                //9.2 将请求头与请求体处理为请求上传
                System.GC.Collect();

                string conType = "application/octet-stream";
                // Comparisons are exact and case-sensitive; any extension not listed falls back to
                // application/octet-stream.
                if (fileExt == ".jpg" || fileExt == ".jpeg")
                {
                    conType = "image/jpeg";
                }
                else if (fileExt == ".png")
                {
                    conType = "image/png";
                }
                else if (fileExt == ".py" || fileExt == ".cpp")
                {
                    conType = "text/plain; charset=utf-8";
                }
                else if (fileExt == ".wav")
                {
                    conType = "audio/wav";
                }

                props["step"] = "retry1-TxOSS";
                bool quitbyProcess = false;
                using (var request = UnityWebRequest.Put(strurl, data))
                {
                    try
                    {
                        // Headers go on before SendWebRequest because UnityWebRequest rejects
                        // header changes once the request has been sent.
                        if (!string.IsNullOrEmpty(token))
                        {
                            request.SetRequestHeader("x-cos-security-token", token);
                        }
                        request.SetRequestHeader("Authorization", strtxkey);
                        request.method = "PUT";
                        request.SetRequestHeader("Content-Type", conType);
                        request.timeout = 20000; //20s无错误超时
                        request.SendWebRequest();

                        int jj = 0;

                        var progress = 0UL;
                        float changeinfo = 0;
                        int maxinfotime = 20;//20秒不变停止发送数据
                        while (jj < MaxWaitTime)
                        {
                            // Every 50 ticks, about every 5 seconds, the raw progress and byte
                            // count are logged.
                            if (jj % 50 == 0)
                            {
                                Debug.Log("[OSS]----Tencent Progress--" + request.uploadProgress + "===" + request.uploadedBytes);
                            }
                            if (jj % 10 == 0)
                            {
                                // Runs about once a second and reports a truncated whole percent,
                                // so an uploadProgress of 0.437 is sent as "43".
                                progressCallback?.Invoke(((int)((request.uploadProgress) * 100.0f)).ToString());
                                // changeinfo counts consecutive one-second checks without new
                                // uploaded bytes and resets to 0 whenever uploadedBytes moves.
                                changeinfo += 1;
                                if (request.uploadedBytes != progress)
                                {
                                    progress = request.uploadedBytes;
                                    changeinfo = 0;
                                }
                                // The abort happens on the 21st unchanged check, so about 21
                                // seconds with no byte progress; failCallback is invoked here, but
                                // the loop timeout path does not call it.
                                if (changeinfo > maxinfotime)
                                {
                                    quitbyProcess = true;
                                    string stallInfo = "[OSS]----Tencent 进度不变超过20秒，自动取消";
                                    Debug.Log(stallInfo);
                                    request.Abort();
                                    failCallback?.Invoke(stallInfo);
                                    break;
                                }
                            }

                            if (request.isDone)
                            {
                                if (request.result == UnityWebRequest.Result.Success)
                                {
                                    request.Dispose();
                                    // The returned address uses the public host passed in, not the
                                    // signed upload URL, so the signature is not part of it.
                                    string ossUrl = ossURL + "/" + directory + fileName;
                                    Debug.Log("[OSS]----Tencent Done Sucess, ossUrl=" + ossUrl + ",Length= " + data.Length + ",Url=" + strurl);

                                    props["totalDurationTime"] = TimeUtil.GetTimestampMillisecond() - (long)props["startTime"];
                                    props["current_url"] = ossUrl;
                                    props["step"] = "final-result";
                                    courseProxy.LearningProxy.TrackUploadFile(5061, string.Format("tercent upload success with file length {0},url={1}", data.Length, ossUrl), props);

                                    return ossUrl;
                                }
                                else
                                {
                                    Debug.LogError("[OSS]----Tencent: url=" + strurl + " err=" + request.error);
                                    failCallback?.Invoke(request.error);
                                }
                                // After a failed request the loop exits with quitbyProcess still
                                // false, so the request-error branch below tracks it.
                                break;
                            }

                            jj++;
                            await FSTask.Delay(100);
                        }
                        // The loop can only reach 900 ticks without breaking, which is treated the
                        // same as a stall.
                        if (jj >= MaxWaitTime)
                            quitbyProcess = true;

                        props["totalDurationTime"] = TimeUtil.GetTimestampMillisecond() - (long)props["startTime"];
                        if (quitbyProcess)
                        {
                            courseProxy.LearningProxy.TrackUploadFile(5009, string.Format("upload timeout with file length={0}", data.Length), props);
                            NetErrorInfo = string.Format("upload timeout with file length {0}", data.Length);
                        }
                        else
                        {
                            courseProxy.LearningProxy.TrackUploadFile(5008, "upload request error=" + request.error, props);
                            NetErrorInfo = string.Format("upload timeout with file length {0}", data.Length);
                        }
					
                        request.Dispose();
                        return null;
                    }
                    catch (Exception e)
                    {
                        // Any exception during sending or polling is logged and tracked, returns
                        // null and leaves failCallback uncalled.
                        Debug.LogError("[OSS]----Tencent Exception = " + e.ToString() + ", request.result=" + request.result.ToString());
                        props["totalDurationTime"] = TimeUtil.GetTimestampMillisecond() - (long)props["startTime"];
                        courseProxy.LearningProxy.TrackUploadFile(5062, string.Format("tercent upload Exception{0},request.result= {1}", e.ToString(), request.result), props);
                        request.Dispose();
                        return null;
                    }
                }
            }
            else
            {
                return null;
            }
        }
    }
}
