/*
 * Opens one exam question in its editor and returns to the paper when the question ends.
 * ExecuteAsync unpacks the paper, the question and a check-answer flag, fetches the proxies and
 * the exam paper mediator, and calls EnterIDE. EnterIDE records the elapsed exam time, registers
 * ShutdownMorton for both OnEnterQuestion callbacks, restarts the online class session, and loads
 * a Scratch or code template with a draft URL chosen by mode: the reference answer when checking,
 * the user's work in analysis mode, or the last answer otherwise. ShutdownMorton clears that
 * template state, adds the editor time, reports the quit and navigates back with the paper.
 */
using Dravilix.Morton3D.Player;
using PureMVC.Interfaces;
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;
using System;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 进入任一答题
    /// </summary>
    public class EnterExamStageCommand : VeryCommand
    {
        private const string TAG = "[EnterExamStageCommand]";
        private ExamPaperData mPaperData;
        private Question curQuestion;
        AppProxy appProxy;
        private CourseProxy _courseProxy;
        /// <summary>
        /// timeElapsed starts from the paper nav bar's timer and enterIDEActivityTime marks the
        /// entry in active-time seconds; ShutdownMorton adds the difference between them.
        /// </summary>
        private float enterIDEActivityTime;
        private float timeElapsed;
        private ExamPaperMediator examPaperMediator;

        Scratch2DMortonQuestionTemplate scratch2DMortonQuestionTemplate;
        CodeQuestionTemplate pythonQuestionTemplate;

        bool checkAnswerMode = false;

        public override void Execute(INotification notification)
        {
            ExecuteAsync(notification);
        }

        private async void ExecuteAsync(INotification notification)
        {
            try
            {
                // The body must be an object array holding the paper, the question and the
                // check-answer flag in that order; any other shape throws here and is logged and
                // rethrown.
                object[] args = (object[])notification.Body;
                mPaperData = (ExamPaperData)args[0];
                curQuestion = (Question)args[1];
                checkAnswerMode = (bool)args[2];
                appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
                examPaperMediator = Facade.RetrieveMediator("ExamPaperMediator") as ExamPaperMediator;
                _courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
                // EnterIDE is async void, so its exceptions are not caught by this try block.
                EnterIDE();
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
                throw;
            }
        }

        private async void EnterIDE()
        {
            timeElapsed = examPaperMediator.NavBar.timeElapsed;
            enterIDEActivityTime = TimeUtil.GetActiveTimeSecond();
            CourseProxy _courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            _courseProxy.SetCurQuestion(curQuestion);
            appProxy.navigateExamQuestionId = curQuestion.id;
            // Both callbacks run ShutdownMorton, so either outcome leaves the question the same
            // way.
            appProxy.ExamLearningProxy.OnEnterQuestion(curQuestion, () =>
            {
                ShutdownMorton();
            }, () =>
            {
                ShutdownMorton();
            });
            IMHelper.Instance.OnlineClassInstance.ExitClass();
            IMHelper.Instance.OnlineClassInstance.EnterClass();
            // The Scratch type is checked first; a template of neither type loads nothing.
            scratch2DMortonQuestionTemplate = curQuestion.template as Scratch2DMortonQuestionTemplate;
            pythonQuestionTemplate = curQuestion.template as CodeQuestionTemplate;
            if (scratch2DMortonQuestionTemplate != null)
            {
                scratch2DMortonQuestionTemplate._isExamPaper = true;
                // Cleared first so a draft from an earlier question is not reused when no case
                // below sets one, for example in answer mode with no completed last answer.
                scratch2DMortonQuestionTemplate.DraftUrl = "";

                if (checkAnswerMode)
                {
                    scratch2DMortonQuestionTemplate.DraftUrl = scratch2DMortonQuestionTemplate.AnswerURL;
                }
                else
                {
                    if (appProxy.isExamAnalyzeMode)
                    {
                        scratch2DMortonQuestionTemplate.DraftUrl = appProxy.CurrentMyWorkUrl;
                    }
                    else if (curQuestion.LastAnswer != null && curQuestion.LastAnswer.IsCompleted)
                    {
                        // Scratch loads the last answer only when it is completed, while the code
                        // branch below loads any last answer.
                        ScratchMortonAnswer lastAnswer = curQuestion.LastAnswer as ScratchMortonAnswer;
                        scratch2DMortonQuestionTemplate.DraftUrl = lastAnswer.ToHomework();
                    }
                }
                Log.Info($"[ExamPaper] Enter scratch, questionId={curQuestion.id} checkAnswerMode={checkAnswerMode} draftUrl={scratch2DMortonQuestionTemplate.DraftUrl}");
                scratch2DMortonQuestionTemplate.ShowQuestionUI();
                // Polls once per frame until the template reports that loading has finished.
                while (!scratch2DMortonQuestionTemplate.LoadFinish)
                {
                    await new WaitForEndOfFrame().AsTask();
                }
            }
            else if (pythonQuestionTemplate != null)
            {
                IMHelper.Instance.Init(appProxy);
                pythonQuestionTemplate.CodeCommonInfo.isExam = true;
                if (checkAnswerMode)
                {
                    pythonQuestionTemplate.CodeCommonInfo.draftUrl = pythonQuestionTemplate.CodeCommonInfo.answerUrl;
                }
                else
                {
                    if (appProxy.isExamAnalyzeMode)
                    {
                        pythonQuestionTemplate.CodeCommonInfo.draftUrl = appProxy.CurrentMyWorkUrl;
                    }
                    else if (curQuestion.LastAnswer != null)
                    {
                        BaseQuestionAnswer lastAnswer = curQuestion.LastAnswer as BaseQuestionAnswer;
                        pythonQuestionTemplate.CodeCommonInfo.draftUrl = lastAnswer.ToHomework();
                    }
                }
                Log.Info($"[ExamPaper] Enter python, questionId={curQuestion.id} checkAnswerMode={checkAnswerMode} draftUrl={pythonQuestionTemplate.CodeCommonInfo.draftUrl}");
                pythonQuestionTemplate.ShowQuestionUI();
                while (!pythonQuestionTemplate.LoadFinish)
                {
                    await new WaitForEndOfFrame().AsTask();
                }

                // Only the code branch navigates to the Morton stage and sends the invisible event
                // after loading.
                Facade.NavigateView("Stage.Morton", null);
                Facade.SendNotification("EVENT_MORTON_STAGE_INVISIABLE");
            }
        }

        /// <summary>
        /// Undoes the exam settings made in EnterIDE so the templates are not left in exam state.
        /// </summary>
        private void ShutdownMorton()
        {
            if (scratch2DMortonQuestionTemplate != null)
            {
                scratch2DMortonQuestionTemplate.DraftUrl = "";
                scratch2DMortonQuestionTemplate._isExamPaper = false;
            }

            if (pythonQuestionTemplate != null)
            {
                pythonQuestionTemplate.CodeCommonInfo.draftUrl = "";
            }

            // 埋点
            timeElapsed += TimeUtil.GetActiveTimeCostSecond(enterIDEActivityTime);
            // Example: timeElapsed of 90.5 s and CostSecLastFinish of 30000 give costMilliSec
            // 60500 and costMilliSecTotal 90500. The last argument adds costMilliSec to
            // CostSecIncludePast.
            var costMilliSec = Mathf.RoundToInt(timeElapsed * 1000 - appProxy.CostSecLastFinish);
            var costMilliSecTotal = Mathf.RoundToInt(timeElapsed * 1000);
            appProxy.elapsedTime = timeElapsed;
            appProxy.SendLearningEventExamQuit(mPaperData, false, costMilliSec, costMilliSecTotal, appProxy.CostSecIncludePast + costMilliSec);
            CourseProxy.Stop_SW();

            appProxy.ExamLearningProxy.OnLeaveQuestion();
            appProxy.ExamLearningProxy.ResetData();

            if (GlobalDefine.UseUniversal)
            {
                // In universal mode the unit-leave event is tracked only when no chapter is set to
                // auto-enter.
                if (appProxy.AutoEnterChapter == null)
                {
                    appProxy.ExamLearningProxy.TrackMortonUnitLeaveEvent(false);
                }
            }

            SendNotification("EVENT_MORTONG_SHUT_DOWN");

            // 关闭视频源
            appProxy.pauseAudioAutoPlay = true;

            //退出前台
            Facade.NavigateBack(new object[] { mPaperData });
            // Runs after navigating back with the paper and clears the current question that
            // EnterIDE set on the course proxy.
            _courseProxy.SetCurQuestion(null);
        }
    }
}
