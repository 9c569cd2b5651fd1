using System;
using System.Collections.Generic;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Members that the lesson, works, IM and live-room screens call on AppProxy under these
    /// names: the homework popups, the IM session wrappers, the works-page caches and the
    /// group live room's log.
    /// </summary>
    public partial class AppProxy : VeryProxy, IAppProxyClassCenterHandle
    {
        /// <summary>Lines logged for the group live room (RTC set-up and joins), oldest first.</summary>
        private readonly List<LogInfoInMsg> groupLiveRoomLogs = new List<LogInfoInMsg>();

        /// <summary>Adds a line to the group live room's log and writes it to the console.</summary>
        public void AddGroupLiveRoomLog(LogInfoInMsg logInfo)
        {
            if (logInfo == null)
            {
                return;
            }
            groupLiveRoomLogs.Add(logInfo);
            Debug.Log(logInfo.ToString());
        }

        /// <summary>
        /// Loads the works of one unit (as GetMyWorksNoForClass) and opens the works popup on
        /// them, selecting <paramref name="targetHomeworkId"/> when it is one of them.
        /// </summary>
        public async void ShowHomework(int unitId, int classId, int categoryId, int subjectId, UnitItemMoton unitInfo, int targetHomeworkId)
        {
            try
            {
                var works = await GetMyWorksNoForClass(unitId, classId, categoryId, subjectId);
                await Facade.ShowWindowAsync(HotViewNameEx.PopupMyWorks, new object[] { works, unitInfo, targetHomeworkId }, true);
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("ShowHomework exception {0}", e.ToString());
            }
        }

        /// <summary>
        /// As ShowHomework for an extension lesson's unit; <paramref name="onDone"/> runs once the
        /// popup is done with (also when loading fails), so the caller can allow another open.
        /// </summary>
        public async void ShowExtensionHomework(int unitId, int classId, int categoryId, int subjectId, UnitItemMoton unitInfo, Action onDone, int targetHomeworkId = -1)
        {
            try
            {
                var works = await GetMyWorksNoForClass(unitId, classId, categoryId, subjectId);
                await Facade.ShowWindowAsync(HotViewNameEx.PopupMyWorks, new object[] { works, unitInfo, targetHomeworkId }, true);
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("ShowExtensionHomework exception {0}", e.ToString());
            }
            finally
            {
                onDone?.Invoke();
            }
        }

        /// <summary>Ends the current assistant session (see SendIMSessionEndMessage).</summary>
        public FSTask<bool> SendIMSessionEnd(bool isSubjectSwitch = false)
        {
            return SendIMSessionEndMessage(isSubjectSwitch);
        }

        /// <summary>Restores the last assistant session or starts a new one (see GetHistorySessionId).</summary>
        public FSTask GetHistoryAISession()
        {
            return GetHistorySessionId();
        }

        /// <summary>
        /// Fetches the homework state of the units of one level (course) of a template, once per
        /// user, subject, template and level; read it with GetUnitData.
        /// </summary>
        public FSTask GetUnitDataById(int levelId, int subjectId, int templateId)
        {
            return GetMyWorkCLassDataByClassId(subjectId, null, templateId, levelId);
        }

        /// <summary>
        /// Whether the unit shows the works red dot: the newest homework news (SetRedDotData) is
        /// for this unit and came after the works page was last opened.
        /// </summary>
        public bool CheckRedPoint(int unitId)
        {
            return homeworkReddot != null
                && homeworkReddot.unitId == unitId
                && homeworkReddot.finishTime > accessMyworkTime * 1000;
        }

        /// <summary>Drops the cached works, unit data and fetch marks, so the works page loads afresh.</summary>
        public void ClearMyWorksData()
        {
            unitHomeWorkDic.Clear();
            unitDataDic.Clear();
            haveGetUnitData.Clear();
        }
    }
}
