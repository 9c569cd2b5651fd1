/*
 * Fetches live-lesson info for the user's classes and stores it on the homepage model. OnStart
 * reads class data from the lesson proxy and skips the request when there are no classes.
 * Otherwise it builds a JSON body from user details, fixed flags, the class IDs and every defined
 * subject ID. The reply is parsed only when its error code is zero, and OnStatusChanged publishes
 * data only on Success.
 */
using System;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    internal class HomepageLiveTask : ViewRequestTask
    {
        public HomepageLive data;
        /// <summary>
        /// Overrides the base interval with a fixed 10; how it is applied is decided by the base
        /// class.
        /// </summary>
        public override float loopInterval
        {
            get => 10f;
        }

        public HomepageLiveTask(object context) : base(context)
        {
        }

        protected override async FSTask OnStart()
        {
            var lessonProxy = this.Facade.RetrieveProxy(LessonProxy.NAME) as LessonProxy;
            var liveProxy = this.Facade.RetrieveProxy(LiveProxy.NAME) as LiveProxy;
            // With no classes there is nothing to query, so the task finishes at once, sends no
            // request and leaves data unchanged.
            if (lessonProxy.model.classData.data.Count == 0)
            {
                this.Finished();
                return;
            }

            var appProxy = this.Facade.RetrieveProxy(AppProxy.NAME) as AppProxy;
            var data = new LitJson.JsonData();
            data["userId"] = appProxy.UserId;
            data["role"] = 2;
            //硬编码, 全部家长inappphone和学生inappphone
            //mod	number	必填	接收模式（1：家长inappphone, 2：学生inappphone)
            data["mod"] = 2;
            data["nickName"] = appProxy.UserInfo.childNickname;
            data["avatar"] = appProxy.UserInfo.childAvatar;
            //supportInteraction	number	必填	是否支持直播课程间隙操作，1：支持，2：不支持
            data["supportInteraction"] = 1;
            //推荐课程,mod!=1会走到该分支
            data["recommend"] = 1;
            data["futureContainPre"] = 1;
            data["supportLiveCourse"] = 1;
            data["supportCommonXiaoban"] = 1;
            data["supportCommonDaban"] = 1;
            // Typed as an array before any Add, so the body carries classIds as a JSON list with
            // one id per class, in classData order.
            var classIds = new LitJson.JsonData();
            classIds.SetJsonType(LitJson.JsonType.Array);
            foreach (var item in lessonProxy.model.classData.data)
            {
                classIds.Add(item.classId);
            }

            data["classIds"] = classIds;
            //future取值 1 代表需要用ws的userLiveInfo  0 代表还需要updateClassLiveState
            data["future"] = 1;
            //filterSubjectList不需要过滤
            var filterSubjectList = new LitJson.JsonData();
            // Typed as an array first, so it stays a JSON list even if SubjectsDefine.Subjects is
            // empty.
            filterSubjectList.SetJsonType(LitJson.JsonType.Array);
            foreach (var subject in SubjectsDefine.Subjects)
            {
                filterSubjectList.Add(subject.id);
            }

            data["filterSubjectList"] = filterSubjectList;

            this.response =
                await this.RequestAsync("/live-api/v1/auth/live/userLiveInfo", data, WebAPI.Instance.LiveHost);
            // On a non-zero error code the reply is ignored and data keeps whatever value it
            // already held.
            if (this.response.errorCode == 0)
            {
                this.data = new HomepageLive();
                this.data.FromJson(this.response.data);
            }
            this.Finished();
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
