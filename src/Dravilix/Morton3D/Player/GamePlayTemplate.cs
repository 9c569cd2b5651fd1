using UnityEngine;
using LitJson;
using Scripts.Hotfix.Proxies;
using VeryFS.Framework.App;
using Scripts.Hotfix;
using VeryFS.Framework.Runtime.MVC;
namespace Dravilix.Morton3D.Player
{
    /// <summary>
    /// Base for question templates; these hooks only do work in the offline version.
    /// </summary>
    public abstract partial class GamePlayTemplate
    {
        public string name;
        public bool editHomework;
        /// <summary>The code the question's editor starts with (empty: none).</summary>
        public string templateCode = string.Empty;
        /// <summary>The items hidden from the student (each a JSON object with type and content), null when none.</summary>
        public Newtonsoft.Json.Linq.JArray hiddenContent;
        /// <summary>Common question data (id, texts, feedbacks, layout); set by question templates, null for others.</summary>
        public Config.Question commonConfig;
        public abstract IQuestionAnswer BuildAnswerFromJson(JsonData answerJson);
        public virtual void OnQuestionViewAppear()
        {
			HotLog.LogTrack("GamePlayTemplate", "OnQuestionViewAppear " + name);
            var proxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;

            if (AppDefines.IsOfflineVersion)
            {
                proxy.LearningProxy.offlineClassData?.OnQuestionViewAppear();
                if (proxy.lockScreenData.LockScreen)
                    VeryFacade.Instance.SendNotification("CMD_LOCK_SCREEN"); //发唤醒设备锁屏事件
            }
        }

        public virtual void OnQuestionViewDisappear()
        {
            HotLog.LogTrack("GamePlayTemplate", "OnQuestionViewDisappear " + name);
            if (AppDefines.IsOfflineVersion)
            {
                var proxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
                proxy.LearningProxy.offlineClassData?.OnQuestionViewDisappear();
            }
        }

        public virtual void OnQuestionWillFinish()
        {
            HotLog.LogTrack("GamePlayTemplate", "OnQuestionFinish " + name);
            if (AppDefines.IsOfflineVersion)
            {
                var proxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
                proxy.LearningProxy.offlineClassData?.OnQuestionWillFinish();
            }
        }

        /// <summary>
        /// By default the question is never skipped.
        /// </summary>
        public virtual bool SkipQuestion()
        {
            return false;
        }

        public virtual void Update() { }

        /// <summary>
        /// 创建考试绘制的内容
        /// (the view that shows this question in an exam, mistake book or question popup; null
        /// for templates that have none)
        /// </summary>
        /// <param name="root"></param>
        /// <param name="q"></param>
        /// <returns></returns>
        public virtual ExamQuestionContent CreateExamQuestionContent(FairyGUI.GComponent root, Question q, EQuestionContentMode mode = EQuestionContentMode.ExamQuestion) => null;
    }
}
