/*
 * Behavior-tree node that shows a single program-reading question. On the first tick it resets the
 * template's answer and counters and sets the error limit and display name. If the learning
 * proxy's current action is an Examination, those two values come from it instead. It then
 * registers the leave callbacks and opens the popup. The node stays Running until one of the
 * callbacks sets Success or Failure.
 */
using UnityEngine;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Dravilix.Morton3D.Player
{
    public class ProgramReadingRenderAction : QuestionRenderAction
    {
        public ProgramReadingRenderAction(Question question, int errorCount, string name, IPlayer player) : base(question, errorCount, name, player)
        {
        }

        protected override BTNodeStatus OnExecute()
        {
            if (_tmpstatus == BTNodeStatus.Invalid)
            {
                _tmpstatus = BTNodeStatus.Running;

                // The question's template must be a ProgramReadingTemplate. With any other
                // template the as-cast gives null and the next call on it throws.
                var template = _question.template as ProgramReadingTemplate;
                var action = _player.GetLearningProxy().ActionObject;
                
                template.InitAnswer(template.answerMode);
                template.calculusName = _question.name;
                // A limit of 1 applies whenever the current action is not an Examination.
                template.maxErrorCount = 1;
                template.EnterTime = Time.realtimeSinceStartup;
                template.WrongTimes = 0;
                template.SuccessTimes = 0;
                
                if (action is Examination exam)
                {
                    // The examination's "errorCount" attribute replaces the default limit, and the
                    // source object's name replaces the question name when that object is found.
                    template.maxErrorCount = exam.attributes.GetIntValue("errorCount");
                    var sourceObject = _player.Course.currentScene.FindObject(exam.SourceId);
                    if(sourceObject != null)
                    {
                        template.calculusName = sourceObject.name;
                    }
                }

                _player.GetLearningProxy().OnEnterQuestion(_question, () =>
                {
                    _player.GetLearningProxy().OnLeaveQuestion();
                    _tmpstatus = BTNodeStatus.Success;
                }, () =>
                {
                    _player.GetLearningProxy().OnLeaveQuestion();
                    _tmpstatus = BTNodeStatus.Failure;
                });
                VeryFacade.Instance.ShowWindowAsync("PopupProgramReading.Morton");
            }

            return _tmpstatus;
        }
    }
}
