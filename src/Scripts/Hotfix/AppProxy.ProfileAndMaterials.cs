/*
 * Partial AppProxy methods that run requests through the shared WebAPI singleton, then update
 * proxy state or send notifications from the result. Each method awaits one WebAPI call and then
 * reads the singleton's errorCode, errorMsg and requestedData, so those reads must come straight
 * after that call's await. Dynamic material sends the local version of two apps, downloads a zip
 * for each returned url, unpacks it into a material folder and records the new version. The
 * remaining methods save the user profile, load avatar urls, check whether a face photo exists,
 * post a work to get a QR url, and load the agreement list into multiBodyInfoList.
 */
using FairyGUI;
using System.Collections.Generic;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using UnityEngine.Networking;
using System.Text;
using System;
using LitJson;
using Scripts.Hotfix.Proxies;
using Scripts.Application.Models;
using VeryFS.Utilities;
using Scripts.Application;
using VeryFS.Framework.App;
using VeryFS.Utilities.Async;
using VeryFS.Framework.Runtime;
using Scripts.Hotfix.Services;

namespace Scripts.Hotfix
{
    public partial class AppProxy : VeryProxy, IAppProxyClassCenterHandle
    {
        #region Dynamic material
        /// <summary>
        /// Sends {userId, resources:[{appId, version}]} for the paid-character and scratch apps.
        /// Every exception is caught and logged, so the caller sees normal completion even when
        /// nothing was downloaded.
        /// </summary>
        public async FSTask GetDynamicMaterialConfig(long userId)
        {
            try
            {
                var id = new string[] { APPID_PAID_CHARACTER,APPID_SCRATCH };
                var config = new LitJson.JsonData();
                config["userId"] = userId;
                var res = new LitJson.JsonData();
                res.SetJsonType(LitJson.JsonType.Array);
                foreach (var app in id)
                {
                    // The flag is true only for the paid-character app, so GetVersionNum can pick
                    // that app's version source.
                    long version = GetVersionNum(app == APPID_PAID_CHARACTER);
                    LitJson.JsonData data = new LitJson.JsonData();
                    data["appId"] = app;
                    data["version"] = version;
                    res.Add(data);
                    data = null;
                }
                config["resources"] = res;
                var webApi = WebAPI.Instance;
                await webApi.GetMaterialVersion(config);
                if (webApi.errorCode != 0)
                {
                    HotLog.Error("GetDynamicMaterialConfig error: " + webApi.errorMsg);
                }
                else
                {
                    // Only items with a non-empty url are downloaded, so an app with no url in the
                    // reply keeps its current files and version file.
                    var data = webApi.requestedData["data"];
                    if (data != null)
                    {
                        foreach (LitJson.JsonData item in data)
                        {
                            if (item["url"] != null && !string.IsNullOrEmpty((string)item["url"]))
                            {
                                var url = (string)item["url"];
                                // A null download skips the item entirely, leaving its folder and
                                // version file unchanged.
                                var result = await RequestData(url);
                                if (result != null)
                                {
                                    var version = (long)item["version"];
                                    var appId = (string)item["appId"];
                                    // The folder is built by string concatenation, so any
                                    // separator between dynamicMaterialDirectory and
                                    // PaidCharacterFolder must come from those values.
                                    string dir = appId == APPID_PAID_CHARACTER ? dynamicMaterialDirectory + PaidCharacterFolder : dynamicMaterialDirectory;
                                    var ms = new System.IO.MemoryStream(result);
                                    var zip = new System.IO.Compression.ZipArchive(ms);
                                    foreach (var entry in zip.Entries)
                                    {
                                        // A folder entry has an empty name and nothing to write.
                                        if (string.IsNullOrEmpty(entry.Name))
                                        {
                                            continue;
                                        }
                                        // Only entry.Name (the file name) is used, so the zip's
                                        // folder layout is flattened. Two entries with the same
                                        // name in different folders write to one path, and the
                                        // later entry wins.
                                        string entryPath = System.IO.Path.Combine(dir, entry.Name);
                                        // An entry whose resolved path leaves dir is logged and
                                        // skipped, while the rest of the archive is still
                                        // unpacked.
                                        if (!IsInsideFolder(dir, entryPath))
                                        {
                                            HotLog.Error($"GetDynamicMaterialConfig skipped entry: {entry.FullName}");
                                            continue;
                                        }
                                        var stream = entry.Open();
                                        var sr = new System.IO.StreamReader(stream);
                                        // The entry is decoded as text and rewritten with
                                        // WriteAllText, which replaces any existing file of that
                                        // name.
                                        var text = sr.ReadToEnd();
                                        System.IO.File.WriteAllText(entryPath, text);
                                        stream = null;
                                        sr = null;
                                        text = null;
                                    }
                                    // The version file is written only after every entry has been
                                    // written. If extraction throws, the outer catch skips this
                                    // step and the old version file stays.
                                    if (version > 0)
                                    {
                                        LitJson.JsonData info = new LitJson.JsonData();
                                        info["version"] = version;
                                        // Also plain concatenation, so versionFile must begin with
                                        // whatever separator the path needs.
                                        string infoPath = dir + versionFile;
                                        System.IO.File.WriteAllText(infoPath, info.ToJson());
                                        info = null;
                                        infoPath = null;
                                    }
                                    appId = null;
                                    dir = null;
                                    ms = null;
                                    zip = null;
                                }
                                url = null;
                                result = null;
                            }
                        }
                    }
                    data = null;
                }
                id = null;
                config = null;
                res = null;
                webApi = null;
            }
            catch (Exception e)
            {
                HotLog.Error($"GetDynamicMaterialConfig exception: {e.Message}");
            }
        }

        /// <summary>
        /// Resolves both paths to full form. It trims trailing separators from the folder and adds
        /// exactly one back, so folder "/a/b" gives root "/a/b/". Then "/a/b/x.txt" passes, while
        /// "/a/bc/x.txt" and "/a/b/../c.txt" (which resolves to "/a/c.txt") fail. An empty folder
        /// means the current directory, and the comparison is ordinal, so it is case-sensitive.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            string root = System.IO.Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder)
                .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)
                + System.IO.Path.DirectorySeparatorChar;
            string full = System.IO.Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.Ordinal);
        }

        #endregion

        #region 上传用户信息
        /// <summary>
        /// Returns 1 on success, 2 when the server reports code 3000 (its own errorMsg is shown),
        /// and -1 for any other failure with a localized message. The same code and message, empty
        /// on success, are also sent as EVENT_SAVEUSER_RESULT.
        /// </summary>
        public async FSTask<int> RequestUpdateUserInfoAsync(long id, EditableUserInfo newData)
        {   
            var statusCode = -1;
            var msg = "";
            var webApi = WebAPI.Instance;
            await webApi.RequestUpdateUserInfoAsync(id, newData.ToJson());
            if (webApi.errorCode != 0)
            {
                //indicate network offline
                if (UnityEngine.Application.internetReachability == NetworkReachability.NotReachable)
                {
                    msg = I18NEx.Str("SaveProfileError1");
                }
                else if (webApi.errorCode == 3000)
                {
                    msg = webApi.errorMsg;
                    statusCode = 2;
                }
                else
                {
                    msg = I18NEx.Str("SaveProfileError2");
                }
            }
            else
            {
                statusCode = 1;
            }
            SendNotification(EVENT_SAVEUSER_RESULT, statusCode, msg);
            return statusCode;
        }
        #endregion

        #region 请求头像列表

        /// <summary>
        /// Rebuilds HeadIconList from the server list, applies index overrides for one app, then
        /// picks a default icon.
        /// </summary>
        public async FSTask RequestHeadListAsync()
        {
            var webApi = WebAPI.Instance;
            await webApi.RequestOfficalAvatarListAsync(UserId);
            // The list is cleared before the error check, so a failed request leaves it empty.
            HeadIconList.Clear();
            if (webApi.errorCode == 0)
            {
                var data = webApi.requestedData["data"];
                for (int i = 0; i < data.Count; i++)
                {
                    HeadIconList.Add(data[i]["url"].ToString());
                }
            }
            HotLog.Debug($"APPName:{GlobalSettings.AppName}");
            // When the app name equals this literal, tempHeadUrlDic replaces urls by index. A key
            // at or beyond the list count is ignored, so with 5 urls the key 5 does nothing.
            if(GlobalSettings.AppName== "雪球AI课")
            {
                foreach (var entry in tempHeadUrlDic)
                {
                    if (HeadIconList.Count > entry.Key)
                        HeadIconList[entry.Key] = entry.Value;
                }
            }
            // DefaultHeadIcon is the seventh url (index 6). With fewer than 7 urls it keeps its
            // previous value.
            if (HeadIconList.Count > 6)
            {
                DefaultHeadIcon = HeadIconList[6];
            }
        }
        #endregion
        #region 从服务器获取是否上传过人脸信息
        /// <summary>
        /// On success, sets AIDogProxy's IsFaceRecorded and sends EVT_DOG_REFRESH_FACE_INPUT_STATE
        /// with source "check" and the result. On a failed request nothing is sent and the flag is
        /// left as it was.
        /// </summary>
        public async FSTask RequestFaceRecordData(long userId)
        {
            try
            {
                var webApi = WebAPI.Instance;
                await webApi.CheckHasHeadPhoto(userId);
                if (webApi.errorCode == 0)
                {
                    var body = new LitJson.JsonData();
                    body["source"] = "check";
                    var result = webApi.requestedData["data"].ReadBool("result");
                    body["result"] = result;
                    AIDogProxy.Instance.IsFaceRecorded = result;
                    VeryFacade.Instance.SendNotification(HotEvents.EVT_DOG_REFRESH_FACE_INPUT_STATE, body);
                    body = null;
                }
                webApi = null;
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError($"RequestFaceRecordData exception:{ex.Message}");
            }
        }
        #endregion
        #region 上传人脸数据
        #endregion
        #region 打开机器人的小程序
        /// <summary>
        /// 打开机器人的小程序
        /// </summary>
        public async FSTask UploadWork(string uuId, LitJson.JsonData body, bool needMic, bool needCamera, bool needFaceInput, string boardName)
        {
            try
            {
                // Success and failure both send EVT_DOG_EXP_WORK_QR_URL_RESULT carrying uuId, so a
                // listener matches the reply to its request by uuId and checks for errorCode to
                // tell the two apart.
                var webApi = WebAPI.Instance;
                await webApi.PostWorkData(body);
                if (webApi.errorCode == 0)
                {
                    var data = webApi.requestedData["data"];
                    var json = new LitJson.JsonData();
                    json["uuId"] = uuId;
                    json["workId"] = data["workId"];
                    string url = data.ReadString("miniProgramUrl");
                    url = url.Replace("\\u0026", "&");
                    // Parameters are appended with a leading "&", so the base url must already
                    // hold a query. For example "base?a=1" becomes
                    // "base?a=1&workURL=...&needMic=True&needCamera=False&needFaceInput=False&boardName=X".
                    // Booleans are formatted as True/False, and values are inserted without
                    // escaping.
                    url += $"&workURL={body.ReadString("workURL")}&needMic={needMic}&needCamera={needCamera}&needFaceInput={needFaceInput}";
                    url += "&boardName=" + boardName; 
                    json["qrUrl"] = url;
                    VeryFacade.Instance.SendNotification(HotEvents.EVT_DOG_EXP_WORK_QR_URL_RESULT, json);
                    data = null;
                    json = null;
                    url = null;
                }
                else
                {
                    throw new Exception("RequestExpWorkQRUrl error:" + webApi.errorCode);
                }
                webApi = null;
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError($"UploadWork exception:{ex.Message}");
                var errBody = new LitJson.JsonData();
                errBody["uuId"] = uuId;
                // An errorCode of 0 here means the request succeeded and something later threw,
                // such as reading the reply, so 1003 is reported. The message falls back to a
                // fixed literal in the same way.
                errBody["errorCode"] = WebAPI.Instance.errorCode == 0 ? 1003 : WebAPI.Instance.errorCode;
                errBody["errorMsg"] = string.IsNullOrEmpty(WebAPI.Instance.errorMsg) ? "二维码生成失败" : WebAPI.Instance.errorMsg;
                VeryFacade.Instance.SendNotification(HotEvents.EVT_DOG_EXP_WORK_QR_URL_RESULT, errBody);
                errBody = null;
            }
        }
        #endregion
        #region 获取隐私政策
        /// <summary>
        /// 获取隐私政策
        /// </summary>
        public async FSTask GetPrivacyPolicy()
        {
            try
            {
                // ConstructDefault runs before the request, so its work takes effect even when the
                // request fails.
                ConstructDefault();
                var webApi = WebAPI.Instance;
                await webApi.RequestAgreement(UserId);
                if (webApi.errorCode == 0)
                {
                    if (webApi.requestedData.ContainsKey("data"))
                    {
                        var data = webApi.requestedData["data"];
                        if (data != null)
                        {
                            if (data.IsArray)
                            {
                                for (int htmlCount = 0; htmlCount < data.Count; htmlCount++)
                                {
                                    var info = new MultiBodyInfo();
                                    info.Parse(data[htmlCount]);
                                   // Parsing stops at the first entry with an unsupported subject
                                   // (break, not continue), so that entry and every entry after it
                                   // are dropped.
                                   bool isSupportSubject= SubjectsDefine.CheckSupport(info.subjectId);
                                    if (isSupportSubject ==false)
                                    {
                                        break;
                                    }
                                    // The list keeps every parsed entry, duplicates included,
                                    // while the dictionary keeps only the first entry for each
                                    // multiBodyId.
                                    multiBodyInfoList.Add(info);
                                    if (!multiBodyInfoDic.ContainsKey(info.multiBodyId))
                                    {
                                        multiBodyInfoDic.Add(info.multiBodyId, info);
                                    }
                                }
                                // Set whenever data is an array, even an empty one or one cut
                                // short by the break. It is not set on a request error, a missing
                                // data key or non-array data.
                                isInited = true;
                                UnityEngine.Debug.Log("multiBodyInfoList.Count =" + multiBodyInfoList.Count);
                            }
                        }
                        data = null;
                    }
                }
                else
                {
                    Debug.LogErrorFormat("RequestAgreement errorCode:{0}, errMsg：{1}",webApi.errorCode,webApi.errorMsg);
                }
                webApi = null;
            }
            catch (Exception ex)
            {
                // Exceptions are only logged, so isInited and the lists may hold partial results
                // from a parse that threw partway.
                UnityEngine.Debug.LogError($"RequestAgreement exception: {ex.Message}");
            }
        }
        #endregion
    }
}
