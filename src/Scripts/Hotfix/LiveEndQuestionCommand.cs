/*
 * Ends the current live question. An Examination action object is first marked live-ended. Custom
 * or code question templates then save their answer data with the screen capture from the body. A
 * QuestionEnd event is reported when the question has an examination.
 * EVT_ON_QUIZ_END_UPLOAD_IDE_ANSWER_END is sent afterwards, even when saving or reporting throws.
 */
using PureMVC.Interfaces;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;

namespace Scripts.Hotfix
{
    public class LiveEndQuestionCommand : VeryCommand
    {
        public override void Execute(INotification notification)
        {
            ExecuteAsync(notification);
        }

        private async void ExecuteAsync(INotification notification)
        {
            var mainProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            
            // The capture is optional; a body that is not a byte array passes null to the save
            // calls.
            var screenCapture = notification.Body as byte[];
            
            (mainProxy.LearningProxy.ActionObject as Dravilix.Morton3D.Player.Examination)?.LiveSetEndQuestion(true);

            try
            {
                // 结题时处理数据
                if (mainProxy.CurQuestion != null)
                {
                    // Both template checks run in turn, and each save is awaited before the end
                    // event below is reported.
                    if (mainProxy.CurQuestion.template is Dravilix.Morton3D.Player.CustomQuestionTemplate)
                    {
                        await (mainProxy.CurQuestion.template as Dravilix.Morton3D.Player.CustomQuestionTemplate).SaveQuestionData(screenCapture);
                    }

                    if (mainProxy.CurQuestion.template is CodeQuestionTemplate)
                    {
                        await (mainProxy.CurQuestion.template as CodeQuestionTemplate).SaveQuestionData(screenCapture);
                    }
                }

                // The event links the question id to the examination's source id as a calculus
                // board object, with the payload from GetQuestionEndData.
                if (mainProxy.CurQuestion != null && mainProxy.CurQuestion.examination != null)
                {
                    Debug.LogFormat("devlin--- send cal question end when live quit and after build temp answer");
                    mainProxy.LearningProxy.ReportLearningEvent(Dravilix.Morton3D.Player.EventBuilder.BuildEventJson(Dravilix.Morton3D.Player.EventBuilder.EventType.QuestionEnd,
                        Dravilix.Morton3D.Player.EventBuilder.MortonObjectType.Question,
                        mainProxy.CurQuestion.id,
                        Dravilix.Morton3D.Player.EventBuilder.MortonObjectType.CalculusBoard,
                        mainProxy.CurQuestion.examination.SourceId,
                        mainProxy.CurQuestion.GetQuestionEndData()));
                }
            }
            catch (System.Exception e)
            {
                Debug.LogErrorFormat("LiveEndQuestionCommand ExecuteAsync {0}", e.Message);
            }

            // Sent outside the try, so listeners receive the upload-end signal after a failed save
            // as well.
            SendNotification("EVT_ON_QUIZ_END_UPLOAD_IDE_ANSWER_END");
        }
    }
}
