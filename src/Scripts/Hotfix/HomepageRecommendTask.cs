/*
 * Loads the user's subjects and, when any exist, requests homepage recommendations for them.
 * OnStart fetches subject data through the lesson proxy, stores it on the lesson model and records
 * whether courses exist. It then builds a body mapping each subject key to its CCID list. The
 * reply is parsed into data, and OnStatusChanged hands data to the homepage model on Success.
 */
using System;
using VeryFS.Framework.App;
using VeryFS.Utilities.Async;
using Log = VeryFS.Framework.App.Log;

namespace Scripts.Hotfix
{
    public class HomepageRecommendTask : ViewRequestTask
    {
        const string TAG = "HomepageRecommendTask";
        
        public HomepageRecommend data;

        public HomepageRecommendTask(object context) : base(context)
        {
        }

        protected override async FSTask OnStart()
        {
            var appProxy = this.Facade.RetrieveProxy(AppProxy.NAME) as AppProxy;
            var lessonProxy = this.Facade.RetrieveProxy(LessonProxy.NAME) as LessonProxy;
            HotLog.LogTrack(TAG, "OnStart");
            this.data = new HomepageRecommend();

            var subjectData = await lessonProxy.RequestSubjects(false);
            if (subjectData != null)
            {
                lessonProxy.model.Set(subjectData);
                // With zero subjects no recommendation request is made, and the task finishes with
                // an otherwise empty HomepageRecommend.
                this.data.existCourses = subjectData.subjects.Length > 0;
                if (this.data.existCourses)
                {
                    // Each entry becomes one JSON array under its subject key; for example, key
                    // "3" with two CCIDs gives "3": [cc1, cc2]. The entry keyed "16" is skipped
                    // and never sent.
                    var dic = subjectData.GetSubjectIDCCIDs();
                    var requestData = new LitJson.JsonData();
                    foreach (var item in dic)
                    {
                        if ("16" == item.Key) continue;
                        var list = new LitJson.JsonData();
                        list.SetJsonType(LitJson.JsonType.Array);
                        foreach (var cc in item.Value)
                        {
                            list.Add(cc);
                        }

                        requestData[item.Key] = list;
                    }

                    //发送请求
                    //前置依赖：上一个Task
                    HotLog.LogTrack(TAG, "OnStart 请求首页推荐Unit");
                    // The body carries the user ID, a fixed appId and the subject map, and also
                    // asks for live and template data.
                    this.response = await this.RequestAsync("/einstein-logic/v5/recommendHomePage",
                        new LitJson.JsonData()
                        {
                            ["userId"] = appProxy.UserId,
                            ["appId"] = "u3d",
                            ["subjectIdCCID"] = requestData,
                            ["getLive"] = true,
                            ["getTemplate"] = true
                        });
                    // The reply is parsed without an errorCode check.
                    this.data.FromJson(this.response.data);
                }

                this.Finished();
            }
        }

        /// <summary>
        /// Queues a RelatedExtendCourseTask with the unit's subject, template and course level;
        /// nothing is queued when unitData is null.
        /// </summary>
        void FetchExtendInfo()
        {
            if (this.data.unitData != null)
            {
                var subjectId = this.data.unitData.unitUser.subjectId;
                var templateId = this.data.unitData.unitUser.templateId;
                var courseLv = this.data.unitData.unitUser.courseLevel;
                //获取课程课本信息
                ViewTaskQueue.Instance.Add(new RelatedExtendCourseTask(this, subjectId, templateId, courseLv), true);
            }
        }

        protected override void OnStatusChanged(RequestTask.Status status)
        {
            if (status == Status.Success)
            {
                var proxy = this.Facade.RetrieveProxy(HomepageProxy.NAME) as HomepageProxy;
                proxy.model.Set(this.data);
            }
        }
    }
}
