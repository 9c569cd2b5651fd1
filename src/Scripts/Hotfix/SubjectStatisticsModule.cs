/*
 * Shows the homework and mistake counts for the current subject and handles clicks on both
 * entries. The constructor finds the child widgets and registers the click handlers. Activate
 * fetches the LessonProxy, and SetContent copies the current subject's statistics into the texts
 * before recomputing the homework red dot. Both the homework handler and UpdateHomeworkReddot read
 * proxy, and the homework handler also reads statistics, so both need SetContent to have run
 * first.
 */
using FairyGUI;
using PureMVC.Interfaces;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using UnityEngine;
using DG.Tweening;

using Dravilix.Morton3D.Player;

namespace Scripts.Hotfix
{
    class SubjectStatisticsModule : StatusItem
    {
        const string TAG = "SubjectStatisticsModule";
        GComponent homework;
        GComponent mistake;
        GTextField homeworkText;
        GTextField mistakeText;
        Controller homeworkRedCtrl;
        Controller mistakeRedCtrl;
	    SubjectStatistics statistics;
        LessonProxy proxy;

        public SubjectStatisticsModule(GComponent root) : base(root)
        {
            homework = root.GetChild("homework").asCom;
            mistake = root.GetChild("mistake").asCom;
            homeworkText = homework.GetChild("count").asTextField;
            mistakeText = mistake.GetChild("count").asTextField;
            homeworkRedCtrl = homework.GetController("reddot");
            mistakeRedCtrl = mistake.GetController("reddot");

            // The mistake red dot is switched off here and is not set anywhere else in this class.
            mistakeRedCtrl.SetSelectedPage("false");

            homework.RegisterClick(() => 
            {
                var homepageProxy = VeryFacade.Instance.RetrieveProxy("HomepageProxy") as HomepageProxy;
                // Both entries are gated by the homepage model's navigation check.
                if (!homepageProxy.model.AllowNavigate("homework")) return;

                HotLog.LogTrack(TAG, "Click HomeworkButton");

                if (statistics.homeworkCount == 0) 
                {
                    Facade.ShowHint("当前学科下还没有作品哦~", false);
                    return;
                }

                // The dot state is tracked before the click time is saved, so the event records
                // whether the dot was showing.
                UniversalEventTrack.TrackCodingLearningHomeworkClick(proxy.model, homeworkRedCtrl.selectedPage == "true");

                var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
                // The click time is stored per user. UpdateHomeworkReddot below reads it back,
                // which can clear the dot.
                proxy.model.CurrentSubject.SetHomeworkClickTime(appProxy.UserId);

                proxy.EnterHomework();

                UpdateHomeworkReddot();
            }, "clickhand");

            mistake.RegisterClick(async () => 
            {
                var homepageProxy = VeryFacade.Instance.RetrieveProxy("HomepageProxy") as HomepageProxy;
                if (!homepageProxy.model.AllowNavigate("mistake")) return;

                HotLog.LogTrack(TAG, "Click MistakeButton");
                // The modal wait covers building the exam data. isEmpty is true when that data is
                // null or has no entries, and it is passed to the mistakes view with the request
                // info.
                UIModule.ShowModalWait();
                var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
                var examDatas = proxy.model.Get<SubjectsModel>().BuildMistakeExamData();
                bool isEmpty = true;
                if(examDatas != null && examDatas.Count !=0)
                {
                    isEmpty = false;
                }
                UIModule.CloseModalWait();
                MistakeLatestInfo info = proxy.model.BuildCurrentMistakeRequestInfo();
			    Facade.NavigateView("Mistakes.Universal",new object[] { isEmpty, info});
                UniversalEventTrack.TrackCodingLearningErrorBookClick(proxy.model);

            }, "clickhand");
        }

        public override void Activate()
        {
            base.Activate();
            proxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
        }

        public void UpdateHomeworkReddot()
        {
            var reddot = proxy.model.CurrentSubject.homeworkReddot;
            var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            var clickTime = proxy.model.CurrentSubject.GetHomeworkClickTime(appProxy.UserId);

            var subjects = proxy.model.Get<SubjectsModel>();

            int homeworkCount = 0;
            bool homeworkPendingCorrection = false;
            if (subjects != null)
            {
                var current = proxy.model.CurrentSubject;
                if (current != null)
                {
                    SubjectStatistics currentStatistics = current.statistics;
                    homeworkCount = currentStatistics.homeworkCount;
                    homeworkPendingCorrection = currentStatistics.homeworkPendingCorrection;
                }
            }


            // clickTime is scaled by 1000 before the comparison. For example, clickTime 5 and
            // finishTime 6000 give 6000 > 5000, so the dot shows if homeworkCount > 0.
            bool show = reddot != null &&
                        reddot.finishTime > clickTime * 1000 &&
                        homeworkCount > 0;
            // Pending corrections force the dot on regardless of click time.
            show |= homeworkPendingCorrection;

            homeworkRedCtrl.SetSelectedPage(show ? "true" : "false");
        }

        protected override void SetContent(IProxy proxy)
        {
            this.proxy = proxy as LessonProxy;

            statistics = this.proxy.model.CurrentSubject.statistics;
            
            // The homework entry is hidden when the count is zero.
            homework.visible = statistics.homeworkCount > 0;
            // Counts of 1000 or more display as "999+". For example, 1234 becomes "999+".
            homeworkText.text = statistics.homeworkCount < 1000 ? string.Format("{0}", statistics.homeworkCount) : string.Format("{0}+", 999);
            if (statistics.homeworkPendingCorrection)
            {
                // With pending corrections, the text shows the pending count capped the same way,
                // followed by a fixed suffix.
                homeworkText.text = statistics.homeworkPendingCorrectionCount < 1000 ? string.Format("{0}", statistics.homeworkPendingCorrectionCount) : string.Format("{0}+", 999);
                homeworkText.text += "待订正";
            }
            mistakeText.text = statistics.mistakeCount < 1000 ? string.Format("{0}", statistics.mistakeCount) : string.Format("{0}+", 999);

            UpdateHomeworkReddot();
        }

    }
}
