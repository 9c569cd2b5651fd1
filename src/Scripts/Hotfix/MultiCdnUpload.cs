/*
 * Fetches and caches per-scene upload configurations, temporary credentials plus bucket and domain
 * data, from the gateway's STS endpoint. GetCdnConfigBySceneId returns a cached, unexpired list
 * when one exists. Otherwise it asks for the scene's gateway name with up to three timed attempts
 * and parses each returned entry into an UploadCdnConfig. Host and token come from
 * MultiCdnMgr.Instance, and fetch failures are reported through TrackSstFail.
 */
using LitJson;
using SensorsAnalytics;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;

namespace Scripts.Hotfix {
    public class MultiCdnUpload {
        //单例
        private static MultiCdnUpload _instance;
        /// <summary>
        /// Created on first access and shared by all callers, so the per-scene cache lives for the
        /// whole session.
        /// </summary>
        public static MultiCdnUpload Instance {
            get {
                if (_instance == null) {
                    _instance = new MultiCdnUpload();
                }
                return _instance;
            }
        }

        /// <summary>
        /// None and Course have no entry in sceneNameDic. For them HasScene is false and a config
        /// lookup fails inside the try and returns null.
        /// </summary>
        public enum SceneId {
            None,
            Project,
            OnlineClass,
            Log,
            Avatar,
            /// <summary>Course files (the API's default upload scene); it has no upload config of its own.</summary>
            Course,
        }

        /// <summary>The cloud an upload config belongs to (<see cref="UploadCdnConfig.cloudId"/>; 0 is none).</summary>
        public enum CloudId {
            Ali = 1,
            Tencent = 2,
        }

        /// <summary>
        /// Maps each uploadable scene to the sceneId string sent to the gateway.
        /// </summary>
        private Dictionary<SceneId, string> sceneNameDic;
        /// <summary>
        /// Cached configs per scene; a list's expiry is judged from its first entry only.
        /// </summary>
        private Dictionary<SceneId, List<UploadCdnConfig>> cdnConfigs;
        public bool Enable;


        private const float MAX_WAIT_TIME = 10f;
        private const float MAX_TRY_COUNT = 3f;
        private float elapsedTime = 0;
        private float startTime;
        /// <summary>
        /// Reset before each fresh lookup, so every scene fetch gets its own three attempts.
        /// </summary>
        private int tryCount = 0;
        private bool isTimeOut;
        private AppProxy _appProxy;

        public MultiCdnUpload() {
            Dictionary<SceneId, string> tempDic = new Dictionary<SceneId, string>();
            tempDic.Add(SceneId.Project, "app-u3d-project-upload-u");
            tempDic.Add(SceneId.OnlineClass, "app-u3d-onlineclass-upload-u");
            tempDic.Add(SceneId.Log, "app-u3d-log-upload-u");
            tempDic.Add(SceneId.Avatar, "app-u3d-user-avatar-upload-u");
            sceneNameDic = tempDic;
            cdnConfigs = new Dictionary<SceneId, List<UploadCdnConfig>>();
            Enable = false;
        }

        /// <summary>
        /// Returns null when the scene is unknown, the fetch fails or the server reports an error.
        /// A successful list is stored in the cache before its entries are parsed into it.
        /// </summary>
        public async Task<List<UploadCdnConfig>> GetCdnConfigBySceneId(SceneId sceneId) {
            List<UploadCdnConfig> resultCdns = null;
            try {
                if (!GetUnExpriredConfig(sceneId, out resultCdns)) {
                    tryCount = 0;
                    JsonData json = await RequestCdnConfig(sceneNameDic[sceneId]);
                    if (json != null) {
                        int errcode = VeryFS.Framework.App.JsonDataExtension.ReadInt(json, "errcode", 0);
                        if (errcode == 0 && json.ContainsKey("data")) {
                            JsonData data = json["data"];
                            if (data != null) {
                                List<UploadCdnConfig> cdnList = new List<UploadCdnConfig>();
                                cdnConfigs[sceneId] = cdnList;
                                foreach (JsonData cdn in data) {
                                    UploadCdnConfig config = new UploadCdnConfig(cdn);
                                    cdnList.Add(config);
                                }
                                resultCdns = cdnList;
                            }
                        } else {
                            TrackSstFail(sceneNameDic[sceneId], $"server response, errcode={errcode}");
                            UnityEngine.Debug.LogError($" MultiCdnUpload RequestCdnConfig respone err : errcode = {errcode}");
                        }

                    }
                }
            }
            catch (Exception e) {
                Debug.LogError("MultiCdnUpload InitCdnConfig Exception: " + e?.ToString());
            }
            return resultCdns;
        }

        /// <summary>
        /// Treats a scene as cached only when its list is non-empty and unexpired. An expired list
        /// is removed, so the next call fetches again.
        /// </summary>
        private bool GetUnExpriredConfig(SceneId sceneId, out List<UploadCdnConfig> configs) {
            bool hasCache = false;
            configs = null;
            if (cdnConfigs.ContainsKey(sceneId) && cdnConfigs[sceneId].Count > 0) {
                configs = cdnConfigs[sceneId];
                // Uses the same clock that UploadCdnConfig used to set expirationUnix. An entry
                // parsed at time T with duration D stays valid while the current time is at most T
                // plus D.
                long unixTimeNow = TimeSource.UtcLoacalTime();
                long expirationUnix = configs[0].expirationUnix;
                if (unixTimeNow > expirationUnix) {
                    configs = null;
                    cdnConfigs.Remove(sceneId);
                    Debug.Log($"MultiCdnUpload GetUnExpriredConfig unixTimeNow={unixTimeNow} expirationUnix={expirationUnix} expired=true");
                } else {
                    hasCache = true;
                }
            }
            return hasCache;
        }

        /// <summary>
        /// Same polling and recursive retry as the download config request, but only the final
        /// failure is tracked. Attempts 1 and 2 retry silently, and a third failure sends one event
        /// with its own error. The parameter holds the gateway scene name, not the enum.
        /// </summary>
        private async Task<JsonData> RequestCdnConfig(string sceneId) {
            isTimeOut = false;
            elapsedTime = 0f;
            startTime = Time.realtimeSinceStartup;
            tryCount++;
            JsonData json = null;
            string url = string.Format(MultiCdnMgr.Instance.strHost + "/dravilix-gateway/v1/sts/uptoken?sceneId=" + sceneId);
            Debug.Log("MultiCdnUpload RequestCdnConfig url =" + url);
            UnityWebRequest req = new UnityWebRequest(url, UnityWebRequest.kHttpVerbGET);
            req.SetRequestHeader("Authorization", MultiCdnMgr.Instance.AccessToken);
            req.certificateHandler = new AppWebRequestCert();
            req.downloadHandler = new DownloadHandlerBuffer();
            req.SendWebRequest();
            while (!req.isDone && !isTimeOut) {
                elapsedTime = Time.realtimeSinceStartup - startTime;
                isTimeOut = elapsedTime > MAX_WAIT_TIME;
                await new WaitForEndOfFrame().AsTask();
            }

            if (req.result == UnityWebRequest.Result.Success) {
                string response = req.downloadHandler.text;
                Debug.Log("MultiCdnUpload RequestCdnConfig success");
                if (!string.IsNullOrEmpty(response)) {
                    json = JsonMapper.ToObject(response);
                }
                req.Dispose();
            } else {
                string err = "";
                if (isTimeOut) {
                    err = "get sst time out";
                    req.Abort();
                    Debug.LogError($"MultiCdnUpload RequestCdnConfig timeout: tryCount={tryCount}");
                } else {
                    // A non-timeout failure reports UnityWebRequest's own error text.
                    err = req.error;
                    Debug.LogError($"MultiCdnUpload RequestCdnConfig error: err={req.result}");
                }
                req.Dispose();
                //超时重试
                if (tryCount < MAX_TRY_COUNT) {
                    json = await RequestCdnConfig(sceneId);
                } else {
                    TrackSstFail(sceneId, err);
                }
            }

            return json;
        }

        /// <summary>Whether the upload type has a gateway scene, that is, upload configs to ask for.</summary>
        public bool HasScene(SceneId sceneId) {
            return sceneNameDic.ContainsKey(sceneId);
        }

        public void ClearCache() {
            // Forces the next lookup for every scene to fetch again.
            cdnConfigs.Clear();
        }

        public void TrackSstFail(string sceneId, string err) {
            // Fetched lazily because the constructor does not look up the AppProxy.
            if (_appProxy == null) {
                _appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            }
            Dictionary<string, object> properties = new Dictionary<string, object>();
            _appProxy.FillCommonTrackProperties(properties, true);
            properties["error_msg"] = err;
            properties["scene_id"] = sceneId;
            SensorsDataAPI.Track("u3d_get_sst_fail", properties);
        }
    }
}
