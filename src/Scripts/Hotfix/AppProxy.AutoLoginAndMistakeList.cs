/*
 * Handles account and data flows for the app proxy: restoring a staff session for teacher mode,
 * auto-login from a token saved in PlayerPrefs, sending a phone verification code, loading the
 * area-code list, and fetching mistake-question pages. Each network step awaits a call on the
 * shared WebAPI.Instance and then reads the outcome from that object's errorCode and requestedData
 * fields instead of from a return value. Login state lives in UserId, AccessToken and
 * WebAPI.Instance.Token. Area codes fill codeList and areaDic. Mistake questions fill either the
 * "all" dictionary and list or the uncorrected dictionary and list, chosen by the mistakeType
 * string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Scripts.Application;
using System.Net.Http;
using Cysharp.Threading.Tasks;
using VeryFS.Framework.Runtime;
using UnityEngine;
using SensorsAnalytics;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.App;
using System.Text;
using Spine;
using VeryFS.Creation.Runtime;
using LitJson;
using VeryFS.Utilities;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using PlayerQuestion = Dravilix.Morton3D.Player.Question;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public partial class AppProxy:VeryProxy, IAppProxyClassCenterHandle
    {
            /// <summary>The user id that the teacher mode logs in as (the staff user that
            /// <see cref="EnsureTeacherModeStaffAuth"/> takes by default).</summary>
            public const long DefaultTeacherModeUserId = 1000000000001;

            /// <summary>
            /// 教师视图：已有有效 UserId/AccessToken 时直接返回成功；否则尝试重新拉取 Staff+Token 并 DoAccessLogin。
            /// </summary>
 public async VeryFS.Utilities.Async.FSTask<bool> EnsureTeacherModeStaffAuthAsync(long staffUserId)
    {
            // 当前已有 staff token 时不做重放；不要在这里强行把 UserId 覆盖成 staffUserId，
            // 否则会把“上一个教师/教研员”的 token 错误挂到当前 UserId 上。
            if (UserId > 0 && !string.IsNullOrEmpty(AccessToken) && !string.IsNullOrEmpty(WebAPI.Instance.Token))
            {
                // Skips the network only when the user id, this proxy's token and the WebAPI token
                // are all present; if any of the three is missing, a new staff token is requested.
                return true;
            }

            // 否则是教研员或原始session丢了，需要联网重新获取
            WebAPI webAPI = WebAPI.Instance;
            // The response is not returned by the call; it is read from the singleton's errorCode
            // and requestedData right after the await.
            await webAPI.RequestStaffToken(staffUserId);
            if (webAPI.errorCode == 0 && webAPI.requestedData != null && webAPI.requestedData.ContainsKey("data"))
            {
                LitJson.JsonData dataObj = webAPI.requestedData["data"];
                // A "data" object lacking either key counts as a failure and is logged at the line
                // below.
                if (dataObj.ContainsKey("userId") && dataObj.ContainsKey("token"))
                {
                    // The response is checked for "userId" and "token" keys; the id handed to
                    // DoAccessLogin is the userId value in the response.
                    long staffUserIdFromResp = long.Parse(((object)dataObj["userId"]).ToString());
                    // ToString is used so the token is taken as text whatever its JSON node type.
                    string staffToken = ((object)dataObj["token"]).ToString();
                    DoAccessLogin(staffUserIdFromResp, staffToken, true);
                    return true;
                }
                HotLog.Error("EnsureTeacherModeStaffAuth failed, missing userId or token in response");
                return false;
            }
            // Covers a nonzero errorCode, a null requestedData and a response without a "data"
            // key.
            HotLog.Error($"EnsureTeacherModeStaffAuth failed, errorCode={webAPI.errorCode}, msg={webAPI.errorMsg}");
            return false;
    }
        /// <summary>
        /// Returns false without touching the network when either saved key is missing. Any
        /// exception thrown inside the try is caught and logged, so the caller only ever sees true
        /// or false.
        /// </summary>
        public async VeryFS.Utilities.Async.FSTask<bool> AutoLogin()
        {
            bool isSuccess = false;
            try
            {
                // Both the token key and "USERID" must exist. Otherwise isSuccess stays false, and
                // only the failure event below is tracked.
                if (PlayerPrefs.HasKey(TokenKey) && PlayerPrefs.HasKey("USERID") )
                {
                    // The click event is tracked before the saved values are checked, so it is
                    // sent even when the values turn out to be empty.
                    var properties = BuildCommonTrackProperties(false);
                    properties["loginType"] = "auto";
                    SensorsDataAPI.Track("u3d_login_button_click", properties);
                    string token = PlayerPrefs.GetString(TokenKey, "");
                    string userId = PlayerPrefs.GetString("USERID", "");
                    if (!string.IsNullOrEmpty(token) && !string.IsNullOrEmpty(userId))
                    {    
                        WebAPI webAPI = WebAPI.Instance;
                        // Exchanges the saved token for a new one; on success the new token is in
                        // requestedData["data"]["token"].
                        await webAPI.ChangeTokenAsync(token, GetExtraHeaders());
                        if (webAPI.errorCode == 0)
                        {
                            
                            LoginInfo = new LoginInfo();
                            // LitJson's explicit string cast throws if the node is not a string;
                            // that exception lands in the catch below and the login counts as
                            // failed.
                            LoginInfo.token =  (string)webAPI.requestedData["data"]["token"];
                            // The user id comes from PlayerPrefs, not from the response; a
                            // non-numeric saved value makes long.Parse throw, which is also caught
                            // below.
                            UserId = long.Parse(userId);
                            AccessToken = LoginInfo.token;
                            // Setting the WebAPI token makes later requests carry the refreshed
                            // token.
                            webAPI.Token = AccessToken;

                            // The refreshed token overwrites both the normal and the teacher-mode
                            // keys, and Save writes them to disk immediately.
                            PlayerPrefs.SetString(TokenKey, LoginInfo.token);
                            PlayerPrefs.SetString(TeacherModeTokenKey, LoginInfo.token);
                            PlayerPrefs.Save();
                            isSuccess = true;
                            
                            var propertiesSuccess = BuildCommonTrackProperties(true);
                            propertiesSuccess["loginType"] = "auto";
                            SensorsDataAPI.Track("u3d_login_success", propertiesSuccess);
                            var loginPhoneNum = PlayerPrefs.GetString(LOGINPHONE, string.Empty);
                            string phoneNum = PlayerPrefs.GetString(LOGINPHONE, string.Empty);

                            // The saved login phone number is appended as an extra JSON object to
                            // the tracked success payload.
                            var track = BuildTrackU3DData("u3d_login_success", "auto");
                            var data = new LitJson.JsonData();
                            data[LOGINPHONE] = phoneNum;
                            track.Add(data);
                            WebAPI.Instance.TrackU3D(track);
                        }
                        else
                        {
                            // Thrown only to reach the shared catch and failure tracking; it does
                            // not escape the method.
                            throw new Exception($"Auto login failed, errorCode: {webAPI.errorCode}, {webAPI.errorMsg}");
                        }
                    }
                    else
                    {
                        throw new Exception("Auto login failed, invalid token or userId");
                    }
                }
            }
            catch(Exception ex)
            {
                // The exception is logged and swallowed; isSuccess still holds false here unless
                // every step above finished.
                Debug.LogFormat("AppProxyLogin exceptin {0}", ex.ToString());
            }
            if (!isSuccess)
            {
                // Sent on every path that did not succeed, including the case where no saved keys
                // existed.
                WebAPI.Instance.TrackU3D(BuildTrackU3DData("u3d_login_success", "auto login fail", -1));
            }
            return isSuccess;
        }

        /// <summary>
        /// Opens the verification popup with a title and page URL and returns whatever int the
        /// window resolves with.
        /// </summary>
        public async VeryFS.Utilities.Async.FSTask<int> ReloadToken()
        {
            var param = new LitJson.JsonData();
            param["title"] = "安全验证";
            param["url"] = "http://game.local/code/index_pc.html";
            Debug.Log(param["url"]);
            int result = await Facade.ShowWindowAsync("PopupVerfyView.Common", new object[] { param }, true);
            return result;
        }

        private async VeryFS.Utilities.Async.FSTask SendVerifyCode(string phone, string countryCode)
        {
            WebAPI webAPI = WebAPI.Instance;
            Debug.Log(string.Format("Application.internetReachability = {0}", UnityEngine.Application.internetReachability));
            // With no network, the user sees an OK message box and no request is made.
            if (UnityEngine.Application.internetReachability == NetworkReachability.NotReachable)
            {
                var msgBoxRespond = await UIModule.MsgBox(
                    I18NEx.Str("NetworkError").Value,
                    I18NEx.Str("NetworkErrorMsg").Value,
                    MsgBoxType.Ok,
                    "networkError"
                );
                return;
            }

            // The verify code is requested only when the mediator returns 0; a return of 1 or 2
            // also skips the result handling below.
            int mediatorRespond = await ShowVerifyMediator();
            if(mediatorRespond == 0)
            {
                // An empty first item of _variables stops the method before any request.
                if(string.IsNullOrEmpty(_variables.Item1)) { return; }
                await webAPI.RequestVerifyCodeAsync(phone, _variables, countryCode);
            }
            
            // The error hint or the sent notification is produced only if the request was not
            // cancelled.
            if(!webAPI.IsRequestCanceled && mediatorRespond != 1 && !(mediatorRespond == 2))
            {
                bool result = webAPI.errorCode == 0;
                if (!result)
                {
                    Facade.ShowHint(GetHint(), false);
                }
                else
                {
                    if(mediatorRespond == 0)
                    {
                        // The notification carries the integer 60 as its payload.
                        SendNotification(EVENT_SENT_VERFYCODE, (object)60);
                    }                    
                }
            }
        }

        /// <summary>
        /// Tries the server first and falls back to the bundled JSON when the server returns null.
        /// Entries whose show flag is false are skipped. codeList keeps every shown entry, while
        /// areaDic keeps only the first entry for each id.
        /// </summary>
        public async FSTask<List<AppProxy.AreaCode>> RequestAreaCodeAsync()
        {
            var addrMap = await WebAPI.Instance.GetAreaCodeAsync();
            
            if (addrMap == null)
            {
                Debug.Log("load local");
                addrMap = await LoadAreaDataAsync();
            }

            if (addrMap != null) {
                // Both collections are cleared only once data is in hand; if both sources fail,
                // the old contents stay and null is returned.
                codeList.Clear();
                areaDic.Clear();
                foreach (LitJson.JsonData v in addrMap)
                {
                    var areaCode = new AppProxy.AreaCode(v);
                    if(!areaCode.show)
                    {
                        continue;
                    }
                    this.codeList.Add(areaCode);
                    if (!this.areaDic.ContainsKey(areaCode.id))
                    {
                        this.areaDic.Add(areaCode.id, areaCode);
                    }
                }
                // Returns the proxy's own codeList instance, so later calls refill the same list
                // the caller holds.
                return this.codeList;
            }
            return null;
        }

        /// <summary>
        /// Loads the bundled AreaCode.json asset, decodes its bytes as UTF-8, parses it with
        /// LitJson, and returns its "data" node. It returns null when the asset is not a TextAsset,
        /// the text is empty, or there is no "data" key.
        /// </summary>
        public async FSTask<LitJson.JsonData> LoadAreaDataAsync()
        {
            var loader = AssetLoader.StartLoad("json/AreaCode.json");
            object resObj = await loader.WaitForCompletion();
            var txtar = resObj as TextAsset;
            if (txtar == null)
            {
                Debug.Log("error read AreaCode.json");
                return null;
            }

            string str = Encoding.UTF8.GetString(txtar.bytes);
            if (string.IsNullOrEmpty(str))
            {
                return null;
            }
            var json = LitJson.JsonMapper.ToObject(str);
            loader.Release();
            if (((LitJson.JsonData)json).ContainsKey("data"))
            {
                return (LitJson.JsonData)json["data"];
            }
            return null;
        }

        /// <summary>
        /// Clears the target collection before the request, so on a network error the caller finds
        /// it empty. A mistakeType other than "all" always goes to the uncorrected collection.
        /// finishCallback runs on success, even with no records, but not on failure.
        /// </summary>
        public async FSTask _FetchMistakeList(int _subjectId, int courseCategoryId, string mistakeType,int page, int pageSize, Action finishCallback, int levelId, int unitId)
        {
            WebAPI webAPI = WebAPI.Instance;
            if (mistakeType == "all")
            {
                _allQuestionDic.Clear();
                _allQuestions.Clear();
            }
            else
            {
                _unCorrectQuestionDic.Clear();
                _unCorrectQuestions.Clear();
            }
            // The user id comes from the proxy registered under this proxy's Name, not directly
            // from this instance.
            var _appProxy = (AppProxy)Facade.RetrieveProxy(Name);
            try
            {
                // A thrown request sends the network-error event and returns; an errorCode failure
                // is handled at the bottom instead.
                await webAPI.GetExamPaperMistakeQuestionList(_appProxy.UserId, courseCategoryId, _subjectId, mistakeType, page, pageSize, levelId, unitId);
            }
            catch (Exception e)
            {
                Facade.SendNotification("EVT_MISTAKE_SHOW_NET_ERROR");
                return;
            }
            if (webAPI.errorCode == 0)
            {
                var hisPlayingRecordArray = webAPI.requestedData["data"];
                var result = new LitJson.JsonData();
                var questions = new LitJson.JsonData();
                // An empty page returns before the counters are touched, so they keep their
                // previous values.
                if (hisPlayingRecordArray.Count == 0)
                {
                    finishCallback?.Invoke();
                    return;
                }
                // Counts only records on this page; for example, 20 records returned sets the
                // count to 20, whatever the server total is.
                CurAllUnCorrectMistakeCount = hisPlayingRecordArray.Count;
                CurCorrectMistakeCount = 0;
                for (int i = 0; i < hisPlayingRecordArray.Count; i++)
                {
                    // Edits the response objects in place so that each question's data carries
                    // difficulty 0, the record's subjectId, and the record id as questionId before
                    // parsing.
                    hisPlayingRecordArray[i]["questionDetail"]["questionData"]["difficulty"] = 0;
                    hisPlayingRecordArray[i]["questionDetail"]["questionData"]["subjectId"] = hisPlayingRecordArray[i]["subjectId"];
                    hisPlayingRecordArray[i]["questionDetail"]["questionData"]["questionId"] = hisPlayingRecordArray[i]["id"];
                    questions.Add(hisPlayingRecordArray[i]["questionDetail"]["questionData"]);
                }
                result["data"] = questions;
                var playingRecordConfig = new JsonConfig(result);
                // Select is lazy, so each PlayerQuestion is built during the foreach below.
                var playingRecords = playingRecordConfig.ReadArray("data").Select(i => {
                    PlayerQuestion value = new PlayerQuestion(i);
                    return value;
                });
                foreach (var playingRecord in playingRecords)
                {
                    if (mistakeType == "all")
                    {
                        // Keyed by the parsed question id; if two records parse to the same id,
                        // only the first is kept.
                        if (!_allQuestionDic.ContainsKey(playingRecord.id))
                        {
                            _allQuestionDic.Add(playingRecord.id, playingRecord);
                            _allQuestions.Add(playingRecord);
                        }
                    }
                    else
                    {
                        if (!_unCorrectQuestionDic.ContainsKey(playingRecord.id))
                        {
                            _unCorrectQuestionDic.Add(playingRecord.id, playingRecord);
                            _unCorrectQuestions.Add(playingRecord);
                        }
                    }
                }
                if (finishCallback != null)
                {
                    finishCallback();
                }
            }
            else
            {
                Facade.SendNotification("EVT_MISTAKE_SHOW_NET_ERROR");
            }

        }
        /// <summary>
        /// Turns nonzero unitId and levelId into filters and leaves out zeros; for example, unitId
        /// 5 and levelId 0 give {"unitId": 5}. It then delegates to GetMistakeList.
        /// </summary>
        public async FSTask FetchMistakeList(int _subjectId, int courseCategoryId, string mistakeType, int page, int pageSize, Action finishCallback, int levelId, int unitId)
        {
            var filters = new Dictionary<String, int>();
            if (unitId != 0)
            {
                filters.Add("unitId", unitId);
            }
            if (levelId != 0)
            {
                filters.Add("levelId", levelId);
            }
            await GetMistakeList(_subjectId,courseCategoryId,mistakeType,page,pageSize,finishCallback,filters);            
        }

        /// <summary>
        /// Like _FetchMistakeList, but sends a filter dictionary, has no try/catch around the
        /// request, and also copies the record's uniqueId into mistakeUniqueId. It takes the
        /// mistake count from the server's page total when one is present.
        /// </summary>
        public async FSTask GetMistakeList(int _subjectId, int courseCategoryId, string mistakeType, int page, int pageSize, Action finishCallback, Dictionary<string, int> filters)
        {
            WebAPI webAPI = WebAPI.Instance;
            if (mistakeType == "all")
            {
                _allQuestionDic.Clear();
                _allQuestions.Clear();
            }
            else
            {
                _unCorrectQuestionDic.Clear();
                _unCorrectQuestions.Clear();
            }
            var _appProxy = (AppProxy)Facade.RetrieveProxy(Name);
            await webAPI.GetExamPaperMistakeQuestionListFilter(_appProxy.UserId, courseCategoryId, _subjectId, mistakeType, page, pageSize, filters);
            if (webAPI.errorCode == 0)
            {
                var hisPlayingRecordArray = webAPI.requestedData["data"];
                foreach (LitJson.JsonData curMistake in hisPlayingRecordArray)
                {
                    // Every record is rewritten before the empty-page check, so the response data
                    // is changed even when nothing is added.
                    curMistake["questionDetail"]["questionData"]["difficulty"] = 0;
                    curMistake["questionDetail"]["questionData"]["subjectId"] = curMistake["subjectId"];
                    curMistake["questionDetail"]["questionData"]["questionId"] = curMistake["id"];
                    curMistake["questionDetail"]["questionData"]["mistakeUniqueId"] = curMistake["uniqueId"];
                }
                if (webAPI.requestedData.ContainsKey("pageInfo"))
                {
                    // Uses the server's totalCount from pageInfo rather than this page's length;
                    // without pageInfo the counters keep their previous values.
                    CurAllUnCorrectMistakeCount = (int)webAPI.requestedData["pageInfo"]["data"]["totalCount"];
                    CurCorrectMistakeCount = 0;
                }
                // Unlike _FetchMistakeList, the counters may already be updated when an empty page
                // returns here.
                if (hisPlayingRecordArray.Count == 0)
                {
                    finishCallback?.Invoke();
                    return;
                }
                var result = new LitJson.JsonData();
                var questions = new LitJson.JsonData();

                for (int i = 0; i < hisPlayingRecordArray.Count; i++)
                {
                    questions.Add(hisPlayingRecordArray[i]["questionDetail"]["questionData"]);
                }
                result["data"] = questions;
                var playingRecordConfig = new JsonConfig(result);
                var playingRecords = playingRecordConfig.ReadArray("data").Select(i => {
                    PlayerQuestion value = new PlayerQuestion(i);
                    return value;
                });
                // Same first-wins de-duplication by question id as in _FetchMistakeList.
                foreach (var playingRecord in playingRecords)
                {
                    if (mistakeType == "all")
                    {
                        if (!_allQuestionDic.ContainsKey(playingRecord.id))
                        {
                            _allQuestionDic.Add(playingRecord.id, playingRecord);
                            _allQuestions.Add(playingRecord);
                        }
                    }
                    else
                    {
                        if (!_unCorrectQuestionDic.ContainsKey(playingRecord.id))
                        {
                            _unCorrectQuestionDic.Add(playingRecord.id, playingRecord);
                            _unCorrectQuestions.Add(playingRecord);
                        }
                    }
                }
                if (finishCallback != null)
                {
                    finishCallback();
                }
            }
            else
            {
                // Raised only for a nonzero errorCode; a thrown request propagates to the caller
                // instead.
                Facade.SendNotification(AppEvent.MistakeShowNetError);
            }

        }

    }
}
