/*
 * Enters a learning unit from a notification whose body is a UnitItemMoton. A guard drops the call
 * when the app is in its default or chapter status, an entry is already running, or the course is
 * already in Morton. Otherwise it records unit and gold data, then either opens an external B2C
 * link or loads chapters and class info, runs the JS code update check once per process, and sends
 * CMD_ENTER_MORTON_CHAPTERS. The appProxy field is set in ExecuteAsync and read by OpenB2CUrl, so
 * that helper only works after ExecuteAsync has assigned it.
 */
using PureMVC.Interfaces;
using System.Diagnostics;
using System;
using VeryFS.Framework.App;
using VeryFS.Utilities.Async;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using Scripts.Hotfix.Proxies;

namespace Scripts.Hotfix
{
    public class EnterQuestMortonCommand : VeryCommand
    {
        const string TAG = "[EnterQuestMortonCommand]";
        /// <summary>
        /// Static, so it is shared by every command instance; it becomes true only after
        /// CheckJsCodeUpdate returns without throwing, so a failed check runs again on the next
        /// entry.
        /// </summary>
        public static bool isJsCodeUpdated = false;
        private AppProxy appProxy;

        public override void Execute(INotification notification)
        {
            // ExecuteAsync is async void and not awaited, so Execute returns at its first await
            // and any exception rethrown there never reaches this caller.
            ExecuteAsync(notification);
        }

        /// <summary>
        /// 异步执行
        /// </summary>
        /// <param name="notification"></param>
        /// <returns></returns>
        private async void ExecuteAsync(INotification notification)
        {
            var unitCfg = (UnitItemMoton)notification.Body;
            appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            var lessonProxy = VeryFacade.Instance.RetrieveProxy("LessonProxy") as LessonProxy;
            var cProxy = (CourseProxy)Facade.RetrieveProxy("CourseProxy");
            // This guard sits before the try, so an early return here skips the finally and leaves
            // isEnteringMorton as another in-flight entry set it.
            if (appProxy.Status == default(AppStatus)
                || appProxy.Status == AppStatus.ClassCenter_Chapter
                || lessonProxy.model.isEnteringMorton
                || cProxy.IsInMorton)
            {
                HotLog.Debug($"{TAG}repeat enter EnterQuestMortonCommand, status=>{appProxy.Status}");
                return;
            }
            try
            {
                //记录进入的课程单元信息
                var unitData = unitCfg.lessonLevelUnitData;
                lessonProxy.model.AddMemoryUnitData(unitData);

                //金币系统信息
                var goldProxy = Facade.RetrieveProxy("GoldProxy") as GoldProxy;
                goldProxy.model.showAttendGold = "none";  //课程学习完成， 古诗词课程显示金币个数爱动态显示
                goldProxy.model.ShowGoldWhenComplete = false; //学习完成时，动态显示个性化结算界面里面的金币获取数量
                goldProxy.model.UnitEnterTimestamp = TimeUtil.GetTimestampMillisecond();
                goldProxy.model.InitUnitGoldData(appProxy.UserId, unitCfg);

                //chapter页面防重
                lessonProxy.model.isEnteringMorton = true;

                UIModule.ShowModalWait();
                var stampWatch = new System.Diagnostics.Stopwatch();
                stampWatch.Start();
                var detailInfo = unitCfg.detailInfo;
                // Only the first chapter of the first part decides the B2C route; both Count
                // checks keep empty lists from throwing. The return still runs the finally, which
                // closes the wait modal and clears the entering flag.
                if (detailInfo.parts.Count > 0 && detailInfo.parts[0].practiceChapters.Count > 0 &&
                    detailInfo.parts[0].practiceChapters[0].refBusinessType == RefBusinessType.B2C)
                {
                    var chapter = detailInfo.parts[0].practiceChapters[0];
                    await OpenB2CUrl(chapter.refBusiness.url);
                    return;
                }

                await appProxy.GetNewUnitItemByLeanEngine(unitCfg.subjectId, unitCfg.templateId, unitCfg.levelId, unitCfg.unitId, unitCfg.categoryId);
                stampWatch.Stop();
                HotLog.LogTrack("[MessageCost]", "/einstein-logic/v3/chapters", stampWatch.ElapsedMilliseconds.ToString());

                //部分剩余接口，获取班级信息
                stampWatch.Restart();
                // A classId of zero or less skips the request, so the cost logged below is then
                // near zero.
                if (unitCfg.classId > 0)
                {
                    await appProxy.GetClassInfoV2(unitCfg.classId, true);
                }
                stampWatch.Stop();
                HotLog.LogTrack("[MessageCost]", "live-api/v1/crm/teacherInfo", stampWatch.ElapsedMilliseconds.ToString());

                stampWatch.Restart();
                
                stampWatch.Stop();
                HotLog.LogTrack("[MessageCost]", "/achievement/v2/timely/rules_check_batch", stampWatch.ElapsedMilliseconds.ToString());

                // State is checked again after the awaits because another entry may have completed
                // meanwhile; returning here leaves the learning unit untouched.
                if (cProxy.IsInMorton || appProxy.Status == AppStatus.LOADING)
                {
                    HotLog.LogTrack(TAG, "repeat enter, repeat set unit data");
                    return;
                }
                // Writes back the reference read before the awaits, replacing anything assigned to
                // unitCfg.detailInfo during them.
                unitCfg.detailInfo = detailInfo;
                appProxy.SetLearningSubjectId(unitCfg.subjectId);
                appProxy.SetLearningUnitId(unitCfg.unitId);
                appProxy.SetLearningUnit(unitCfg);
                appProxy.SetLearningUnitDetailItem(detailInfo);

                appProxy.UploadDeviceInfo(unitCfg.unitId);
                //首次进入时检测js代码包更新
                if (!isJsCodeUpdated)
                {
                    stampWatch.Restart();
                    UIModule.ShowModalWait();
                    UnityEngine.Debug.Log($" call PythonSoftUtil.CheckJsCodeUpdate() start");
                    await PythonSoftUtil.CheckJsCodeUpdate();
                    UIModule.CloseModalWait();
                    UnityEngine.Debug.Log($" call PythonSoftUtil.CheckJsCodeUpdate() end");

                    stampWatch.Stop();
                    HotLog.LogTrack("[MessageCost]", "CheckJsCodeUpdate", stampWatch.ElapsedMilliseconds.ToString());
                    isJsCodeUpdated = true;
                }
                SendNotification("CMD_ENTER_MORTON_CHAPTERS", unitCfg);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("EnterQuestMortonCommand exception-" + e);
                //!!!严禁调用courseProxy.GetWeeklyStudyQuest() !!!
                //!!!严禁再次发起get_weekly_study_quest请求 !!!
                appProxy.QuestManager.TerminateWeeklyStudyQuest();
                // Only NetworkException leaves the method; other exceptions are logged and
                // swallowed once the weekly quest is terminated.
                if (e is NetworkException exception)
                {
                    throw e;
                }
            }
            finally
            {
                // Runs after success, after every return inside the try, and after exceptions, so
                // once the guard is passed the modal and flag are always reset.
                UIModule.CloseModalWait();
                lessonProxy.model.isEnteringMorton = false;
            }

        }

        private async FSTask OpenB2CUrl(string url) {
            // Unescape turns escape sequences into literal characters, so the regexes below can
            // match '?' and '&' separators.
            url = System.Text.RegularExpressions.Regex.Unescape(url);
            Log.Info($"b2c orinal url={url}");

            // 定义需要匹配的参数名
            string classIdPattern = @"[?&]b2cClassId=(\d+)";
            string schoolIdPattern = @"[?&]schoolId=(\d+)";

            // 使用正则表达式匹配参数值
            System.Text.RegularExpressions.Match classidmatch = System.Text.RegularExpressions.Regex.Match(url, classIdPattern);
            System.Text.RegularExpressions.Match schoolidmatch = System.Text.RegularExpressions.Regex.Match(url, schoolIdPattern);

            // 提取匹配到的值
            string classId = classidmatch.Success ? classidmatch.Groups[1].Value : "0";
            string schoolId = schoolidmatch.Success ? schoolidmatch.Groups[1].Value : "0";

            var iclassId = 0;
            var ischoolId = 0;
            // TryParse leaves 0 when the digits overflow an int, so an oversized id is sent as 0.
            int.TryParse(classId, out iclassId);
            int.TryParse(schoolId, out ischoolId);

            var json = await WebAPI.Instance.GetB2CInfo(appProxy.UserId, iclassId, ischoolId);
            var jsonData = LitJson.JsonMapper.ToObject(json);
            // Only an errcode that is present and equal to 0 counts as success; a missing errcode
            // goes to the failure hint.
            if (jsonData.ContainsKey("errcode") && (int)jsonData["errcode"] == 0) {
                var data = jsonData["data"];
                var b2cUserId = JsonDataExtension.ReadLong(data, "b2cUserId", 0);
                var b2cClassId = JsonDataExtension.ReadInt(data, "b2cClassId", 0);
                var b2cToken = JsonDataExtension.ReadString(data, "b2cToken", "");

                // The parameters are appended with '&', which assumes the URL already has a query
                // string; only the token is escaped, because it may contain reserved characters.
                url = $"{url}&userId={b2cUserId}&classId={b2cClassId}&token={Uri.EscapeDataString(b2cToken)}";
                // "&token=" was just appended, so LastIndexOf always finds it, and the log shows
                // everything before the token.
                Log.Info($"b2c final url={url.Substring(0, url.LastIndexOf("&token=", StringComparison.Ordinal))}&token=***");
                UtilityHelper.OpenURL(url);
            } else {
                if (jsonData.ContainsKey("errmsg")) {
                    Log.Error(jsonData["errmsg"]);
                }
                // Shown for every non-success response; errmsg is logged first only when the
                // response contains it.
                Facade.ShowHint($"内容获取失败，请联系老师");
            }
        }
    }
}
