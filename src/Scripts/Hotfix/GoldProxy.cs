/*
 * Tracks and decides gold-coin rewards for the course flow. A GoldModel held here stores reward
 * records, open flags and the pending attend-reward state. Question checks combine the model with
 * the course, lesson and app proxies fetched from the facade. FillGoldEventParams and
 * FillAttendGoldInfo write flags into outgoing event JSON. FillAttendGoldInfo records a pending
 * attend reward in model.showAttendGold, which CheckAndShowAttendClassGold later consumes to show
 * the popup, so that call must follow it. RequestGoldRewardRecord refills the model from server
 * records.
 */
using Dravilix.Morton3D.Player;
using LitJson;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using Scripts.Hotfix.Proxies;

namespace Scripts.Hotfix
{
    public class GoldProxy : VeryProxy
    {
        /// <summary>
        /// Same text as the Name constant; the proxy is looked up in the facade by this value.
        /// </summary>
        public override string ProxyName { get; } = "GoldProxy";

        public const string Name = "GoldProxy";
        public new const string NAME = Name;

        /// <summary>
        /// Sound path preloaded in OnRegister so the reward sound is ready before any gold is
        /// granted.
        /// </summary>
        public const string GoldAudio = "audio/goldReward/gold.mp3";

        /// <summary>
        /// Question types that can earn gold, matched exactly against Question.QuestionType by
        /// IsSupportedQuestion.
        /// </summary>
        private List<string> SupportedQuestionTypes = new List<string>()
        {
            "CHOICE",
            "COMPLETION",
            "CONNECT",
            "DRAG",
            "READCODE",
            "DEBUG",
            "PYTHON",
            "CPP",
            "CUSTOM",
            "RECORD",
            "FINDERROR",
        };

        /// <summary>
        /// Exam checkpoint types checked by IsNotSupportedExam; as declared it is empty, so that
        /// check returns false.
        /// </summary>
        private List<string> NotSupportedExamTypes = new List<string>()
        {
        };

        /// <summary>
        /// Types rejected by IsInvalidQuestion even if they are otherwise handled.
        /// </summary>
        private List<string> InvalidQuestionTypes = new List<string>()
        {
            "TYPING",
            "SURVEY"
        };

        /// <summary>
        /// Template classes that make a CUSTOM question invalid, compared by exact runtime type, so
        /// subclasses do not match.
        /// </summary>
        private List<Type> InvalidGamePlayTemplates = new List<Type>()
        {
             typeof(CreationMortonQuestionTemplate), //问答类
        };

        public GoldModel model {get; private set;}

        #region lifecycle

        public override void OnRegister()
        {
            // A fresh model starts with no reward records; the audio load follows so the sound is
            // cached once per registration.
            model = new GoldModel();
            AudioModule.LoadSound(GoldAudio);
        }

        public override void OnRemove()
        {
            
        }

        #endregion

        public void ClearModel()
        {
            // Replaces the model, dropping every record, open flag and pending attend state held
            // in memory.
            model = new GoldModel();
        }

        /// <summary>
        /// 通过examId判断,是否可以领取金币 
        /// </summary>
        /// <param name="examId"></param>
        /// <param name="businessKey"></param>
        /// <returns></returns>
        public bool IsGoldReceived(int examId,string businessKey)
        {
            var courseModel = ((CourseProxy) VeryFacade.Instance.RetrieveProxy(CourseProxy.Name));
            bool isPassed = courseModel.IsCurrentNodePassed();
            var nodeId = courseModel.LearningProxy.CurrentNodeId; 
            var received = model.HasGoldRecord(nodeId,examId,businessKey);
            // True if the node is already passed or a gold record exists for this node, exam and
            // key. For example, an unpassed node with a stored record gives true.
            bool isCanGetGold = received || isPassed;
            // The question-open flag overrides both inputs and forces false, mirroring
            // NeedShowGold, which forces true under the same flag.
            if(model.IsQuestionOpen)
            {
                isCanGetGold = false;
            }
            return isCanGetGold; 
        }

        public void FillGoldEventParams(Question question, JsonData jsonData)
        {
            var isopen = model.IsGoldOpen;
            // With gold closed or missing input, handleGold is never written, so the key stays
            // absent rather than false.
            if (!isopen || question == null || jsonData is null) 
            {
                return;
            }
            var lessonProxy = ((LessonProxy) VeryFacade.Instance.RetrieveProxy(LessonProxy.Name));
            if (lessonProxy == null)
            {
                return;
            }
            var appProxy = ((AppProxy) VeryFacade.Instance.RetrieveProxy(AppProxy.Name));
            var unitUser = appProxy.GetLearningUnit()?.lessonLevelUnitData;

            var isGoldUnit = lessonProxy.IsGoldRewardUnit(unitUser);
            // Non-gold units also leave the JSON untouched.
            if (!isGoldUnit)
            {
                return;
            }
            var courseModel = ((CourseProxy) VeryFacade.Instance.RetrieveProxy(CourseProxy.Name));
            var isHomework = jsonData.ReadInt("isHomework",0);
            // All five conditions must hold. A CUSTOM question is supported but still yields false
            // when its template is in InvalidGamePlayTemplates. A missing isHomework key reads as
            // 0, which counts as not homework.
            jsonData["handleGold"] = !question.IsSkip && isHomework == 0 && IsSupportedQuestion(question) && !courseModel.IsInShareNode()
                                        && !IsInvalidQuestion(question);
        }

        public double GetGoldTargetCount(Question question)
        {
            var maxCount = model.GetMaxGoldCount(question);
            // Rounds the model's maximum to three decimals, e.g. 12.34567 becomes 12.346.
            return Math.Round(maxCount,3);
        }
        public bool IsSupportedQuestion(Question question)
        {
            if (question == null)
                return false;
            return SupportedQuestionTypes.Contains(question.QuestionType);
        }
        public bool IsNotSupportedExam(Examination ex) 
        {
            return NotSupportedExamTypes.Contains(ex.writeCheckpointType);
        }
        public bool IsInvalidQuestion(Question question)
        {
            // Null is treated as invalid here, while IsSupportedQuestion treats null as
            // unsupported, so both checks reject it.
            if (question == null)
                return true;
            if (question.QuestionType == "CUSTOM")
            {
                if (question.template != null)
                {
                    if (InvalidGamePlayTemplates.Contains(question.template.GetType()))
                    {
                        return true;
                    }
                }
            }
            return InvalidQuestionTypes.Contains(question.QuestionType);
        }
        

        /// <summary>
        /// Checks run in order: gold unit, supported type, not in a share node. Only then does it
        /// show gold when the node is unpassed or the question-open flag is set.
        /// </summary>
        public bool NeedShowGold(Question question)
        {
            var lessonProxy = ((LessonProxy) VeryFacade.Instance.RetrieveProxy(LessonProxy.Name));
            var appProxy = ((AppProxy) VeryFacade.Instance.RetrieveProxy(AppProxy.Name));
            var unitUser = appProxy.GetLearningUnit()?.lessonLevelUnitData;
            var isGoldUnit = lessonProxy.IsGoldRewardUnit(unitUser);
            if (!isGoldUnit)
            {
                return false;
            }
            if (!IsSupportedQuestion(question))
            {
                return false;
            }
            var courseModel = ((CourseProxy) VeryFacade.Instance.RetrieveProxy(CourseProxy.Name));
            if (courseModel.IsInShareNode())
            {
                return false;
            }
            return (!courseModel.IsCurrentNodePassed() || model.IsQuestionOpen);
        }
        //签到activity相关的
        public void FillAttendGoldInfo(LessonLevelUnitData unitData, JsonData eventDetail, int chapterId)
        {
            if (unitData == null || eventDetail == null)
            {
                return;
            }
            var isopen = model.IsGoldOpen;
            if (!isopen)
            {
                return;
            }
            try
            {
                var unitUser = unitData.unitUser;

                var lessonProxy = ((LessonProxy) VeryFacade.Instance.RetrieveProxy(LessonProxy.Name));
                var unitChapterProgress = lessonProxy.model.GetUnitChapterProgress(unitUser.unitId);
                bool isGoldUnit = lessonProxy.IsGoldRewardUnit(unitData,true);
                if (isGoldUnit)
                {
                    string sAttendGold = "none";
                    eventDetail["handleTimelyBonusV2"] = true; //需要处理attend回包里的签到奖励

                    if (unitChapterProgress != null)
                    {
                        // A first reply means no chapter learned locally and none studied per unit
                        // progress. The attend-open flag forces it true.
                        bool isFrStudy = !unitChapterProgress.IsAnyChapterLearned()
                            && !unitData.unitProgress.IsAnyLearnChapterStudied(); //第一次答题
                        isFrStudy = isFrStudy || model.IsAttendClassOpen; //强制设定为第一次
                        eventDetail["isFirstReply"] = isFrStudy;
                        if (isFrStudy)
                        {
                            JsonData behaviorJsonData = new JsonData();
                            bool isDoudle = unitData.IsDoubleGoldTime();
                            behaviorJsonData["withinHalfOnHour"] = isDoudle;
                            eventDetail["behaviorInfo"] = behaviorJsonData;
                            // sAttendGold stays "none" unless this is a first reply, and is
                            // "double" when the unit is in its double-gold time window.
                            sAttendGold = isDoudle ? "double" : "single"; //双倍签到 or 单倍签到
                        }
                    }
                    // With no chapter progress data, isFrAttend defaults to true, so the second
                    // half of the next test cannot pass.
                    bool isFrAttend = true;
                    if (unitChapterProgress != null)
                    {
                        isFrAttend = unitChapterProgress.IsAnyChapterLearned();
                    }
                    bool isOpenBanner = model.IsAttendClassOpen; //定版，首次签到
                    // Simplified, this stores the pending value when the attend flag is open, or
                    // the unit has no attend time (attendTime <= 0), or nothing is learned or
                    // studied. For example, attendTime 0 stores it; an attended unit with a
                    // learned chapter and the flag closed keeps the previous value.
                    if (!(!isOpenBanner && unitUser.attendTime > 0) || (!isFrAttend && !unitData.unitProgress.IsAnyLearnChapterStudied()))
                    {
                        // May store "none", which cancels a pending reward left by an earlier
                        // call.
                        model.showAttendGold = sAttendGold;
                    }

                    //添加本地数据
                    if (unitChapterProgress != null)
                    {
                        unitChapterProgress.SetChapterBeginTime(chapterId, TimeUtil.GetTimestampMillisecond());
                    }
                }
            }
            catch (Exception e)
            {
                GoldLog.LogError("FillAttendGoldInfo exception-" + e.ToString());
            }            
        }
        public void CheckAndShowAttendClassGold(LessonLevelUnitData lud,bool isFunc = false)
        {
            try
            {
                var lessonProxy = ((LessonProxy) base.Facade.RetrieveProxy(LessonProxy.Name));
                // The same gold-unit check as FillAttendGoldInfo (with the second argument true),
                // so a unit rejected there is rejected here too.
                if (lud == null || !lessonProxy.IsGoldRewardUnit(lud,true)){
                    return;
                }
                var strAttendGold = model.showAttendGold;
                bool isDoubleAttend = strAttendGold == "double";
                var attendGold = model.GetAttendClassGoldCount(isDoubleAttend);
                // Only "double" or "single" produces a popup; any other value, including "none",
                // does nothing.
                if (strAttendGold == "double" || strAttendGold == "single")
                {
                    // The reward is recorded with the current millisecond time and cached before
                    // the popup opens, so it persists even if the window fails.
                    model.SetAttendClassGold(lud.unitUser.unitId, attendGold, TimeUtil.GetTimestampMillisecond());
                    model.SaveAttendClassCache();
                    JsonData data = new JsonData();
                    data["page"] = "attendClass";
                    data["coinNum"] = attendGold;
                    data["isDouble"] = isDoubleAttend;
                    data["isFunC"] = true;
                    // Reset before showing, so a second call shows nothing until
                    // FillAttendGoldInfo sets a new value.
                    model.showAttendGold = "none";
                    GoldLog.Log("AttendClassGold " + data.ToJson());
                    VeryFacade.Instance.ShowWindowAsync("PopupGoldReward.QuestionGold",false,data);
                }
            }
            catch (Exception e)
            {
                GoldLog.LogError("AttendClassGold " + e.ToString());
            }
        }

        #region 周结   
        /// <summary>
        /// The highlight flag grants 100 coins before any other check, even with gold or the weekly
        /// reward closed. Otherwise 100 coins need gold open, the weekly reward open and the week
        /// finished. rewardCoin is 0 whenever false is returned.
        /// </summary>
        public bool TryGetWeeklyFinishReward(LessonLevelUnitData lud,out int rewardCoin)
        {
            rewardCoin = 0;
            if (lud == null)
            {
                return false;
            }
            if (model.IsHighLightOpen)
            {
                rewardCoin = 100;
                return true;
            }
            if (!model.IsGoldOpen || !model.IsWeeklyFinishRewardOpen)
            {
                return false;
            }
            if (!lud.IsWeeklyFinished())
            {
                return false;
            }
            rewardCoin = 100;
            return true;
        }
        #endregion
        #region request good-reward-record
        public async FSTask RequestGoldRewardRecord(long userId,int subjectId,int classId,int templateId,int unitId)
        {
            try
            {
                WebAPI api = WebAPI.Instance;
                // Asks for all three reward kinds in one request; the loop splits them by
                // eventType.
                List<int> eventTypes = new List<int>() { 20, 21, 22 }; //20-签到奖励;21-金币;22-高光金币;
                await api.RequestGoldRewardRecord(userId,subjectId,classId,templateId,unitId,eventTypes);
                // On a non-zero error code the model is left unchanged.
                if (api.errorCode == 0)
                {
                    // Cleared before the scan so it ends true only if the response contains at
                    // least one type 22 entry.
                    model.HighLightGoldRecorded = false;
                    JsonData list = api.requestedData["data"]; //返回总的list(21/22/20类型)
                    foreach (JsonData item in list)
                    {
                        var eventType = item.ReadInt("eventType",0);
                        if (eventType == 21)//21
                        {
                            var chapterId = item.ReadInt("chapterId",0);
                            // Entries without a positive chapterId, or with an empty businessKey,
                            // are skipped and never stored.
                            if (chapterId > 0)
                            {
                                var examId = item.ReadInt("sourceId",0);
                                var businessKey = item.ReadString("businessKey", "");
                                var behaviorNodeId = item.ReadInt("nodeId",0);
                                var goldCount = item.ReadInt("amount", 0);
                                if(!String.IsNullOrEmpty(businessKey))
                                {
                                    model.SetGoldAmount(chapterId,behaviorNodeId,examId,businessKey,goldCount,0);
                                    model.SaveAttendClassCache();
                                }
                                businessKey = null;
                            }
                        }
                        else if (eventType == 22) //22
                        {
                            model.HighLightGoldRecorded = true;
                        }
                        else if (eventType == 20) //20
                        {
                            var goldCount = item.ReadInt("amount", 0); 
                            // Attend gold from the server is stored under the unitId argument with
                            // a zero time, not a value from the item.
                            model.SetAttendClassGold(unitId, goldCount,0);
                        }
                    }
                    // Saved once after the scan, even when the list was empty.
                    model.SaveExamCache();
                    list = null;
                }
                api = null;
            }
            catch (Exception e)
            {
                GoldLog.LogError($"{Name}RequestGoldRewardRecord error = {e}");
            }
        }
        #endregion request good-reward-record
    }
}
