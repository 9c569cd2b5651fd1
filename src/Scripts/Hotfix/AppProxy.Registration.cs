using System.Collections.Generic;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Members that AppProxy.CourseData.cs, AppProxy.AbTestsAndExams.cs and AppProxy.AccountAndMistakes.cs use and no other piece declares.
    /// </summary>
    public partial class AppProxy : VeryProxy, IAppProxyClassCenterHandle
    {
        /// <summary>Prefix of the per-user prefs key (KeyOfShow) that marks a prompt as shown.</summary>
        private const string SHOWED = "SHOWED_";

        /// <summary>The name the callers retrieve this proxy by: PureMVC's inherited Proxy.NAME ("Proxy") would find nothing.</summary>
        public new const string NAME = Name;

        /// <summary>The platform's move of an older app's login, made once by TransferData.</summary>
        private PreLogin preLogin;

        /// <summary>
        /// The device and session data that request headers and tracked events carry are read once,
        /// as the proxy is registered, and so is the login that DoAccessLogin kept (Entry's start
        /// renews that token). The course data starts empty, as a sign-out leaves it.
        /// </summary>
        public override void OnRegister()
        {
            InitCommonTrackData();
            ClearCourseData();
            string savedToken = PlayerPrefs.GetString(TokenKey, "");
            long savedUserId;
            if (!string.IsNullOrEmpty(savedToken) && long.TryParse(PlayerPrefs.GetString("USERID", ""), out savedUserId))
            {
                DoAccessLogin(savedUserId, savedToken, false);
            }
        }

        /// <summary>
        /// The works of one unit from the last GetMyWorks load, grouped by the homework question
        /// they answer, in load order within each group; null when the unit has no works.
        /// </summary>
        public Dictionary<int, List<MyWorkShowData>> GetHomeWorkItemDic(int unitId)
        {
            List<MyWorkShowData> works;
            if (unitHomeWorkDic == null || !unitHomeWorkDic.TryGetValue(unitId, out works) || works == null || works.Count == 0)
            {
                return null;
            }
            var groups = new Dictionary<int, List<MyWorkShowData>>();
            foreach (var work in works)
            {
                List<MyWorkShowData> group;
                if (!groups.TryGetValue(work.questionId, out group))
                {
                    group = new List<MyWorkShowData>();
                    groups.Add(work.questionId, group);
                }
                group.Add(work);
            }
            return groups;
        }

        /// <summary>
        /// Notes that the learner opened a work page (the mistakes book, the study works), before
        /// the page's data is loaded. No report route is known, so it goes to the log only.
        /// </summary>
        private FSTask NetworkWorkReporterImpl(WorkType type)
        {
            HotLog.Info("WorkReporter", type.ToString());
            return FSTask.CompletedTask;
        }
    }
}
