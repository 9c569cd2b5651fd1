/*
 * Runs the app proxy's sign-in steps and its mistake book. Sign-in covers verification codes,
 * QR-session polling, code login, logout and area-code lists. Most requests judge success from
 * fields on the shared WebAPI.Instance, such as errorCode, statusCode and requestedData, read
 * right after the awaited call. Outcomes reach the UI through SendNotification and onLoginResult
 * rather than return values. Mistake-list requests refill shared question lists, dictionaries and
 * counters, and the catalogue builders group whatever _allQuestionDic holds when they run. The
 * homework part keeps unitsData and unitHomeWorkDic from GetMyWorks, and the latest-unit and
 * last-correction lookups read them.
 */
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using UnityEngine.Networking;
using System;
using System.Collections.Generic;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using VeryFS.Framework.App;
using LitJson;
using Scripts.Application.Models;
using Dravilix.Morton3D.Player;
using Environment = Scripts.Hotfix.ServerEnvironment;

namespace Scripts.Hotfix
{
    public partial class AppProxy : VeryProxy, IAppProxyClassCenterHandle
    {
        public async FSTask SendVerfyCode(string phone, string countryCode = "86")
        {
            // GetAppId also refills _variables with the client name and business type for the same
            // platform slot, so those stay in step with the id sent here.
            string appId = GetAppId();
            
            string phoneNumber = phone;
     
            // The awaited return value is discarded; success is judged only from the state this
            // call leaves on WebAPI.Instance.
            var _ = await WebAPI.Instance.SendVerificationCodeAsync(appId, phoneNumber);
            // Both conditions must hold. A 200 status with a nonzero errorCode fails, and so does
            // errorCode 0 with any other status; both take the hint path.
            if (WebAPI.Instance.errorCode == 0 && WebAPI.Instance.statusCode == 200)
            {
                SendNotification(AppCmd.SEND_VRCODE_RESULT, true);
            }
            else
            {
                // On failure the notification carries a third argument, the text GetHint picks
                // from the errorCode that was just set.
                SendNotification(AppCmd.SEND_VRCODE_RESULT, false, GetHint());
            }
        }
      


        /// <summary>
        /// Maps the last WebAPI errorCode to a message. Three codes pick fixed localized strings,
        /// two pass the server's errorMsg straight through, and any other code keeps the generic
        /// text and is logged.
        /// </summary>
        private string GetHint()
        {
            // Default text, kept for every code not matched below, including 0.
            string hint = (string)I18NEx.Str("LoginError7");
            WebAPI api = WebAPI.Instance;
            if (api.errorCode == 5001)
            {
                hint = (string)I18NEx.Str("LoginError8");
            }
            else if (api.errorCode == 5002)
            {
                hint = (string)I18NEx.Str("LoginError9");
            }
            else if (api.errorCode == 5003)
            {
                hint = (string)I18NEx.Str("LoginError10");
            }
            else if (api.errorCode == 2003)
            {      
                // For this code and the next, the wording shown comes from the response itself,
                // not from the localization tables.
                hint = api.errorMsg;
            }
            else if (api.errorCode == 2024)
            {
                hint = api.errorMsg;
            }
            else
            {
                // Only unmatched codes are logged; matched ones return their hint silently.
                Debug.LogFormat("Get verify code failed, errorCode: {0}, {1}", api.errorCode, api.errorMsg);
            }
            return hint;
        }

        /// <summary>
        /// Picks one slot per platform: the OS enum value minus one, clamped into the CaptchaAppIds
        /// range. That slot is then used for Clientnames and BusinessTypes as well. Example: an OS
        /// value of 3 gives slot 2, and a value of 0 gives -1, which the clamp raises to slot 0.
        /// </summary>
        public string GetAppId()
        {
            // Resets the whole tuple first, so fields other than Item3 and Item4 do not keep
            // values from an earlier call.
            _variables = default;
            var CaptchaAppIds = GlobalSettings.CaptchaAppIds;
            int index = (int)PlatformDetector.CurrentOS - 1;
            // The clamp uses only CaptchaAppIds' length. Clientnames and BusinessTypes are read
            // with the same slot, so they need at least as many entries.
            index = Mathf.Clamp(index, 0, CaptchaAppIds.Length - 1);
            var _businessTypes = GlobalSettings.BusinessTypes;
            _variables.Item3 = GlobalSettings.Clientnames[index];
            _variables.Item4 = _businessTypes[index];
            return CaptchaAppIds[index];
        }


        /// <summary>
        /// 退出登录
        /// </summary>
        public void Logout()
        {
            // Clears the in-memory identity first: phone, user id set to -1, and the token on both
            // this proxy and WebAPI. The persisted copies, the per-user caches and the user-bound
            // services follow.
            LastLoginPhone = "";
            UserId = -1;
            AccessToken = "";
            WebAPI.Instance.Token = "";
            ClassIds = null;
            _filterSoftPythonCode = -1;
            OssAPI.Instance.Reset();
            // The token and user id are overwritten with empty strings, while the phone key is
            // deleted outright. Save below writes all three changes to storage together.
            PlayerPrefs.SetString(TokenKey, "");
            PlayerPrefs.SetString("USERID", "");
            PlayerPrefs.DeleteKey(LOGINPHONE);
            // Writes the cleared values now instead of leaving them for PlayerPrefs' own save when
            // the application quits.
            PlayerPrefs.Save();
            ClearCourseData();
            ClearQuestData();

            // Services bound to the signed-in user are shut down only after the stored data is
            // cleared.
            IMHelper.Instance.Destroy();
            SensorsAnalytics.SensorsDataAPI.Logout();
            EyeProtection.Instance.Dispose();
            UniversalUtils.ClearUniversalModels();
        }
       
        /// <summary>
        /// Accepts any string of length 11 or more that begins with '1', with no digit check.
        /// "12345678901" passes, while "1234567890" (ten characters) and "22345678901" fail.
        /// </summary>
        public bool CheckChinaPhone(string input)
        {
            if (input.Length < 11) return false;
            return input.StartsWith("1");
        }

        /// <summary>
        /// 循环剝錤废询是否扫码成功
        /// </summary>
        /// <param name="sessionID"> 轮询的唯一标识 </param>
        /// <param name="_type">  1 是登录  2 是绑定  </param>
        public async void LoopChecher(string sessionID, CheckType _type, Func<string, Dictionary<string, string>, FSTask<string>> CheckFucn)
        {
            // Polls CheckFucn with the session id every intervalTime until the reply shows an
            // error, a user or an expired code, or until a newer poll takes over. errorCode starts
            // at -1 and changes only when a reply has one of the two keys, so a first reply with
            // neither key ends the loop as an error. The value carries over between passes.
            int errorCode = -1;
            string errorMsg = "";
            bool isLoginOver = false;
            // Starts true, so a data block with neither a user nor an expiry key counts as expired
            // until some reply sets the flag. A false from an earlier pass carries into later
            // ones.
            bool isQrCodeExpire = true;

            // Set before the first await so that the loop condition holds on the first pass. A
            // new round makes an earlier poll, and a cancel pending from before, stop no more.
            int round = ++checkRound;
            // Set here, not by the caller, so a fresh poll revives a flag that an earlier poll or
            // cancel left false.
            isChecking = true;
            HotLog.Info("sessionID::::" + sessionID);
            JsonData requestedData;
            string checkResult;
            do
            {
                // The delay comes before each request, so the first check goes out one
                // intervalTime after the call.
                await FSTask.Delay(intervalTime);
                
                // Extra headers are fetched again on every pass, so header changes between polls
                // are picked up.
                checkResult = await CheckFucn(sessionID, GetExtraHeaders());
                // A poll started since then has taken over; this one ends without acting.
                if (round != checkRound) break;

                try
                {
                    // A parse failure or a failed cast throws into the catch below. That only
                    // schedules a cancel, so polling goes on until the delayed cancel clears the
                    // flag.
                    requestedData = JsonMapper.ToObject(checkResult);
                    // Both spellings of the key are accepted; errCode is read first when both
                    // appear.
                    if (requestedData.ContainsKey("errCode"))
                    {
                        errorCode = (int)requestedData["errCode"];
                    }
                    else if (requestedData.ContainsKey("errcode"))
                    {
                        errorCode = (int)requestedData["errcode"];
                    }

                    if (errorCode != 0)
                    {
                        // Stops at once with no notification sent on this path.
                        isChecking = false;
                        break;
                    }

                    JsonData data = requestedData["data"];

                    // When the server sends data as null, this pass does nothing and the loop
                    // polls again.
                    if (data != null)
                    {
                        // Either key name for the user object selects the login branch.
                        // LoginInfo.TryParse then reads the whole data block, not just that key.
                        if ((data.ContainsKey("user") && data["user"] != null) || (data.ContainsKey("userInfo") && data["userInfo"] != null))
                        {
                            // LoginInfo is replaced on every pass that sees a user. If parsing
                            // leaves user null, nothing else happens and polling continues.
                            LoginInfo = new LoginInfo();
                            JsonData timestamp = data["timestamp"];
                       
                            LoginInfo.TryParse(data);
                            if (LoginInfo.user != null)
                            {
                                HotLog.Info("关注公众-创建账号：uid =============" + LoginInfo.user.id);
                                // Cleared before the branch. The bind branch has no break, so it
                                // relies on the loop condition to stop after this pass.
                                isChecking = false;
                                if (string.IsNullOrEmpty(LoginInfo.user.phoneNumber))
                                {
                                    // A user with no phone number is asked to bind one instead of
                                    // being logged in.
                                    SendNotification(EVENT_TIP_BIND);
                                }
                                else
                                {
                                    // Order: OnAccessLogin first, then the result notification and
                                    // callback, then a delayed cancel. The break leaves the loop
                                    // at once; the cancel only settles the shared flag later.
                                    OnAccessLogin();
                                    SendNotification(EVENT_LOGIN_RESULT, true, "");
                                    onLoginResult(true);
                                    CancelLoop();
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // isQrCodeExpire is used instead of isUrlExpire when both keys are
                            // present.
                            if (data.ContainsKey("isQrCodeExpire"))
                            {
                                isQrCodeExpire = (bool)data["isQrCodeExpire"];
                            }
                            else if (data.ContainsKey("isUrlExpire"))
                            {
                                isQrCodeExpire = (bool)data["isUrlExpire"];
                            }

                            // On expiry the flag is not cleared at once. Polling continues until
                            // the delayed cancel fires, one interval plus 100 ms later.
                            if (isQrCodeExpire)
                            {
                                // The tuple tells listeners which CheckType the expired code
                                // belonged to.
                                SendNotification(EVENT_QRC_CODE_EXPIRE, new Tuple<bool, CheckType>(isQrCodeExpire, _type));
                                CancelLoop();
                            }
                        }

                    }
                }
                catch (Exception e)
                {
                    // Only the exception message is logged, and the scheduled cancel, not the
                    // catch itself, ends the loop.
                    CancelLoop();
                    Debug.LogFormat("WebAPI.LoginAsync: {0}", e.Message);
                }

            } while (IsChecking);
        }

        /// <summary>The poll that runs now; a poll or a cancel of an earlier one leaves it be.</summary>
        private static int checkRound;

        /// <summary>
        /// Clears isChecking only after intervalTime + 100 ms, unless a new poll has started by
        /// then. A poll already waiting in its delay can still finish once before the loop
        /// condition is read again.
        /// </summary>
        public void CancelLoop()
        {
            // Captures the round now. If LoopChecher starts a new poll before the timer fires, the
            // round no longer matches and the new poll's flag is left alone. Example: an
            // intervalTime of 2000 gives a 2100 ms timer.
            int round = checkRound;
            timer = FSTimer.Create(intervalTime + 100, _ =>
            {
                if (round == checkRound) isChecking = false;
                // After firing, the field no longer refers to this timer.
                timer = null;
            });
        }

        /// <summary>
        /// 注册显示二维码 (扫码绑定)
        /// </summary>
        public async void ShowBindQRCode(bool isRefresh = false)
        {
            // Fetches a bind session and opens the QR popup with three arguments in this order:
            // the localized title, Item2 from the reply, then the session id in Item1.
            // GlobalDefine.UseUniversal chooses between the universal and the common popup.
            var result = await WebAPI.Instance.BindWechatGetQRCodeAsync();
            HotLog.Info("sessionId: ", result.Item1);
            string viewName =  GlobalDefine.UseUniversal ? "PopupQRCode.Universal" : "PopupQRCode.Common";
            await VeryFacade.Instance.ShowWindowAsync(viewName, new object[] 
            { 
                I18NEx.Str("BindPhone"), 
                 result.Item2 , 
                 result.Item1 
            }, true);
        }

        #region 区号处理
        /// <summary>
        /// 请求获取手机号区号 并注册到 WebAPI 缓存下来,网络异常兜底数据
        /// </summary>
        public async FSTask<List<AreaCode>> InitAreaCodeAsync()
        {
            // Fallback list with one entry for country code 86, used when the request fails.
            AreaCode[] worldArea = new AreaCode[] { new AreaCode(0, "ZH-CN", "中国", "86", "zhongguo", "ZG") };
            WebAPI api = WebAPI.Instance;
            var data = await LoadAreaDataAsync();
            // Success needs non-null data plus errorCode 0 and status 200 from the shared WebAPI
            // state left by the load call.
            if (data != null && api.errorCode == 0 && api.statusCode == 200)
            {
                // Each successful call builds a new list. Entries that fail TryParse are logged by
                // their index and left out, so list positions do not match the server's order.
                codeList = new List<AreaCode>();
                var count = data.Count;
                for (int i = 0; i < count; i++)
                {
                    var jd = data[i];
                    var areaCode = new AreaCode();
                    bool paserSuccess = areaCode.TryParse(jd);
                    if (paserSuccess)
                    {
                        codeList.Add(areaCode);
                        areaDic.Add(areaCode.id, areaCode);
                    }
                    else
                    {
                        Debug.LogFormat("PaserAreaCodeFailed, {0}", i);
                    }
                }
                // Sorted ascending by numeric code, so the positions used by GetCodebyIndex and
                // GetIndex refer to this sorted order. Example: codes 86, 1, 44 become 1, 44, 86.
                codeList.Sort(CodeSort);
            }
            else
            {
                // Production gets the ZH-CN fallback entry; other environments get the same entry
                // under a different key string. Neither path writes to areaDic.
                codeList = WebAPI.Instance.Environment == Environment.Product ? new List<AreaCode>(worldArea) :
                    new List<AreaCode>() { new AreaCode(0, "CAMERA_SCAN_ZH_CN", "中国", "86", "zhongguo", "ZG") };
            }

            return codeList;
        }
        //获得区号
        public AreaCode GetCodebyIndex(int index)
        {
            // Positions at or past the end return null; positions come from the sorted codeList.
            if (index >= codeList.Count)
            {
                return null;
            }
            return codeList[index];
        }
        /// <summary>
        /// Linear search by exact, case-sensitive country string. Returns the first match's
        /// position, or -1 when the list is not loaded or nothing matches.
        /// </summary>
        public int GetIndex(string country)
        {
            if (codeList == null)
                return -1;
            for (int i = 0; i < codeList.Count; i++)
            {
                if (codeList[i].country == country)
                {
                    return i;
                }
            }
            return -1;
        }

        public List<AreaCode> GetCodeList()
        {
            return codeList;
        }
        /// <summary>
        /// Reads only areaDic, which successful loads fill, so the fallback entries are not found
        /// here and the result is null.
        /// </summary>
        public AreaCode GetAreaCode(int id)
        {
            AreaCode areaCode = null;
            areaDic.TryGetValue(id, out areaCode);
            return areaCode;
        }
        /// <summary>
        /// Orders by the difference of the numeric codes: 1 against 86 gives -85, so 1 sorts first.
        /// A null on either side compares as equal.
        /// </summary>
        private int CodeSort(AreaCode x, AreaCode y)
        {
            if (x == null || y == null) return 0;
            return x.code - y.code;
        }
        /// <summary>
        /// Appends userid to the SHOWED prefix, so each user gets a separate key.
        /// </summary>
        public string KeyOfShow => SHOWED + userid;
        #endregion

        /// <summary>
        /// Logs in with an authorization code and country code, then reads the reply from
        /// api.requestedData rather than from the awaited result. Error 2002 reports failure with
        /// the server message. Student-type users and users without a phone are routed to binding.
        /// Everything else goes through ProcessLoginRes.
        /// </summary>
        public async void WechatLogin(string code, string countryCode = "86")
        {
            WebAPI api = WebAPI.Instance;
            var headers = GetExtraHeaders();
            await api.WechatLoginAsync(code, countryCode, headers);

            JsonData dataBody = api.requestedData["data"];
            // ReadInt falls back to -1 when errcode is absent; that is not 2002, so the normal
            // path continues.
            int errocode = api.requestedData.ReadInt("errcode", -1);
            string errmsg = api.requestedData.ReadString("errmsg", "");
            if (errocode == 2002)
            {
                SendNotification(EVENT_LOGIN_RESULT, false, errmsg);
                onLoginResult(false);
                return;
            }

            if (dataBody != null)
            {
                var isBindingOtherPhoneNumber = dataBody.ReadBool("isBindingOtherPhoneNumber");
                var isBindingPhoneNumber = dataBody.ReadBool("isBindingPhoneNumber");
                // The userInfo check runs unless both binding flags are true; if either is false,
                // the user record decides whether binding comes first.
                if (!isBindingPhoneNumber || !isBindingOtherPhoneNumber)
                {
                    if (dataBody.ContainsKey("userInfo") && dataBody["userInfo"] != null)
                    {
                        User user = new User();
                        bool b = user.TryParse(dataBody["userInfo"]);
                        if(b)
                        {
                            // Student-type users, and users whose phone is null, empty or
                            // whitespace, are sent to binding and get no login-result
                            // notification.
                            if (user.userType == UserType.Student || string.IsNullOrWhiteSpace(user.phoneNumber))
                            {
                                SendNotification(EVENT_TIP_BIND);
                                return;
                            }
                        }
                        else
                        {
                            // An unparsable userInfo ends the method with no notification.
                            return;
                        }
                    }
                }
            }

            (bool succeed, string hint) res = ProcessLoginRes();
            bool succeed = res.succeed;
            string hint = res.hint;
            SendNotification(EVENT_LOGIN_RESULT, succeed, hint);
            onLoginResult(succeed);
        }

        public static PreLogin CreateLoginData(UnityEngine.RuntimePlatform platform)
        {
            // The Windows player and editor and both macOS targets share LoginDataPc. iPhone and
            // Android get their own types, and every other platform gets the base PreLogin.
            switch (platform)
            {
                case UnityEngine.RuntimePlatform.WindowsPlayer:
                case UnityEngine.RuntimePlatform.WindowsEditor:
                case UnityEngine.RuntimePlatform.OSXEditor:
                    return new LoginDataPc();
                case UnityEngine.RuntimePlatform.OSXPlayer:
                    return new LoginDataPc();
                case UnityEngine.RuntimePlatform.IPhonePlayer:
                    return new LoginDataIos();
                case UnityEngine.RuntimePlatform.Android:
                    return new LoginDataAndroid();
                default:
                    return new PreLogin();
            }
        }
        public void TransferData()
        {
            // The platform object is created on the first call only and reused after that; the
            // merge runs on every call.
            if (preLogin == null)
            {
                preLogin = CreateLoginData(UnityEngine.Application.platform);
            }
            preLogin.MergeLoginData();
        }

        /// <summary>
        /// Every set, even one with an unchanged value, invokes num_change when a handler is
        /// attached; CurCorrectMistakeCount below does the same.
        /// </summary>
        public int CurAllUnCorrectMistakeCount { get { return _curAllUnCorrectMistakeCount; } set { _curAllUnCorrectMistakeCount = value; if (num_change != null) num_change(); } }

        public int CurCorrectMistakeCount { get { return _curCorrectMistakeCount; } set { _curCorrectMistakeCount = value; if (num_change != null) num_change(); } }
        //清除
        public void ClearData()
        {
            // Detaches num_change first, so zeroing the two counters below fires no handler.
            num_change = null;
            CurAllUnCorrectMistakeCount = 0;
            CurCorrectMistakeCount = 0;
            curLevelAndUnitMistakeCount = 0;
            _allQuestionDic.Clear();
            _allQuestions.Clear();
            _unCorrectQuestionDic.Clear();
            _unCorrectQuestions.Clear();
        }

        /// <summary>
        /// 错题本指定题目列表（试卷）
        /// </summary>
        public async FSTask GetExamPaperMistakeList(int _subjectId, int courseCategoryId, string mistakeType, int page, int pageSize, Action finishCallback, int levelId = 0, int unitId = 0)
        {
            // Fetches the exam-paper mistake list for one subject, with ccid fixed to ExamPaper,
            // unit_state in the body, and userID and subject_id as query values. On success it
            // refills _allQuestions and both counters, then calls finishCallback. On failure it
            // logs the raw reply and the callback is not called.
            WebAPI api = WebAPI.Instance;
            JsonData _params = new JsonData();
            _params.SetJsonType(JsonType.Object);
            _params.AddTrim("unit_state", mistakeType);
            var pump = new NetworkPayload
            {
                url = WebAPI.VASQK_HOST + "API30/api/stu/mistake/list",
                body = _params.ToJson(),
                isJson = true,
                jsonType = JsonApiType.None,
                headers = HttpRequest.Instance.GetCommonHeaders(),
            };

            pump.AddQuery("ccid", (int)WebAPI.CourseCategoryType.ExamPaper);
            pump.AddQuery("userID", UserId);
            pump.AddQuery("subject_id", _subjectId);
            var req = CustomGetRequest.Get(pump);
            await req.SendAsync();
            JsonData requestedData = JsonMapper.ToObject(req.downloadHandler.text);
            // All checks must hold: code 200, errcode present and 0, and non-null data. The
            // short-circuit order keeps the int cast from running when errcode is missing.
            if (requestedData.Read("code", -1) == 200 &&
                requestedData.ContainsKey("errcode") && (int)requestedData["errcode"] == 0 &&
                requestedData.ContainsKey("data") && requestedData["data"] != null)
            {
                // The shared collections are emptied before parsing, so any old questions are gone
                // even if every item fails to parse.
                _allQuestions.Clear();
                _allQuestionDic.Clear();
                _unCorrectQuestionDic.Clear();
                _unCorrectQuestions.Clear();
                List<Question> list = new List<Question>();
                JsonData data = requestedData["data"];
                JsonData items = data.Read("items");
                foreach (var item in items.ToIEnumerable<JsonData>())
                {
                    Question2 question = new Question2();
                    bool b = question.TryParse(item);
                    if (b)
                    {
                        // Items whose metaType is 31, 17 or 34 are dropped, and items that fail
                        // TryParse are dropped without a log.
                        if ((int)question.metaType != 31 && (int)question.metaType != 17 && (int)question.metaType != 34)
                        {
                            list.Add(question);
                        }
                    }

                }
                // Counters are overwritten from the server totals, each set firing num_change; a
                // missing total reads as 0.
                CurAllUnCorrectMistakeCount = (int)data.Read("unfixMistakeTotal", 0);
                CurCorrectMistakeCount = (int)data.Read("fixedMistakeTotal", 0);
                // A new list object replaces _allQuestions; references to the old list held
                // elsewhere keep the cleared, empty one.
                _allQuestions = list;
                // The callback runs only after the counters and the list are in place.
                finishCallback();
            }
            else
            {
                Debug.LogFormat("GetPaperMistakeList failed, {0}", req.downloadHandler.text);
            }
        }

        /// <summary>
        /// 课程错题本模式及错题数量（试卷）
        /// </summary>
        public async FSTask GetMistakeList(int _subjectId, int courseCategoryId, string mistakeType, int page, int pageSize, Action finishCallback, int levelId = 0, int unitId = 0)
        {
            WebAPI api = WebAPI.Instance;
            // Exam-paper categories go to GetExamPaperMistakeList without level or unit. Other
            // categories send unitId, levelId and unit_state and fill all four collections. The
            // dictionaries are keyed by GetHashCode, so a later item with the same hash replaces
            // an earlier one there, while both stay in the lists.
            if (api.CurrentCourseCategoryType == WebAPI.CourseCategoryType.ExamPaper)
            {
                await GetExamPaperMistakeList(_subjectId, courseCategoryId, mistakeType, page, pageSize, finishCallback);

                return;
            }
            JsonData _params = new JsonData();
            _params.SetJsonType(JsonType.Object);
            _params.AddTrim("unitId", unitId);
            _params.AddTrim("levelId", levelId);
            _params.AddTrim("unit_state", mistakeType);
       
            var pump = new NetworkPayload
            {
                url = WebAPI.VASQK_HOST + "API30/api/stu/mistake/list",
                body = _params.ToJson(),
                isJson = true,
                jsonType = JsonApiType.None,
                headers = HttpRequest.Instance.GetCommonHeaders(),
            };
            // ccid here is the current WebAPI category, not the courseCategoryId argument.
            pump.AddQuery("ccid", (int)api.CurrentCourseCategoryType);
            pump.AddQuery("userID", UserId);
            pump.AddQuery("subject_id", _subjectId);
            var req = CustomGetRequest.Get(pump);
            await req.SendAsync();
            JsonData requestedData = JsonMapper.ToObject(req.downloadHandler.text);

            if (requestedData.ContainsKey("errcode") && (int)requestedData["errcode"] == 0
                && requestedData.Read("code", -1) == 200
                &&requestedData.ContainsKey("data") && requestedData["data"] != null)
            {
                JsonData data = requestedData["data"];
                JsonData items = data.Read("items");
                _unCorrectQuestions.Clear(); _unCorrectQuestionDic.Clear();

                _allQuestions.Clear(); _allQuestionDic.Clear();
                foreach (var item in items.ToIEnumerable<JsonData>())
                {
                    Question2 question = new Question2();
                    bool b = question.TryParse(item);
                    // isNewest is set before the parse result is checked, and only when
                    // mistakeType equals DataDefine.ClassWrong.
                    if (mistakeType == DataDefine.ClassWrong) question.isNewest = true;
                    if (b)
                    {
                        if ((int)question.metaType != 31 && (int)question.metaType != 17 && (int  )question.metaType != 34)
                        {
                            _allQuestions.Add(question);

                            _allQuestionDic[question.GetHashCode()] = question;

                            // An isCorrect value of 2 marks a question that is still unfixed.
                            if (question.isCorrect == 2)
                            {
                                _unCorrectQuestionDic[question.GetHashCode()] = question;
                                _unCorrectQuestions.Add(question);
                            }
                        }
                    }
                }
                // The level-and-unit total is set only when a level is given: unfixed plus fixed,
                // so 3 unfixed and 5 fixed give 8. With levelId 0 the previous value stays.
                if (levelId != 0)
                {
                    curLevelAndUnitMistakeCount = (int)data.Read("unfixMistakeTotal", 0);
                    curLevelAndUnitMistakeCount += (int)data.Read("fixedMistakeTotal", 0);
                }
                HotLog.Info("错题集合", _allQuestions.ConvertToString());
                finishCallback();
            }
            else
            {
                Debug.LogFormat("GetMistakeList failed, {0}", req.downloadHandler.text);
            }
        }

        public async void GetMistakeListExx(int courseCategoryId, int _subjectId, string mistakeType, int page, int pageSize, Action finishCallback, int levelId = 0, int unitId = 0)
        {
            // Lets callers start GetMistakeListEx without awaiting it; they learn of completion
            // only through finishCallback. The category-then-subject parameter order is passed
            // through unchanged.
            await GetMistakeListEx(courseCategoryId, _subjectId, mistakeType, page, pageSize, finishCallback, levelId, unitId);
        }

        /// <summary>
        /// 课程错题本模式及错题数量
        /// </summary>
        public async FSTask GetMistakeListEx(int courseCategoryId, int subjectId, string mistakeType, int page, int pageSize, Action finishCallback, int levelId = 0, int unitId = 0)
        {
            // Same flow as GetMistakeList, but ccid is the courseCategoryId argument. After the
            // list step it starts GetExamPaperMistakeCount for the subject whatever the outcome,
            // which adds exam-paper totals onto the counters.
            WebAPI api = WebAPI.Instance;
            if (api.CurrentCourseCategoryType == WebAPI.CourseCategoryType.ExamPaper)
            {
                // unitId is passed by name, so levelId keeps its default of 0 on this branch.
                await GetExamPaperMistakeListEx(courseCategoryId, subjectId, mistakeType, page, pageSize, finishCallback, unitId: unitId);
                return;
            }
            JsonData _params = new JsonData();
            _params.SetJsonType(JsonType.Object);
            _params.AddTrim("unitId", unitId);
            _params.AddTrim("levelId", levelId);
            _params.AddTrim("unit_state", mistakeType);
            var pump = new NetworkPayload
            {
                url = WebAPI.VASQK_HOST + "API30/api/stu/mistake/list",
                body = _params.ToJson(),
                isJson = true,
                jsonType = JsonApiType.None,
                headers = HttpRequest.Instance.GetCommonHeaders(),
            };
            pump.AddQuery("ccid", courseCategoryId);
            pump.AddQuery("userID", UserId);
            pump.AddQuery("subject_id", subjectId);
            var req = CustomGetRequest.Get(pump);
            await req.SendAsync();
            JsonData requestedData = JsonMapper.ToObject(req.downloadHandler.text);

            if (requestedData.Read("code", -1) == 200 &&
                requestedData.ContainsKey("errcode") && (int)requestedData["errcode"] == 0 &&
                requestedData.ContainsKey("data") && requestedData["data"] != null)
            {
                JsonData data = requestedData["data"];
                JsonData items = data.Read("items");
                _unCorrectQuestions.Clear(); _unCorrectQuestionDic.Clear();

                _allQuestions.Clear(); _allQuestionDic.Clear();
                foreach (var item in items.ToIEnumerable<JsonData>())
                {
                    Question2 question = new Question2();
                    bool b = question.TryParse(item);
                    if (mistakeType == DataDefine.ClassWrong) question.isNewest = true;
                    if (b)
                    {
                        if ((int)question.metaType != 31 && (int)question.metaType != 17 && (int)question.metaType != 34)
                        {
                            _allQuestions.Add(question);

                            _allQuestionDic[question.GetHashCode()] = question;

                            if (question.isCorrect == 2)
                            {
                                _unCorrectQuestionDic[question.GetHashCode()] = question;
                            }
                        }
                    }
                }
                if (levelId != 0)
                {
                    curLevelAndUnitMistakeCount = (int)data.Read("unfixMistakeTotal", 0);
                    curLevelAndUnitMistakeCount += (int)data.Read("fixedMistakeTotal", 0);
                }
                HotLog.Info("错题集合", _allQuestions.ConvertToString());
                finishCallback();
            }
            else
            {
                Debug.LogFormat("GetMistakeList failed, {0}", req.downloadHandler.text);
            }
            // Not awaited, so the count request may finish after this method returns and after
            // finishCallback has run, changing the counters then.
            GetExamPaperMistakeCount(new[] { subjectId });
        }

        /// <summary>
        /// Exam-paper variant that sends the given courseCategoryId as ccid. After the callback, a
        /// nonzero unitId adds the server totals onto curLevelAndUnitMistakeCount, so the callback
        /// sees the value from before this addition.
        /// </summary>
        public async FSTask GetExamPaperMistakeListEx(int courseCategoryId, int _subjectId, string mistakeType, int page, int pageSize, Action finishCallback, int levelId = 0, int unitId = 0)
        {
            WebAPI api = WebAPI.Instance;
            JsonData _params = new JsonData();
            _params.SetJsonType(JsonType.Object);
            _params.AddTrim("unit_state", mistakeType);
            var pump = new NetworkPayload
            {
                url = WebAPI.VASQK_HOST + "API30/api/stu/mistake/list",
                body = _params.ToJson(),
                isJson = true,
                jsonType = JsonApiType.None,
                headers = HttpRequest.Instance.GetCommonHeaders(),
            };
            pump.AddQuery("ccid", courseCategoryId);
            pump.AddQuery("userID", UserId);
            pump.AddQuery("subject_id", _subjectId);
            var req = CustomGetRequest.Get(pump);
            await req.SendAsync();
            JsonData requestedData = JsonMapper.ToObject(req.downloadHandler.text);
            if (requestedData.Read("code", -1) == 200 &&
                requestedData.ContainsKey("errcode") && (int)requestedData["errcode"] == 0 &&
                requestedData.ContainsKey("data") && requestedData["data"] != null)
            {
                _allQuestions.Clear();
                _allQuestionDic.Clear();
                _unCorrectQuestionDic.Clear();
                _unCorrectQuestions.Clear();
                List<Question> list = new List<Question>();
                JsonData data = requestedData["data"];
                JsonData items = data.Read("items");
                foreach (JsonData item in items.ToIEnumerable<JsonData>())
                {
                    Question2 question = new Question2();
                    bool b = question.TryParse(item);
                    if (b)
                    {
                        //屏蔽 exampaper 类型的 question && SOFT_PROJECT
                        if ((int)question.metaType != 31 && (int)question.metaType != 17 && (int)question.metaType != 34)
                        {
                            list.Add(question);
                        }
                    }

                }
                CurAllUnCorrectMistakeCount = (int)data.Read("unfixMistakeTotal", 0);
                CurCorrectMistakeCount = (int)data.Read("fixedMistakeTotal", 0);
                _allQuestions = list;
                finishCallback();
                if (unitId != 0)
                {
                    // Adds rather than assigns: 2 unfixed and 4 fixed on top of an existing 8 give
                    // 14.
                    curLevelAndUnitMistakeCount += (int)data.Read("unfixMistakeTotal", 0);
                    curLevelAndUnitMistakeCount += (int)data.Read("fixedMistakeTotal", 0);
                }
            }
        }

        //错题总数量
        public async FSTask GetExamPaperMistakeCount(int[] _subjectIds)
        {
            // POSTs the subject ids as a JSON array, with ccid fixed to ExamPaper. Each returned
            // item's unfixed and fixed totals are added onto the current counters, which are not
            // reset here. Example: counters 4 and 1 with items (2,3) and (1,0) end as 7 and 4,
            // each addition firing num_change.
            WebAPI api = WebAPI.Instance;
            JsonData _params = new JsonData();
            _params.SetJsonType(JsonType.Array);
            foreach (int subjectId in _subjectIds)
            {
                _params.Add(subjectId);
            }
            var pump = new NetworkPayload
            {
                url = WebAPI.VASQK_HOST + "API30/api/stu/mistake/statistics" ,
                body = _params.ToJson(),
                isJson = true,
                jsonType = JsonApiType.None,
                headers = HttpRequest.Instance.GetCommonHeaders(),
            };
            pump.AddQuery("ccid", (int)WebAPI.CourseCategoryType.ExamPaper);
            pump.AddQuery("userID", UserId);
            var req = CustomPostRequest.Post(pump);
            await req.SendAsync();
            JsonData requestedData = JsonMapper.ToObject(req.downloadHandler.text);
            if (requestedData.Read("code", -1) == 200 &&
               requestedData.ContainsKey("errcode") && (int)requestedData["errcode"] == 0 &&
               requestedData.ContainsKey("data") && requestedData["data"] != null)
            {
                
                JsonData data = requestedData["data"];
                foreach (JsonData item in data.ToIEnumerable<JsonData>())
                {
                    CurAllUnCorrectMistakeCount += (int)item.Read("unfixMistakeTotal", 0);
                    CurCorrectMistakeCount += (int)item.Read("fixedMistakeTotal", 0);
                }
            }
            // Runs on failure too, logging the unchanged count.
            HotLog.Info("错题数量" + CurAllUnCorrectMistakeCount);
        }

        public async void ModityMistake(int id, int isRight, string answer)
        {
            try
            {
                // Tags the report with the current weekly quest's id and module name when one is
                // active, otherwise 0 and an empty string. On errorCode 0 and isRight 1, the fixed
                // count rises but is capped at the unfixed total. Example: fixed 4 with unfixed 5
                // gives 4+1 >= 5, so fixed becomes 5 and the unfixed collections are emptied;
                // fixed 2 simply becomes 3.
                WebAPI api = WebAPI.Instance;
                int taskId = 0;
                string taskGroup = string.Empty;
                if (QuestManager.IsInWeeklyQuest())
                {
                    taskId = QuestManager.CurrentWeeklyStudyQuest.Id;
                    taskGroup = QuestManager.CurrentWeeklyStudyQuest.ServerModuleName;
                }
                await api.ModifyMistake(id, isRight, answer, taskId, taskGroup);
                if (api.errorCode == 0)
                {
                    if (isRight == 1)
                    {
                        if (CurCorrectMistakeCount + 1 >= CurAllUnCorrectMistakeCount)
                        {
                            CurCorrectMistakeCount = CurAllUnCorrectMistakeCount;
                            _unCorrectQuestionDic.Clear();
                            _unCorrectQuestions.Clear();
                        }
                        else
                        {
                            CurCorrectMistakeCount++;
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }
        }
     

        public async FSTask<List<MistakeTempCatalogue>> GetExamPaperTempCatalogue(int subjectId, int courseCategoryId)
        {
            // Reports the work type and refreshes counts before fetching the catalogue list.
            // Returns null on a transfer error or a nonzero errorCode; otherwise it returns the
            // parsed catalogues ordered by catalogOrder.
            await NetworkWorkReporterImpl(WorkType.MistakeList);
            await GetMistakeCount(
                new[] { subjectId },
                new[] { courseCategoryId }
            );
            WebAPI api = WebAPI.Instance;
            var pump = new NetworkPayload
            {
                url = WebAPI.hetu_host + DataDefine.v3 + "/hetu/readquest/catalogues/for/mistakes",
                isJson = true,
                method = UnityWebRequest.kHttpVerbGET,
                jsonType = JsonApiType.None,
                headers = GetExtraHeaders(),
            };
            pump.AddQuery("ccId", courseCategoryId);
            pump.AddQuery("subjectId", subjectId);
            var req = CustomGetRequest.Get(pump);
            await req.SendAsync();
            if (req.error != null)
            {
                return null;
            }

            JsonData requestedData = JsonMapper.ToObject(req.downloadHandler.text);
            if ((int)requestedData["errorCode"] != 0)
            {
                return null;
            }
            JsonData catalogData = requestedData["data"]["list"];
            int count = catalogData.Count;
            List<MistakeTempCatalogue> catalogues = new List<MistakeTempCatalogue>();
            if (catalogData != null)
            {
                for (int i = 0; i < count; ++i)
                {
                    ReadQuestExaminationSubject catalogInfo = new ReadQuestExaminationSubject();
                    bool b = catalogInfo.TryParse(catalogData[i]);
                    if (b)
                    {
                        MistakeTempCatalogue catalogue = new MistakeTempCatalogue(catalogInfo);
                        catalogue.InitFilterData();
                        // Scans the whole dictionary for each catalogue, matching on unitUUID and
                        // subjectId. Cost grows with catalogues times questions, and a question
                        // matching no catalogue is left out of the result.
                        foreach (var kv in _allQuestionDic)
                        {
                            Question q = kv.Value;
                            if (q.unitUUID == catalogue.unitUUID && q.subjectId == catalogue.subjectId)
                            {
                                catalogue.AddQuestion(q);
                            }
                        }
                        // Runs once all matches are added, so each catalogue is ordered a single
                        // time.
                        catalogue.SortQuestions();
                        catalogues.Add(catalogue);
                    }

                }
            }
            // Orders by the difference of catalogOrder: 3, 1, 2 come out as 1, 2, 3.
            catalogues.Sort((a, b) => a.catalogOrder - b.catalogOrder);
            return catalogues;
        }

        public async FSTask<List<MistakeTempCatalogue>> GetTempCatalogue(int subjectId, int courseCategoryId)
        {
            // Exam-paper categories are redirected to GetExamPaperTempCatalogue. Otherwise the
            // same reporting, counting, fetching and grouping steps run, and the result is logged
            // before it is returned.
            if (WebAPI.Instance.CurrentCourseCategoryType == WebAPI.CourseCategoryType.ExamPaper)
            {
                return await GetExamPaperTempCatalogue(subjectId, courseCategoryId);
            }

            await NetworkWorkReporterImpl(WorkType.MistakeList);

            await GetMistakeCount( 
                new[] { subjectId },
                new[] { courseCategoryId }
            );

            WebAPI api = WebAPI.Instance;
            var pump = new NetworkPayload
            {
                url = WebAPI.hetu_host  + DataDefine.v3 + "/hetu/readquest/catalogues/for/mistakes",
                isJson = true,
                method = UnityWebRequest.kHttpVerbGET,
                jsonType = JsonApiType.None,
                headers = GetExtraHeaders(),
            };
            pump.AddQuery("ccId", courseCategoryId);
            pump.AddQuery("subjectId", subjectId);
            var req = CustomGetRequest.Get(pump);
            await req.SendAsync();
            JsonData requestedData = JsonMapper.ToObject(req.downloadHandler.text);

            if ((int)requestedData["errorCode"] != 0)
            {
                return null;
            }

            JsonData catalogData = requestedData["data"]["list"];
            int count = catalogData.Count;
            List<MistakeTempCatalogue> catalogues = new List<MistakeTempCatalogue>();
            if (catalogData != null)
            {
                for (int i = 0; i < count; ++i)
                {
                    ReadQuestExaminationSubject catalogInfo = new ReadQuestExaminationSubject();
                    bool b = catalogInfo.TryParse(catalogData[i]);
                    if (b)
                    {
                        MistakeTempCatalogue catalogue = new MistakeTempCatalogue(catalogInfo);
                        catalogue.InitFilterData();
                        foreach (var kv in _allQuestionDic)
                        {
                            Question q = kv.Value;
                            if (q.unitUUID == catalogue.unitUUID && q.subjectId == catalogue.subjectId)
                            {
                                catalogue.AddQuestion(q);
                            }
                        }
                        catalogue.SortQuestions();
                        catalogues.Add(catalogue);
                    }
                }
            }
            catalogues.Sort((a, b) => a.catalogOrder - b.catalogOrder);
            Log.Info("错题集", catalogues);
            return catalogues;
        }

        /// <summary>
        /// Asks for the most recent subject with ccId fixed to Morton and kind 3. Returns null on a
        /// nonzero errorCode, and also when data or subject is absent. Otherwise it returns the
        /// reply timestamp, the subject id and the subject's category id, with IntOrZero reading
        /// missing ids as 0.
        /// </summary>
        public async FSTask<MistakeLatestInfo> GetLatestMistakeSubject()
        {
            var api = WebAPI.Instance;
            var pump = new NetworkPayload
            {
                url = WebAPI.hetu_host + DataDefine.v3 + "/app-api/teacher/learningqa/subject/recentsubject",
                isJson = true,
                method = UnityWebRequest.kHttpVerbGET,
                jsonType = JsonApiType.None,
                headers = GetExtraHeaders(),
            };
            pump.AddQuery("ccId", (int)WebAPI.CourseCategoryType.Morton);
            pump.AddQuery("kind", 3);
            var request = CustomGetRequest.Get(pump);
            await request.SendAsync();

            var requestedData = JsonMapper.ToObject(request.downloadHandler.text);
            var code = (int)requestedData["errorCode"];
            if (code == 0)
            {
                MistakeLatestInfo latestMistake = null;
                var dataBody = requestedData["data"];
                if (dataBody != null)
                {
                    var subjectData = dataBody["subject"];
                    if (subjectData != null)
                    {
                        var timestamp = dataBody["timestamp"].NullOrString();
                        latestMistake = new MistakeLatestInfo
                        {
                            timestamp = timestamp,
                            subjectId = subjectData["id"].IntOrZero(),
                            courseCategoryId = subjectData["courseCategoryInfo"]["id"].IntOrZero()
                        };
                        Debug.LogFormat("GetLatestMistakeSubject Success, {0}", requestedData.ToJson());
                    }
                }
                return latestMistake;
            }
            else
            {
                Debug.LogFormat("GetLatestMistakeSubject failed, {0},{1}", code, requestedData.ToJson());
                return null;
            }
        }

        /// <summary>
        /// Returns null on a transfer error or a nonzero errorCode. Returns an empty list when the
        /// inner array is empty or its first entry has no subject. Otherwise the result has one
        /// entry per id in the first entry's subjectIds, and only that first element is read.
        /// </summary>
        public async FSTask<List<UserMistakeExamData>> GetExamPaperUserSubjectExam()
        {
            List<UserMistakeExamData> userSubjectsExam = new List<UserMistakeExamData>();
            var api = WebAPI.Instance;
            var pump = new NetworkPayload
            {
                url =  WebAPI.hetu_host + DataDefine.v3 + "/hetu/readquest/subjects/user/exam",
                isJson = true,
                method = UnityWebRequest.kHttpVerbGET,
                jsonType = JsonApiType.None,
                headers = GetExtraHeaders(),
            };
            pump.AddQuery("userId", UserId);
            pump.AddQuery("ccId", (int)WebAPI.CourseCategoryType.ExamPaper);
            var request = CustomGetRequest.Get(pump);
            await request.SendAsync();

            if (request.error != null)
            {
                return null;
            }
            JsonData requestedObject = JsonMapper.ToObject(request.downloadHandler.text);
            var code = (int)requestedObject["errorCode"];
            if (code == 0)
            {
                var requestedData = requestedObject["data"];
                // The reply nests data twice; the array sits at data.data.
                var dataBody = requestedData["data"];
                if (dataBody.Count == 0)
                {
                    return userSubjectsExam;
                }
                JsonData subjectBody = dataBody[0]["subject"];
                if (subjectBody == null)
                {
                    return userSubjectsExam;
                }
                JsonData subjectIdsData = dataBody[0]["subjectIds"];
                if (subjectIdsData != null)
                {
                    int count = subjectIdsData.Count;
                    for (int i = 0; i < count; ++i)
                    {
                        UserMistakeExamData userExmData = new UserMistakeExamData();
                        userExmData.subjectId = (int)subjectIdsData[i];
                        userSubjectsExam.Add(userExmData);
                    }
                }
                ExamSubject subject = new ExamSubject();
                subject.TryParse(subjectBody);
                subject.subjectId = (int)subjectBody["id"];
                return userSubjectsExam;
            }
            else
            {
                Debug.LogFormat("GetUserSubjectsExam failed, {0},{1}", code, requestedObject.ToJson());
                return null;
            }
        }

        /// <summary>
        /// Builds a fixed filter object. Under key "19", unitContentTypeArg gives HARDWARE_PROJECT
        /// unitShowTypes [0,1,2] and gives SOFT_PROJECT and CONTEST [1,2]. Those two share one
        /// JsonData instance, so editing one edits the other.
        /// </summary>
        public JsonData BuildMistakePythonFilterData()
        {
            JsonData code = new JsonData(); // 类型
            code.SetJsonType(JsonType.Array);
            code.Add(0);
            code.Add(1);
            code.Add(2);

            JsonData arr = new JsonData();
            arr.SetJsonType(JsonType.Array);
            arr.Add(1);
            arr.Add(2);

            JsonData types = new JsonData(); //子类型
            {
                JsonData module = new JsonData();
                module["unitShowTypes"] = code;
                types["HARDWARE_PROJECT"] = module;
            }
          
            {
                JsonData module = new JsonData();
                module["unitShowTypes"] = arr;
                types["SOFT_PROJECT"] = module;
                types["CONTEST"] = module;
            }

            JsonData validTypes = new JsonData(); //有效数据
            validTypes["unitContentTypeArg"] = types;
           
            JsonData data = new JsonData();
            data["19"] = validTypes;

            return data;
        }


        /// <summary>
        /// Requests filter masks for the given subjects and category ids over six content types,
        /// then rebuilds them per mask key. It keeps unitContentTypeArg and unitShowTypeArg entries
        /// whose names map to one of those types, and records answerDisplay. Returns null when the
        /// request fails or errorCode is nonzero.
        /// </summary>
        public async FSTask<JsonData> BuildMistakePythonFilterData(int[] subjectIds, int[] ccIds)
        {
            string api = WebAPI.hetu_host + DataDefine.v3 + "/hetu/readquest/filter/masks";
            int[] types = new int[] {
                (int)QuestContentType.Block,
                (int)QuestContentType.Morton,
                (int)QuestContentType.Python,
                (int)QuestContentType.Soft,
                (int)QuestContentType.Line,
                (int)QuestContentType.Contest,
            };

            JsonData requestedData;
            bool success = await DataDefine.RequestQuestFilterMaskAsync(api, GetExtraHeaders(), subjectIds, types, ccIds);
            // The reply comes from the static DataDefine.requestedData read right after the await,
            // so it holds whatever the last request writing that field stored.
            requestedData = DataDefine.requestedData;
            if (!success)
            {
                return null;
            }

            JsonData data = requestedData["data"]; 
       
            if ((int)requestedData["errorCode"] == 0)
            {
                JsonData querys = new JsonData();

                foreach (var kv in data.ToIEnumerable<KeyValuePair<string, JsonData>>())
                {
                    JsonData valid = new JsonData();
                    // Reset for each mask key only, not for each entry within it.
                    bool answerDisplay = false;
                    foreach (KeyValuePair<string, JsonData> value in kv.Value.ToIEnumerable<KeyValuePair<string, JsonData>>())
                    {
                        if (value.Key == DataDefine.unitContentTypeArg)
                        {
                            JsonData feature = new JsonData();
                            // GetPythonKey yields (flag, name) pairs. A true flag at this level
                            // sets answerDisplay even when the name is not one of the six types.
                            foreach ((bool, string) p in value.Value.GetPythonKey())
                            {
                                if (p.Item1 == true)
                                {
                                    answerDisplay = true;
                                }

                                foreach (int t in types)
                                {
                                    // Names are converted with String2Enum and compared as ints.
                                    // Only matching types have their nested unitShowTypes flags
                                    // checked and their object copied into feature.
                                    if (t == (int)IntrinsicFunctions.String2Enum<QuestContentType>(p.Item2))
                                    {
                                        foreach (KeyValuePair<string, JsonData> p1 in value.Value[p.Item2].ToIEnumerable<KeyValuePair<string, JsonData>>())
                                        {
                                            foreach ((bool, string) p2 in p1.Value.GetPythonKey("unitShowTypes"))
                                            {
                                                if (p2.Item1 == true)
                                                {
                                                    answerDisplay = true;
                                                }
                                            }
                                        }

                                        feature[p.Item2] = value.Value[p.Item2];
                                    }
                                }
                            } 

                            valid[value.Key] = feature;
                        }
                        else if (value.Key == DataDefine.unitShowTypeArg)
                        {
                            JsonData feature = new JsonData();

                            foreach ((bool, string) p in value.Value.GetPythonKey())
                            {
                                if (p.Item1 == true)
                                {
                                    answerDisplay = true;
                                }

                                foreach (int t in types)
                                {
                                    if (t == (int)IntrinsicFunctions.String2Enum<QuestContentType>(p.Item2))
                                    {
                                        feature[p.Item2] = value.Value[p.Item2];
                                    }
                                }

                                // Written inside the loop, so this key appears only when
                                // GetPythonKey yields at least one pair. unitContentTypeArg, by
                                // contrast, is written once after its loop.
                                valid[value.Key] = feature;
                            }
                        }

                        // Written once per mask entry; the flag is kept across the key's entries,
                        // so the last write tells whether any entry had one.
                        valid["answerDisplay"] = answerDisplay;
                    }
                    // Each mask key maps to its rebuilt object, answerDisplay included.
                    querys[kv.Key] = valid;
                }
                return querys;
            }
            return null;
        }

        public string BuildMistakeSourceString(MistakeSourceType type)
        {
            // Returns a display label. ExamPaper gives the exam-paper label. WeeklyQuest gives the
            // pre-class label for a PreClass module and the after-class label for any other
            // module.
            switch (type)
            {
                case MistakeSourceType.ExamPaper:
                    return "试卷";
                case MistakeSourceType.WeeklyQuest:
                    {
                        if (QuestManager.CurrentWeeklyStudyQuest != null)
                        {
                            switch (QuestManager.CurrentWeeklyStudyQuest.Module)
                            {
                                case QuestModule.PreClass:
                                    return "课前任务";
                                default:
                                    return "课后任务";
                            }
                        }
                    }
                    // Reached only when no weekly quest is current; a current quest always returns
                    // from the inner switch.
                    return "未知任务";
            }
            // Any source type other than ExamPaper and WeeklyQuest ends here.
            return "非试卷";
        }

        public List<UnitItemMoton> GetUnitsData()
        {
            return unitsData;
        }
        
        // 添加小关卡数据
        public void AddLessonLevel(int levelId, LessonLevel lessonLevel)
        {
            // A null level is ignored and never overwrites an entry; a non-null one replaces any
            // earlier level stored under that id.
            if (lessonLevel != null)
            {
                _lessonLevels[levelId] = lessonLevel;
            }
        }

        public LessonLevel GetLessonLevel(int levelId)
        {
            // Returns null for an id that was never added.
            _lessonLevels.TryGetValue(levelId, out var lessonLevel);
            return lessonLevel;
        }
        
        /// <summary>
        /// 设置红点数据
        /// </summary>
        /// <param name="hrt"></param>
        public void SetRedDotData( HomeworkReddot hrt, long clickTime)
        {
            // Stores the record and click time that isNeedLatestLevel compares. There clickTime is
            // multiplied by 1000, so it is expected in units a thousand times coarser than
            // finishTime, such as seconds against milliseconds.
            homeworkReddot = hrt;
            accessMyworkTime = clickTime;
        }

        /// <summary>
        /// 红点逻辑
        /// </summary>
        /// <returns></returns>
        public bool isNeedLatestLevel()
        {
            // True when the homework finished at or before the scaled click time and, if a current
            // subject is loaded, no homework is pending correction. Example: finishTime 5000 with
            // clickTime 6 gives 6000, so it holds; finishTime 7000 would not. homeworkReddot must
            // be set first.
            bool b = homeworkReddot.finishTime <= accessMyworkTime * 1000;
            // When there is no SubjectsModel or no current subject, the time test alone decides.
            var lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
            SubjectsModel model = lessonProxy.model.Get<SubjectsModel>();
            if (model != null && lessonProxy.model.CurrentSubject != null)
            {
                SubjectStatistics statistics = lessonProxy.model.CurrentSubject.statistics;
                b = b && !statistics.homeworkPendingCorrection;
            }
            return b;
        }
        
        /// <summary>
        /// 退出我的作业
        /// </summary>
        public void ClearEditHomework()
        {
            editHomeworkContext = null;
        }

        /// <summary>
        /// 有红点定位到最新提交的那一关
        /// </summary>
        /// <returns></returns>
        public int GetLatestUnitId()
        {
            // Returns -1 without latestInfo. With homeworkId 0, it returns the highest-sequence
            // unit that has a nonzero commit time, starting from the first unit even if that one
            // is uncommitted. Otherwise it returns the unit whose homework list holds that id.
            // Both found paths clear latestInfo, so a repeat call returns -1; no match returns 0
            // and keeps latestInfo.
            int latestUnitId = 0;
            if (latestInfo == null)
            {
                return -1;
            }

            if (latestInfo.homeworkId == 0)
            {
                UnitItemMoton latestUnitItem = null;
                for (var i = 0; i < unitsData.Count; i++)
                {
                    if (latestUnitItem != null)
                    {
                        // A later unit replaces the candidate only with a higher sequence and a
                        // commit. Sequences 1 (uncommitted), 2 (committed), 3 (uncommitted) yield
                        // 2.
                        if (latestUnitItem.sequence < unitsData[i].sequence) {
                            // 如果自学提交时间是0 表示未提交，不计算在内
                            if (GetUnitData(unitsData[i].unitId) != null && GetUnitData(unitsData[i].unitId).homeworkCommitTime != 0)
                            {
                                latestUnitItem = unitsData[i];
                            }
                        }
                    }
                    else
                    {
                        latestUnitItem = unitsData[i];
                    }
                }
                latestInfo = null;
                return latestUnitItem.unitId;
            }

            foreach (var keyValuePair in unitHomeWorkDic)
            {
                for (var i = 0; i < keyValuePair.Value.Count; i++)
                {
                    if (keyValuePair.Value[i].id == latestInfo.homeworkId)
                    {
                        latestInfo = null;
                        return keyValuePair.Value[i].unitId;
                    }
                }
            }
            return latestUnitId;
        }

        public string GetTeacherAvatar()
        {
            return teacherAvatar;
        }

        public async FSTask GetMyWorks(int subjectId, List<UnitItemMoton> unitsData)
        {
            // Stores the units list and rebuilds unitHomeWorkDic from the server's per-unit
            // homework. The dictionary is cleared before the await, so readers during the request
            // see it empty.
            await NetworkWorkReporterImpl(WorkType.StudyWork);
            this.unitsData = unitsData;
            unitHomeWorkDic.Clear();
            var myWorks = await WebAPI.Instance.GetSubjectHomeworkV2(subjectId, unitsData);
            if (myWorks != null)
            {
                for (int i = 0; i < myWorks.Count; ++i)
                {
                    var myWork = myWorks[i];
                    if (myWork.homeworkIds != null && myWork.homeworkIds.Count > 0)
                    {
                        // Stores the server's list object itself, so GetLastCorrectTime's in-place
                        // sort reorders this same list.
                        unitHomeWorkDic[myWork.unitId] = myWorks[i].homeworkIds;
                    }
                    else
                    {   
                        // A unit with no homework ids gets a list holding one default
                        // MyWorkShowData, so every returned unit has at least one entry.
                        var dicData = new List<MyWorkShowData>();
                        var showData = new MyWorkShowData();
                        dicData.Add(showData);
                        unitHomeWorkDic[myWork.unitId] = dicData;
                    }
                }
            }

            // A missing context or a null masterType leaves the context as it is; only a type
            // other than Detail clears it.
            var masterType = editHomeworkContext?.masterType;
            if (masterType != null)
            {
                if (masterType != MyWorkMasterType.Detail)
                    editHomeworkContext = null;
            }
        }


        public int GetLatestWorkUnitId()
        {
            // Uses the same selection as the homeworkId-0 path of GetLatestUnitId, but leaves
            // latestInfo untouched. Returns 0 when unitsData is empty.
            int latestUnitId = 0;
            if (unitsData.Count <= 0)
            {
                return latestUnitId;
            }
            UnitItemMoton latestUnitItem = null;
            
            for (var i = 0; i < unitsData.Count; i++)
            {
                if (latestUnitItem != null)
                {
                    if (latestUnitItem.sequence < unitsData[i].sequence)
                    {
                        if (GetUnitData(unitsData[i].unitId) != null && GetUnitData(unitsData[i].unitId).homeworkCommitTime != 0)
                        {
                            // 如果自学提交时间是0 表示未提交，不计算在内
                            latestUnitItem = unitsData[i];
                        }
                    }
                }
                else
                {
                    latestUnitItem = unitsData[i];
                }
            }
            return latestUnitItem.unitId;
        }
        
      
    
        /// <summary>
        /// 获取同一关作业最后订正的时间
        /// </summary>
        /// <param name="unitId"></param>
        /// <returns></returns>
        public long GetLastCorrectTime(int unitId)
        {
            // When GetHomeWorkItemDic returns more than one entry, takes the largest commitTime
            // among the entries' first items: 100, 300 and 200 give 300. Otherwise it uses the
            // unit's list in unitHomeWorkDic. Returns 0 when the unit is absent there.
            long maxTime = 0;
            //同一关提交多作业
            var item = GetHomeWorkItemDic(unitId);
            if (item != null && item.Count > 1)
            {
                foreach (var kvp in item)
                {
                    var value = kvp.Value;
                    //这个value 应该是按时间顺序返回的直接比较第一个的
                    maxTime = value[0].commitTime > maxTime ? value[0].commitTime : maxTime;
                }
            }
            else
            {
                if (unitHomeWorkDic != null)
                {
                    if (unitHomeWorkDic.ContainsKey(unitId))
                    {
                        var myWorkItem = unitHomeWorkDic[unitId];
                        if (myWorkItem.Count > 0)
                        {
                            // Negating the comparison sorts newest build first: build times 10,
                            // 30, 20 become 30, 20, 10. This reorders the stored list itself, so
                            // later readers see it in that order.
                            myWorkItem.Sort((a,b)=> { return -a.homeworkBuildTime.CompareTo(b.homeworkBuildTime); });
                        }
                        //这个value 应该是按时间顺序返回的直接比较第一个的
                        maxTime = myWorkItem[0].commitTime > maxTime ? myWorkItem[0].commitTime : maxTime;
                    }
                }
            }
            return maxTime;
        }
    }
}
