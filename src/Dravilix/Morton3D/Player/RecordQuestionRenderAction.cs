/*
 * Behavior-tree node for a recording question. On its first tick it registers success and failure
 * callbacks with the learning proxy and opens the question UI. Each later tick returns whatever
 * status those callbacks have set, which is Running until one of them fires.
 */
using UnityEngine;
using Scripts.Hotfix.Proxies;
using Dravilix.Morton3D.Player;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.BehaviorTree.Runtime;

namespace Dravilix.Morton3D.Player
{
    // 录音题目
    public class RecordQuestionRenderAction : QuestionRenderAction
    {
        public RecordQuestionRenderAction(Question question, int errorCount, string name, IPlayer player) : base(question, errorCount, name, player)
        {
        }

        protected override BTNodeStatus OnExecute()
        {

            // Only the Ready state starts the question, so repeated ticks just report the stored
            // status.
            if (_tmpstatus == BTNodeStatus.Ready)
            {
                // Set before OnEnterQuestion so that a callback firing during that call is not
                // overwritten by Running afterwards.
                _tmpstatus = BTNodeStatus.Running;
                _player.GetLearningProxy().OnEnterQuestion(_question, () =>
                {
                    _player.GetLearningProxy().OnLeaveQuestion();
                    _tmpstatus = BTNodeStatus.Success;
                }, () =>
                {
                    _player.GetLearningProxy().OnLeaveQuestion();
                    _tmpstatus = BTNodeStatus.Fail;
                });
                RecordQuestionTemplate recordQuestion = (RecordQuestionTemplate)_question.template;
                recordQuestion.ShowQuestionUI();
            }

            return _tmpstatus;
        }
    }
}
