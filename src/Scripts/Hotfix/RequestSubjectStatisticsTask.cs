/*
 * Fills in the homework and mistake statistics of one LessonSubject. OnStart sends the userId,
 * plus filter fields chosen from the subject and the IsFilterSoftPython result, to the profile
 * endpoint. OnResponse then writes four counters straight into that same subject object.
 */
using System;
using VeryFS.Framework.App;
using VeryFS.Utilities.Async;
using PureMVC.Patterns;
using LitJson;
using VeryFS.Framework.Runtime;

namespace Scripts.Hotfix{
    class RequestSubjectStatisticsTask: ViewRequestTask
    {
        private LessonSubject subjectData;
        public RequestSubjectStatisticsTask(LessonSubject subject)
        {
            subjectData = subject;
        }

        protected async override FSTask OnStart()
        {
            var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            string url = $"/einstein-logic/v1/morton/user/profile";
            var param = new JsonData();
            param["userId"] = appProxy.UserId;

            var isFilterSoftPython = await appProxy.IsFilterSoftPython();
            LessonProxy lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
            // The model adds its filter fields into param, so this call must run before Request
            // sends it.
            lessonProxy.model.FillFilterData(param, subjectData, isFilterSoftPython);

            Request(url, param);
        }

        protected override void OnResponse(ViewRequestResponse response)
        {
            // A non-zero errorCode leaves the statistics at their previous values, and missing
            // keys read as 0 or false.
            if(response.errorCode == 0)
            {
                subjectData.statistics.homeworkCount = response.data.ReadInt("homeworkTotalCount",0);

                subjectData.statistics.mistakeCount = response.data.ReadInt("mistakeTotalCount", 0);

                subjectData.statistics.homeworkPendingCorrection = response.data.ReadBool("homeworkPendingCorrection", false);

                subjectData.statistics.homeworkPendingCorrectionCount = response.data.ReadInt("homeworkPendingCorrectionCount", 0);
            } 
        }
    }
}
