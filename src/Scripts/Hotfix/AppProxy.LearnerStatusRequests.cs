/*
 * Each method awaits one request on the shared WebAPI singleton, then reads its errorCode,
 * errorMsg and the "data" entry of requestedData once the call completes. Some methods parse the
 * reply and broadcast it through Facade.SendNotification, logging failures instead of rethrowing
 * them. Others return the parsed object to the caller and, on failure, return a default, return
 * null or throw. Results are read from fields of the singleton after the await, so each method
 * expects those fields to still hold the reply to its own call. The last two methods first take
 * the current learning unit from GetLearningUnit and return null without any request when there is
 * none.
 */
using System;
using System.Collections.Generic;
using Dravilix.Morton3D.Player.Config;
using LitJson;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
namespace Scripts.Hotfix
{
    public partial class AppProxy : VeryProxy, IAppProxyClassCenterHandle
    {
        /// <summary>
        /// Failures are thrown inside the try only so that they reach the shared log line in the
        /// catch. When the code is non-zero or data is null, no EVT_VIP_ENTRY_DATA_MSG is sent, and
        /// the caller never sees an error.
        /// </summary>
        public async FSTask RequestVipEntranceData(long userId, string subjectIds)
        {
            try
            {
                var webAPI = WebAPI.Instance;
                await webAPI.RequestVipEntranceData(userId, subjectIds);
                if (webAPI.errorCode == 0)
                {
                    var dataList = webAPI.requestedData["data"];
                    if (dataList is not null)
                    {
                        var onlineData = new Dictionary<int,VIPEntryItem>();
                        // Entries that VIPEntryItem.TryParse turns into null are skipped. Two
                        // entries with the same modeId make Dictionary.Add throw, which drops the
                        // whole notification and goes to the catch.
                        foreach (JsonData data in dataList)
                        {
                            VIPEntryItem item = VIPEntryItem.TryParse(data);
                            if(item is not null)
                                onlineData.Add(item.modeId,item);
                            item = null;
                        }
                        // Listeners get the dictionary keyed by modeId. It is empty, not null,
                        // when data is present but no entry parses.
                        Facade.SendNotification("EVT_VIP_ENTRY_DATA_MSG",onlineData);
                        onlineData = null;
                    }
                    else
                    {
                        throw new Exception("response data is null");
                    }

                    dataList = null;
                }
                else
                {
                    throw new Exception($"errorCode = {webAPI.errorCode}, errorMsg={webAPI.errorMsg}");
                }
                webAPI = null;
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("GetVIPEntranceData exception:{0},{1}",e.Message,e.StackTrace);
            }
        }
        
        /// <summary>
        /// The optional maps and zyczSubjectIds are forwarded to WebAPI unchanged. A false result
        /// from ProfileData.TryParse sends nothing and logs nothing, so only a non-zero code, null
        /// data or an exception produce a log line.
        /// </summary>
        public async FSTask RequestProfileData(long userId, string subjectIds,
            Dictionary<int, string> subjectCCIDMap = null, Dictionary<int, string> mistakeSubjectCCIDMap = null,
            string zyczSubjectIds = null, Dictionary<int, string> subjectUnitContentTypesMap = null,
            Dictionary<int, string> mistakeUnitContentTypesMap = null)
        {
            try
            {
                var webAPI = WebAPI.Instance;
                await webAPI.RequestProfileData(userId, subjectIds, subjectCCIDMap, mistakeSubjectCCIDMap,
                    zyczSubjectIds, subjectUnitContentTypesMap, mistakeUnitContentTypesMap);
                if (webAPI.errorCode == 0)
                {
                    var data = webAPI.requestedData["data"];
                    if (data is not null)
                    {
                        var profileData = new ProfileData();
                        bool isSuccess = profileData.TryParse(data);
                        if (isSuccess)
                            Facade.SendNotification("EVT_PROFILE_DATA_MSG", profileData);
                        profileData = null;
                    }
                    else
                    {
                        throw new Exception("response data is null");
                    }

                    data = null;
                }
                else
                {
                    throw new Exception($"errorCode = {webAPI.errorCode}, errorMsg={webAPI.errorMsg}");
                }

                webAPI = null;
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("GetProfileData exception:{0},{1}",e.Message,e.StackTrace);
            }
        }


        /// <summary>
        /// Returns null in every failure case rather than throwing: non-zero code, missing or null
        /// data, or an exception. Callers must null-check the result. The request always carries
        /// the constant "u3d" as its last argument.
        /// </summary>
        public async FSTask<LeaveClassRecommendUnit> RequestNextRecommendUnit(long userId, int subjectId, int templateId,
            int ccid, int levelSequence, int unitSequence, bool isFinish)
        {
            LeaveClassRecommendUnit recommendUnit = null;
            try
            {
                var webAPI = WebAPI.Instance;
                await webAPI.RequestNextRecommendUnit(userId, subjectId, ccid, templateId, levelSequence, unitSequence,
                    isFinish, "u3d");
                if (webAPI.errorCode == 0)
                {
                    // This method checks for the key before indexing, unlike its siblings. A reply
                    // without "data" therefore gets its own log line instead of reaching the
                    // catch.
                    if (webAPI.requestedData.ContainsKey("data"))
                    {
                        var dataJson = webAPI.requestedData["data"];
                        if (dataJson is not null)
                        {
                            recommendUnit = LeaveClassRecommendUnit.TryParse(dataJson);
                        }
                        else
                        {
                            Debug.Log($"RequestNextRecommendUnit requestedData[\"data\"] is null");
                        }
                    }
                    else
                    {
                        Debug.Log($"RequestNextRecommendUnit requestedData doesn't contain key:data");
                    }
                }
                else
                {
                    Debug.LogFormat("RequestNextRecommendUnit errorCode is:{0}", webAPI.errorCode);
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("GetLeaveClassUnit exception:{0},{1}",e.Message,e.StackTrace);
            }

            return recommendUnit;
        }

        /// <summary>
        /// The request is sent with its final flag fixed to false. Whatever HomeworkReddot.TryParse
        /// returns is sent as the notification body without a null check.
        /// </summary>
        public async FSTask RequestRedDotSearch(long userId, SubjectRequest[] subjectRequests)
        {
            try
            {
                var webAPI = WebAPI.Instance;
                await webAPI.RequestRedDotSearch(userId, subjectRequests, false);
                if (webAPI.errorCode == 0)
                {
                    var data = webAPI.requestedData["data"];
                    if (data is not null)
                    {
                        var reddot = HomeworkReddot.TryParse(data);
                        Facade.SendNotification("EVT_RED_DOT_SEARCH_MSG", reddot);
                        reddot = null;
                    }
                    else
                    {
                        throw new Exception("response data is null");
                    }
                    data = null;
                }
                else
                {
                    throw new Exception($"errorCode = {webAPI.errorCode}, errorMsg={webAPI.errorMsg}");
                }
                webAPI = null;
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("GetRedDotSearchData exception:{0},{1}",e.Message,e.StackTrace);
            }
        }


        // 拉取学科大关关卡练习记录
        public async FSTask<UnitLearningInfo> RequestUnitLearningInfo(long userId, int classId, int subjectId, int templateId, int unitId, string versionKey,string module)
        {
            // Three outcomes: parsed or empty info on code 0, a fallback or empty info on code
            // 9001, and an ApplicationException for anything else.
            try
            {
                var webAPI = WebAPI.Instance;
                await webAPI.RequestUnitLearningInfo(userId, subjectId, classId, templateId, unitId,versionKey,module);
                if (webAPI.errorCode == 0)
                {
                    var unitInfoJson = webAPI.requestedData["data"];
                    // A reply with no data or no "val" key counts as "nothing recorded yet" and
                    // yields an empty UnitLearningInfo, not an error.
                    if (unitInfoJson != null && unitInfoJson.ContainsKey("val"))
                    {
                        string valOrigin = (string) unitInfoJson["val"];
                        // With a versionKey, "val" is itself a JSON array whose first element is a
                        // GZip-compressed string, so it is unwrapped and decompressed before the
                        // final parse. With no key, "val" is parsed as JSON directly.
                        if (!string.IsNullOrEmpty(versionKey))
                        {
                            string dataOrigin = valOrigin;
                            var jsonDataParent = JsonMapper.ToObject(valOrigin);
                            valOrigin =(string)jsonDataParent[0];
                            valOrigin = GeneralUtils.DecompressFromGZip(valOrigin);
                            // In test mode the full raw and decompressed text is logged. Otherwise
                            // only the two lengths are logged, for example "1200->5400" when 1200
                            // compressed characters expand to 5400.
                            if (WebAPI.IsTesting)
                            {
                                Debug.Log($"[AppProxy]RequestUnitLearningInfo, key={versionKey}, result is decompressed,{dataOrigin.Length}->{valOrigin.Length}\norigin={dataOrigin}\nvalue={valOrigin}");
                            }
                            else
                            {
                                Debug.Log($"[AppProxy]RequestUnitLearningInfo, key={versionKey}, result is decompressed,{dataOrigin.Length}->{valOrigin.Length}");
                            }
                            dataOrigin = null;
                            jsonDataParent = null;
                        }
                        else
                        {
                            Debug.Log($"[AppProxy]RequestUnitLearningInfo, key={versionKey}");
                        }
                        
                        // Both branches meet here with valOrigin holding plain JSON. A parse or
                        // FromJson failure goes to the catch and is rethrown.
                        var unitLearningInfoJson = JsonMapper.ToObject(valOrigin);
                        Debug.Log("[AppProxy]GetUnitLearningInfo success!");
                        UnitLearningInfo unitLearningInfoData =  new UnitLearningInfo();
                        unitLearningInfoData.FromJson(unitLearningInfoJson);
                        return unitLearningInfoData;
                    }
                    else
                    {
                        Debug.Log("[AppProxy]GetUnitLearningInfo without data!");
                        return new UnitLearningInfo();
                    }
                }

                else if (webAPI.errorCode == 9001)
                {
                    // Code 9001 means the server has no entry for this key. Only when the key
                    // equals UnitInfoVersionKey does the method retry through GetUnitLearningInfo
                    // with an empty key and module, and that retry uses this.userid, not the
                    // userId argument. Any other key gets an empty UnitLearningInfo.
                    Debug.Log($"[AppProxy]GetUnitLearningInfo no key!version={versionKey}");
                    if (versionKey == UnitInfoVersionKey)
                    {
                        return await this.GetUnitLearningInfo(this.userid, classId, subjectId, templateId, unitId, "","");
                    }
                    else
                    {
                        return new UnitLearningInfo();
                    }
                }
                // Any other error code ends here. The exception thrown below is caught by the
                // catch in this same method and wrapped a second time.
                Debug.Log("[AppProxy]GetUnitLearningInfo unknown!");
                throw new ApplicationException(string.Format("拉取学习数据失败!\r\n[Error={0}",webAPI.errorCode));
            }
            catch (Exception e)
            {
                // Every failure, including the throw above and decompression errors, is logged and
                // rethrown as ApplicationException. Its message holds the whole inner exception
                // text, not just the code.
                Debug.LogErrorFormat("GetUnitLearningInfo Exception {0}", e.ToString());
                throw new ApplicationException(string.Format("拉取学习数据失败!\r\n[Error={0}", e));
            }
        }
        


        //获取订单状态
        public async FSTask<UserOrderGrade> RequestUserOrderGrade(long userId, int classId, int unitId)
        {
            // A non-zero code returns UserOrderGrade.Default instead of throwing. Only exceptions
            // raised while requesting or reading gradeOrder and originGradeOrder become an
            // ApplicationException.
            try
            {
                var webAPI = WebAPI.Instance;
                await webAPI.RequestUserOrderGrade(userId, classId,unitId);
                if (webAPI.errorCode == 0)
                {
                    var data = webAPI.requestedData["data"];
                    return new UserOrderGrade
                    {
                        grade = data.ReadInt("gradeOrder"),
                        originGrade = data.ReadInt("originGradeOrder"),
                    };
                }
                else
                {
                    return UserOrderGrade.Default;
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("GetUserOrderGrade Exception {0}", e.ToString());
                throw new ApplicationException(string.Format("拉取订单数据失败!\r\n[Error={0}", e));
            }
        }
        
        //获取有效学习时长 百分比
        public async FSTask<ServerLearningDurationPercent> GetEffectivePercentValue(EffectiveLearningPercentContext context, EffectiveLearningPercentCondition condition)
        {
            // With no current learning unit, the method returns null before any request is made,
            // so callers cannot tell this from a code-0 reply with null data.
            var unit = GetLearningUnit();
            if (unit == null)
                return null;
            // An empty errorMessage means no failure. The try either returns or sets it, and the
            // catch always sets it, so every failure path ends in the throw below rather than a
            // quiet null.
            var errorMessage = string.Empty;
            var webAPI = WebAPI.Instance;
            try
            {
                // Subject, template, class and unit ids come from the current learning unit, and
                // the rest comes from context. The condition is sent as JsonData through
                // ToJsonData.
                await webAPI.RequestLearningDurationPercent(context.tenantId, unit.subjectId, UserId, unit.templateId, unit.classId, unit.unitId, context.arrangementId, context.chapterId, context.nodeId, context.sourceId, condition.ToJsonData(), context.events);
            
                if (webAPI.errorCode == 0)
                {
                    var data = webAPI.requestedData["data"];
                    if (data != null)
                    {
                        var findData = new ServerLearningDurationPercent()
                        {
                            percent = data.ReadInt("percent"),
                            lowPercent = data.ReadInt("lowPercent"),
                            highPercent = data.ReadInt("highPercent"),
                            duration = data.ReadLong("duration"),
                            lowDuration = data.ReadLong("lowDuration"),
                            highDuration = data.ReadLong("highDuration"),
                        };
                        // percentDurations is optional. Each element is appended in server order,
                        // holding its own percent and duration, to the list findData already owns.
                        if (data.ContainsKey("percentDurations"))
                        {
                            var percentDurations = data["percentDurations"];
                            for (var i = 0; i < percentDurations.Count; i++)
                            {
                                var percent = percentDurations[i];
                                findData.percentDurations.Add(new ServerLearningDurationPercent.PercentDuration()
                                {
                                    percent = percent.ReadInt("percent"),
                                    duration = percent.ReadLong("duration"),
                                });
                            }
                        }

                        return findData;
                    }
                    // Code 0 with null data is treated as "no result" and returns null without
                    // throwing.
                    return null;
                }
                else
                {
                    // For example, code 500 becomes "logic_error_code_500", which is thrown as a
                    // plain Exception after the try.
                    errorMessage = $"logic_error_code_{webAPI.errorCode}";
                }
            }
            catch (Exception e)
            {
                Debug.LogFormat("GetEffectivePercentValue Exception {0}", e);
                errorMessage = $"exception_{e}";
            }

            if (!string.IsNullOrEmpty(errorMessage))
            {
                throw new Exception(errorMessage);
            }

            return null;
        }
        
        //获取服务端计算变量
        public async FSTask<List<NamedServerVariable>> GetServerCalcul(ServerCalculContext context)
        {
            // This method follows the same flow as GetEffectivePercentValue: null when there is no
            // unit, and an Exception carrying "logic_error_code_N" or "exception_..." on failure.
            var unit = GetLearningUnit();
            if (unit == null)
                return null;
            var errorMessage = string.Empty;
            var webAPI = WebAPI.Instance;
            try
            {
                await webAPI.RequestServerCalcul(UserId, unit.templateId, unit.classId, unit.unitId, context.chapterId, context.nodeId, context.sourceId, context.sourceType, context.businessKey, context.parameters, context.variables);
            
                if (webAPI.errorCode == 0)
                {
                    var data = webAPI.requestedData["data"];
                    if (data != null)
                    {
                        // Null data or a missing expressionList returns null on code 0. Each entry
                        // becomes a NamedServerVariable whose name is the "expression" string,
                        // defaulting to "", and whose value stays raw JsonData for the caller to
                        // convert.
                        if (data.ContainsKey("expressionList"))
                        {
                            var expressionList = data["expressionList"];
                            var unNamedServerVariableList = new List<NamedServerVariable>();
                            for (var i = 0; i < expressionList.Count; i++)
                            {
                                var expression = expressionList[i];
                                unNamedServerVariableList.Add(new NamedServerVariable()
                                {
                                    name = expression.ReadString("expression", ""),
                                    jsonValue = expression["value"]
                                });
                            }
                            return unNamedServerVariableList;
                        }
                    }
                    return null;
                }
                else
                {
                    errorMessage = $"logic_error_code_{webAPI.errorCode}";
                }
            }
            catch (Exception e)
            {
                Debug.LogFormat("GetServerCalcul Exception {0}", e);
                errorMessage = $"exception_{e}";
            }

            if (!string.IsNullOrEmpty(errorMessage))
            {
                throw new Exception(errorMessage);
            }
            return null;
        }
    }
}
