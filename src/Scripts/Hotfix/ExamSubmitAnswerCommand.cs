using Cysharp.Threading.Tasks;
using LitJson;
using PureMVC.Interfaces;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Builds the exam-submission request from the learner's course, class and answer data, posts
    /// it, and broadcasts the graded result or shows an error box.
    /// </summary>
    public class ExamSubmitAnswerCommand : VeryCommand
    {
        public override void Execute(INotification notification)
        {
            // Fire-and-forget: Execute returns before the request completes, so callers cannot
            // await the outcome.
            ExecuteAsync(notification);
        }

        private async void ExecuteAsync(INotification notification)
        {
            // async void would lose exceptions, so every failure is caught here and reported to
            // the user.
            try
            {
                Scratch2DProxy mainProxy = (Scratch2DProxy)Facade.RetrieveProxy("Scratch2DProxy");
                AppProxy appProxy = (AppProxy)Facade.RetrieveProxy("AppProxy");

                WebAPI api = WebAPI.Instance;

                // A body that is not a ChapterItemExamInfo becomes null and fails at the first
                // exam field, landing in the catch.
                ChapterItemExamInfo examInfo = notification.Body as ChapterItemExamInfo;

                JsonData data = new JsonData();

                UnitItemMoton learningUnit = appProxy.GetLearningUnit();
                data["userId"] = appProxy.UserId;
                data["courseId"] = learningUnit.levelId;
                data["unitId"] = learningUnit.unitId;
                data["classId"] = learningUnit.classId;

                data["courseCategoryId"] = mainProxy.CourseCategoryId;
                data["subjectId"] = appProxy.GetLearningSubjectId();

                data["chapterId"] = mainProxy.CurrentLearningChapterId;
                data["externalId"] = examInfo.exam.externalId;
                data["examId"] = examInfo.exam.id;
                data["examType"] = examInfo.exam.type;
                data["costTime"] = examInfo.costTime;
                data["source"] = "";

                JsonData userAnswers = new JsonData();
                userAnswers.SetJsonType(JsonType.Array);
                // Each question carries exactly one user answer, wrapped in a one-element array;
                // an empty question list still sends an empty array.
                foreach (var ques in examInfo.questions)
                {
                    JsonData answer = new JsonData();
                    JsonData answers = new JsonData();
                    answers.Add(ques.userAnswer);
                    answer["answers"] = answers;
                    answer["questionId"] = ques.question.id;
                    answer["questionType"] = ques.question.questionType;
                    userAnswers.Add(answer);
                }
                data["userAnswers"] = userAnswers;

                await api.PostExamAnswer(data);
                // A nonzero errorCode means the server rejected the submission; no response
                // notification is sent in that case.
                if (api.errorCode != 0)
                {
                    await UIModule.MsgBox("Error".Str(), api.errorMsg);
                    HotLog.Error(api.errorMsg);
                    return;
                }

                JsonData bodyData = api.requestedData["data"];
                ExamHistoryInfo examHistory = new ExamHistoryInfo();
                // Only a body that parses sends EXAM_SUBMIT_ANSWER_RESPONSE; a parse failure ends
                // silently with no message.
                if (examHistory.TryParse(bodyData))
                {
                    Facade.SendNotification("EXAM_SUBMIT_ANSWER_RESPONSE", examHistory);
                }
            }
            catch (System.Exception e)
            {
                HotLog.Error(e.Message);
                await UIModule.MsgBox("Error".Str(), e.Message);
            }
        }
    }
}
